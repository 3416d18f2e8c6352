/*
 * Lets the user choose where the database comes from (local, remote, files or live farm) and
 * stores the choice in the shared wizard model. Activation first checks whether SQL Server is
 * installed locally. If it is, the page restores the saved choice; otherwise it disables and
 * unchecks the local and files options, checks remote and shows a warning. Every path ends in
 * Update, which turns the checked button back into an enum value and lets the wizard go on. A help
 * button opens an explorer dialog that shares the same controller and model.
 */
using System.Windows;
using System.Windows.Controls;
using DataExtractor.Dialogs;
using DataExtractor.Models;
using System.Windows.Threading;

namespace DataExtractor.MainWizard
{
    public partial class PageSpecifyDatabaseSelectionWay : UserControl, MainWizardPage
    {
        private MainWizardController TheController;
        private MainWizardModel TheModel;

        
        public PageSpecifyDatabaseSelectionWay()
        {
            InitializeComponent();

            // The live-farm button is hidden from the start, yet activation still checks it when
            // the model holds LiveFarm, and it is the fallback in MakeDatabaseSelectionWay.
            TheUseLiveFarmRadioButton.Visibility = Visibility.Collapsed;
        }

        public void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
        }

        public string NavItemName()
        {
            return "NavDatabaseSelectionWay";
        }

        public string HelpTopicName()
        {
            return "24533";
        }

        public void PageActivated(bool goForward)
        {
            if (Tools.IsSqlServerInstalled())
            {
                TheUseLocalDBRadioButton.IsEnabled = true;
                TheUseFilesDBRadioButton.IsEnabled = true;

                TheNoSqlServerWarning.Visibility = Visibility.Collapsed;

                if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.LocalDB)
                {
                    TheUseLocalDBRadioButton.IsChecked = true;
                }
                else if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.RemoteDB)
                {
                    TheUseRemoteDBRadioButton.IsChecked = true;
                }
                else if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.FilesDB)
                {
                    TheUseFilesDBRadioButton.IsChecked = true;
                }
                else if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.LiveFarm)
                {
                    TheUseLiveFarmRadioButton.IsChecked = true;
                }
            }
            else
            {
                TheUseLocalDBRadioButton.IsEnabled = false;
                TheUseLocalDBRadioButton.IsChecked = false;
                TheUseFilesDBRadioButton.IsEnabled = false;
                TheUseFilesDBRadioButton.IsChecked = false;
                // Remote is the only option left usable without a local SQL Server, so it is
                // checked whatever the model held before.
                TheUseRemoteDBRadioButton.IsChecked = true;
                
                TheNoSqlServerWarning.Visibility = Visibility.Visible;
            }

            // Runs even when no Checked event fired, for example when the saved button was already
            // checked, so the model matches the buttons after activation.
            Update();
        }

        public void PageDeactivated()
        {
        }

        public bool PageCanBeDeactivated()
        {
            return true;
        }

        private void Update()
        {
            TheModel.SetDatabaseSelectionWay(MakeDatabaseSelectionWay());
            
            TheController.CanGoNext = true;
        }

        /// <summary>
        /// When none of the first three buttons is checked the result is LiveFarm.
        /// </summary>
        private MainWizardModel.DatabaseSelectionWay MakeDatabaseSelectionWay()
        {
            if (TheUseLocalDBRadioButton.IsChecked == true)
            {
                return MainWizardModel.DatabaseSelectionWay.LocalDB;
            }
            else if (TheUseRemoteDBRadioButton.IsChecked == true)
            {
                return MainWizardModel.DatabaseSelectionWay.RemoteDB;
            }
            else if (TheUseFilesDBRadioButton.IsChecked == true)
            {
                return MainWizardModel.DatabaseSelectionWay.FilesDB;
            }
            else
            {
                return MainWizardModel.DatabaseSelectionWay.LiveFarm;
            }
        }

        private void TheUseLocalDBRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TheUseRemoteDBRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TheUseFilesDBRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TheUseLiveFarmRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void HelpFindDatabase(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the explorer window closes; this method does not re-read the
            // model afterwards.
            ExplorerWindow window = new ExplorerWindow(TheController, TheModel);
            window.ShowDialog();
        }
    }
}
