namespace Zenbevel.Sharepoint.Deployment
{
    using System.Collections.Generic;

    /// <summary>
    /// Keeps export items in insertion order; duplicates are allowed and nothing is filtered on
    /// add.
    /// </summary>
    public class FarmExportItemCollection : IEnumerable<ExportItem>
    {
        List<ExportItem> Collection = new List<ExportItem>();

        public void Add(ExportItem farmItem)
        {
            Collection.Add(farmItem);            
        }

        #region IEnumerable<ExportItem> Members

        IEnumerator<ExportItem> IEnumerable<ExportItem>.GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator is the public one, so a plain foreach over this class yields
        /// object unless the variable is typed.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return Collection.GetEnumerator();
        }

        #endregion
        
		public int Count {
			get { return Collection.Count; }
		}
    }
}
