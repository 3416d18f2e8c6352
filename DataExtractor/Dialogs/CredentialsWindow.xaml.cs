/*
 * Edits one set of database credentials, using either SQL Server or Windows authentication, in a
 * dialog whose header names the instance. The combo box index encodes the mode (0 for SQL, 1 for
 * Windows), and SetCredentials, Update and GetCredentials all rely on that order. A caller can pin
 * Windows authentication to one fixed credential. After that, choosing Windows fills in and locks
 * the user and password boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenbevel.MsSql;

namespace DataExtractor.Dialogs
{
    /// <summary>
    /// Interaction logic for CredentialsWindow.xaml
    /// </summary>
    public partial class CredentialsWindow
    {
        /// <summary>
        /// When set, selecting Windows authentication shows
        /// TheWindowsAuthenticationOnlyOneCredential and disables editing; only
        /// DisableWindowsAuthenticationUserChanging sets it.
        /// </summary>
        private bool IsWindowsAuthenticationUserChangingDisabledFlag;
        private Credentials TheWindowsAuthenticationOnlyOneCredential;

        public CredentialsWindow(string instanceName, Credentials credentials = null)
        {
            InitializeComponent();

            DialogHeader.HeaderNameTextBlock.Text = String.Format(Properties.Resources.CredentialsWindowHeaderText,
                instanceName);

            // Items are added SQL first, then Windows, which fixes index 0 to SQL and index 1 to
            // Windows.
            var sqlAuthComboBoxItem = new ComboBoxItem();
            sqlAuthComboBoxItem.Tag = AuthenticationMode.SQLServerAuthentication;
            sqlAuthComboBoxItem.Content = Properties.Resources.SqlCredentialsWindowSqlAuthenticationText;
            AuthenticationTypeComboBox.Items.Add(sqlAuthComboBoxItem);

            var windowsAuthComboBoxItem = new ComboBoxItem();
            windowsAuthComboBoxItem.Tag = AuthenticationMode.WindowsAuthentication;
            windowsAuthComboBoxItem.Content = Properties.Resources.SqlCredentialsWindowWindowsAuthenticationText;
            AuthenticationTypeComboBox.Items.Add(windowsAuthComboBoxItem);

            SetCredentials(credentials);
        }

        public void DisableWindowsAuthenticationUserChanging(Credentials credentials)
        {
            TheWindowsAuthenticationOnlyOneCredential = credentials;
            IsWindowsAuthenticationUserChangingDisabledFlag = true;

            Update();
        }

        public Credentials GetCredentials()
        {
            var item = (ComboBoxItem)AuthenticationTypeComboBox.SelectedItem;
            // SetCredentials always sets SelectedIndex during construction, so an item is selected
            // by the time this runs.
            var mode = (AuthenticationMode)item.Tag;
            if (mode == AuthenticationMode.SQLServerAuthentication)
            {
                return CredentialsFactory.CreateSqlServerCredentials(UserNameEditBox.Text, PasswordEditBox.Password);
            }

            // For Windows credentials, the user box text is split into two parts, which are passed
            // in order to the factory along with the password.
            var userAndDomain = Models.Tools.ParseUserPathIntoDomainAndUserName(UserNameEditBox.Text);
            return CredentialsFactory.CreateWindowsCredentials(userAndDomain.Item1, userAndDomain.Item2,
                PasswordEditBox.Password);
        }

        public void SetCredentials(Credentials credentials)
        {
            if (credentials == null)
            {
                AuthenticationTypeComboBox.SelectedIndex = 1; // Windows.
                UserNameEditBox.Focus();
                return;
            }

            // The mode is chosen before the text boxes are filled, so if the selection change runs
            // Update, its clearing of the SQL fields happens before the values below are written.
            AuthenticationTypeComboBox.SelectedIndex = credentials.GetAuthenticationMode() ==
                                                       AuthenticationMode.WindowsAuthentication
                                                           ? 1 // Windows.
                                                           : 0; // SQL.

            String userName = "";
            String domain = credentials.GetDomain();
            if (!String.IsNullOrEmpty(domain))
            {
                userName += credentials.GetDomain() + "\\";
            }
            userName += credentials.GetUser();

            UserNameEditBox.Text = userName;
            PasswordEditBox.Password = credentials.GetPassword();
            PasswordEditBox.Focus();
        }

        private void Update()
        {
            // Switching to SQL always empties and re-enables both boxes; switching to Windows
            // changes nothing unless the lock flag is set.
            if (AuthenticationTypeComboBox.SelectedIndex == 0)
            {
                UserNameEditBox.IsEnabled = true;
                PasswordEditBox.IsEnabled = true;
                UserNameEditBox.Text = "";
                PasswordEditBox.Password = "";
            }
            else
            {
                if (IsWindowsAuthenticationUserChangingDisabledFlag)
                {
                    UserNameEditBox.IsEnabled = false;
                    PasswordEditBox.IsEnabled = false;
                    SetCredentials(TheWindowsAuthenticationOnlyOneCredential);
                    return;
                }
            }
        }

        private void OkButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void AuthenticationTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Update();
        }
    }
}
