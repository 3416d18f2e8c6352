/*
 * Shows a lazily loaded tree of backups for the wizard's original farm object. SetDataModel
 * expands the root view model at once, and that queues a thread-pool job. The job calls back into
 * the control to resolve server and instance names and query the model, then posts the results to
 * the UI dispatcher as child items. Selecting a backup item updates SelectedBackup and raises
 * SelectionChanged. A failed or empty load raises ListIsEmpty. SetController should come before
 * SetDataModel, because the load started there uses the controller.
 */
namespace DataExtractor.MainWizard.Controls {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Zenbevel.CommandLine;
    using Zenbevel.MsSql;
    using DataExtractor.Models;

    /// <summary>
    /// Interaction logic for BackupList.xaml
    /// </summary>
    public partial class BackupList : UserControl {
        public event EventHandler SelectionChanged;
        public event EventHandler ListIsEmpty;


        public BackupList() {
            InitializeComponent();
        }

        #region Interface

        public void SetController(MainWizardController controller) {
            TheController = controller;
        }

        /// <summary>
        /// Setting IsExpanded last triggers the root's LoadChildren immediately, so the model must
        /// already be assigned when it runs.
        /// </summary>
        public void SetDataModel(MainWizardModel model) {
            TheModel = model;
            TheViewModel = new BackupRootViewModel(this);
            DataContext = TheViewModel;
            TheViewModel.IsExpanded = true;
        }

        public void Reset() {
        }
        #endregion

        public CatalogNodeBackup SelectedBackup {
            get { return TheSelectedBackup; }
        }

        /// <summary>
        /// Called on a worker thread by BackupRootViewModel.LoadChildren. Resolves the origin's
        /// server and instance names through Tools with the vault's network credentials, then asks
        /// the model for backups from that origin. Exceptions propagate to the caller, which
        /// reports them.
        /// </summary>
        public List<CatalogNodeBackup> GetBackupsByOrigin() {
            NetworkCredential credentials = TheModel.CredentialStorage.GetNetworkCredentials(TheModel.VaultPath);
            Dispatcher dispatcher = this.Dispatcher;
            InstanceInfo info = new InstanceInfo();
            info.Server = TheModel.OriginalFarmObjectInfo.Server;
            info.Name = TheModel.OriginalFarmObjectInfo.Instance;

            string serverName = Tools.GetServerName(
                                         dispatcher, TheController, info,
                                         TheModel.CredentialStorage, TheModel.AgentSqlCredentials);
            string instanceName = Tools.GetInstanceName(
                                                dispatcher, TheController, info,
                                                TheModel.CredentialStorage, TheModel.AgentSqlCredentials);
            return TheModel.GetBackupsByOrigin(serverName, instanceName, credentials);
        }

        public void ErrorLoadingData() {
            // Raised both for a failed load and for one that returned no backups.
            ListIsEmpty(this, EventArgs.Empty);
        }

        public void ShowException(Exception e) {
            TheController.DisplayCriticalError(e);
        }

        /// <summary>
        /// Selecting the root or any other non-backup node keeps the previous backup; only a null
        /// selection clears it. SelectionChanged is raised in every case.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (TheTreeView.SelectedItem == null) {
                TheSelectedBackup = null;
            } else if (TheTreeView.SelectedItem is BackupItemViewModel) {
                TheSelectedBackup = ((BackupItemViewModel)TheTreeView.SelectedItem).Backup;
            }
            SelectionChanged(this, EventArgs.Empty);
        }

        private MainWizardController TheController;
        private MainWizardModel TheModel;
        BackupRootViewModel TheViewModel;
        CatalogNodeBackup TheSelectedBackup;
    }

    /// <summary>
    /// Leaf node wrapping one backup, displayed by its date-time text in the current culture.
    /// </summary>
    public class BackupItemViewModel : TreeViewItemViewModel {
        public BackupItemViewModel(CatalogNodeBackup backup)
            : base(null, true) {
                TheBackup = backup;
        }

        public string Name {
            get { return TheBackup.CurrentCultureDateTime; }
        }

        public CatalogNodeBackup Backup {
            get { return TheBackup; }
        }

        CatalogNodeBackup TheBackup;
    }

    public class BackupRootViewModel : TreeViewItemViewModel {
        public BackupRootViewModel(BackupList control)
            : base(null, true) {
            TheControl = control;
        }

        protected override void LoadChildren() {
            // Captured on the calling UI thread so the worker can marshal results back to it.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            System.Threading.ThreadPool.QueueUserWorkItem((state) => {
                List<CatalogNodeBackup> backups = null;
                try {
                    backups = TheControl.GetBackupsByOrigin();
                } catch (Exception e) {
                    dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)(() => {
                        IsExpanded = false;
                        TheControl.ShowException(e);
                    }));
                }
                // Also runs after a failure, with backups still null: both posts share Background
                // priority, so the error is shown first, then the placeholder is removed and
                // ListIsEmpty raised.
                dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Threading.ThreadStart)(() => {
                    if (backups != null) {
                        foreach(CatalogNodeBackup backup in backups) {
                            Children.Add(new BackupItemViewModel(backup));
                        }
                    }
                    ReloadChildren();
                    if ((backups == null) || (backups.Count == 0)) {
                        TheControl.ErrorLoadingData();
                    }
                }));
            });
        }

        BackupList TheControl;
    }
}
