using System;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// Accumulates single SP object as <see cref="Deployment.ExportItem">export object</see>.
  /// </summary>
  internal class ExportItemAccumulator : SPFarmVisitorAction, IDisposable
  {
    /// <summary>
    /// Keeps <see cref="Deployment.ExportItem">export item</see>.
    /// </summary>
    public Zenbevel.Sharepoint.Deployment.FarmExportItemCollection ExportItems =
      new Zenbevel.Sharepoint.Deployment.FarmExportItemCollection();

    #region SPFarmVisitorAction members

    /// <summary>
    /// This method is not implemented since <see cref="Deployment.ExportItem">export object</see>
    /// is accumulated instead of FarmItem.
    /// </summary>
    /// <exception cref="ApplicationException">Method not implemented.</exception>
    public void Process(FarmItem item)
    {
      // This accumulator accepts only export items; a FarmItem throws so that a wrong pairing is
      // caught immediately.
      throw new ApplicationException(
        "Processing of farm items not implemented in Farm export object resolver.");
    }

    /// <summary>
    /// Accepts an <see cref="Deployment.ExportItem">export object</see> of SP Farm object.
    /// </summary>
    /// <param name="exportItem">Element of SP Farm object to accumulate.</param>    
    public void Process(Zenbevel.Sharepoint.Deployment.ExportItem exportItem)
    {
      // Every export item is added, so one walk that yields several items accumulates all of them.
      ExportItems.Add(exportItem);   
    }
    
    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="fileStream">Ignored.</param>
    public void Process(System.IO.Stream fileStream)
    {
      // Streams are not accepted here either.
      throw new System.ApplicationException(
        "File stream item processing not implemented in Farm export object resolver.");
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// This object keeps no unmanaged resources.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
