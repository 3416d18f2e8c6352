using System;
using System.IO;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// Accumulator for <see cref="System.IO.Stream">file item content</see>
  /// </summary>
  internal class FileItemStreamAccumulator : SPFarmVisitorAction, IDisposable
  {
    /// <summary>
    /// Gets or sets file stream.
    /// </summary>
    /// <value>
    /// <see cref="System.IO.Stream"/>.
    /// </value>
    public Stream FileStream;

    #region SPFarmVisitorAction members

    /// <summary>
    /// Not Implemented. Farm items is not accumulated in this class.
    /// </summary>
    /// <param name="item">Value is ignored.</param>
    /// <exception cref="ApplicationException">Method not implemented.</exception>
    public void Process(FarmItem item)
    {
      // Only a stream is accepted; farm items and export items throw.
      throw new ApplicationException(
        "Processing of farm items not implemented in Farm item file stream resolver.");
    }

    /// <summary>
    /// Not implemented, <see cref="System.IO.Stream">Stream</see> is accumulated instead.
    /// </summary>
    /// <param name="exportItem">Value is ignored.</param>
    /// <exception cref="ApplicationException">Method not implemented.</exception>
    public void Process(Zenbevel.Sharepoint.Deployment.ExportItem exportItem)
    {
      throw new System.ApplicationException(
        "Export item processing not implemented in Farm item file stream resolver.");
    }

    /// <summary>
    /// Accumulates content of the stream.
    /// </summary>
    /// <param name="fileStream">An instance of <see cref="System.IO.Stream">Stream</see> to accumulate.</param>
    public void Process(System.IO.Stream fileStream)
    {
      // A second stream replaces the first without disposing it, so only the latest stream is
      // disposed by Dispose.
      FileStream = fileStream;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes the Stream on accumulator disposal.
    /// </summary>
    public void Dispose()
    { 
      // The accumulator owns the stream it was given, so callers must finish reading before
      // disposing it.
      if (FileStream != null)
        FileStream.Dispose();
    }

    #endregion
  }
}
