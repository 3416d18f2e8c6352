using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.MainWizard.Controls;
using DataExtractor.Dialogs;
using Zenbevel.MsSql;


namespace DataExtractor.MainWizard
{
    public partial class PageSelectInstance : UserControl, MainWizardPage
    {
        /// <summary>
        /// Page for choosing a server instance. Credentials for it must pass a connection test
        /// before leaving.
        /// </summary>
        private MainWizardController TheController;
        private MainWizardModel TheModel;



        public
        PageSelectInstance()
        {
            InitializeComponent();
            TheInstanceList.SelectionChanged += new EventHandler(InstanceChanged);
        }



        public
        void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
            TheInstanceList.SetController(TheController);
        }



        public
        string NavItemName()
        {
            return "NavInstance";
        }



        public
        string HelpTopicName()
        {
            return "24532";
        }



        public
        void PageActivated(bool goForward)
        {
            TheInstanceList.SetDataModel(TheModel);
            Update();
        }



        public
        void PageDeactivated()
        {
        }



        public
        bool PageCanBeDeactivated()
        {
            // Credentials are stored per instance name. SelectedInstance is set here because Next
            // is enabled only when an instance is selected.
            Credentials credentials = TheModel.CredentialStorage.GetCredentials(TheInstanceList.SelectedInstance.Name);
            bool needCredentials = credentials == null;

            // Repeats until the credentials work or the user cancels the dialog.
            while (true)
            {
                if (needCredentials)
                {
                    CredentialsWindow credentialsWindow = new CredentialsWindow(TheInstanceList.SelectedInstance.Name, credentials);
                    credentialsWindow.DisableWindowsAuthenticationUserChanging(TheModel.AgentSqlCredentials);
                    if (credentialsWindow.ShowDialog() != true)
                    {
                        return false;
                    }
                    credentials = credentialsWindow.GetCredentials();
                }

                try
                {
                    // The result is discarded, so this call serves only as a credential test. Any
                    // exception is shown, then credentials are asked for again.
                    DatabaseInfoProvider.GetDatabaseInfoCollection(TheInstanceList.SelectedInstance, credentials);
                    // Credentials are stored only after they have worked.
                    TheModel.CredentialStorage.SetCredentials(TheInstanceList.SelectedInstance.Name, credentials);
                    return true;
                }
                catch (Exception e)
                {
                    TheController.DisplayCriticalError(e);
                    needCredentials = true;
                }
            }
        }



        private
        void Update()
        {
            TheModel.SetPageSelectInstanceData(TheInstanceList.SelectedInstance);
            TheController.CanGoNext = TheInstanceList.SelectedInstance != null;
        }



        private
        void InstanceChanged(object sender, EventArgs e)
        {
            Update();
        }
    }
}
