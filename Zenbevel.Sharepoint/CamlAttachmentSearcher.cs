/*
 * Finds attachments and document versions inside SharePoint lists and reports each one to an
 * SPFarmVisitor under a URI nested below the list's. Generic lists are filtered on the server by a
 * CAML query built from the sought name parts. Lists with other templates are read in full and
 * filtered here by attachment name. Document library folders are searched with a non-recursive
 * CAML query, and every version of each returned document is reported. Folder items found among
 * list items are expanded recursively.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Visitor pattern implementation based serach engine.
    /// </summary>
    internal class CamlAttachmentSearcher
    {
        /// <summary>
        /// Lets SearchInternal share one paging loop between plain list items and document library
        /// items.
        /// </summary>
        private delegate void ListItemSinkDelegate(SPListItem item, FarmItemUri parentUri);

        private SPFarmVisitor Sink;
        /// <summary>
        /// Name parts that an attachment name must all contain; see AttachmentContainsSoughtParts.
        /// </summary>
        private List<string> SoughtParts = new List<string>();

        public CamlAttachmentSearcher(List<string> soughtParts, SPFarmVisitor sink)
        {
            SoughtParts = soughtParts;
            Sink = sink;
        }

        /// <summary>
        /// Only the given folder is queried, since the query is built non-recursive; its subfolders
        /// are left to the caller.
        /// </summary>
        public void Search(SPDocumentLibrary list, SPFolder folder, FarmItemUri uri)
        {
            if (IsSupportedListType(list))
            {
                SPQuery query = CreateQuery(CamlQueryBuilder.CreateDocumentsSearchRequest(SoughtParts), false);
                query.Folder = folder;
                SearchInternal(list, uri, query, ProcessDocumentLibraryItem);
            }
        }

        /// <summary>
        /// The parent URI is passed because ProcessDocumentLibraryItem appends the item's own
        /// segment; passing uri itself would put that segment in twice.
        /// </summary>
        public void Search(Microsoft.SharePoint.Administration.SPDocumentLibraryItem item, FarmItemUri uri)
        {
            if (IsSupportedListType(item.Value.ParentList))
            {
                ProcessDocumentLibraryItem(item.Value, FarmItemUri.GetParentUri(uri));
            }
        }

        /// <summary>
        /// Lists with no items or with attachments disabled are skipped. Generic lists use a
        /// recursive CAML query paged through SPListSearch; other templates are read 1000 rows per
        /// page and filtered by name in ProcessListItem.
        /// </summary>
        public void Search(SPList list, FarmItemUri uri)
        {
            if (IsSupportedListType(list) && list.ItemCount > 0 &&
                list.EnableAttachments)
            {
                if (list.BaseTemplate == SPListTemplateType.GenericList)
                {
                    SPQuery query = CreateQuery(CamlQueryBuilder.CreateAttachementsSearchRequest(SoughtParts), true);
                    SearchInternal(list, uri, query, ProcessListItem);
                }
                else
                {
                    SPQuery query = new SPQuery();
                    query.RowLimit = 1000;
                    SPListItemCollection items = null;
                    do
                    {
                        items = list.GetItems(query);
                        foreach (SPListItem item in items)
                        {
                            ProcessListItem(item, uri);
                        }

                        query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                    }
                    while (query.ListItemCollectionPosition != null);
                }
            }
        }

        /// <summary>
        /// Uses the parent URI for the same reason as the document library item overload:
        /// ProcessListItem appends the item segment itself.
        /// </summary>
        public void Search(SPListItem item, FarmItemUri uri)
        {
            if (IsSupportedListType(item.ParentList))
            {
                ProcessListItem(item, FarmItemUri.GetParentUri(uri));
            }
        }

        /// <summary>
        /// Qualifies lists by base type only, accepting generic lists and document libraries.
        /// </summary>
        private bool IsSupportedListType(SPList searchInList)
        {
            return searchInList.BaseType == SPBaseType.GenericList || searchInList.BaseType == SPBaseType.DocumentLibrary;
        }

        /// <summary>
        /// Each page produced by SPListSearch is passed to the sink item by item, with the list's
        /// URI as the parent.
        /// </summary>
        private void SearchInternal(SPList list, FarmItemUri listUri, SPQuery query, ListItemSinkDelegate listItemSink)
        {
            SPListSearch search = new SPListSearch(list, query);
            foreach (SPListItemCollection items in search)
            {
                foreach (SPListItem item in items)
                {
                    listItemSink(item, listUri);
                }
            }
        }

        /// <summary>
        /// Every version of the item is reported under a URI made of the item segment followed by
        /// the version segment; no name filtering happens here.
        /// </summary>
        private void ProcessDocumentLibraryItem(SPListItem item, FarmItemUri parentUri)
        {
            Microsoft.SharePoint.Administration.SPDocumentLibraryItem itemValue = new Microsoft.SharePoint.Administration.SPDocumentLibraryItem(item);
            var versionCollectionUri = FarmItemUriBuilder.CreateChildUri(parentUri, FarmItemUriBuilder.CreateUriValue(itemValue));
            foreach (SPListItemVersion version in itemValue.Value.Versions)
            {
                Microsoft.SharePoint.Administration.SPDocumentLibraryItemVersion versionValue = new Microsoft.SharePoint.Administration.SPDocumentLibraryItemVersion(version);
                FarmItemUri versionUri = FarmItemUriBuilder.CreateChildUri(versionCollectionUri, FarmItemUriBuilder.CreateUriValue(versionValue));
                Sink.Visit(versionValue, versionUri);
            }
        }

        /// <summary>
        /// Attachment names are matched only on items whose fields include Attachments. A folder
        /// item is then expanded: its direct children are read 1000 per page and each is processed
        /// under a URI with the folder's segment appended, which recurses through nested folders.
        /// </summary>
        private void ProcessListItem(SPListItem item, FarmItemUri parentUri)
        {
            if (item.Fields.ContainsField("Attachments"))
            {
                var itemUri = FarmItemUriBuilder.CreateChildUri(parentUri, FarmItemUriBuilder.CreateUriValue(item));
                foreach (string attachement in item.Attachments)
                {
                    if (AttachmentContainsSoughtParts(attachement))
                    {
                        var attachmentValue = new Microsoft.SharePoint.Administration.SPAttachement(attachement, item);
                        var attachmentUri = FarmItemUriBuilder.CreateChildUri(itemUri, FarmItemUriBuilder.CreateUriValue(attachmentValue));
                        Sink.Visit(attachmentValue, attachmentUri);
                    }
                }
            }

            if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
            {
                SPQuery query = new SPQuery();
                query.Folder = item.Folder;
                query.RowLimit = 1000;
                SPListItemCollection items = null;
                do
                {
                    items = item.ParentList.GetItems(query);
                    foreach (SPListItem childItem in items)
                    {
                        var childUri = FarmItemUriBuilder.CreateChildUri(parentUri, FarmItemUriBuilder.CreateUriValue(item));
                        ProcessListItem(childItem, childUri);
                    }

                    query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                }
                while (query.ListItemCollectionPosition != null);
            }
        }

        /// <summary>
        /// Every part must occur, ignoring case and the part's surrounding whitespace; an empty
        /// SoughtParts list therefore matches every attachment. Example: "Invoice_Q1.pdf" with
        /// parts "invoice" and " PDF" matches, but adding "draft" makes it fail at that part.
        /// </summary>
        private bool AttachmentContainsSoughtParts(string attachement)
        {
            foreach (string part in SoughtParts)
            {
                if (attachement.IndexOf(part.Trim(), StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pages hold 256 rows and attachment versions are included; a recursive query also has
        /// Scope='Recursive' appended to the existing view attributes.
        /// </summary>
        private SPQuery CreateQuery(string sought, bool isRecursive)
        {
            SPQuery query = new SPQuery();
            query.Query = sought;
            query.IncludeAttachmentVersion = true;
            query.RowLimit = 256;

            if (isRecursive)
            {
                query.ViewAttributes = query.ViewAttributes + "Scope='Recursive'";
            }

            return query;
        }
    }
}
