/*
 * Keeps a path as a map from level number to segment, grown one level at a time; copies are made
 * by the copy constructor and GetParentUri, while the dictionary constructor and GetUriHierarchy
 * share one map with the caller.
 */
using System.Collections.Generic;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// This class provide navigation through SP Farm object hierarchy.
  /// </summary>
  public class FarmItemUri
  {
    public FarmItemUri()
    {
      UriHierarchy = new SortedDictionary<int, string>();
    }

    public FarmItemUri(SortedDictionary<int, string> uriHierarchy)
    {
      UriHierarchy = uriHierarchy;
    }

    public FarmItemUri(FarmItemUri another)
    {
      UriHierarchy = new SortedDictionary<int, string>(another.GetUriHierarchy());
    }

    public void AppendNextLevelValue(string value)
    {
      // Writes at key Count, so appended levels take keys 0, 1, 2 in order.
      UriHierarchy[GetNextHierarchyLevel()] = value;
    }

    public SortedDictionary<int, string> GetUriHierarchy()
    {
      return this.UriHierarchy;
    }

    public static FarmItemUri GetParentUri(FarmItemUri child)
    {
      SortedDictionary<int, string> root = new SortedDictionary<int, string>(child.UriHierarchy);
      // Drops key Count-1, the deepest level; an empty path stays empty.
      if (root.Count > 0)
        root.Remove(root.Count - 1);

      return new FarmItemUri(root);
    }

    private int GetNextHierarchyLevel()
    {
      return UriHierarchy.Count;
    }

    private SortedDictionary<int, string> UriHierarchy;
  }
}
