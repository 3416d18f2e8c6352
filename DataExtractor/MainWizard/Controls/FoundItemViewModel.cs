/*
 * Tree leaf for one search result, exposing its display name, path and formatted size, and
 * forwarding selection and check changes to the owning DataToExtractTree.
 */
namespace DataExtractor.MainWizard.Controls {
    using System.IO;
    using Zenbevel.Sharepoint.Client;
    using DataExtractor.Models;

    public class FoundItemViewModel : TreeViewItemViewModel {
        public FoundItemViewModel(DataToExtractTree control, SearchResult searchResult)
            : base(null, true) {
            TheControl = control;
            TheSearchResult = searchResult;
        }

        public string Name {
            get {
                string path = TheSearchResult.Item.ServerRelativeUrl;
                // For a folder the last URL segment is dropped first, so the name shown is the
                // parent segment; for example "/a/b/c" yields "b".
                if (TheSearchResult.Item.FarmObjectType == FarmObject.ObjectType.DocumentLibraryFolder) {
                    path = System.IO.Path.GetDirectoryName(path);
                }
                return System.IO.Path.GetFileName(path);
            }
        }

        public string Path {
            get { return TheSearchResult.Item.ServerRelativeUrl; }
        }

        public string Size {
            get { return TheSearchResult.Length.ToBytes(); }
        }

        public FarmObject FarmObject {
            get { return TheSearchResult.Item; }
        }

        protected override void UpdateSelectState() {
            TheControl.SetSelectedItem(IsSelected ? this : null);
        }

        protected override void UpdateCheckState() {
            // Evaluated only when the check state changes: an item checked while disabled is
            // removed rather than added, and later enabling it does not add it.
            if (IsChecked && IsEnabled) {
                TheControl.AddObjectToExtract(FarmObject, Name);
            } else {
                TheControl.RemoveObjectToExtract(FarmObject, Name);
            }
        }

        DataToExtractTree TheControl;
        SearchResult TheSearchResult;
    }
}
