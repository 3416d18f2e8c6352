using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
  partial class ExportSettings
  {
    #region Export versions restriction

    /// <summary>
    /// Versions applied to export.
    /// </summary>
    public IncludeVersions IncludeVersions { get; set; }
    
    #endregion   
  }
}
