/*
 * Creates one wizard model for the application's lifetime, hands it to the main wizard window
 * shown at startup, and disposes it when the application exits.
 */
using System.Windows;
using DataExtractor.MainWizard;

namespace DataExtractor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly MainWizardModel TheMainWizardModel = new MainWizardModel();

        private void App_Startup(object sender, StartupEventArgs e)
        {
            var window = new MainWizard.MainWizard(TheMainWizardModel);
            window.Show();
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            TheMainWizardModel.Dispose();
        }
    }
}
