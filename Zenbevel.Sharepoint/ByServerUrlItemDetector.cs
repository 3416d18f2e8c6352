using System;

using Zenbevel.Sharepoint;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Visits the whole structure and looks for the url.
    /// </summary>
    /// <remarks>
    /// We need it because Sharepoint has "virtual" folders that were preloaded and Contains() 
    /// returns false for them.
    /// </remarks>
    internal class ByServerUrlItemDetector: SPFarmVisitor, IDisposable
    {
        /// <summary>
        /// Shows whether item with specified URI is detected.
        /// </summary>
        public bool IsDetected = false;

        /// <summary>
        /// String value of the item Server relative URI.
        /// </summary>
        private string ServerRelativeUrl= string.Empty;
        
        /// <summary>
        /// Constructor of the item detector.
        /// </summary>
        /// <param name="serverRelativeUrl">String value of the item Server relative URI.</param>
        public ByServerUrlItemDetector(string serverRelativeUrl)
        {
            // The URL is compared by the web's GetList and GetObject calls, so it is expected in
            // server relative form.
            ServerRelativeUrl= serverRelativeUrl;
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPFarm item, FarmItemUri uri)
        {
            // Only sites and webs can be searched by server relative URL; every other level of the
            // hierarchy rejects the request with this exception.
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPWebService item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPWebApplication item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPContentDatabase item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Starts visiting adding child nodes with root web item.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPSite item, FarmItemUri uri)
        {
            // A site is not checked itself; the search moves to its root web, whose URI is the
            // site URI with the root web's server relative URL appended.
            Visit(item.RootWeb, FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(item.RootWeb)));
        }

        /// <summary>
        /// Checks item by its URI and its lists. 
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPWeb item, FarmItemUri uri)
        {
            // Any exception from GetList or GetObject is swallowed, so a URL that does not belong
            // to this web simply leaves IsDetected unchanged rather than failing the visit.
            try
            {
                // A list is tried first because its root folder URL identifies the whole list; the
                // early return skips the second lookup once the list is found. GetList throws for a
                // URL that is no list, which must not skip the second lookup.
                SPList list = null;
                try
                {
                    list = item.GetList(ServerRelativeUrl);
                }
                catch
                {
                }
                if (list != null)
                {
                    IsDetected = true;
                    return;
                }

                // GetObject also covers files and folders that are not lists, including preloaded
                // folders for which a containment check reports false.
                var itemObj = item.GetObject(ServerRelativeUrl);
                if (itemObj != null)
                {
                    // IsDetected is only ever set to true here, so one instance keeps a positive
                    // result across several visited webs.
                    IsDetected = true;
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPList item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPListItem item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPAttachement item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPDocumentLibrary item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPDocumentLibraryFolder item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPDocumentLibraryItem item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Raises not supported exeption.
        /// </summary>
        /// <param name="item">Processing item.</param>
        /// <param name="uri">URI of the processing item.</param>
        public void Visit(SPDocumentLibraryItemVersion item, FarmItemUri uri)
        {
            throw new ApplicationException("Resolve item by server relative Url failed. The site or web was not specified.");
        }

        /// <summary>
        /// Disposes all allocated recources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
