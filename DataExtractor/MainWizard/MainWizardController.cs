/*
 * Lets wizard pages drive their host: enable navigation, relabel buttons, pick the default button,
 * report fatal errors and move between pages.
 */
using System;

namespace DataExtractor.MainWizard
{
	public interface MainWizardController
	{
		bool CanGoBack { get; set; }
		bool CanGoNext { get; set; }

		void DisplayCriticalError(Exception e);
		void SetNextText(string text = null);
		void SetCancelText(string text = null);
		void SetNextDefault(bool flag);
		void GoBack();
		void GoNextForce();
		void GoNext(bool forceFlag = false);
	}
}
