/*
 * Shows a lazily loaded tree of farm objects and reports which one the user picked. Five view
 * model classes form the levels: the root lists web services from the model's root objects, each
 * web service lists web applications, each web application lists site collections, and each site
 * collection lists sites, which are leaves. Each LoadChildren fetches on a pool thread through the
 * control, then posts the results to the UI thread's dispatcher, which fills Children.
 * SetDataModel builds and expands the root, so the controller should already be set in case that
 * first load fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenbevel.Sharepoint.Client;
using DataExtractor.Models;
using System.Threading;
using System.Windows.Threading;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for DocumentContainerTree.xaml
    /// </summary>
    public partial class DocumentContainerTree : UserControl
    {
        public DocumentContainerTree()
        {
            InitializeComponent();
        }

        public void SetController(MainWizardController controller)
        {
            TheController = controller;
        }

        /// <summary>
        /// Builds a fresh root view model and makes it the DataContext, so any items loaded under
        /// an earlier model are replaced.
        /// </summary>
        public void SetDataModel(MainWizardModel model)
        {
            // Assigned before the root is created because the root's background fetch calls
            // GetDocumentContainerRootFarmObjects, which reads TheModel.
            TheModel = model;
            TheViewModel = new DocRootViewModel(this);
            DataContext = TheViewModel;
            TheViewModel.IsExpanded = true;
        }

        /// <summary>
        /// Does nothing: loaded items and the current selection are kept as they are.
        /// </summary>
        public void Reset()
        {
        }

        public FarmObject SelectedFarmObject
        {
            get { return TheSelectedFarmObject; }
        }

        public FarmObjectCollection GetFarmObjectChildren(FarmObject farmObject)
        {
            // Every child lookup is made against the model's DefaultFarm. It is called from pool
            // threads inside LoadChildren, so this work runs off the UI thread.
            return TheModel.GetFarmObjectChildren(TheModel.DefaultFarm, farmObject);
        }

        public FarmObjectCollection GetDocumentContainerRootFarmObjects()
        {
            return TheModel.GetDocumentContainerRootFarmObjects();
        }

        /// <summary>
        /// Called from the view models' dispatcher callbacks, so the error reaches the controller
        /// on the UI thread.
        /// </summary>
        public void ShowException(Exception e)
        {
            TheController.DisplayCriticalError(e);
        }

        /// <summary>
        /// Only site and site collection items yield a FarmObject; clearing the selection or
        /// picking a web service or web application item sets it to null. SelectionChanged is
        /// raised in every case, so a handler can see a null SelectedFarmObject, e.g. right after
        /// the user clicks a web application item.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (TheTreeView.SelectedItem == null)
            {
                TheSelectedFarmObject = null;
            }
            else if (TheTreeView.SelectedItem is DocSiteViewModel)
            {
                TheSelectedFarmObject = (TheTreeView.SelectedItem as DocSiteViewModel).FarmObject;
            }
            else if (TheTreeView.SelectedItem is DocSiteCollectionViewModel)
            {
                TheSelectedFarmObject = (TheTreeView.SelectedItem as DocSiteCollectionViewModel).FarmObject;
            }
            else
            {
                TheSelectedFarmObject = null;
            }

            SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the selected item changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        private MainWizardController TheController = null;
        private MainWizardModel TheModel = null;
        private DocRootViewModel TheViewModel = null;
        /// <summary>
        /// Written only by the selection handler and read through SelectedFarmObject.
        /// </summary>
        private FarmObject TheSelectedFarmObject = null;
    }

    /// <summary>
    /// Leaf level: passes false to the base and does not override LoadChildren, so it never fetches
    /// anything.
    /// </summary>
    public class DocSiteViewModel : TreeViewItemViewModel
    {
        public DocSiteViewModel(FarmObject farmObject)
            : base(null, false)
        {
            TheFarmObject = farmObject;
        }

        public String Name
        {
            get
            {
                return Tools.FormatFarmObjectName(TheFarmObject);
            }
        }

        public FarmObject FarmObject
        {
            get { return TheFarmObject; }
        }

        private FarmObject TheFarmObject;
    }

    /// <summary>
    /// Site collection level: expanding it loads its sites as DocSiteViewModel leaves.
    /// </summary>
    public class DocSiteCollectionViewModel : TreeViewItemViewModel
    {
        public DocSiteCollectionViewModel(DocumentContainerTree control, FarmObject farmObject)
            : base(null, true)
        {
            TheControl = control;
            TheFarmObject = farmObject;
        }

        public String Name
        {
            get
            {
                return Tools.FormatFarmObjectName(TheFarmObject);
            }
        }

        public FarmObject FarmObject
        {
            get { return TheFarmObject; }
        }

        protected override void LoadChildren()
        {
            // Captured here, on the calling thread, because Dispatcher.CurrentDispatcher read
            // inside the pool delegate would return a dispatcher for that pool thread rather than
            // the UI one.
            Dispatcher UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                FarmObjectCollection farmObjects = null;

                try
                {
                    // The lookup runs on the pool thread so a slow farm call does not block the
                    // UI.
                    farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
                }
                catch (Exception e)
                {
                    // On failure the node is collapsed and the error goes to the controller, both
                    // on the UI thread.
                    UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                    {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    });
                }

                // Queued even after a failure; farmObjects is then null, so no children are added
                // and only ReloadChildren runs. Both callbacks use the same priority, so the error
                // callback runs first.
                UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                {
                    if (farmObjects != null)
                    {
                        // Children is changed only here, on the UI thread, never from the pool
                        // thread.
                        foreach (FarmObject farmObject in farmObjects)
                        {
                            Children.Add(new DocSiteViewModel(farmObject));
                        }
                    }

                    ReloadChildren();
                });
            });
        }

        private FarmObject TheFarmObject;
        private DocumentContainerTree TheControl;
    }

    /// <summary>
    /// Web application level: children are site collections, which can themselves be expanded.
    /// </summary>
    public class DocWebAppViewModel : TreeViewItemViewModel
    {
        public DocWebAppViewModel(DocumentContainerTree control, FarmObject farmObject)
            : base(null, true)
        {
            TheControl = control;
            TheFarmObject = farmObject;
        }

        public String Name
        {
            get
            {
                return Tools.FormatFarmObjectName(TheFarmObject);
            }
        }

        public FarmObject FarmObject
        {
            get { return TheFarmObject; }
        }

        protected override void LoadChildren()
        {
            // Same threading pattern as the site collection level; only the child type differs.
            Dispatcher UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                FarmObjectCollection farmObjects = null;

                try
                {
                    farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
                }
                catch (Exception e)
                {
                    UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                    {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    });
                }

                UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                {
                    if (farmObjects != null)
                    {
                        foreach (FarmObject farmObject in farmObjects)
                        {
                            // Each child gets the control so it can make its own lookup when
                            // expanded.
                            Children.Add(new DocSiteCollectionViewModel(TheControl, farmObject));
                        }
                    }

                    ReloadChildren();
                });
            });
        }

        private FarmObject TheFarmObject;
        private DocumentContainerTree TheControl;
    }

    /// <summary>
    /// Web service level: children are web applications.
    /// </summary>
    public class DocWebServiceViewModel : TreeViewItemViewModel
    {
        public DocWebServiceViewModel(DocumentContainerTree control, FarmObject farmObject)
            : base(null, true)
        {
            TheControl = control;
            TheFarmObject = farmObject;
        }

        public String Name
        {
            get
            {
                return Tools.FormatFarmObjectName(TheFarmObject);
            }
        }

        public FarmObject FarmObject
        {
            get { return TheFarmObject; }
        }

        protected override void LoadChildren()
        {
            Dispatcher UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                FarmObjectCollection farmObjects = null;

                try
                {
                    farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
                }
                catch (Exception e)
                {
                    UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                    {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    });
                }

                UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                {
                    if (farmObjects != null)
                    {
                        foreach (FarmObject farmObject in farmObjects)
                        {
                            // Passes the control down, since every expandable level fetches
                            // through it.
                            Children.Add(new DocWebAppViewModel(TheControl, farmObject));
                        }
                    }

                    ReloadChildren();
                });
            });
        }

        private FarmObject TheFarmObject;
        private DocumentContainerTree TheControl;
    }

    /// <summary>
    /// Top of the tree: takes its items from the model's root objects instead of a parent
    /// FarmObject.
    /// </summary>
    public class DocRootViewModel : TreeViewItemViewModel
    {
        public DocRootViewModel(DocumentContainerTree control)
            : base(null, true)
        {
            TheControl = control;
        }

        protected override void LoadChildren()
        {
            Dispatcher UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                FarmObjectCollection farmObjects = null;

                try
                {
                    // Unlike the other levels, this fetch has no parent object to pass.
                    farmObjects = TheControl.GetDocumentContainerRootFarmObjects();
                }
                catch (Exception e)
                {
                    UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                    {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    });
                }

                UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                {
                    if (farmObjects != null)
                    {
                        foreach (FarmObject farmObject in farmObjects)
                        {
                            Children.Add(new DocWebServiceViewModel(TheControl, farmObject));
                        }
                    }

                    ReloadChildren();
                });
            });
        }

        private DocumentContainerTree TheControl;
    }
}
