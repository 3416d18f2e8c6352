/*
 * Presents a paged SPQuery over one SPList as a sequence of SPListItemCollection pages that a
 * foreach can walk. SPListSearch only stores the list and the query. Each GetEnumerator call
 * builds an SPListSearchEnumerator that writes its paging position into that same SPQuery object.
 */
using System.Collections;
using System.Collections.Generic;

using Microsoft.SharePoint;

namespace Zenbevel.Sharepoint
{
    internal class SPListSearchEnumerator : IEnumerator<SPListItemCollection>
    {
        private SPList List;
        private SPQuery Query;
        private SPListItemCollection CurrentResult;

        public SPListSearchEnumerator(SPList list, SPQuery query)
        {
            List = list;
            Query = query;
            // A new enumeration starts from the first page, not where an earlier one stopped.
            Query.ListItemCollectionPosition = null;
        }

        object IEnumerator.Current
        {
            get
            {
                return CurrentResult;
            }
        }

        public SPListItemCollection Current
        {
            get
            {
                return CurrentResult;
            }
        }

        /// <summary>
        /// The first call, and any call after a page that reported a next position, fetches a page
        /// and stores that page's position in the query for the following fetch. The result is
        /// false when the fetched page is empty or when the previous page was the last one.
        /// </summary>
        public bool MoveNext()
        {
            if (CurrentResult == null || CurrentResult.ListItemCollectionPosition != null)
            {
                CurrentResult = List.GetItems(Query);
                Query.ListItemCollectionPosition = CurrentResult.ListItemCollectionPosition;
                return CurrentResult.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// Clears both the current page and the query's position, so the next MoveNext starts again
        /// from the first page.
        /// </summary>
        public void Reset()
        {
            CurrentResult = null;
            Query.ListItemCollectionPosition = null;
        }

        public void Dispose()
        {
        }
    }

    public class SPListSearch : IEnumerable<SPListItemCollection>
    {
        private SPList List;
        private SPQuery Query;

        public SPListSearch(SPList list, SPQuery query)
        {
            List = list;
            Query = query;
        }

        public IEnumerator<SPListItemCollection> GetEnumerator()
        {
            // Each enumerator writes into the caller's SPQuery, so after enumeration its position
            // is left where the last fetch set it.
            return new SPListSearchEnumerator(List, Query);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<SPListItemCollection>)this).GetEnumerator();
        }
    }
}
