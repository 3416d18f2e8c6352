using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
  /// <summary>
  /// Attachement of <see cref="SPListItem"/>.
  /// </summary>
  public class SPAttachement
  {
    /// <summary>
    /// The attachment file is resolved once at construction by appending the name to the item's
    /// attachment URL prefix, so the name must be the bare file name.
    /// </summary>
    public SPAttachement(string attachementName, SPListItem listItem)
    {
      AttachementName = attachementName;
      // The file is taken from the parent web of the item's list, so that web must remain open
      // while this object is in use.
      AttachementFile = listItem.ParentList.ParentWeb
                        .GetFile(listItem.Attachments.UrlPrefix + AttachementName);
      AttachementListItem = listItem;
    }

    /// <summary>
    /// The <see cref="SPFile"/> that represents attachement.
    /// </summary>
    public SPFile AttachementFile;

    /// <summary>
    /// The parent <see cref="SPListItem"/>.
    /// </summary>
    public SPListItem AttachementListItem;

    /// <summary>
    /// The name of attchement item.
    /// </summary>
    public string AttachementName = string.Empty;
  }
}
