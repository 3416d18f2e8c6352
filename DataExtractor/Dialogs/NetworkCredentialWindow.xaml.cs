/*
 * Dialog that collects a user name and password, optionally pre-filled from an existing
 * credential, and returns them as a new NetworkCredential once OK closes it with a true dialog
 * result.
 */
namespace DataExtractor.Dialogs {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using DataExtractor.Models;

    /// <summary>
    /// Interaction logic for NetworkCredentialWindow.xaml
    /// </summary>
    public partial class NetworkCredentialWindow : Window {
        public NetworkCredentialWindow( NetworkCredential credential, string target ) {
            InitializeComponent();
            if ( credential != null ) {
                UserNameEditBox.Text = credential.UserName;
                PasswordEditBox.Password = credential.Password;
            } else {
                // Focus goes to the user name box only when there is nothing to pre-fill.
                UserNameEditBox.Focus();
            }
            TheHeader.HeaderName = String.Format( Properties.Resources.NetworkCredentialWindowHeaderText, target );
        }
 
        /// <summary>
        /// Builds a fresh credential from the current contents of both boxes, so it reflects any
        /// edits made before OK.
        /// </summary>
        public NetworkCredential GetCredential() {
            return new NetworkCredential( UserNameEditBox.Text,
                                          PasswordEditBox.Password );
        }

        private void OkButton_Clicked(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
    }
}
