/*
 * Runs the wizard on a TabControl whose tabs hold MainWizardPage content, switching tabs by name
 * and telling pages when they are left and entered.
 */
using System.Windows.Controls;

namespace DataExtractor.MainWizard
{
    public class MainWizardPageSwitcher
    {
        private TabControl TheTabControl;
        private string TheCurrentPageName;
            
        public MainWizardPageSwitcher(TabControl tabControl)
        {
            this.TheTabControl = tabControl;
        }

        public MainWizardPage GetSelectedPage()
        {
            return this.CastToWizardPage(this.TheTabControl.SelectedItem);
        }

        public string GetCurrentPageName()
        {
            return this.TheCurrentPageName;
        }

        /// <summary>
        /// When askToDeactivate is true, the current page may veto leaving; then nothing changes
        /// and false is returned. Otherwise the current page is deactivated, the named tab
        /// selected, and the new page activated with the direction.
        /// </summary>
        public bool SwitchToPage(string pageName, bool goForward, bool askToDeactivate = true)
        {
            if (this.TheTabControl.SelectedItem != null)
            {
                if (askToDeactivate && !this.GetSelectedPage().PageCanBeDeactivated())
                {
                    return false;
                }

                this.GetSelectedPage().PageDeactivated();
            }

            this.TheTabControl.SelectedItem = (TabItem)this.TheTabControl.FindName(pageName);
            this.TheCurrentPageName = pageName;
            this.GetSelectedPage().PageActivated(goForward);
            return true;
        }

        /// <summary>
        /// Each tab must be a TabItem whose Content is a MainWizardPage, or the casts throw.
        /// </summary>
        private MainWizardPage CastToWizardPage(object obj)
        {
            return (MainWizardPage)((TabItem)obj).Content;
        }
 
    }
}
