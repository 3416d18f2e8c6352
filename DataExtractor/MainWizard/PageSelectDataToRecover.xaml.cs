/*
 * Lets the user check objects to extract in a tree control that has two modes: classic browsing
 * and a search mode driven by the text box. The tree's check and search-count events lead to
 * Update. Update saves the checked objects into the model and enables Next when at least one is
 * checked. The tree's error events only reveal panels, which are collapsed again on the next
 * activation. Search and Clear switch both the tree and this page between the two modes. Back is
 * disabled while the tree reports processing, and focus on the search box makes Search, instead of
 * the wizard's Next, the default button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.Models;
using Zenbevel.Sharepoint.Client;
using DataExtractor.MainWizard.Controls;
using DataExtractor.MainWizard;

namespace DataExtractor.MainWizard
{
   /// <summary>
   /// Логика взаимодействия для PageSelectDataToRecover.xaml
   /// </summary>
   public partial class PageSelectDataToRecover : UserControl, MainWizardPage
   {
      #region Member data

      private MainWizardController TheController;
      private MainWizardModel TheModel;
      /// <summary>
      /// True from a Search click until Clear is clicked or the page is activated again;
      /// UpdateVisibility reads it.
      /// </summary>
      private bool TheIsSearchModeFlag;

      #endregion

      #region Initialization methods
      public PageSelectDataToRecover()
      {
         InitializeComponent();
         TheIsSearchModeFlag = false;

         TheDataToExtractTree.CheckItemChanged               += CheckItemChanged;
         TheDataToExtractTree.SearchItemCountChanged         += SearchItemCountChanged;
         TheDataToExtractTree.TreeIsEmpty                    += TreeIsEmpty;
         TheDataToExtractTree.ErrorDatabaseDoesntContainSharepointData += ErrorDatabaseDoesntContainSharepointData;
         TheDataToExtractTree.ErrorDatabaseIncompatibilityException += ErrorDatabaseIncompatibilityException;
         TheDataToExtractTree.ProcessingStarted              += ProcessingStarted;
         TheDataToExtractTree.ProcessingEnded                += ProcessingEnded;
      }

      public void SetController( MainWizardController controller, MainWizardModel model)
      {
         TheController = controller;
         TheModel = model;
         TheDataToExtractTree.SetController(TheController);
      }

      #endregion

      #region Public members of Navigation interface



      public string NavItemName()
      {
         return "NavDataToRecover";
      }

      public string HelpTopicName()
      {
         return "24534";
      }

      /// <summary>
      /// Runs on every activation, in either direction, so returning from a later page also drops
      /// any active search.
      /// </summary>
      public void PageActivated(bool goForward)
      {
         // Error panels are collapsed before the tree is rebound, so an error event raised while
         // the tree loads this model can show its panel again.
         CollapseAllErrorPanels();
         TheDataToExtractTree.SetDataModel( TheModel );
         TheIsSearchModeFlag = false;
         TheDataToExtractTree.SwitchToClassicMode();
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

      /// <summary>
      /// The only place the tree's error panels are hidden; the tree's event handlers only ever
      /// show them.
      /// </summary>
      void CollapseAllErrorPanels()
      {
         TheDatabaseHaveNoDataPanel.Visibility             = Visibility.Collapsed;
         TheDatabaseDoesntContainSharepointData.Visibility = Visibility.Collapsed;
         TheDatabaseIncompatibilityErrorPanel.Visibility   = Visibility.Collapsed;
      }

      private void Update()
      {
         // The count of this list decides whether Next is enabled, so checking nothing blocks the
         // wizard here.
         List<ObjectToExtract> selected = TheDataToExtractTree.ObjectToExtract;
         TheModel.SetPageSelectDataToRecoverData(selected);
         UpdateVisibility();
         // An empty query cannot be searched; in search mode the button is collapsed anyway.
         TheSearchButton.IsEnabled =  !String.IsNullOrEmpty(TheSearchTextBox.Text);
         TheController.CanGoNext =  selected.Count > 0;
         // Shown as a plain number, but visible only in search mode.
         TheFoundItemCount.Text = String.Format("{0}", TheDataToExtractTree.GetSearchItemCount());
      }

      /// <summary>
      /// In search mode the query box is disabled, so the query cannot change under displayed
      /// results, and Clear replaces Search. In classic mode the result widgets are Hidden and keep
      /// their space, while Clear is Collapsed.
      /// </summary>
      void UpdateVisibility()
      {
         if (TheIsSearchModeFlag)
         {
            TheFoundTextBlock.Visibility     = Visibility.Visible;
            TheFoundItemCount.Visibility     = Visibility.Visible;
            TheSelectAllButton.Visibility     = Visibility.Visible;
            TheClearButton.Visibility        = Visibility.Visible;
            TheSearchButton.Visibility       = Visibility.Collapsed;
            TheSearchTextBox.IsEnabled       = false;
         }
         else
         {
            TheFoundTextBlock.Visibility     = Visibility.Hidden;
            TheFoundItemCount.Visibility     = Visibility.Hidden;
            TheSelectAllButton.Visibility    = Visibility.Hidden;
            TheClearButton.Visibility        = Visibility.Collapsed;
            TheSearchButton.Visibility       = Visibility.Visible;
            TheSearchTextBox.IsEnabled       = true;
         }
      }

      #endregion

      #region Control event handlers

      private void CheckItemChanged( Object sender, EventArgs e )
      {
         Update();
      }

      private void SearchItemCountChanged( Object sender, EventArgs e )
      {
         Update();
      }

      /// <summary>
      /// These error handlers do not call Update, so Next keeps whatever state the last Update set.
      /// </summary>
      private void TreeIsEmpty( Object sender, EventArgs e )
      {
         TheDatabaseHaveNoDataPanel.Visibility = Visibility.Visible;
      }

      private void ErrorDatabaseDoesntContainSharepointData( Object sender, EventArgs e )
      {
         TheDatabaseDoesntContainSharepointData.Visibility = Visibility.Visible;
      }

      private void ErrorDatabaseIncompatibilityException( Object sender, EventArgs e )
      {
         TheDatabaseIncompatibilityErrorPanel.Visibility = Visibility.Visible;
      }

      /// <summary>
      /// Back is re-enabled only when the tree raises ProcessingEnded for this start.
      /// </summary>
      private void ProcessingStarted( Object sender, EventArgs e )
      {
         TheController.CanGoBack = false;
      }

      private void ProcessingEnded( Object sender, EventArgs e )
      {
         TheController.CanGoBack = true;
      }

      /// <summary>
      /// No Update call here; the model and Next change only if the tree reports the new checks
      /// through CheckItemChanged.
      /// </summary>
      private void SelectAllLinkClicked( Object sender, RoutedEventArgs e )
      {
         TheDataToExtractTree.SelectAllInSearch();
      }

      private void TheSearchTextBox_GotFocus( object sender, RoutedEventArgs e )
      {
         // Enter in the search box then runs the search instead of moving the wizard on; the null
         // check covers focus arriving before SetController.
         TheSearchButton.IsDefault = true;
         if (TheController != null)
         {
            TheController.SetNextDefault(false);
         }
      }

      private void TheSearchTextBox_LostFocus( object sender, RoutedEventArgs e )
      {
         TheSearchButton.IsDefault = false;
         if (TheController != null)
         {
            // Restores Next as the default button once the search box loses focus.
            TheController.SetNextDefault(true);
         }
      }

      private void TheSearchTextBox_TextChanged( object sender, TextChangedEventArgs e )
      {
         // Keeps the Search button's enabled state in step with the text.
         Update();
      }

      private void TheClearButton_Click( object sender, RoutedEventArgs e )
      {
         TheIsSearchModeFlag = false;
         TheDataToExtractTree.SwitchToClassicMode();
         Update();
      }

      private void TheSearchButton_Click( object sender, RoutedEventArgs e )
      {
         TheIsSearchModeFlag = true;
         // The text is passed unchanged; the button is enabled only when it is non-empty.
         TheDataToExtractTree.SwitchToSearchMode(TheSearchTextBox.Text);
         Update();
      }

      #endregion

   }
}
