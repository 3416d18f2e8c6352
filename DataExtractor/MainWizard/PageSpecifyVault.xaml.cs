/*
 * Asks for the folder that holds the backups and checks that it can be read before the wizard
 * moves on. Typing or browsing normalizes the path and stores it in the model. Leaving the page
 * starts a background check that lists backups for the source server and instance, using the
 * credentials stored for that path, and asks for new ones once on access denied. On success it
 * saves them and advances the wizard from the UI thread. PageCanBeDeactivated itself returns
 * false, so moving forward happens through GoNextForce after the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Zenbevel.Exceptions.Console;
using Zenbevel.MsSql;
using DataExtractor.Models;
using DataExtractor.Dialogs;
using System.Windows.Threading;
using System.Threading;

namespace DataExtractor.MainWizard
{
    public partial class PageSpecifyVault : UserControl, MainWizardPage
    {
        private MainWizardController TheController;
        private MainWizardModel TheModel;


        public PageSpecifyVault()
        {
            InitializeComponent();
        }


        public void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
        }

        public string NavItemName()
        {
            return "NavVault";
        }

        public string HelpTopicName()
        {
            return "24532";
        }

        public void PageActivated(bool goForward)
        {
            CollapseAllErrorPanels();
            TheLoadingIndicator.Visibility = Visibility.Hidden;

            // The header names the source server taken from the original farm object info in the
            // model.
            TheHeader.HeaderName = String.Format(Properties.Resources.PageSpecifyVaultHeaderText, TheModel.OriginalFarmObjectInfo.Server);

            Update();
        }

        public void PageDeactivated()
        {
        }

        public bool PageCanBeDeactivated()
        {
            // Writes the path with errors shown; an invalid path stops navigation here before any
            // background work starts.
            if (!UpdateModel(true))
            {
                return false;
            }

            // Captured on the UI thread so the worker can marshal dialogs and panel updates back
            // to it.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;


            CollapseAllErrorPanels();
            TheLoadingIndicator.Visibility = Visibility.Visible; 

            // Next and the page content stay disabled while the check runs, so a second check
            // cannot start; the finally block re-enables them.
            TheController.CanGoNext = false;
            TheContent.IsEnabled = false;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                bool pageCanBeDeactivated = false;
                try
                {
                    // May be null when nothing is stored for this path yet; the first attempt then
                    // runs with null credentials.
                    NetworkCredential credentials = TheModel.CredentialStorage.GetNetworkCredentials(TheModel.VaultPath);

                    // At most two attempts: first the stored credentials, then one round with
                    // credentials entered in the dialog.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i != 0)
                        {
                            bool? result = false;

                            // Invoke blocks until the modal window closes, so result and
                            // credentials are set before the attempt below runs.
                            dispatcher.Invoke(DispatcherPriority.Background, (ThreadStart)(() =>
                            {
                                NetworkCredentialWindow window = new NetworkCredentialWindow(credentials, TheModel.VaultPath);
                                result = window.ShowDialog();
                                credentials = window.GetCredential();
                            }));

                            // Cancelling ends the check; the finally block still restores the page
                            // and the wizard stays here.
                            if (result == false)
                            {
                                return;
                            }
                        }

                        try
                        {
                            InstanceInfo instanceInfo = new InstanceInfo();
                            instanceInfo.Server = TheModel.OriginalFarmObjectInfo.Server;
                            instanceInfo.Name = TheModel.OriginalFarmObjectInfo.Instance;

                            // Server and instance names are resolved through Tools with the stored
                            // SQL credentials before the backups are queried.
                            string testServer = Tools.GetServerName(dispatcher, TheController, instanceInfo, TheModel.CredentialStorage, TheModel.AgentSqlCredentials);
                            string testInstance = Tools.GetInstanceName(dispatcher, TheController, instanceInfo, TheModel.CredentialStorage, TheModel.AgentSqlCredentials);

                            // Serves as the access test: if it returns without throwing, the
                            // credentials work and are saved under the vault path.
                            TheModel.GetBackupsByOrigin(testServer, testInstance, credentials);

                            TheModel.CredentialStorage.SetNetworkCredential(TheModel.VaultPath, credentials);
                            pageCanBeDeactivated = true;
                            return;
                        }
                        catch (AccessDeniedException)
                        {
                            // A denial on the first attempt only leads to the prompt; after the
                            // second denial the error panel shows and the loop ends.
                            if (i != 0)
                            {
                                dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                                {
                                    TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Visible;
                                }));
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other failure shows the path error panel with the exception and
                            // stops without a prompt.
                            dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                            {
                                TheIncorrectPathErrorPanel.Visibility = Visibility.Visible;
                                TheIncorrectPathErrorPanel.Error = e;
                            }));

                            return;
                        }

                    }
                }
                finally
                {
                    // Runs on every exit path, including cancel and errors, and advances the
                    // wizard only when an attempt succeeded.
                    dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                        {
                            TheLoadingIndicator.Visibility = Visibility.Hidden; 

                            TheContent.IsEnabled = true;
                            TheController.CanGoNext = true;

                            if (pageCanBeDeactivated)
                            {
                                TheController.GoNextForce();
                            }
                        }));
                }
            });

            // Navigation waits for the background check, which calls GoNextForce itself on
            // success.
            return false;
        }



        private bool IsFolderReadAccessible(string folder, NetworkCredential credentials)
        {
            return PermissionChecker.IsFolderReadAccessible(folder, credentials);
        }

        private void CollapseAllErrorPanels()
        {
            TheIncorrectPathErrorPanel.Visibility = Visibility.Collapsed;
            TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Next and the credentials button are enabled only when the path text is non-empty. Model
        /// errors are not shown while typing.
        /// </summary>
        private void Update()
        {
            TheController.CanGoNext = !String.IsNullOrEmpty(TheVaultPathTextBox.Text);
            SpecifyVaultCredentialsButton.IsEnabled = !String.IsNullOrEmpty(TheVaultPathTextBox.Text);
            UpdateModel(false);
        }

        /// <summary>
        /// An empty text box leaves the model's vault path unchanged and still returns true.
        /// Exceptions from GetFullPath or the model are caught and false is returned. With
        /// showErrors they are also shown as critical errors.
        /// </summary>
        private bool UpdateModel(bool showErrors)
        {
            try
            {
                if (!String.IsNullOrEmpty(TheVaultPathTextBox.Text))
                {
                    string vaultPath = FixPath(TheVaultPathTextBox.Text);
                    TheModel.SetPageSpecifyVaultData(vaultPath);
                }
            }
            catch (Exception e)
            {
                if (showErrors)
                {
                    TheController.DisplayCriticalError(e);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a full path and trims one trailing separator, so "C:\Backups\" and "C:\Backups"
        /// give the same credential key. A drive root such as "C:\" keeps its separator. Relative
        /// paths resolve against the current directory.
        /// </summary>
        private string FixPath(string path)
        {
            path = System.IO.Path.GetFullPath(path);

            if (path.Last() == System.IO.Path.DirectorySeparatorChar && path != System.IO.Path.GetPathRoot(path))
            {
                path = path.Remove(path.Length - 1);
            }

            return path;
        }

        /// <summary>
        /// Update runs even when the dialog is cancelled, which re-evaluates the current text.
        /// </summary>
        private void TheBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TheVaultPathTextBox.Text = dialog.SelectedPath;
            }

            Update();
        }

        private void TheVaultPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update();
        }

        private void Specify_Credentials_Button_Click(object sender, RoutedEventArgs e)
        {
            // The vault path is the dictionary key below, and a null key would throw there.
            if (TheModel.VaultPath == null)
            {
                return;
            }

            NetworkCredential credentials = TheModel.CredentialStorage.GetNetworkCredentials(TheModel.VaultPath);

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            // Called on the UI thread, so Invoke runs the window at once and blocks until it
            // closes.
            dispatcher.Invoke(DispatcherPriority.Background, (ThreadStart)(() =>
            {
                NetworkCredentialWindow window = new NetworkCredentialWindow(credentials, TheModel.VaultPath);
                window.ShowDialog();
                credentials = window.GetCredential();
            }));
            
            // Whatever GetCredential returns is stored under the vault path, replacing any earlier
            // entry.
            TheModel.CredentialStorage.SetNetworkCredential(TheModel.VaultPath, credentials);
        }
    }
}
