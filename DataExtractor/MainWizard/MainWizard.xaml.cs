/*
 * Hosts the wizard window. It builds a page switcher over the tab control and a controller over
 * the shared model, then gives each named page its own SpecificPageController. Button clicks call
 * back into the controller (GoBack, GoNext), and controller events flow back to update button
 * states, captions, the default button and the highlighted navigation item. The window mirrors
 * navigation state but does not decide it. Two small EventArgs types carry the text and flag
 * values those events deliver.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

using System.Threading;
using System.Windows.Media;
using DataExtractor.Dialogs;
using DataExtractor.MainWizard;
using DataExtractor.Properties;
using Control = System.Windows.Controls.Control;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using TextBlock = System.Windows.Controls.TextBlock;


namespace DataExtractor.MainWizard
{
	/// <summary>
	/// Interaction logic for MainWizard.xaml
	/// </summary>
	public partial class MainWizard
	{
		/// <summary>
		/// Shared wizard state from the caller; the same instance is handed to the controller and
		/// to every page.
		/// </summary>
		private MainWizardModel TheModel;
		/// <summary>
		/// Wraps ThePageTabControl; the controller switches pages through it, and the Cancel
		/// handler asks it for the current page name.
		/// </summary>
		private MainWizardPageSwitcher ThePageSwitcher;
		private MainWizardControllerImpl TheController;
		/// <summary>
		/// Navigation TextBlock highlighted last; null until the first HighlightNavigationItem
		/// event, then repainted each time a new item is chosen.
		/// </summary>
		private TextBlock ThePrevHighlightedTextBlock;

		public MainWizard(MainWizardModel model)
		{
			// Must run first so the XAML-named pages, buttons and navigation items exist before
			// the lines below use them.
			InitializeComponent();

			TheModel = model;
			
			ThePageSwitcher = new MainWizardPageSwitcher(ThePageTabControl);
			// The controller needs both the model and the switcher, so both must be assigned
			// before this line.
			TheController = new MainWizardControllerImpl(TheModel, ThePageSwitcher);
			
			// subscribe on controller events
			TheController.StateChanged += ControllerStateChanged;
			// Handlers are attached before the first GoNext call below, so any event raised during
			// it already reaches the window.
			TheController.NextTextChanging += NextTextChanging;
            TheController.CancelTextChanging += CancelTextChanging;
            TheController.HighlightNavigationItem += HighlightNavigationItem;
            TheController.NextButtonDefaultStateChanging += NextButtonDefaultStateChanging;

			// add specified pages to controller
			ThePageSpecifyAgentAddress.SetController(new SpecificPageController(TheController, "PageSpecifyAgentAddress"), model);
			ThePageSelectDocumentContainer.SetController(new SpecificPageController(TheController, "PageSelectDocumentContainer"), model);
			ThePageSpecifyVault.SetController(new SpecificPageController(TheController, "PageSpecifyVault"), model);
			ThePageSpecifyDatabaseSelectionWay.SetController(new SpecificPageController(TheController, "PageSpecifyDatabaseSelectionWay"), model);
			ThePageSelectLocalDatabase.SetController(new SpecificPageController(TheController, "PageSelectLocalDatabase"), model);
			ThePageSelectRemoteDatabase.SetController(new SpecificPageController(TheController, "PageSelectRemoteDatabase"), model);
			ThePageSelectFilesDatabase.SetController(new SpecificPageController(TheController, "PageSelectFilesDatabase"), model);
			ThePageSelectDataToRecover.SetController(new SpecificPageController(TheController, "PageSelectDataToRecover"), model);
			ThePageSpecifyDataExtractionWay.SetController(new SpecificPageController(TheController, "PageSpecifyDataExtractionWay"), model);
			// TheCancelButton_Click compares the current page name with this same string to decide
			// whether to ask for confirmation.
			ThePageExtractionProgress.SetController(new SpecificPageController(TheController, "PageExtractionProgress"), model);
			ThePageSelectBackup.SetController(new SpecificPageController(TheController, "PageSelectBackup"), model);
			ThePageSelectInstance.SetController(new SpecificPageController(TheController, "PageSelectInstance"), model);
			ThePageSelectTargetFolder.SetController(new SpecificPageController(TheController, "PageSelectTargetFolder"), model);
			ThePageSelectLiveFarm.SetController(new SpecificPageController(TheController, "PageSelectLiveFarm"), model);

			var version = Assembly.GetExecutingAssembly().GetName().Version;
			Title += " " + version.Major + "." + version.Minor + "." + version.Build;

			// This is the only place the document container item is hidden;
			// HighlightNavigationItem never changes its visibility.
			if (!TheModel.IsABRWayEnabled)
				NavDocumentContainer.Visibility = Visibility.Collapsed;

			TheReportIssueButton.Visibility = TheModel.IsIssueReportEnabled ? Visibility.Visible : Visibility.Collapsed;

			// Opens the first page with the same GoNext argument the Next button passes.
			TheController.GoNext(false);

			// Sets the Back/Next enabled state once here, whether or not StateChanged fired during
			// GoNext.
			Update();

			// ctrl + tab
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Tab, ModifierKeys.Control)));
			// ctrl + shift + tab
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift)));
			// up
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Up)));
			// down
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Down)));
			// left
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Left)));
			// right
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Right)));
			// ctrl + up
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Up, ModifierKeys.Control)));
			// ctrl + down
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Down, ModifierKeys.Control)));
			// ctrl + left
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Left, ModifierKeys.Control)));
			// ctrl + right
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Right, ModifierKeys.Control)));
			// shift + up
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Up, ModifierKeys.Shift)));
			// shift + down
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Down, ModifierKeys.Shift)));
			// shift + left
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Left, ModifierKeys.Shift)));
			// shift + right
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Right, ModifierKeys.Shift)));
			// ctrl + shift + up
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Up, ModifierKeys.Control | ModifierKeys.Shift)));
			// ctrl + shift + down
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Down, ModifierKeys.Control | ModifierKeys.Shift)));
			// ctrl + shift + left
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Left, ModifierKeys.Control | ModifierKeys.Shift)));
			// ctrl + shift + right
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Right, ModifierKeys.Control | ModifierKeys.Shift)));
			// home
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.Home)));
			// end
			CommandManager.RegisterClassInputBinding(typeof(System.Windows.Controls.TabControl), new InputBinding(ApplicationCommands.Replace, new KeyGesture(Key.End)));
		}

		protected override void OnKeyDown(KeyEventArgs keyEvent)
		{
			// F1 opens help and is not passed on; every other key goes to the base handler.
			switch (keyEvent.Key)
			{
				case Key.F1:
					ShowHelp();
					break;

				default: // base processing
					base.OnKeyDown(keyEvent);
					break;
			}
		}

		private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ShowHelp();
		}

		private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TheController.GoBack();
		}

		private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TheController.GoNext(false);
		}

		private void TheCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Confirmation is asked only on the progress page while the controller reports that
			// Back is not allowed. On any other page, or when Back is allowed, the window closes
			// at once.
			if (ThePageSwitcher.GetCurrentPageName() == "PageExtractionProgress" &&
				!TheController.CanGoBack)
			{
				// No is the default result, so pressing Enter in the box keeps the wizard open.
				var result = MessageBox.Show(Properties.Resources.PageExtractionProgressStopConfirmationText,
						Properties.Resources.CommonApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question,
						MessageBoxResult.No);

				if (result == MessageBoxResult.No)
					return;
			}

			Close();
		}

		private void ReportIssue_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Modal, so the wizard waits until the report window closes; the button is visible
			// only when IsIssueReportEnabled is true.
			var window = new BetaReportingWindow();
			window.ShowDialog();
		}

		/// <summary>
		/// Copies CanGoNext and CanGoBack onto the buttons; called from the constructor and on
		/// every StateChanged.
		/// </summary>
		private void Update()
		{
			TheNextButton.IsEnabled = TheController.CanGoNext;
			TheBackButton.IsEnabled = TheController.CanGoBack;
		}

		private void ControllerStateChanged(object sender, EventArgs e)
		{
			Update();
		}

        private void NextTextChanging(object sender, EventArgs e)
        {
			// The controller's EventArgs is cast to TextEventArg, and its Text becomes the Next
			// caption.
			TheNextButton.Content = (e as TextEventArg).Text;
        }

        private void CancelTextChanging(object sender, EventArgs e)
        {
            // Same pattern as NextTextChanging, applied to the Cancel caption.
            TheCancelButton.Content = (e as TextEventArg).Text;
        }

        private void HighlightNavigationItem(object sender, EventArgs e)
        {
            // Nothing to restore on the first call, because no item has been highlighted yet.
            if (ThePrevHighlightedTextBlock != null)
            {
                // Repaints the previous item with the first colour, so only one item at a time
                // keeps the second colour set below.
                ThePrevHighlightedTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(58, 153, 211));
            }

            // Text carries the element name of a navigation TextBlock, resolved in this window's
            // namescope by FindName.
            ThePrevHighlightedTextBlock = FindName((e as TextEventArg).Text) as TextBlock;
			ThePrevHighlightedTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(206, 216, 211));
	
			// After each highlight the navigation list is reshaped by FindingWay.
			// ByDocumentContainer shows the instance, vault and backup items; any other value
			// shows the database and selection-way items instead.
			if (TheModel.FindingWay == MainWizardModel.DatabaseFindingWay.ByDocumentContainer)
			{
				NavInstance.Visibility = Visibility.Visible;
				NavVault.Visibility = Visibility.Visible;
				NavBackup.Visibility = Visibility.Visible;
				NavDatabase.Visibility = Visibility.Collapsed;
				NavDatabaseSelectionWay.Visibility = Visibility.Collapsed;
			}
			else
			{
				NavInstance.Visibility = Visibility.Collapsed;
				NavVault.Visibility = Visibility.Collapsed;
				NavBackup.Visibility = Visibility.Collapsed;
				NavDatabase.Visibility = Visibility.Visible;
				NavDatabaseSelectionWay.Visibility = Visibility.Visible;
			}
        }

        private void NextButtonDefaultStateChanging(object sender, EventArgs e)
        {
            // The flag sets whether Next acts as the window's default button, the one that
            // responds to Enter.
            TheNextButton.IsDefault = (e as FlagEventArg).Flag;
        }

		/// <summary>
		/// The help address ends with the current UI culture name, so en-US gives a path ending in
		/// en-US/index.html. Any exception while opening it becomes an error box instead of
		/// propagating.
		/// </summary>
		private void ShowHelp()
		{
			try
			{
				System.Windows.Forms.Help.ShowHelp(null, "http://downloads.example/u/baas/help/6/sharepoint/" + Thread.CurrentThread.CurrentUICulture.Name + "/index.html");
			}
			catch (Exception)
			{
				MessageBox.Show(this, Properties.Resources.MainWizardHelpNotFoundText, Properties.Resources.CommonErrorText, MessageBoxButton.OK, MessageBoxImage.Stop);
			}
		}
	}

	/// <summary>
	/// Text inline event arguments.
	/// </summary>
	public class TextEventArg : EventArgs
	{
		/// <summary>
		/// Carries the Next and Cancel captions and the navigation item name used by
		/// HighlightNavigationItem.
		/// </summary>
		public TextEventArg(string text)
		{
			Text = text;
		}

		/// <summary>
		/// Public field, not a property; handlers read it directly after casting the EventArgs.
		/// </summary>
		public string Text;
	}

    /// <summary>
    /// Flag inline event arguments.
    /// </summary>
    public class FlagEventArg : EventArgs
    {
        /// <summary>
        /// Carries the IsDefault value that NextButtonDefaultStateChanging applies to the Next
        /// button.
        /// </summary>
        public FlagEventArg(bool flag)
        {
            Flag = flag;
        }

        public bool Flag;
    }
}
