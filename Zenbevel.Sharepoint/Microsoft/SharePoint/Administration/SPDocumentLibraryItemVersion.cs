/*
 * Wraps a list item version so visitors can handle it as its own type.
 */
using System;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
  public class SPDocumentLibraryItemVersion
  {
    public SPDocumentLibraryItemVersion(SPListItemVersion version)
    {
      Version = version;
    }

    public SPListItemVersion Version;
  }
}
