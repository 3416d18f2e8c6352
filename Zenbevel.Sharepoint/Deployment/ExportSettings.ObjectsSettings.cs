using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
  partial class ExportSettings
  {
    #region Objects to be exported

    /// <summary>
    /// Gets or sets a value that indicates whether to log the object table for the exported package upon successful export.
    /// </summary>
    /// <value>
    ///   If <c>true</c>, log the export objects table. 
    /// </value>
    public bool LogExportObjectsTable { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates whether existing file is overwrited.
    /// </summary>
    /// <value>
    ///   If <c>true</c>, output file is overwritten; otherwise script throw exception if
    ///   output file already exists.
    /// </value>
    public bool OverwriteExistingDataFile { get; set; }

    #endregion   
  }
}
