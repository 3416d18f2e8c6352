/*
 * Collects a report title, description, reporter name and e-mail, plus a list of attachment paths,
 * and sends them as a beta report on a thread-pool thread. Update recomputes which buttons are
 * enabled, and it runs after every change to the file list or, through SomethingChanged, to other
 * inputs. Sending asks the user to confirm and packs the file list into one string. It then
 * marshals back to the UI dispatcher twice: once to show the loading indicator and lock the form,
 * and once to unlock it and report the outcome. The window closes only after a successful send.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using DataExtractor.Properties;

namespace DataExtractor.Dialogs
{
    /// <summary>
    /// Interaction logic for BetaReportingWindow.xaml
    /// </summary>
    public partial class BetaReportingWindow
    {
        /// <summary>
        /// Attachment paths in the order added; bound as the list box's items, so list indexes
        /// match positions in this collection.
        /// </summary>
        private readonly ObservableCollection<string> TheFiles = new ObservableCollection<string>();

        public BetaReportingWindow()
        {
            InitializeComponent();

            TheTitleEditBox.Focus();
            TheLoadingIndicator.Visibility = Visibility.Hidden;
            TheSelectedFilesListBox.ItemsSource = TheFiles;
            Update();
        }

        /// <summary>
        /// Remove needs a selected row, Clear All needs at least one file, and Send needs a
        /// non-empty title and description; reporter name and e-mail may be left empty.
        /// </summary>
        private void Update()
        {
            TheRemoveButton.IsEnabled = TheSelectedFilesListBox.SelectedIndex >= 0;
            TheClearAllButton.IsEnabled = TheSelectedFilesListBox.Items.Count > 0;
            TheSendButton.IsEnabled = !String.IsNullOrEmpty(TheTitleEditBox.Text) &&
                                      !String.IsNullOrEmpty(TheDescriptionEditBox.Text);
        }

        private void TheSendButton_Clicked(object sender, RoutedEventArgs e)
        {
            var answer = MessageBox.Show(Properties.Resources.QuestionTextDoYouWantToSendBetaReport,
                Properties.Resources.CommonApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No);
            // No is the default button, so pressing Enter cancels without sending.
            if (answer == MessageBoxResult.No)
            {
                return;
            }

            string title = TheTitleEditBox.Text;
            string description = TheDescriptionEditBox.Text;
            string reporterName = TheReporterNameEditBox.Text;
            string reporterEmail = TheReporterEmailEditBox.Text;
            // Paths are joined with "*" and no separator at either end, e.g. ["a.txt", "b.log"]
            // gives "a.txt*b.log"; an empty list sends "".
            string files = "";
            foreach (string file in TheFiles)
            {
                if (!String.IsNullOrEmpty(files))
                {
                    files += "*";
                }
                files += file;
            }

            // Captured here on the UI thread, because the worker thread below must go through this
            // dispatcher to touch any control.
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Sending runs off the UI thread so the window keeps repainting and the loading
            // indicator can appear while the call blocks.
            ThreadPool.QueueUserWorkItem(state =>
                                             {
                                                 // Both UI updates are queued at the same Background
                                                 // priority, so the dispatcher runs this locking step
                                                 // before the unlocking step below.
                                                 dispatcher.BeginInvoke(
                                                     System.Windows.Threading.DispatcherPriority.Background,
                                                     new ThreadStart(() =>
                                                                         {
                                                                             TheLoadingIndicator.Visibility =
                                                                                 Visibility.Visible;
                                                                             TheContent.IsEnabled = false;
                                                                             TheSendButton.IsEnabled = false;
                                                                         }));

                                                 // Stays CriticalError if SendBetaReport throws, so
                                                 // any exception reaches the user as the generic
                                                 // critical error.
                                                 var result = BetaReportSender.ResultCode.CriticalError;

                                                 try
                                                 {
                                                     // The integer result is cast to ResultCode; any
                                                     // value other than Success and the two size-limit
                                                     // codes falls through to the critical error message.
                                                     result =
                                                         (BetaReportSender.ResultCode)
                                                         BetaReportSender.SendBetaReport(title, description,
                                                                                         reporterEmail,
                                                                                         reporterName, files);
                                                 }
                                                 catch (Exception) //-V52
                                                 {
                                                 }

                                                 dispatcher.BeginInvoke(
                                                     System.Windows.Threading.DispatcherPriority.Background,
                                                     new ThreadStart(() =>
                                                                         {
                                                                             // Runs for every outcome, so the form is usable
                                                                             // again before any message box appears.
                                                                             TheLoadingIndicator.Visibility =
                                                                                 Visibility.Hidden;
                                                                             TheContent.IsEnabled = true;
                                                                             TheSendButton.IsEnabled = true;

                                                                             // Each size-limit code gets its own message; every
                                                                             // other non-success code shows the critical error
                                                                             // text.
                                                                             if (result != BetaReportSender.ResultCode.Success)
                                                                             {
                                                                                 string message =
                                                                                     Properties.Resources.
                                                                                         BetaReportingWindowCriticalErrorText;
                                                                                 if (result ==
                                                                                     BetaReportSender.ResultCode.
                                                                                         TotalAttachmentSizeIsTooLarge)
                                                                                 {
                                                                                     message =
                                                                                         Properties.Resources.
                                                                                             BetaReportingWindowTotalAttachmentSizeTooLargeText;
                                                                                 }
                                                                                 else if (
                                                                                     result ==
                                                                                     BetaReportSender.ResultCode.
                                                                                         SingleAttachmentSizeIsTooLarge)
                                                                                 {
                                                                                     message =
                                                                                         Properties.Resources.
                                                                                             BetaReportingWindowSingleAttachmentSizeTooLargeText;
                                                                                 }

                                                                                 MessageBox.Show(
                                                                                     message,
                                                                                     Properties.Resources.
                                                                                         CommonApplicationName,
                                                                                     MessageBoxButton.OK,
                                                                                     MessageBoxImage.Error,
                                                                                     MessageBoxResult.OK);
                                                                             }
                                                                             else
                                                                             {
                                                                                 MessageBox.Show(
                                                                                     Properties.Resources.
                                                                                         BetaReportingWindowBetaReportHasBeenSent,
                                                                                     Properties.Resources.
                                                                                         CommonApplicationName,
                                                                                     MessageBoxButton.OK,
                                                                                     MessageBoxImage.Information,
                                                                                     MessageBoxResult.OK);
                                                                                 // Only a successful send closes the window; on
                                                                                 // failure the inputs stay filled so the user can
                                                                                 // adjust them and retry.
                                                                                 Close();
                                                                             }
                                                                         }));
                                             });
        }

        private void TheAddButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            // Turns off the dialog's validation of the entered file name.
            dialog.ValidateNames = false;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A cancelled dialog adds nothing; the same path can be added more than once.
                TheFiles.Add(dialog.FileName);
            }

            Update();
        }

        private void TheRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // RemoveAt throws for an index of -1, so this relies on Update enabling the Remove
            // button only while a row is selected.
            TheFiles.RemoveAt(TheSelectedFilesListBox.SelectedIndex);
            Update();
        }

        private void TheClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            TheFiles.Clear();
            Update();
        }

        /// <summary>
        /// Shared handler for input changes; it only refreshes the button states.
        /// </summary>
        private void SomethingChanged(object sender, RoutedEventArgs e)
        {
            Update();
        }
    }
}
