/*
 * Shows an error message and, when an exception is attached, a link that opens it in ErrorWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.Dialogs;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for ErrorPanel.xaml
    /// </summary>
    public partial class ErrorPanel : UserControl
    {
        public ErrorPanel()
        {
            InitializeComponent();
            // Goes through the property, not the field, so the details link starts collapsed.
            Error = null;
        }

        public String ErrorText
        {
            get { return TheErrorTextBlock.Text; }
            set { TheErrorTextBlock.Text = value; }
        }

        public Exception Error
        {
            get { return TheError; }
            // The link is visible exactly when an exception is held; setting null hides it.
            set { TheError = value; TheErrorDetailsLink.Visibility = (TheError == null) ? Visibility.Collapsed : Visibility.Visible; }
        }

        private void ErrorDetails_Click(object sender, RoutedEventArgs e)
        {
            ErrorWindow.ShowException(TheError);
        }

        private Exception TheError = null;
    }
}
