using System;

using Zenbevel.Sharepoint.Deployment;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Visits the whole structure and converts each item to export one.
    /// </summary>
    internal class SPFarmExportItemFactory: SPFarmVisitor, IDisposable
    {
        /// <summary>
        /// Action used to process ExportItem.
        /// </summary>
        private SPFarmVisitorAction ExportItemConsumer;
        
        /// <summary>
        /// Processing item.
        /// </summary>
        private ItemAccumulator ItemAccumulator;

        /// <summary>
        /// Item visitor.
        /// </summary>
        private SPFarmItemFactory ItemFactory;

        /// <summary>
        /// Constructor of  factroy.
        /// </summary>
        /// <param name="exportObjectConsumer">Action used to process ExportItem.</param>
        public SPFarmExportItemFactory(SPFarmVisitorAction exportObjectConsumer)
        {
            // The consumer receives one ExportItem per visited site, web, list, item, attachment,
            // library, folder or version; farm, service, application and database visits produce
            // nothing.
            ExportItemConsumer = exportObjectConsumer;
            ItemAccumulator = new ItemAccumulator();
            // The item factory writes each converted FarmItem into the shared accumulator, which
            // every Visit then reads as ItemAccumulator.Item.
            ItemFactory = new SPFarmItemFactory(ItemAccumulator);
        }

        /// <summary>
        /// Creates ExportItem.
        /// </summary>
        /// <param name="siteUrl">Site absolute URL.</param>
        /// <param name="webUrl">>Web absolute URL.</param>
        /// <param name="deploymentObjectID">ID of the deployment object.</param>
        /// <param name="deploymentObjectParentID">ID of the deployment parent object.</param>
        /// <param name="objectUrl">Absolute URL of the deployment object.</param>
        /// <param name="type">Type of the deployment object.</param>
        /// <param name="objectTypeName">Name of the deployment object type.</param>
        /// <param name="farmItem">Farm object.</param>
        /// <returns>An instance of ExportItem.</returns>
        private ExportItem CreateExportItem(
            String siteUrl,
            String webUrl,
            Guid deploymentObjectID,
            Guid deploymentObjectParentID,
            String objectUrl,
            DeploymentObjectType type,
            String objectTypeName,
            FarmItem farmItem)
        {
            // Every export item is built with ExcludeChildren false and all descendants included,
            // so exporting any object takes its whole subtree with it.
            return new ExportItem()
                 {
                     SiteUrl = siteUrl,
                     WebUrl = webUrl,
                     ObjectTypeName = objectTypeName,
                     DeploymentObjectID = deploymentObjectID,
                     DeploymentObjectParentID = deploymentObjectParentID,
                     DeploymentObjectType = type,
                     ExcludeChildren = false,
                     IncludeDescendants = IncludeDescendants.All,
                     FarmItem = farmItem,
                     ObjectUrl = objectUrl
                 };
        }

        /// <summary>
        /// Visits Sharepoint farm item.
        /// </summary>
        /// <param name="farm">Visited farm item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPFarm farm, FarmItemUri parentUri)
        {
        }

        /// <summary>
        /// Visits Sharepoint web service item.
        /// </summary>
        /// <param name="webService">Visited web service item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPWebService webService, FarmItemUri parentUri)
        {
        }

        /// <summary>
        /// Visits Sharepoint application item.
        /// </summary>
        /// <param name="application">Visited application item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPWebApplication application, FarmItemUri parentUri)
        {
        }   

        /// <summary>
        /// Visits Sharepoint database item.
        /// </summary>
        /// <param name="database">Visited database item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPContentDatabase database, FarmItemUri parentUri)
        {
        }

        /// <summary>
        /// Visits Sharepoint site item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="site">Visited site item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(Microsoft.SharePoint.SPSite site, FarmItemUri parentUri)
        {
            // The factory visit must run before the export item is built, because
            // ItemAccumulator.Item is only filled by that call.
            ItemFactory.Visit(site, parentUri);

            // A site has no deployment parent, so its parent ID is Guid.Empty and its site, web
            // and object URLs are all the site URL.
            ExportItemConsumer.Process(
                CreateExportItem(
                    site.Url,
                    site.Url,
                    site.ID,
                    Guid.Empty,
                    site.Url,
                    DeploymentObjectType.Site,
                    "Site",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint web item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="web">Visited web item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(Microsoft.SharePoint.SPWeb web, FarmItemUri parentUri)
        {
            ItemFactory.Visit(web, parentUri);
            // A root web has no parent web, so the site ID is used as its deployment parent
            // instead.
            var parentId = ((web.ParentWeb == null) ? web.Site.ID : web.ParentWeb.ID);

            ExportItemConsumer.Process(
                CreateExportItem(
                    web.Site.Url,
                    web.Url,
                    web.ID,
                    parentId,
                    web.Url,
                    DeploymentObjectType.Web,
                    "Web",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint list item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="list">Visited list item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(Microsoft.SharePoint.SPList list, FarmItemUri parentUri)
        {
            ItemFactory.Visit(list, parentUri);

            ExportItemConsumer.Process(
                CreateExportItem(
                    list.ParentWeb.Site.Url,
                    list.ParentWeb.Url,
                    list.ID,
                    list.ParentWeb.ID,
                    list.RootFolder.Url,
                    DeploymentObjectType.List,
                    "List",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint list item item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="listItem">Visited list item item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPListItem listItem, FarmItemUri parentUri)
        {
            ItemFactory.Visit(listItem, parentUri);
            var objectUrl = listItem.ParentList.ParentWebUrl.TrimEnd('/') + "/" + listItem.Url;

            ExportItemConsumer.Process(
                CreateExportItem(
                    listItem.Web.Site.Url,
                    listItem.Web.Url,
                    listItem.UniqueId,
                    listItem.ParentList.ID,
                    objectUrl,
                    DeploymentObjectType.ListItem,
                    "ListItem",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint attachement item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="attachment">Visited attachement item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPAttachement attachment, FarmItemUri parentUri)
        {
            ItemFactory.Visit(attachment, parentUri);
            // An attachment is exported as a file whose deployment parent is the list that owns
            // the attachment folder, not the list item.
            var parentId = attachment.AttachementFile.ParentFolder.ParentListId;

            ExportItemConsumer.Process(
                CreateExportItem(
                    attachment.AttachementFile.ParentFolder.ParentWeb.Site.Url,
                    attachment.AttachementFile.ParentFolder.ParentWeb.Url,
                    attachment.AttachementFile.UniqueId,
                    parentId,
                    attachment.AttachementFile.Url,
                    DeploymentObjectType.File,
                    "ListItemAttachment",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint document library item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="documentLibrary">Visited document library item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPDocumentLibrary documentLibrary, FarmItemUri parentUri)
        {
            ItemFactory.Visit(documentLibrary, parentUri);

            // A document library is exported with the List deployment type and differs from a
            // plain list only in its type name.
            ExportItemConsumer.Process(
                CreateExportItem(
                    documentLibrary.ParentWeb.Site.Url,
                    documentLibrary.ParentWeb.Url,
                    documentLibrary.ID,
                    documentLibrary.ParentWeb.ID,
                    documentLibrary.RootFolder.Url,
                    DeploymentObjectType.List,
                    "DocumentLibrary",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint library folder item item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="documentLibraryFolder">Visited document library folder item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPDocumentLibraryFolder documentLibraryFolder, FarmItemUri parentUri)
        {
            ItemFactory.Visit(documentLibraryFolder, parentUri);

            // A folder's deployment parent is the list that contains it, taken from the folder's
            // ParentListId.
            ExportItemConsumer.Process(
                CreateExportItem(
                    documentLibraryFolder.Value.Web.Site.Url,
                    documentLibraryFolder.Value.Web.Url,
                    documentLibraryFolder.Value.UniqueId,
                    documentLibraryFolder.Value.Folder.ParentListId,
                    documentLibraryFolder.Value.Url,
                    DeploymentObjectType.Folder,
                    "Folder",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint document library item and converts it to ExportItem instance.
        /// </summary>
        /// <param name="documentLibraryItem">Visited document library item.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPDocumentLibraryItem documentLibraryItem, FarmItemUri parentUri)
        {
            ItemFactory.Visit(documentLibraryItem, parentUri);
            // As for list items, the item URL is relative to the web and is prefixed with the
            // parent web URL (without the trailing slash of a root web at "/") and a slash.
            var objectUrl = documentLibraryItem.Value.ParentList.ParentWebUrl.TrimEnd('/') + "/" + documentLibraryItem.Value.Url;

            ExportItemConsumer.Process(
                CreateExportItem(
                    documentLibraryItem.Value.Web.Site.Url,
                    documentLibraryItem.Value.Web.Url,
                    documentLibraryItem.Value.UniqueId,
                    documentLibraryItem.Value.ParentList.ID,
                    objectUrl,
                    DeploymentObjectType.ListItem,
                    "ListItem",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Visits Sharepoint document library item version and converts it to ExportItem instance.
        /// </summary>
        /// <param name="versionItem">Visited document library item version.</param>
        /// <param name="parentUri">Parent FarmItemUri.</param>
        public void Visit(SPDocumentLibraryItemVersion versionItem, FarmItemUri parentUri)
        {
            ItemFactory.Visit(versionItem, parentUri);

            // A version has no deployment ID of its own, so Guid.Empty is used and the owning list
            // item's unique ID becomes its parent.
            ExportItemConsumer.Process(
                CreateExportItem(
                    versionItem.Version.ListItem.Web.Site.Url,
                    versionItem.Version.ListItem.Web.Url,
                    Guid.Empty,
                    versionItem.Version.ListItem.UniqueId,
                    versionItem.Version.Url,
                    DeploymentObjectType.File,
                    "DocumentLibraryItemVersion",
                    ItemAccumulator.Item));
        }

        /// <summary>
        /// Disposes all allocated recources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
