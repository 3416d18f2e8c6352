/*
 * Lets the user pick one backup from a list control and shows that backup's details, writing the
 * choice into the wizard model. SetController must run before the page is activated, because
 * Update dereferences both TheController and TheModel. The list's SelectionChanged and ListIsEmpty
 * events both lead to Update. Update stores the selection in the model, enables Next only while a
 * backup is selected, fills or clears the detail fields, and shows the error panel once the list
 * has reported itself empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataExtractor.MainWizard.Controls;
using DataExtractor.MainWizard;
using DataExtractor.Models;

namespace DataExtractor.MainWizard
{
   /// <summary>
   /// Логика взаимодействия для PageSelectBackup.xaml
   /// </summary>
   public partial class PageSelectBackup : UserControl, MainWizardPage
   {
      #region Member data
      private MainWizardController TheController;
      private MainWizardModel TheModel;
      /// <summary>
      /// Set when the list raises ListIsEmpty and cleared only on forward activation, so the error
      /// panel survives a return from a later page.
      /// </summary>
      bool TheErrorLoadingBackupFlag;
      #endregion

      #region Initialization methods
      public PageSelectBackup()
      {
         InitializeComponent();
         TheBackupList.SelectionChanged += BackupChanged;
         TheBackupList.ListIsEmpty += ErrorLoadingBackups;
      }

      /// <summary>
      /// Must be called before PageActivated, since Update uses both references.
      /// </summary>
      public void SetController( MainWizardController controller, MainWizardModel model )
      {
         TheController = controller;
         TheModel = model;
         TheBackupList.SetController(TheController);
      }
      #endregion

      #region Public members of Navigation interface
      public string NavItemName()
      {
         return "NavBackup";
      }

      public string HelpTopicName()
      {
         return "24532";
      }

      public void PageActivated( bool goForward )
      {
         // Only forward navigation clears the error flag and rebinds the list to the model; coming
         // back from a later page just re-runs Update on whatever the list currently holds.
         if (goForward)
         {
            TheErrorLoadingBackupFlag = false;
            TheBackupList.SetDataModel( TheModel );
         }
         Update();
      }

      public void PageDeactivated()
      {
      } 

      public bool PageCanBeDeactivated()
      {
         return true;
      }
      #endregion

      #region Private methods
      private void Update()
      {
         // The current selection is passed even when it is null.
         TheModel.SetPageSelectBackupData(TheBackupList.SelectedBackup);
         TheController.CanGoNext = (TheBackupList.SelectedBackup != null);

         if (TheBackupList.SelectedBackup == null)
         {
            TheBackupName.Content              = null;
            TheBackupArchiveName.Text          = null;
            TheBackupSqlDatabaseName.Text      = null;
            // Hidden rather than Collapsed, so the labels keep their layout space while empty.
            TheBackupArchiveNameLabel.Visibility     = Visibility.Hidden;
            TheBackupSqlDatabaseNameLabel.Visibility = Visibility.Hidden;
         }
         else
         {
            TheBackupName.Content              = TheBackupList.SelectedBackup.CurrentCultureDateTime;
            TheBackupArchiveName.Text          = TheBackupList.SelectedBackup.Archive;
            TheBackupSqlDatabaseName.Text      = TheBackupList.SelectedBackup.BackupItem;
            TheBackupArchiveNameLabel.Visibility     = Visibility.Visible;
            TheBackupSqlDatabaseNameLabel.Visibility = Visibility.Visible;
         }

         TheCommonErrorPanel.Visibility = TheErrorLoadingBackupFlag ? Visibility.Visible : Visibility.Collapsed;
         // Formatted on every Update, even while the panel is collapsed, so
         // TheModel.OriginalFarmObjectInfo must be set whenever this page is shown.
         TheCommonErrorPanel.ErrorText  = String.Format(Properties.Resources.ErrorCommonProblemsWithVaultText, TheModel.OriginalFarmObjectInfo.Server);
      }

      #endregion

      #region Controls event handlers
      private void BackupChanged( Object sender, EventArgs e )
      {
         Update();
      }

      private void ErrorLoadingBackups( Object sender, EventArgs e )
      {
         // The flag is set before Update so the error panel appears in the same pass.
         TheErrorLoadingBackupFlag = true;
         Update();
      }

      #endregion
   }
}
