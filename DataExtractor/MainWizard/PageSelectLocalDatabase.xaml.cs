using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.MainWizard.Controls;
using DataExtractor.Dialogs;
using Zenbevel.MsSql;
using DataExtractor.Models;


namespace DataExtractor.MainWizard
{
    public partial class PageSelectLocalDatabase : UserControl, MainWizardPage
    {
        /// <summary>
        /// Page for choosing a database on a local instance. The user must be in its db_owner role.
        /// </summary>
        private MainWizardController TheController;
        private MainWizardModel TheModel;

        /// <summary>
        /// The tree is loaded only on the first activation.
        /// </summary>
        private bool NeedToRefreshFlag = true;



        public
        PageSelectLocalDatabase()
        {
            InitializeComponent();
            TheLocalDatabaseTree.SelectionChanged += new EventHandler(DatabaseSelectionChanged);
        }



        public
        void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
            TheLocalDatabaseTree.SetController(TheController);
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
            if (NeedToRefreshFlag)
            {
                NeedToRefreshFlag = false;
                TheLocalDatabaseTree.SetDataModel(TheModel);
            }
            Update();
        }



        public
        void PageDeactivated()
        {
        }



        public
        bool PageCanBeDeactivated()
        {
            // Stored credentials are tried first. If there are none, the dialog opens at once.
            Credentials credentials = TheModel.CredentialStorage.GetCredentials(TheModel.SelectedLocalInstanceInfo.Name);

            while (true)
            {
                if (credentials != null)
                {
                    try
                    {
                        // Throws when the user is not in db_owner for the selected database. The
                        // error is shown, then the dialog opens filled with the rejected
                        // credentials.
                        TheModel.CheckUserRoleMemberForDatabase(TheModel.SelectedLocalInstanceInfo, TheModel.SelectedLocalDatabaseInfo, credentials, "db_owner");
                        // Only credentials that pass the role check are stored.
                        TheModel.CredentialStorage.SetCredentials(TheModel.SelectedLocalInstanceInfo.Name, credentials);
                        return true;
                    }
                    catch (Exception exception)
                    {
                        TheController.DisplayCriticalError(exception);
                    }
                }

                CredentialsWindow credentialsWindow = new CredentialsWindow(TheModel.SelectedLocalInstanceInfo.Name, credentials);
                credentialsWindow.DisableWindowsAuthenticationUserChanging(TheModel.AgentSqlCredentials);
                if (credentialsWindow.ShowDialog() != true)
                {
                    // Cancelling keeps the wizard on this page.
                    return false;
                }
                credentials = credentialsWindow.GetCredentials();
            }
        }



        private
        void Update()
        {
            // The instance is passed with the database so the check on leaving can use both.
            TheModel.SetPageSelectLocalDatabaseData(TheLocalDatabaseTree.SelectedDatabase, TheLocalDatabaseTree.SelectedInstance);
            TheController.CanGoNext = TheLocalDatabaseTree.SelectedDatabase != null;
        }
        
        private
        void DatabaseSelectionChanged(object sender, EventArgs e)
        {
            Update();
        }
    }
}
