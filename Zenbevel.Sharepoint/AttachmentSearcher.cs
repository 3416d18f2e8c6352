/*
 * Walks a SharePoint farm from the farm object down to lists and document library folders. It
 * hands each attachment or document version found there to a caller-supplied sink as a FarmItem.
 * Each container Visit builds its children's URIs by appending the child's own value to its own
 * URI, so a URI's path mirrors the route taken to reach it. Lists and library folders are passed
 * to a CamlAttachmentSearcher created with this visitor as its sink. That searcher calls back into
 * the SPAttachement and SPDocumentLibraryItemVersion overloads, which build the FarmItem and
 * optionally attach a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using A = Microsoft.SharePoint.Administration;
using SP = Microsoft.SharePoint;


namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Visitor pattern implementation based serach engine.
    /// </summary>
    internal class AttachmentSearcher : SPFarmVisitor, IDisposable
    {
        /// <summary>
        /// Called once per matching attachment or document version, with the FarmItem describing
        /// it.
        /// </summary>
        private Action<FarmItem> Sink;
        private bool IncludeStreams;
        /// <summary>
        /// The initializer's list is replaced by the constructor argument, which is then passed
        /// unchanged to every CamlAttachmentSearcher this visitor creates.
        /// </summary>
        private List<string> Sought = new List<string>();

        public AttachmentSearcher(List<string> sought, Action<FarmItem> sink, bool includeStreams)
        {
            Sought = sought;
            Sink = sink;
            IncludeStreams = includeStreams;
        }

        #region Search Container instances

        /// <summary>
        /// Only web services among the farm's services are descended into; services of any other
        /// kind are skipped.
        /// </summary>
        public void Visit(SPFarm item, FarmItemUri uri)
        {
            foreach (SPService sp in item.Services)
            {
                var webService = sp as SPWebService;
                if (webService != null)
                {
                    Visit(webService, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(webService)));
                }
            }
        }

        public void Visit(SPWebService item, FarmItemUri uri)
        {
            foreach (SPWebApplication webApp in item.WebApplications)
            {
                Visit(webApp, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(webApp)));
            }
        }

        /// <summary>
        /// Each SPSite is disposed as soon as its subtree has been visited, so on this path only
        /// one site collection is open at a time.
        /// </summary>
        public void Visit(SPWebApplication item, FarmItemUri uri)
        {
            foreach (SPSite site in item.Sites)
            {
                using (site)
                    Visit(site, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(site)));
            }
        }

        /// <summary>
        /// Alternative entry point by content database; it walks the same site-collection subtree
        /// as the web-application path and disposes each site after use.
        /// </summary>
        public void Visit(SPContentDatabase item, FarmItemUri uri)
        {
            foreach (SPSite siteCollection in item.Sites)
            {
                using (siteCollection)
                    Visit(siteCollection, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(siteCollection)));
            }
        }

        /// <summary>
        /// AllWebs yields every web in the site collection, not only the top-level one, so the
        /// SPWeb overload never recurses into subwebs itself; each web is disposed once its lists
        /// are visited.
        /// </summary>
        public void Visit(SPSite item, FarmItemUri uri)
        {
            foreach (SPWeb web in item.AllWebs)
            {
                using (web)
                    Visit(web, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(web)));
            }
        }

        /// <summary>
        /// The cast decides which overload is bound at compile time: document libraries take the
        /// folder-walking route, every other list the attachment route.
        /// </summary>
        public void Visit(SPWeb item, FarmItemUri uri)
        {
            foreach (SPList list in item.Lists)
            {
                SPDocumentLibrary documentLibraryList = list as SPDocumentLibrary;
                if (documentLibraryList != null)
                {
                    Visit(documentLibraryList, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(documentLibraryList)));
                }
                else
                {
                    Visit(list, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(list)));
                }
            }
        }

        #endregion

        #region Embedded attachements container

        /// <summary>
        /// Matches found in the list come back through the SPAttachement overload, because this
        /// visitor is the new searcher's sink.
        /// </summary>
        public void Visit(SPList item, FarmItemUri uri)
        {
            CamlAttachmentSearcher attachmentSearcher = new CamlAttachmentSearcher(Sought, this);
            attachmentSearcher.Search(item, uri);
        }

        /// <summary>
        /// The searcher is handed the item's own URI and works out the parent URI itself before
        /// appending the item segment.
        /// </summary>
        public void Visit(SPListItem item, FarmItemUri uri)
        {
            CamlAttachmentSearcher attachmentSearcher = new CamlAttachmentSearcher(Sought, this);
            attachmentSearcher.Search(item, uri);
        }

        #endregion

        #region Searcheable (final) attachements

        /// <summary>
        /// Terminal step for list attachments: SPFarmItemFactory describes the item into the
        /// accumulator, and the accumulator's Item becomes the FarmItem passed to Sink.
        /// </summary>
        public void Visit(A::SPAttachement item, FarmItemUri uri)
        {
            ItemAccumulator accumulator = new ItemAccumulator();
            SPFarmItemFactory itemFactory = new SPFarmItemFactory(accumulator);
            itemFactory.Visit(item, uri);

            FarmItem farmItem = accumulator.Item;
            // The stream is opened here, before Sink runs, and the delegate returns that same
            // Stream object on every call.
            if (IncludeStreams)
            {
                Stream stream = OpenStream(item, uri);
                farmItem.OpenStream = () => stream;
            }

            Sink(farmItem);
        }

        #endregion

        #region Document library specialized container

        /// <summary>
        /// Starts the folder recursion at the library's root folder, under the library's own URI.
        /// </summary>
        public void Visit(SPDocumentLibrary item, FarmItemUri uri)
        {
            SearchInDocumentLibraryFolder(item, item.RootFolder, uri);
        }

        /// <summary>
        /// Searches one folder's documents, then descends into its subfolders; this method and
        /// SearchInDocumentLibrarySubFolders call each other once per level of nesting.
        /// </summary>
        private void SearchInDocumentLibraryFolder(SPDocumentLibrary documentLibraryList, SPFolder folder, FarmItemUri uri)
        {
            CamlAttachmentSearcher attachmentSearcher = new CamlAttachmentSearcher(Sought, this);
            attachmentSearcher.Search(documentLibraryList, folder, uri);

            SearchInDocumentLibrarySubFolders(documentLibraryList, folder, uri);
        }

        /// <summary>
        /// Reads the folder's direct items 1000 rows per page, feeding each page's position back
        /// into the query until none remains. Only folder items are acted on, each under a child
        /// URI built from a SPDocumentLibraryFolder wrapper.
        /// </summary>
        private void SearchInDocumentLibrarySubFolders(SPDocumentLibrary documentLibraryList, SPFolder folder, FarmItemUri uri)
        {
            SPQuery query = new SPQuery();
            query.RowLimit = 1000;
            query.Folder = folder;
            do
            {
                SPListItemCollection items = documentLibraryList.GetItems(query);
                foreach (SPListItem item in items)
                {
                    if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        FarmItemUri folderUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(new Microsoft.SharePoint.Administration.SPDocumentLibraryFolder(item)));
                        SearchInDocumentLibraryFolder(documentLibraryList, item.Folder, folderUri);
                    }
                }

                query.ListItemCollectionPosition = items.ListItemCollectionPosition;
            }
            while (query.ListItemCollectionPosition != null);
        }

        /// <summary>
        /// Handles a folder reached directly rather than through its library: the parent list is
        /// cast to SPDocumentLibrary and the same search-then-descend sequence runs.
        /// </summary>
        public void Visit(Microsoft.SharePoint.Administration.SPDocumentLibraryFolder item, FarmItemUri uri)
        {
            SPDocumentLibrary library = item.Value.ParentList as SPDocumentLibrary;
            CamlAttachmentSearcher attachmentSearcher = new CamlAttachmentSearcher(Sought, this);
            attachmentSearcher.Search(library, item.Value.Folder, uri);

            SearchInDocumentLibrarySubFolders(library, item.Value.Folder, uri);
        }

        public void Visit(Microsoft.SharePoint.Administration.SPDocumentLibraryItem item, FarmItemUri uri)
        {
            CamlAttachmentSearcher attachmentSearcher = new CamlAttachmentSearcher(Sought, this);
            attachmentSearcher.Search(item, uri);
        }

        /// <summary>
        /// Terminal step for document versions, built the same way as for attachments.
        /// </summary>
        public void Visit(Microsoft.SharePoint.Administration.SPDocumentLibraryItemVersion item, FarmItemUri uri)
        {
            ItemAccumulator accumulator = new ItemAccumulator();
            SPFarmItemFactory itemFactory = new SPFarmItemFactory(accumulator);
            itemFactory.Visit(item, uri);

            FarmItem farmItem = accumulator.Item;
            if (IncludeStreams)
            {
                Stream stream = OpenStream(item, uri);
                farmItem.OpenStream = () => stream;
            }

            Sink(farmItem);
        }

        #endregion

        #region Streams

        public void Dispose()
        {
        }

        /// <summary>
        /// SPFileStreamProvider stores the opened stream in the accumulator, and whatever
        /// FileStream holds after Visit returns is the result.
        /// </summary>
        private static Stream OpenStream(Microsoft.SharePoint.Administration.SPAttachement item, FarmItemUri uri)
        {
            FileItemStreamAccumulator streamAccumulator = new FileItemStreamAccumulator();
            SPFileStreamProvider streamProvider = new SPFileStreamProvider(streamAccumulator);
            streamProvider.Visit(item, uri);

            return streamAccumulator.FileStream;
        }

        /// <summary>
        /// Same accumulator pattern as the attachment overload, applied to a document version.
        /// </summary>
        private static Stream OpenStream(Microsoft.SharePoint.Administration.SPDocumentLibraryItemVersion item, FarmItemUri uri)
        {
            FileItemStreamAccumulator streamAccumulator = new FileItemStreamAccumulator();
            SPFileStreamProvider streamProvider = new SPFileStreamProvider(streamAccumulator);
            streamProvider.Visit(item, uri);

            return streamAccumulator.FileStream;
        }

        #endregion
    }
}
