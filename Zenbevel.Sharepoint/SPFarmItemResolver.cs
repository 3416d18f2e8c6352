using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// This class visits Farm items by order defined in user URI <see cref="FarmItemUri"/>, resolved them 
  /// and sends back to consumer <see cref="SPFarmVisitor"/>.
  /// </summary>
  internal class SPFarmItemResolver : SPFarmVisitor, IDisposable
  {
    /// <summary>
    /// The resolver is driven top-down: each Visit resolves one level of the URI, then either hands
    /// the object to the consumer or looks up the child named by the next level and visits it.
    /// </summary>
    public SPFarmItemResolver(SPFarmVisitor visitor, FarmItemUri uri)
    {
      ResolvedItemConsumer = visitor;
      UriResolver = new FarmItemUriResolver(uri);
    }

    #region SPFarmVisitor overrides

    public void Visit(SPFarm item, FarmItemUri uri)
    {
      // Resolve decides whether this object matches the current level; if it does not, the walk
      // stops here and the consumer is never called.
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          // At the farm level the next URI value is the name of the web service to look up among
          // the farm services.
          string nextRoot = UriResolver.GetRoot();
          //resolving must continue
          Visit(item.Services.GetValue<SPWebService>(nextRoot), UriResolver.Uri);
        }
    }

    public void Visit(SPWebService item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
      {
        if (UriResolver.IsResolvingCompleted())
        {
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        }
        else
        {
          // Below a web service, the next URI value is parsed as an absolute URI and must be a
          // valid web application address, or the Uri constructor throws.
          string nextRoot = UriResolver.GetRoot();
          //resolving must continue
          this.Visit(SPWebApplication.Lookup(new Uri(nextRoot)), UriResolver.Uri);
        }
      }
    }

    public void Visit(SPWebApplication item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
      {
        if (UriResolver.IsResolvingCompleted())
        {
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        }
        else
        {
          string nextRoot = UriResolver.GetRoot();
          // The site is kept in a field instead of being disposed here, because the consumer and
          // the deeper visits still use it after this call returns.
          PostponedDisposingSite = item.Sites[nextRoot];
          Visit(PostponedDisposingSite, UriResolver.Uri);
        }
      }
    }

    public void Visit(SPContentDatabase item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
      {
        if (UriResolver.IsResolvingCompleted())
        {
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        }
        else
        {
          string nextRoot = UriResolver.GetRoot();
          PostponedDisposingSite = item.Sites[nextRoot];
          Visit(PostponedDisposingSite, UriResolver.Uri);
        }
      }
    }

    public void Visit(SPSite item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
        {
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        }
        else
        {
          string nextRoot = UriResolver.GetRoot();
          // The web is kept in a field for the same reason as the site: objects reached through it
          // are used after this method returns.
          PostponedDisposingWeb = item.OpenWeb(nextRoot);
          Visit(PostponedDisposingWeb, UriResolver.Uri);
        }
    }

    public void Visit(SPWeb item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
      {
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          // A document library is routed to its own overload so that its children are found by a
          // recursive folder query instead of a direct lookup.
          SPList list = item.GetList(UriResolver.GetRoot());
          if (list is SPDocumentLibrary)
          {
            Visit(list as SPDocumentLibrary, UriResolver.Uri);
            return;
          }
          else
            Visit(list, UriResolver.Uri);
        }
      }
    }

    public void Visit(SPList item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          string nextRoot = UriResolver.GetRoot();
          // The next value must be a GUID string; otherwise the Guid constructor throws.
          Guid listItemGuid = new Guid(nextRoot);
          Visit(item.GetItemByUniqueId(listItemGuid), UriResolver.Uri);
        }
    }

    public void Visit(SPListItem item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          string nextRootName = UriResolver.GetRoot();
          // A child of a folder item is looked up by GUID; any other next value, or any non-folder
          // item, is treated as an attachment file name.
          Guid listItemGuid = new Guid();
          if (this.TryParseGuid(nextRootName, out listItemGuid) &&
              (item.FileSystemObjectType == SPFileSystemObjectType.Folder))
          {
            SPListItem childItem = this.GetItemByUniqueId(
              item.ParentList, item.Folder, listItemGuid);
            //child objects resoliution should continue
            if (childItem != null)
              Visit(childItem, UriResolver.Uri);
          }
          else
          {
            //child object is an attachement
            Visit(new SPAttachement(nextRootName, item), UriResolver.Uri);
          }
        }
    }

    public void Visit(SPAttachement item, FarmItemUri uri)
    {
      // An attachment is the lowest level, so it goes to the consumer without further resolving.
      ResolvedItemConsumer.Visit(item, uri);
    }

    public void Visit(SPDocumentLibrary item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          //doc lib is most probably located somewhere inside other document libraries
          //so the document library needs to be resolved through a folder
          string nextRoot = UriResolver.GetRoot();
          Guid listItemGuid = new Guid(nextRoot);
          // Search starts at the root folder so items in any sub-folder of the library can be
          // matched.
          ResolveListItem(item, item.RootFolder, listItemGuid);
        }
    }

    public void Visit(SPDocumentLibraryFolder item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          //doc lib is most propably located somewhere inside other document libraries
          //so the document library needs to be resolved through a folder
          string nextRoot = UriResolver.GetRoot();
          Guid listItemGuid = new Guid(nextRoot);
          ResolveListItem(item.Value.ParentList, item.Value.Folder, listItemGuid);
        }
    }

    public void Visit(SPDocumentLibraryItem item, FarmItemUri uri)
    {
      if (UriResolver.Resolve(item))
        if (UriResolver.IsResolvingCompleted())
          //resolved the target id
          ResolvedItemConsumer.Visit(item, UriResolver.Uri);
        else
        {
          //resolving continues with the version of the document library item
          string nextRoot = UriResolver.GetRoot();
          // A version level must be an integer string, or Convert.ToInt32 throws.
          int versionId = System.Convert.ToInt32(nextRoot);

          SPListItemVersion version = item.Value.Versions.GetVersionFromID(versionId);
          Visit(new SPDocumentLibraryItemVersion(version), UriResolver.Uri);
        }
    }

    public void Visit(SPDocumentLibraryItemVersion item, FarmItemUri uri)
    {
      // Doc lib version is the lowest.
      ResolvedItemConsumer.Visit(item, uri);
    }

    #endregion    
    #region Private

    /// <summary>
    /// Finds matching object in the specified folder of document library and visits it.
    /// </summary>
    /// <param name="item">Document library (list) the will be used for search.</param>
    /// <param name="folder">Folder from which search starts.</param>
    /// <param name="itemUniqueID">Search criteria Unique ID.</param>
    void ResolveListItem(SPList item, SPFolder folder, Guid itemUniqueID)
    {
      // The GUID is expected to match an item; a null result makes the next line throw.
      SPListItem listItem = GetItemByUniqueId(item, folder, itemUniqueID);

      // Exported document library can be a sub-folder, so it must me visited as folder and not doc lib item.
      if (listItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
        Visit(new SPDocumentLibraryFolder(listItem), UriResolver.Uri);
      else
        Visit(new SPDocumentLibraryItem(listItem), UriResolver.Uri);
    }

    /// <summary>
    /// Gets matching object from specified folder.
    /// </summary>
    /// <param name="item">Document library (list) the will be used for search.</param>
    /// <param name="folder">Folder from which search starts.</param>
    /// <param name="uniqueId">Search criteria Unique ID.</param>
    /// <returns>Found object. If no match found, null will be returned.</returns>
    SPListItem GetItemByUniqueId(SPList item, SPFolder folder, Guid uniqueId)
    {
      SPQuery query = new SPQuery();
      query.Query = 
        "<Where>" + 
          "<Eq><FieldRef Name=\"UniqueId\"></FieldRef>" + 
            "<Value Type=\"Guid\">" + uniqueId.ToString("B") + "</Value>" + 
          "</Eq>" + 
        "</Where>";
      // RecursiveAll searches every sub-folder under the start folder, and the Moderator
      // moderation type also includes items that are not yet approved.
      query.ViewAttributes = "Scope=\"RecursiveAll\" ModerationType=\"Moderator\"";
      query.Folder = folder;
      // UniqueId identifies a single item, so one row is enough.
      query.RowLimit = 1;

      SPListItemCollection itemCollection = item.GetItems(query);

      if (itemCollection.Count > 0)
        return itemCollection[0];
      else
        return null;
    }

    /// <summary>
    /// Any parse failure, including null input, gives false and Guid.Empty instead of an exception.
    /// </summary>
    bool TryParseGuid(string strGuid, out Guid guid)
    {
      try
      {
        guid = new Guid(strGuid);
        return true;
      }
      catch
      {
        guid = Guid.Empty;
        return false;
      }
    }

    #endregion    

    #region Private members

    private SPWeb PostponedDisposingWeb;
    private SPSite PostponedDisposingSite;

    /// <summary>
    /// <see cref="SPFarmVisitor"/> that will consume visited and by user URI resolved Farm
    /// item.
    /// </summary>
    private SPFarmVisitor ResolvedItemConsumer;

    /// <summary>
    /// User URI resolve for visiting Farm items.
    /// </summary>
    private FarmItemUriResolver UriResolver;

    #endregion

    public void Dispose()
    {
      if (PostponedDisposingWeb != null)
        PostponedDisposingWeb.Dispose();
      if (PostponedDisposingSite != null)
        PostponedDisposingSite.Dispose();
    }
  }
}
