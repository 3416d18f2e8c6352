using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Provides static method for creating FarmItemUri
    /// from the corresponding SPObject instance.
    /// </summary>
    internal static class FarmItemUriBuilder
    {
        /// <summary>
        /// Creates child URI from the parent one and child uri value.
        /// </summary>
        /// <param name="parentUri">Parent URI. Can be null (root case).</param>
        /// <param name="childUriValue">Child URI value.</param>
        /// <returns>Created item URI.</returns>
        public static FarmItemUri CreateChildUri(FarmItemUri parentUri, string childUriValue)
        {
            // The parent URI is copied, not changed, so several children can be built from the
            // same parent.
            var childUri = (parentUri != null) ? new FarmItemUri(parentUri) : new FarmItemUri();
            childUri.AppendNextLevelValue(childUriValue);
            return childUri;
        }

        /// <summary>
        /// Creates URI string value from the Farm item instance.
        /// </summary>
        /// <param name="farm">Farm item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPFarm farm)
        {
            return farm.Name;
        }

        /// <summary>
        /// Creates URI string value from the Web service item instance.
        /// </summary>
        /// <param name="webService">Web service item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPWebService webService)
        {
            return webService.Name;
        }

        /// <summary>
        /// Creates URI string value from the Application item instance.
        /// </summary>
        /// <param name="application">Application item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPWebApplication application)
        {
            // Web applications are identified by their default zone response URL, so other zone
            // URLs do not match.
            return application.GetResponseUri(SPUrlZone.Default).ToString();
        }

        /// <summary>
        /// Creates URI string value from the Database item instance.
        /// </summary>
        /// <param name="database">Database item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPContentDatabase database)
        {
            return database.Name;
        }

        /// <summary>
        /// Creates URI string value from the Site item instance.
        /// </summary>
        /// <param name="site">Site item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPSite site)
        {
            return site.Url;
        }

        /// <summary>
        /// Creates URI string value from the Web item instance.
        /// </summary>
        /// <param name="web">Web item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPWeb web)
        {
            return web.ServerRelativeUrl;
        }

        /// <summary>
        /// Creates URI string value from the List item instance.
        /// </summary>
        /// <param name="list">List item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPList list)
        {
            // Lists and document libraries are identified by the absolute URL of their root
            // folder, built from the site and the folder's server relative URL.
            return list.ParentWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl);
        }

        /// <summary>
        /// Creates URI string value from the List item item instance.
        /// </summary>
        /// <param name="listItem">List item item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPListItem listItem)
        {
            // List items, folders and documents are identified by unique ID, so renaming or moving
            // them does not change their URI value.
            return listItem.UniqueId.ToString();
        }

        /// <summary>
        /// Creates URI string value from the Attachement item instance.
        /// </summary>
        /// <param name="attachment">Attachement item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPAttachement attachment)
        {
            // An attachment is identified only by its name, which is unique only among the
            // attachments of one list item.
            return attachment.AttachementName;
        }

        /// <summary>
        /// Creates URI string value from the Document library item instance.
        /// </summary>
        /// <param name="documentLibrary">Document library item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPDocumentLibrary documentLibrary)
        {
            return documentLibrary.ParentWeb.Site.MakeFullUrl(documentLibrary.RootFolder.ServerRelativeUrl);
        }

        /// <summary>
        /// Creates URI string value from the Document library folder item instance.
        /// </summary>
        /// <param name="documentLibraryFolder">Document library folder item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPDocumentLibraryFolder documentLibraryFolder)
        {
            return documentLibraryFolder.Value.UniqueId.ToString();
        }

        /// <summary>
        /// Creates URI string value from the Document library item instance.
        /// </summary>
        /// <param name="documentLibraryItem">Document library item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPDocumentLibraryItem documentLibraryItem)
        {
            return documentLibraryItem.Value.UniqueId.ToString();
        }

        /// <summary>
        /// Creates URI string value from the Documentlibrary item version item instance.
        /// </summary>
        /// <param name="versionItem">Documentlibrary item version item instance.</param>
        /// <returns>URI value.</returns>
        public static string CreateUriValue(SPDocumentLibraryItemVersion versionItem)
        {
            // A version is identified by its version ID, which is unique only within the owning
            // document.
            return versionItem.Version.VersionId.ToString();
        }
    }
}
