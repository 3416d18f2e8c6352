using System.Collections;
using System.Collections.Generic;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// Represents a collection of Farm items.
  /// </summary>
  public class FarmItemCollection : IEnumerable<FarmItem>
  {
    /// <summary>
    /// Adds a Farm item in the collection.
    /// </summary>
    /// <param name="farmItem">Database item to add.</param>
    public void Add(FarmItem farmItem)
    {
      // Duplicates are not checked; the same item can be added twice and will be enumerated twice.
      Collection.Add(farmItem);
    }

    #region IEnumerable

    /// <summary>
    /// Both enumerators return items in the order they were added.
    /// </summary>
    IEnumerator<FarmItem> IEnumerable<FarmItem>.GetEnumerator()
    {
      return Collection.GetEnumerator();
    }

    public IEnumerator GetEnumerator()
    {
      return Collection.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// This list is the only storage of the collection.
    /// </summary>
    private List<FarmItem> Collection = new List<FarmItem>();
  }
}
