/*
 * Wraps a list item so visitors can treat it as a folder.
 */
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
  public class SPDocumentLibraryFolder
  {
    public SPDocumentLibraryFolder(SPListItem value)
    {
      Value = value;
    }

    public SPListItem Value;
  }
}
