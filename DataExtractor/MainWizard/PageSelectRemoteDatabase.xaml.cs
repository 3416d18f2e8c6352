using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.MainWizard.Controls;
using DataExtractor.Dialogs;
using Zenbevel.MsSql;
using DataExtractor.Properties;
using System.Net.Sockets;
using DataExtractor.Models;


namespace DataExtractor.MainWizard
{
    public partial class PageSelectRemoteDatabase : UserControl, MainWizardPage
    {
        /// <summary>
        /// Page for choosing a database on a remote server. The address is typed in, then its
        /// databases are listed.
        /// </summary>
        private MainWizardController TheController;
        private MainWizardModel TheModel;

        /// <summary>
        /// Address as of the last List Databases click. Typing alone does not reach the model. It
        /// stays empty until the first click.
        /// </summary>
        private String TheCachedInstanceAddress = String.Empty;



        public
        PageSelectRemoteDatabase()
        {
            InitializeComponent();
            TheRemoteDatabaseTree.SelectionChanged += new EventHandler(DatabaseSelectionChanged);
        }



        public
        void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
            TheRemoteDatabaseTree.SetController(TheController);
        }



        public
        string NavItemName()
        {
            return "NavDatabase";
        }



        public
        string HelpTopicName()
        {
            return "24533";
        }



        public
        void PageActivated(bool goForward)
        {
            Update();
        }



        public
        void PageDeactivated()
        {
        }



        public
        bool PageCanBeDeactivated()
        {
            // Same credential loop as the local database page: stored credentials first, then the
            // dialog until the db_owner check passes or the user cancels.
            Credentials credentials = TheModel.CredentialStorage.GetCredentials(TheModel.SelectedRemoteInstanceInfo.Name);

            while (true)
            {
                if (credentials != null)
                {
                    try
                    {
                        TheModel.CheckUserRoleMemberForDatabase(TheModel.SelectedRemoteInstanceInfo, TheModel.SelectedRemoteDatabaseInfo, credentials, "db_owner");
                        TheModel.CredentialStorage.SetCredentials(TheModel.SelectedRemoteInstanceInfo.Name, credentials);
                        return true;
                    }
                    catch (Exception exception)
                    {
                        TheController.DisplayCriticalError(exception);
                    }
                }

                CredentialsWindow credentialsWindow = new CredentialsWindow(TheModel.SelectedRemoteInstanceInfo.Name, credentials);
                credentialsWindow.DisableWindowsAuthenticationUserChanging(TheModel.AgentSqlCredentials);
                if (credentialsWindow.ShowDialog() != true)
                {
                    return false;
                }
                credentials = credentialsWindow.GetCredentials();
            }
        }



        private
        Boolean IsProperServerAddress(String address)
        {
            // Both parts of the address must be non-empty. The first part must not be a local
            // alias, so an address like ".\X" or "(LOCAL)\X" is refused and the page only targets
            // other machines.
            Tuple<String, String> serverAndInstance = Tools.ParseUserPathIntoDomainAndUserName(address);
            return !String.IsNullOrEmpty(serverAndInstance.Item1)     &&
                   !String.IsNullOrEmpty(serverAndInstance.Item2)     &&
                   !String.Equals(serverAndInstance.Item1, "localhost", StringComparison.InvariantCultureIgnoreCase) &&
                   !String.Equals(serverAndInstance.Item1, "local", StringComparison.InvariantCultureIgnoreCase)     &&
                   !String.Equals(serverAndInstance.Item1, "(local)", StringComparison.InvariantCultureIgnoreCase)   &&
                   !String.Equals(serverAndInstance.Item1, ".", StringComparison.InvariantCultureIgnoreCase);
        }



        private
        void Update()
        {
            TheModel.SetPageSelectedRemoteDatabaseData(TheCachedInstanceAddress, TheRemoteDatabaseTree.SelectedDatabase);
            TheController.CanGoNext = (TheRemoteDatabaseTree.SelectedDatabase != null);
            // List Databases is enabled only for an address that passes the checks above.
            TheListDatabasesButton.IsEnabled = IsProperServerAddress(TheInstanceAddressTextBox.Text);
        }




        private
        void TheListDatabasesButton_Click(object sender, RoutedEventArgs e)
        {
            // Order matters. The address is cached, Update stores it in the model, and only then
            // does the tree read the model.
            TheCachedInstanceAddress = TheInstanceAddressTextBox.Text;
            Update();
            TheRemoteDatabaseTree.SetDataModel(TheModel);
        }



        private
        void DatabaseSelectionChanged(object sender, EventArgs e)
        {
            Update();
        }



        private
        void TheInstanceAddressTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // While the address box has focus, Enter runs List Databases instead of Next.
            // LostFocus gives Next back the default.
            TheListDatabasesButton.IsDefault = true;
            // Focus can change before SetController has run.
            if (TheController != null)
            {
                TheController.SetNextDefault(false);
            }
        }



        private
        void TheInstanceAddressTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TheListDatabasesButton.IsDefault = false;
            if (TheController != null)
            {
                TheController.SetNextDefault(true);
            }
        }



        private
        void TheInstanceAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }



        private
        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
