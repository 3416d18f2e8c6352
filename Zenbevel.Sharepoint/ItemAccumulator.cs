namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// Class accumelates single <see cref="FarmItem"/>.
  /// </summary>
  internal class ItemAccumulator : SPFarmVisitorAction, System.IDisposable
  {
    /// <summary>
    /// Only the last item processed is kept; earlier ones are overwritten.
    /// </summary>
    public FarmItem Item;

    #region SPFarmVisitorAction overrides
    
    /// <summary>
    /// Collects a <see cref="FarmItem"/>.
    /// </summary>
    /// <param name="item">An instance of <see cref="FarmItem"/> to be collected.</param>
    public void Process(FarmItem item)
    {
      // Each call replaces any earlier value.
      Item = item;
    }

    public void Process(Zenbevel.Sharepoint.Deployment.ExportItem exportItem)
    {
      // Only FarmItem input is supported; export items and streams throw so that a wrong pairing
      // fails at once.
      throw new System.ApplicationException(
        "Export item processing not implemented in Farm item resolver.");
    }

    public void Process(System.IO.Stream fileStream)
    {
      throw new System.ApplicationException(
        "File stream item processing not implemented in Farm item resolver.");
    }    
    #endregion
    
    #region IDisposable Members
    
    /// <summary>
    /// Objects accumulator has no unmanaged resources to dispose.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
