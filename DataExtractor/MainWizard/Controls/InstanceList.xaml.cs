/*
 * Lists the instances that Tools.GetOnlineInstances reports, flat under one root, and records the
 * one the user picks. The root view model fetches on a pool thread and adds an
 * InstanceItemViewModel per result on the UI thread; a failed fetch collapses the root and sends
 * the error to the controller. SetDataModel builds and expands the root but keeps nothing from the
 * model. Selecting an instance item stores its InstanceInfo and raises SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using Zenbevel.MsSql;
using DataExtractor.Models;
using DataExtractor.Dialogs;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for InstanceList.xaml
    /// </summary>
    public partial class InstanceList : UserControl
    {
        public InstanceList()
        {
            InitializeComponent();
        }

        public void SetController(MainWizardController controller)
        {
            TheController = controller;
        }

        /// <summary>
        /// The model argument is not read; instance data comes from Tools, not from
        /// MainWizardModel.
        /// </summary>
        public void SetDataModel(MainWizardModel model)
        {
            TheViewModel = new InstanceRootViewModel(this);
            DataContext = TheViewModel;
            TheViewModel.IsExpanded = true;
        }

        public void Reset()
        {
        }

        public InstanceInfo SelectedInstance
        {
            get { return TheSelectedInstance; }
        }

        public void ShowException(Exception e)
        {
            TheController.DisplayCriticalError(e);
        }

        /// <summary>
        /// Clearing the selection resets SelectedInstance to null, and choosing an instance item
        /// stores its InstanceInfo; SelectionChanged is raised after either.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (TheTreeView.SelectedItem == null)
            {
                TheSelectedInstance = null;
            }
            else if (TheTreeView.SelectedItem is InstanceItemViewModel)
            {
                TheSelectedInstance = (TheTreeView.SelectedItem as InstanceItemViewModel).InstanceInfo;
            }

            SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the selected item changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        private MainWizardController TheController = null;
        private InstanceRootViewModel TheViewModel = null;
        private InstanceInfo TheSelectedInstance = null;
    }

    /// <summary>
    /// Leaf item: passes false to the base and has no LoadChildren override.
    /// </summary>
    public class InstanceItemViewModel : TreeViewItemViewModel
    {
        public InstanceItemViewModel(InstanceInfo instanceInfo)
            : base(null, false)
        {
            TheInstanceInfo = instanceInfo;
        }

        public String Name
        {
            get
            {
                // Joins server and instance name with a backslash, e.g. Server "DB01" and Name
                // "SQLEXPRESS" give "DB01\SQLEXPRESS".
                return TheInstanceInfo.Server + "\\" + TheInstanceInfo.Name;
            }
        }

        public InstanceInfo InstanceInfo
        {
            get { return TheInstanceInfo; }
        }

        private InstanceInfo TheInstanceInfo;
    }

    public class InstanceRootViewModel : TreeViewItemViewModel
    {
        public InstanceRootViewModel(InstanceList control)
            : base(null, true)
        {
            TheControl = control;
        }

        protected override void LoadChildren()
        {
            // Taken on the calling thread so the pool delegate can post back to the UI thread.
            Dispatcher UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                InstanceInfoCollection instances = null;

                try
                {
                    // The instance lookup runs on the pool thread so the UI stays responsive while
                    // it searches.
                    instances = Tools.GetOnlineInstances();
                }
                catch (Exception e)
                {
                    // A failed lookup collapses the root and reports through the control on the UI
                    // thread; the callback below still runs, with instances null.
                    UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                    {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    });
                }

                // Runs on the UI thread, where Children may be changed; with a null result nothing
                // is added.
                UIDispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate()
                {
                    if (instances != null)
                    {
                        foreach (InstanceInfo instanceInfo in instances)
                        {
                            Children.Add(new InstanceItemViewModel(instanceInfo));
                        }

                        ReloadChildren();
                    }

                    ReloadChildren();
                });
            });
        }

        private InstanceList TheControl;
    }
}
