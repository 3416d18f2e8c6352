/*
 * Wraps a list of export items and exposes only Add, enumeration and Count. Items keep their
 * insertion order, and duplicates and nulls are stored as given.
 */
namespace Zenbevel.Sharepoint.Deployment
{
    using System.Collections.Generic;

    public class FarmExportItemCollection : IEnumerable<ExportItem>
    {
        List<ExportItem> Collection = new List<ExportItem>();

        public void Add(ExportItem farmItem)
        {
            Collection.Add(farmItem);            
        }

        #region IEnumerable<ExportItem> Members

        /// <summary>
        /// Returns the list's own enumerator, so calling Add while enumerating makes the next
        /// MoveNext throw InvalidOperationException.
        /// </summary>
        public IEnumerator<ExportItem> GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion
        
		public int Count {
			get { return Collection.Count; }
		}
    }
}
