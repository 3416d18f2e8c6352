/*
 * A WPF user control shows a lazily filled tree of farm objects and records which objects the user
 * has ticked for extraction. It keeps two selection lists, one for the classic tree rooted at
 * DataRootViewModel and one for a search view, and the presence of a search model decides which
 * list is read or written. The node view models call back into the control to connect to the farm,
 * add or remove selections, report the selected node and raise the control's events. Children are
 * fetched on a thread-pool thread and added to the tree on the dispatcher thread. SetController
 * and SetDataModel must run before nodes load, because loading, searching and error display go
 * through the stored controller and model.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Exceptions.Agent;
using Zenbevel.Exceptions.Console;
using DataExtractor.Models;
using DataExtractor.Properties;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for DataToExtractTree.xaml
    /// </summary>
    public partial class DataToExtractTree : UserControl
    {
        /// <summary>
        /// Selections made in the classic tree; this list is left untouched by mode switches, so
        /// earlier choices are still there after SwitchToClassicMode rebinds the tree.
        /// </summary>
        private List<ObjectToExtract> TheExtractList = new List<ObjectToExtract>(); 
        /// <summary>
        /// Selections made in search mode; SwitchToClassicMode clears this list when it discards
        /// the search model.
        /// </summary>
        private List<ObjectToExtract> TheSearchExtractList = new List<ObjectToExtract>();
        /// <summary>
        /// Used here only to show critical errors raised by node loading.
        /// </summary>
        private MainWizardController TheController;
        /// <summary>
        /// Supplies the farm connection, search results and the document tip that decides which
        /// nodes open on creation.
        /// </summary>
        private MainWizardModel TheModel;
        /// <summary>
        /// Root of the classic tree; it is created only by SetDataModel when the model has no farm
        /// yet.
        /// </summary>
        private DataRootViewModel TheViewModel;
        /// <summary>
        /// Non-null exactly while search mode is active; IsInSearchMode tests only this field.
        /// </summary>
        private DataToExtractSearchModel TheSearchModel;
        private string TheSelectedDocument;
        /// <summary>
        /// Node most recently reported as selected; the Space key toggles its check.
        /// </summary>
        private TreeViewItemViewModel SelectedItem;

        /// <summary>
        /// The events are invoked directly with no null check, so each one needs at least one
        /// subscriber before the code path that raises it runs, or the call throws
        /// NullReferenceException.
        /// </summary>
        public event EventHandler CheckItemChanged;
        public event EventHandler SearchItemCountChanged;
        public event EventHandler TreeIsEmpty;
        public event EventHandler ErrorDatabaseDoesntContainSharepointData;
        public event EventHandler ErrorDatabaseIncompatibilityException;
        public event EventHandler ProcessingStarted;
        public event EventHandler ProcessingEnded;

        public DataToExtractTree()
        {   
            InitializeComponent();
        }

        /// <summary>
        /// Has no effect in classic mode, where there is no search model to select from.
        /// </summary>
        public void SelectAllInSearch()
        {
            if (TheSearchModel != null)
            {
                TheSearchModel.SelectAll();
            }
        }

        public void SetController(MainWizardController controller)
        {
            TheController = controller;
        }

        #region Model

        /// <summary>
        /// When the model has no farm yet, a fresh root node is built, bound as DataContext and
        /// expanded. Otherwise the existing root is reused, which requires that an earlier call
        /// already created it; only its empty case is reported.
        /// </summary>
        public void SetDataModel(MainWizardModel model)
        {
            TheModel = model;
            if (TheModel.GetFarmWithDB() == null)
            {
                TheViewModel = new DataRootViewModel(this);
                DataContext = TheViewModel;
                TheViewModel.IsExpanded = true;
            }
            else
            {   
                // Empty tree?
                if (TheViewModel.Children.Count == 0)
                {
                    TreeIsEmptyInternal();
                }
            }
        }

        /// <summary>
        /// Rebinds the classic root and drops the search model together with its selections, so the
        /// next search starts with an empty list. The selected node is cleared so Space cannot
        /// toggle a node from the discarded view, and CheckItemChanged fires because
        /// ObjectToExtract now returns the classic list.
        /// </summary>
        public void SwitchToClassicMode()
        {            
            this.DataContext = TheViewModel;
            if (TheSearchModel != null)
            {
                TheSearchModel = null;
                TheSearchExtractList.Clear();
                SetSelectedItem(null);
            }
            CheckItemChanged(this, EventArgs.Empty);
        }

        public void SwitchToSearchMode(string text)
        {
            // Terms come from splitting on single spaces, so "alpha  beta" with two spaces gives
            // three terms: "alpha", "" and "beta". Each call builds a new search model.
            TheSearchModel = new DataToExtractSearchModel(this, text.Split(' ').ToList());
            this.DataContext = TheSearchModel;
            TheSearchModel.IsExpanded = true;
            // Clearing the selection keeps Space from toggling a node of the classic tree while
            // the search view is shown.
            SetSelectedItem(null);
            CheckItemChanged(this, EventArgs.Empty);
        }
        
        // Associated with DataSiteCollectionViewModel
        public Farm GetFarm(Action<string> callback)
        {
            // Called from LoadChildren on a thread-pool thread; the callback passes progress text,
            // which that caller forwards to the UI thread.
            return TheModel.ConnectToFarmWithDBEx(callback);
        }
       
        // Associated with DataSiteCollectionViewModel
        public List<SearchResult> Search(FarmObject farmObject, List<String> subject)
        {
            return TheModel.Search(farmObject, subject);
        }        
        #endregion

        #region Controller

        public string SelectedDocument
        {
            get
            {
                return TheSelectedDocument;
            }
        }

        /// <summary>
        /// Returns the live list of the current mode, not a copy, so callers see later additions
        /// and removals.
        /// </summary>
        public List<ObjectToExtract> ObjectToExtract
        {
            get
            {
                if (!IsInSearchMode())
                {
                    return TheExtractList;
                }
                else
                {
                    return TheSearchExtractList;
                }
            }
        }

        /// <summary>
        /// Appends without any duplicate check, to the list of the current mode, then raises
        /// CheckItemChanged.
        /// </summary>
        public void AddObjectToExtract(FarmObject farmObject, string parentName)
        {
            if (IsInSearchMode())
            {
                TheSearchExtractList.Add(new ObjectToExtract(farmObject, parentName));
            }
            else
            {
                TheExtractList.Add(new ObjectToExtract(farmObject, parentName));
            }
            CheckItemChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Matches entries by == on the FarmObject and removes at most one. Single throws
        /// InvalidOperationException if the same object was added twice. CheckItemChanged is raised
        /// even when nothing matched.
        /// </summary>
        public void RemoveObjectToExtract(FarmObject farmObject, string parentName)
        {
            if (IsInSearchMode())
            {
                IEnumerable<ObjectToExtract> matches = TheSearchExtractList.Where(s => s.TheFarmObject == farmObject);
                if (matches != null && matches.Any())
                {
                    TheSearchExtractList.Remove(matches.Single());
                }
            }
            else
            {
                IEnumerable<ObjectToExtract> matches = TheExtractList.Where(s => s.TheFarmObject == farmObject);
                if (matches != null && matches.Any())
                {
                    TheExtractList.Remove(matches.Single());
                }
            }
            CheckItemChanged(this, EventArgs.Empty);
        }

        public bool IsExtractionListEmpty()
        {
            if (!IsInSearchMode())
            {
                return TheExtractList.Count == 0;
            }
            else
            {
                return TheSearchExtractList.Count == 0;
            }
        }

        public bool WhetherToExpandItemNode(FarmObject farmObject)
        {
            // Returns false when the model has no document tip; otherwise the tip's URI decides,
            // through IsContainDatabaseUri, whether this node is opened as soon as it is created.
            return TheModel.DocumentToRecoverTip != null && TheModel.DocumentToRecoverTip.ObjectUri.IsContainDatabaseUri(farmObject.ObjectUri);
        }
  
        /// <summary>
        /// Passing null clears the selection, which makes the Space key do nothing.
        /// </summary>
        public void SetSelectedItem(TreeViewItemViewModel item)
        {
            SelectedItem = item;
        }

        // Associated with DataToExtractSearchModel
        public int GetSearchItemCount()
        {
            // Classic mode has no search model, so it reports zero results.
            if (TheSearchModel == null)
            {
                return 0;
            }
            else
            {
                return TheSearchModel.GetItemCount();
            }
        }

        // Associated with DataToExtractSearchModel
        public void SearchItemCountChangedInternal()
        {
            // Called by the search model so that its count change reaches subscribers of this
            // control.
            SearchItemCountChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Tree Events

        // Used when the farm has no elements to show in the tree
        public void TreeIsEmptyInternal()
        {
            TreeIsEmpty(this, EventArgs.Empty);
        }

        // Used by several viewmodels, for example see DataSiteCollectionViewModel
        public void ShowException(Exception e)
        {
            // Errors from node loading end here, on the dispatcher thread, and are shown through
            // the controller, which must already be set.
            TheController.DisplayCriticalError(e);
        }

        // Announces event which indicates that farm browser couldn't find CONTENT database.
        public void SetErrorDatabaseDoesntContainSharepointData()
        {
            ErrorDatabaseDoesntContainSharepointData(this, EventArgs.Empty);
        }

        // Announces event which indicates that incompatible version of sharepoint exception occured
        public void SetErrorIncompatibilityException(string message)
        {
            // Only the event is raised; the message text is not passed to subscribers.
            ErrorDatabaseIncompatibilityException(this, EventArgs.Empty);
        }

        public void ProcessingStartedInternal()
        {
            // Raised by LoadChildren before it queues work, and paired with
            // ProcessingEndedInternal.
            ProcessingStarted(this, EventArgs.Empty);
        }

        public void ProcessingEndedInternal()
        {
            // Raised at the end of the final dispatcher callback of LoadChildren, which runs after
            // both success and a caught error.
            ProcessingEnded(this, EventArgs.Empty);
        }
        #endregion

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Disabled nodes, such as those locked by a checked parent or by a selection in
                // another site collection, cannot be toggled from the keyboard.
                if (SelectedItem != null && SelectedItem.IsEnabled)
                {
                    SelectedItem.IsChecked = !SelectedItem.IsChecked;
                }
            }

            base.OnKeyUp(e);
        }

        private bool IsInSearchMode()
        {
            return TheSearchModel != null;
        }
    }

    /// <summary>
    /// Placeholder node shown while children load. Name falls back to a resource text whenever no
    /// text is set, so writing null restores the default wording; LoadChildren relies on this after
    /// its first progress message.
    /// </summary>
    public class LoadingIndicatorViewModel : TreeViewItemViewModel
    {   
        private string text = null;

        /// <summary>
        /// The control argument is not stored.
        /// </summary>
        public LoadingIndicatorViewModel(DataToExtractTree control)
        {

        }

        public string Name
        {
            get
            {
                if (text == null)
                {
                    return Properties.Resources.GetFarmCallbackEnumeratingChildrenText;
                }
                else
                {
                    return text;
                }
            }
            set
            {
                text = value;
                // Raises the change notification so the bound label updates while loading is still
                // running.
                OnPropertyChanged("Name");
            }
        }
    }

    /// <summary>
    /// Base node for every farm object type: it holds the owning control, the parent node and the
    /// farm object, which is null only for the root. It loads its own children in the background
    /// and keeps check and enabled states consistent with its parent and with the site-collection
    /// rule.
    /// </summary>
    public class DataSiteCollectionViewModel : TreeViewItemViewModel
    {
        private DataToExtractTree TheControl;
        private DataSiteCollectionViewModel TheParent;
        private FarmObject TheFarmObject;
        public DataSiteCollectionViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(null, true)
        { 
            TheControl = control;
            TheParent = parent;
            TheFarmObject = farmObject;

            // For an object that reports no children, ReloadChildren is called during
            // construction.
            if (TheFarmObject != null && !TheFarmObject.HasChildren)
            {
                ReloadChildren();
            }

            // A new node takes its state from the parent: under a checked parent it starts checked
            // and disabled.
            ParentChanged();
            if (farmObject != null && TheControl.WhetherToExpandItemNode(farmObject))
            {
                IsExpanded = true;
            }
        }

        public virtual string Name
        {
            get
            {
                // Subclasses override this only to change the resource prefix; the text after the
                // colon always comes from BaseName.
                return Properties.Resources.DataToExtractTreeModelSiteCollection + ": " + BaseName;
            }
        }

        public string BaseName
        {
            get
            {
                // The root has no farm object, so its base name is an empty string.
                if (TheFarmObject != null)
                {
                    return Tools.FormatFarmObjectName(TheFarmObject);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string BaseType
        {
            get
            {
                return TheFarmObject.FarmObjectType.ToString();
            }
        }

        protected FarmObject FarmObject
        {
            get
            {
                return TheFarmObject;
            }
        }

        protected DataSiteCollectionViewModel ParentViewModel
        {
            get
            {
                return TheParent;
            }
        }

        /// <summary>
        /// Lets a child read its parent's check state through a method rather than the inherited
        /// property.
        /// </summary>
        protected bool AreYouChecked()
        {
            return IsChecked;
        }

        /// <summary>
        /// A checked parent forces this node to checked and disabled, and an unchecked parent makes
        /// it enabled and unchecked. IsEnabled is set before IsChecked in each branch. A disabled
        /// parent then disables the node whatever its check state.
        /// </summary>
        protected void ParentChanged()
        {   
            if (TheParent != null)
            {   
                if (TheParent.AreYouChecked())
                {
                    IsEnabled = false;
                    IsChecked = true;
                }
                else
                {
                    IsEnabled = true;
                    IsChecked = false;
                }

                // if the parent is disabled, all the items under it
                // are disabled too
                if (!TheParent.IsEnabled)
                {
                    IsEnabled = false;
                }                

                // The node's own entry is dropped either way: under a checked parent the parent's
                // entry covers it, and under an unchecked one it is no longer ticked.
                TheControl.RemoveObjectToExtract(TheFarmObject, TheParent == null ? string.Empty : TheParent.BaseName);
            }
        }

        /// <summary>
        /// The typed placeholder is needed because LoadChildren casts the loading indicator to
        /// LoadingIndicatorViewModel in order to update its Name.
        /// </summary>
        protected override TreeViewItemViewModel MakeLoadingIndicatorItem()
        {
            return new LoadingIndicatorViewModel(TheControl);
        }

        protected override void UpdateCheckState()
        {   
            // Enables/Disable other child items in different sites if current item which is checked is
            // belongs to some site collection
            DataSiteCollectionViewModel siteCollectionViewModel = this;
            // Climbs parents until it reaches the node of type Site (a site collection). A node
            // with no Site ancestor, such as a web application, stops at the root and is itself
            // the one branch kept.
            while (siteCollectionViewModel.FarmObject != null && siteCollectionViewModel.FarmObject.FarmObjectType != FarmObject.ObjectType.Site)
            {
                siteCollectionViewModel = siteCollectionViewModel.ParentViewModel;
            }
            // Reaching a node with no farm object means the climb hit the root without finding a
            // Site.
            if (siteCollectionViewModel.FarmObject == null)
            {
                siteCollectionViewModel = this;
            }

            // Root with site collections
            DataSiteCollectionViewModel rootViewModel = siteCollectionViewModel;
            // The root is the only node without a parent, and DisableAllExceptOne starts its walk
            // from there.
            while (rootViewModel.ParentViewModel != null)
            {
                rootViewModel = rootViewModel.ParentViewModel;
            }

            // Only a check made directly by the user on an enabled node adds an entry. A node
            // checked through its parent is disabled, so if it gets here it takes the else branch
            // and adds nothing. For example, checking a list inside site collection A adds the
            // list, then every node whose URI differs from A's is unchecked and disabled.
            if (IsChecked && IsEnabled)
            {   
                TheControl.AddObjectToExtract(TheFarmObject, TheParent == null ? string.Empty : TheParent.BaseName);
                DisableAllExceptOne(rootViewModel, siteCollectionViewModel.FarmObject);
            }
            else
            {
                TheControl.RemoveObjectToExtract(TheFarmObject, TheParent == null ? string.Empty : TheParent.BaseName);
                // Once the last selection is gone, the same walk re-enables and unchecks every
                // branch, so any site collection can be chosen again.
                if (TheControl.IsExtractionListEmpty())
                {
                    // Last removed - activate all implicitly.
                    DisableAllExceptOne(rootViewModel, siteCollectionViewModel.FarmObject, false);
                }
            }

            // The typed foreach below casts each child to DataSiteCollectionViewModel, so it is
            // skipped while HasDummyChild reports that the real children are not there yet.
            if (HasDummyChild)
            {
                return;
            }

            foreach (DataSiteCollectionViewModel child in Children)
            {
                // Pushes this node's new state down to every loaded child, which disables and
                // checks them or frees them.
                child.ParentChanged();
            }
        }

        /// <summary>
        /// Walks the subtree depth first. Each child whose URI differs from the site collection's
        /// is unchecked, enabled or disabled according to the flag, and searched further. The
        /// matching child and its subtree are left as they are, so with disable true only the
        /// chosen site collection stays usable.
        /// </summary>
        private void DisableAllExceptOne(DataSiteCollectionViewModel viewModel, FarmObject siteCollection, bool disable = true)
        {
            // Unloaded subtrees have nothing to change; their nodes take their state from
            // ParentChanged when they are created later.
            if (viewModel.HasDummyChild)
            {
                return;
            }

            foreach (DataSiteCollectionViewModel child in viewModel.Children)
            {
                if (child.FarmObject.ObjectUri != siteCollection.ObjectUri)
                {
                    // If we want to disable all items except one then disable is true,
                    // if disable is false then we want to set all items to enabled state.
                    child.IsEnabled = !disable; 
                    child.IsChecked = false;
                    DisableAllExceptOne(child, siteCollection, disable);
                }
            }
        }

        protected override void UpdateSelectState()
        {
            // Deselecting reports null, so OnKeyUp acts only on a node that is currently selected.
            TheControl.SetSelectedItem(IsSelected ? this : null);
        }

        protected void SetProgress(string text)
        {
        }

        protected override void LoadChildren()
        {
            // The dispatcher is captured on the calling UI thread, because
            // Dispatcher.CurrentDispatcher on a pool thread would return a different dispatcher.
            // Every tree change below is marshalled back through it.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            LoadingIndicatorViewModel taskIndicator = GetLoadingIndicator() as LoadingIndicatorViewModel; 

            // Begin processing with loading
            TheControl.ProcessingStartedInternal();

            ThreadPool.QueueUserWorkItem(delegate
            {
                // Progress text is posted to the UI thread at background priority because the
                // indicator's Name is bound to the view.
                Action<string> loadingCallback = (text) => { dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { taskIndicator.Name = text; }); };
                
                {
                    FarmObjectCollection farmObjects = null;
                    bool farmBrowserRootElementsGotten = false;
                    try
                    {
                        // The browser is disposed by the using block as soon as the children have
                        // been fetched, before any view models are built.
                        using (FarmBrowser browser = TheControl.GetFarm(loadingCallback).GetBrowser())
                        {
                            // A null farm object marks the root: the farm root is fetched first,
                            // and the flag records that these are the top-level elements, so an
                            // empty result means the whole tree is empty.
                            if (TheFarmObject == null)
                            {
                                loadingCallback(Properties.Resources.GetFarmCallbackRetrievingFarmRootText);
                                FarmObject farmRootObject = browser.GetRoot();
                                // Null resets the indicator to its default enumerating text.
                                loadingCallback(null);
                                farmObjects = browser.GetChildren(farmRootObject);
                                farmBrowserRootElementsGotten = true;
                            }
                            else
                            {
                                loadingCallback(null);
                                farmObjects = browser.GetChildren(TheFarmObject);
                            }
                        }
                    }
                    catch (CheckDatabaseForSharepointContentException)
                    {
                        // Cannot find Sharepoint data in selected SQL instance
                        dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { TheControl.SetErrorDatabaseDoesntContainSharepointData(); });
                    }
                    catch (CannotAttachDatabaseAsUnattachedUpgradeException e)
                    {
                        // In each catch, farmObjects stays null, so the final callback adds no
                        // children but still ends the processing state.
                        dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { TheControl.SetErrorIncompatibilityException(e.Message); });
                    }
                    catch (Exception e)
                    {
                        // Any other failure collapses the node before showing the error through
                        // the controller.
                        dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { IsExpanded = false; TheControl.ShowException(e); });
                    }

                    // Always queued, after success or a caught error, so ProcessingEnded follows
                    // every ProcessingStarted. It runs on the UI thread because Children is bound
                    // to the tree.
                    dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate
                    {
                        if (farmBrowserRootElementsGotten)
                        {
                            // If farmObjects is null or empty then announces event which indicates that tree doesn't contain any elements.
                            if (farmObjects == null || farmObjects.Count == 0)
                            {
                                TheControl.TreeIsEmptyInternal();
                            }
                        }

                        if (farmObjects != null)
                        {
                            // Each object is wrapped in the view model matching its ObjectType;
                            // any type not listed gets CustomViewModel, which labels itself with
                            // the raw type name.
                            foreach (FarmObject farmObject in farmObjects)
                            {   
                                if (farmObject.FarmObjectType == FarmObject.ObjectType.WebService)
                                {
                                    Children.Add(new DataWebServiceViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.WebApplication)
                                {
                                    Children.Add(new DataWebApplicationViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.Site)
                                {
                                    Children.Add(new DataSiteCollectionViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.Web)
                                {
                                    Children.Add(new DataSiteViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.List)
                                {
                                    Children.Add(new DataListViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.ListItem)
                                {
                                    Children.Add(new DataListItemViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.ListItemAttachment)
                                {
                                    Children.Add(new DataListItemAttachmentViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.DocumentLibrary)
                                {
                                    Children.Add(new DataDocLibraryViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.DocumentLibraryItem)
                                {
                                    Children.Add(new DataDocLibraryItemViewModel(TheControl, this, farmObject));
                                }
                                else if (farmObject.FarmObjectType == FarmObject.ObjectType.DocumentLibraryItemVersion)
                                {
                                    Children.Add(new DataDocLibraryItemVersionViewModel(TheControl, this, farmObject));
                                }
                                else
                                {
                                    Children.Add(new CustomViewModel(TheControl, this, farmObject));
                                }
                            }
                        }
                        ReloadChildren();
                        // End processing with loading
                        TheControl.ProcessingEndedInternal();
                    });
                }
            });
        }
    }


    /// <summary>
    /// This and the following subclasses change only the resource prefix of Name; loading, checking
    /// and enabling all come from DataSiteCollectionViewModel, and LoadChildren picks the class
    /// from FarmObjectType.
    /// </summary>
    public class DataWebServiceViewModel : DataSiteCollectionViewModel
    {
        public DataWebServiceViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject) : base(control, parent, farmObject)
        {
          
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelWebService + ": " + BaseName;
            }
        }
    }

    public class DataWebApplicationViewModel : DataSiteCollectionViewModel
    {
        public DataWebApplicationViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelWebApplication + ": " + BaseName;
            }
        }
    }
    
    public class DataSiteViewModel : DataSiteCollectionViewModel
    {
        public DataSiteViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject) : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelSite + ": " + BaseName;
            }
        }
    }

    public class DataListViewModel : DataSiteCollectionViewModel
    {
        public DataListViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelList + ": " + BaseName;
            }
        }
    }

    public class DataListItemViewModel : DataSiteCollectionViewModel
    {
        public DataListItemViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelListItem + ": " + BaseName;
            }
        }
    }

    public class DataListItemAttachmentViewModel : DataSiteCollectionViewModel
    {
        public DataListItemAttachmentViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelAttachment + ": " + BaseName;
            }
        }
    }

    public class DataDocLibraryViewModel : DataSiteCollectionViewModel
    {
        public DataDocLibraryViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelDocumentLibrary + ": " + BaseName;
            }
        }
    }

    public class DataDocLibraryItemViewModel : DataSiteCollectionViewModel
    {
        public DataDocLibraryItemViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelItem + ": " + BaseName;
            }
        }
    }

    public class DataDocLibraryItemVersionViewModel : DataSiteCollectionViewModel
    {
        public DataDocLibraryItemVersionViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                return Properties.Resources.DataToExtractTreeModelVersion + ": " + BaseName;
            }
        }
    }

    /// <summary>
    /// Used for object types with no dedicated class.
    /// </summary>
    public class CustomViewModel : DataSiteCollectionViewModel
    {
        public CustomViewModel(DataToExtractTree control, DataSiteCollectionViewModel parent, FarmObject farmObject)
            : base(control, parent, farmObject)
        { 
        }

        public override string Name
        {
            get
            {
                // The label is the enum member name from ToString followed by ": " and BaseName.
                return BaseType + ": " + BaseName;
            }
        }
    }

    /// <summary>
    /// Root node with no parent and no farm object, so its LoadChildren fetches the farm root first
    /// and ParentChanged does nothing. Its Name is the site-collection prefix followed by an empty
    /// BaseName.
    /// </summary>
    public class DataRootViewModel : DataSiteCollectionViewModel
    {
        public DataRootViewModel(DataToExtractTree control) : base(control, null, null)
        {  
        }
    }
}
