/*
 * Wraps a list item so visitors can treat it as a document.
 */
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
  public class SPDocumentLibraryItem
  {
    public SPDocumentLibraryItem(SPListItem value)
    {
      Value = value;
    }

    public SPListItem Value;
  }
}
