/*
 * Lets the user pick an object in a document container tree and shows the server and database
 * where the selected object is located. The tree receives the same controller and model as the
 * window. Every selection change opens a browser on the model's default farm to look up that
 * object's details.
 */
using System;
using System.Windows;
using Zenbevel.Sharepoint.Client;
using DataExtractor.MainWizard;
using DataExtractor.Properties;

namespace DataExtractor.Dialogs
{
    /// <summary>
    /// Interaction logic for ExplorerWindow.xaml
    /// </summary>
    public partial class ExplorerWindow
    {
        private MainWizardController TheController;
        private MainWizardModel TheModel;

        public ExplorerWindow(MainWizardController controller, MainWizardModel model)
        {
            InitializeComponent();
            TheDocumentContainerTree.SelectionChanged += DocumentSelectionChanged;
            TheController = controller;
            TheModel = model;
            TheDocumentContainerTree.SetController(TheController);
            TheDocumentContainerTree.SetDataModel(TheModel);
        }

        private void DocumentSelectionChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            FarmObjectLocation objectLocation = null;
            if (TheDocumentContainerTree.SelectedFarmObject != null)
            {
                // The browser is disposed after each lookup; nothing is cached between selections.
                using (FarmBrowser browser = TheModel.DefaultFarm.GetBrowser())
                {
                    var details = browser.GetDetails(TheDocumentContainerTree.SelectedFarmObject);
                    // With no selection or no location, the server and database boxes keep their
                    // previous text.
                    if (details.Location != null)
                    {
                        objectLocation = details.Location;

                        ExplorerMachineName.Text = objectLocation.Server;
                        ExplorerDatabaseName.Text = objectLocation.Database;
                    }
                }
            }
        }

        private void HelpButton(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help path combines this version number with the current UI culture name,
                // e.g. "en-US", so each language has its own help page.
                string version = "6"; // Remember to change version on each update.
                var path = "http://help.example/u/baas/help/" + version + "/sharepoint/" +
                           System.Threading.Thread.CurrentThread.CurrentUICulture.Name + "/index.html";
                System.Windows.Forms.Help.ShowHelp(null, path);
            }
            catch (Exception) //-V52
            {
                // Any failure to open help shows this error message instead of letting the
                // exception propagate.
                MessageBox.Show(
                    this, Properties.Resources.MainWizardHelpNotFoundText,
                    Properties.Resources.CommonErrorText, MessageBoxButton.OK,
                    MessageBoxImage.Stop, MessageBoxResult.OK);
            }
        }
    }
}
