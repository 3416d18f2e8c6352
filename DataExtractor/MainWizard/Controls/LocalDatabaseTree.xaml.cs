/*
 * Holds the selected database and its instance for a tree of local databases, and exposes the
 * model's credential storage, agent SQL credentials and the controller through getters.
 * SetDataModel stores the model, makes a LocalDatabaseRootViewModel the DataContext and expands it
 * at once. Selection handling reports only database items: picking one stores its DatabaseInfo and
 * InstanceInfo together and raises SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataExtractor.Models;
using Zenbevel.MsSql;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for LocalDatabaseTree.xaml
    /// </summary>
    public partial class LocalDatabaseTree : UserControl
    {
        public LocalDatabaseTree()
        {
            InitializeComponent();
        }

        public void SetController(MainWizardController controller)
        {
            TheController = controller;
        }

        public void SetDataModel(MainWizardModel model)
        {
            // Stored before the root view model is created, so the model-backed getters already
            // work when the root is built.
            TheModel = model;
            TheViewModel = new LocalDatabaseRootViewModel(this);
            DataContext = TheViewModel;
            TheViewModel.IsExpanded = true;
        }

        public void Reset()
        {
        }

        public DatabaseInfo SelectedDatabase
        {
            get { return TheSelectedDatabase; }
        }

        public InstanceInfo SelectedInstance
        {
            get { return TheSelectedInstance; }
        }

        /// <summary>
        /// Reads TheModel, so it fails with a null model until SetDataModel has run;
        /// GetAgentSqlCredentials below has the same precondition.
        /// </summary>
        public CredentialStorage GetCredentialStorage()
        {
            return TheModel.CredentialStorage;
        }

        public Credentials GetAgentSqlCredentials()
        {
            return TheModel.AgentSqlCredentials;
        }

        public void ShowException(Exception e)
        {
            TheController.DisplayCriticalError(e);
        }

        public MainWizardController GetController()
        {
            return TheController;
        }

        /// <summary>
        /// The database is cleared first, so a selection that is not a database item leaves
        /// SelectedDatabase null and raises no event.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TheSelectedDatabase = null;

            if (TheTreeView.SelectedItem != null && TheTreeView.SelectedItem is LocalDatabaseViewModel)
            {
                TheSelectedDatabase = (TheTreeView.SelectedItem as LocalDatabaseViewModel).DatabaseInfo;
                // Instance and database are taken from the same item, so the pair always belongs
                // together.
                TheSelectedInstance = (TheTreeView.SelectedItem as LocalDatabaseViewModel).InstanceInfo;
                SelectionChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when a database is selected.
        /// </summary>
        public event EventHandler SelectionChanged;

        private MainWizardController TheController = null;
        private MainWizardModel TheModel = null;
        private LocalDatabaseRootViewModel TheViewModel = null;
        private DatabaseInfo TheSelectedDatabase = null;
        private InstanceInfo TheSelectedInstance = null;
    }

    public class LocalDatabaseViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// Each database item carries the instance it belongs to, so the selection handler can
        /// report both from one item.
        /// </summary>
        public LocalDatabaseViewModel(DatabaseInfo databaseInfo, InstanceInfo instanceInfo)
            : base(null, false)
        {
            TheDatabaseInfo = databaseInfo;
            TheInstanceInfo = instanceInfo;
        }

        public String Name
        {
            get
            {
                return TheDatabaseInfo.Name;
            }
        }

        public DatabaseInfo DatabaseInfo
        {
            get { return TheDatabaseInfo; }
        }

        public InstanceInfo InstanceInfo
        {
            get { return TheInstanceInfo; }
        }

        private DatabaseInfo TheDatabaseInfo;
        private InstanceInfo TheInstanceInfo;
    }
}
