/*
 * Root node of a farm search: expanding it runs the search for the subject terms on a thread-pool
 * thread and fills its children with FoundItemViewModel results on the UI thread. The work is
 * bracketed by the tree control's processing-started and processing-ended notifications, and the
 * new item count is reported once results are in place.
 */
namespace DataExtractor.MainWizard.Controls {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Threading;
    using Zenbevel.CommandLine;
    using Zenbevel.Sharepoint.Client;
    using DataExtractor.Models;

    public class DataToExtractSearchModel : TreeViewItemViewModel {
        public DataToExtractSearchModel(DataToExtractTree control, List<string> subject)
            : base(null, true) {
            TheControl = control;
            TheSubject = subject;
        }

        public void SelectAll() {
            foreach (TreeViewItemViewModel item in Children) {
                item.IsChecked = true;
            }
        }

        public int GetItemCount() {
            // Zero while only the loading placeholder is present, so the placeholder is never
            // counted as a result.
            return HasDummyChild ? 0 : Children.Count;
        }

        /// <summary>
        /// Uses the control's own loading indicator in place of the base class's empty placeholder.
        /// </summary>
        protected override TreeViewItemViewModel MakeLoadingIndicatorItem() {
            return new LoadingIndicatorViewModel(TheControl);
        }

        protected override void LoadChildren() {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            TheControl.ProcessingStartedInternal();
            ThreadPool.QueueUserWorkItem((state) => {
                List<SearchResult> searchResults = null;
                try {
                    // The browser is disposed as soon as the search returns, before any results
                    // are posted.
                    using (FarmBrowser browser = TheControl.GetFarm(null).GetBrowser()) {
                        searchResults = TheControl.Search(browser.GetRoot(), TheSubject);
                    }
                } catch (Exception e) {
                    dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() => {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    }));
                }
                // Also runs after an exception, so the placeholder is removed and
                // ProcessingEndedInternal is reached even when the search failed.
                dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() => {
                    if (searchResults != null) {
                        foreach (SearchResult result in searchResults) {
                            Children.Add(new FoundItemViewModel(TheControl, result));
                        }
                    }
                    ReloadChildren();
                    TheControl.SearchItemCountChangedInternal();
                    TheControl.ProcessingEndedInternal();
                }));
            });
        }

        DataToExtractTree TheControl;
        List<string> TheSubject;
    }
}
