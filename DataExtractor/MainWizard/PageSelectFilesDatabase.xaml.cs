using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenbevel.MsSql;
using Zenbevel.Native;
using System.Windows.Threading;
using DataExtractor.Models;


namespace DataExtractor.MainWizard
{
    public partial class PageSelectFilesDatabase : UserControl, MainWizardPage
    {
        /// <summary>
        /// Page that collects database files from local fixed drives and a server instance. It lets
        /// the wizard move on only when database info for the chosen instance can be read.
        /// </summary>
        private MainWizardController TheController;
        private MainWizardModel TheModel;
        private InstanceInfo TheSelectedInstanceInfo;

        private ObservableCollection<String> TheFiles = new ObservableCollection<String>();

        /// <summary>
        /// Cleared on the first activation, so the instance list and the list binding are built
        /// only once. Coming back to the page keeps the chosen files and instance.
        /// </summary>
        private bool NeedToRefreshFlag = true;




        public
        PageSelectFilesDatabase()
        {
            InitializeComponent();
        }



        public
        void SetController(MainWizardController controller, MainWizardModel model)
        {
            TheController = controller;
            TheModel = model;
        }



        public
        string NavItemName()
        {
            return "NavDatabase";
        }



		public
		string HelpTopicName()
		{
			return "24533";
		}



        public
        void PageActivated(bool goForward)
        {
            if (NeedToRefreshFlag)
            {
                NeedToRefreshFlag = false;
                TheSelectedFilesListBox.ItemsSource = TheFiles;
                TheInstancesComboBox.Items.Clear();
                SetupInstances();
            }
            Update();
        }



        public
        void PageDeactivated()
        {
        }



		public
		bool PageCanBeDeactivated()
		{
            // Pushes the current files and instance into the model before they are checked.
            Update();

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            // A null result keeps the wizard on this page.
            DatabaseInfoCollection databaseInfo = Tools.GetDatabaseInfo(dispatcher, TheController, TheSelectedInstanceInfo, TheModel.CredentialStorage, TheModel.AgentSqlCredentials);

            return databaseInfo != null;
		}



        private
        void Update()
        {
            // ToList hands the model a snapshot, so later edits to TheFiles do not reach it until
            // the next Update.
            TheModel.SetPageSelectFilesDatabaseData(TheFiles.ToList(), TheSelectedInstanceInfo);

            TheRemoveButton.IsEnabled = TheSelectedFilesListBox.SelectedIndex >= 0;
            TheClearAllButton.IsEnabled = TheSelectedFilesListBox.Items.Count > 0;

            // Next needs at least one file.
            TheController.CanGoNext = TheFiles.Count > 0;
        }



        private
        void SetupInstances()
        {
            InstanceInfoCollection instanceCollection = Tools.GetOnlineInstances();
            foreach (InstanceInfo instanceInfo in instanceCollection)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = instanceInfo;
                item.Content = instanceInfo.Name;
                TheInstancesComboBox.Items.Add(item);
            }
            // Selecting the first item raises SelectionChanged, which fills
            // TheSelectedInstanceInfo.
            TheInstancesComboBox.SelectedIndex = 0;
        }




        private
        void TheAddButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // The dialog returns names without checking them, and more than one file may be
            // picked.
            dialog.ValidateNames = false;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<String> fixedDrivesFiles = GetFixedDrivesFiles(dialog.FileNames);

                // The warning appears only when no chosen file is on a fixed drive. If some are,
                // the others are dropped without notice.
                if (fixedDrivesFiles.Count > 0)
                {
                    foreach (String file in fixedDrivesFiles)
                    {
                        // Skips paths already listed. The comparison is exact and case-sensitive.
                        IEnumerable<String> matched = TheFiles.Where(x => x == file);
                        if (!matched.GetEnumerator().MoveNext())
                        {
                            TheFiles.Add(file);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ItsPossibleSelectDBFilesForMountFromLocalDriveOnly, Properties.Resources.CommonApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Runs also when the dialog is cancelled.
            Update();
        }



        /// <summary>
        /// Keeps, in input order, only files whose root is a local fixed drive.
        /// </summary>
        private
        List<String> GetFixedDrivesFiles(String[] files)
        {
            List<String> fixedDriveFiles = new List<string>();

            foreach (String fileName in files)
            {
                var file = new FileInfo(fileName);
                var rootPath = Path.GetPathRoot(file.FullName);
                var uri = new Uri(rootPath);
                // UNC roots are skipped before DriveInfo is built, because DriveInfo rejects UNC
                // paths.
                if (uri.IsUnc)
                {
                    continue;
                }
                DriveInfo driveInfo = new DriveInfo(rootPath);
                if (driveInfo.DriveType != DriveType.Fixed)
                {
                    continue;
                }

                fixedDriveFiles.Add(fileName);
            }

            return fixedDriveFiles;
        }



        private
        void TheRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached only with a selection, since Update enables Remove only for SelectedIndex >=
            // 0.
            TheFiles.RemoveAt(TheSelectedFilesListBox.SelectedIndex);
            Update();
        }



        private
        void TheClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            TheFiles.Clear();
            Update();
        }



        private
        void TheSelectedFilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Update();
        }

        private
        void TheInstancesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items raises this event with no selection, which leaves the last
            // instance in place.
            if (TheInstancesComboBox.SelectedItem != null)
                TheSelectedInstanceInfo = (TheInstancesComboBox.SelectedItem as ComboBoxItem).Tag as InstanceInfo;
        }
    }
}
