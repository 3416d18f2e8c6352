/*
 * Collects every FarmItem a visitor hands to Process into Children, in arrival order, while export
 * items and file streams raise ApplicationException; it holds nothing to release, so Dispose does
 * nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace Zenbevel.Sharepoint
{
  internal class ItemChildrenAccumulator : SPFarmVisitorAction, System.IDisposable
  {
    /// <summary>
    /// Never cleared, so reusing an instance keeps earlier results; duplicates are kept.
    /// </summary>
    public List<FarmItem> Children = new List<FarmItem>();

    #region SPFarmVisitorAction overrides

    /// <summary>
    /// Collects child <see cref="FarmItem"/>.
    /// </summary>
    /// <param name="item">FarmItem for collection.</param>
    public void Process(FarmItem item)
    {
      Children.Add(item);
    }

    public void Process(Zenbevel.Sharepoint.Deployment.ExportItem exportItem)
    {
      throw new System.ApplicationException(
        "Export item processing not implemented in Farm item children resolver.");
    }

    public void Process(Stream fileStream)
    {
      throw new System.ApplicationException(
        "File stream item processing not implemented in Farm item children resolver.");
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
  }
}
