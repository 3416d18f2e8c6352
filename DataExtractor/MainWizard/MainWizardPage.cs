/*
 * Callbacks a wizard page implements for activation, deactivation, navigation labels and help.
 */
namespace DataExtractor.MainWizard
{
	public interface MainWizardPage
	{
		void PageActivated(bool goForward);
		void PageDeactivated();
		bool PageCanBeDeactivated();
		string NavItemName();
		string HelpTopicName();
	}
}
