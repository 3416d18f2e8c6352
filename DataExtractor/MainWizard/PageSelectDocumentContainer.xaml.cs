/*
 * Asks the user either to pick a site or similar container in a farm tree, so its database can be
 * located, or to state that the required container was not found and fall back to a known
 * database. The first option is available only when IsAbrCmdLineInstalled, IsAbrSqlAgentInstalled
 * and IsSqlServerInstalled all hold and the farm is not IsSharepoint2007; each unmet condition
 * shows its own warning. Update runs on radio changes, on tree selection and at activation. It
 * sets Next, looks up the selected object's database location through a FarmBrowser, fills the
 * info panel, and records the finding way, location and object in the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.Models;
using Zenbevel.Sharepoint.Client;
using DataExtractor.MainWizard.Controls;
using System.Windows.Media.Imaging;

namespace DataExtractor.MainWizard
{
   /// <summary>
   /// Логика взаимодействия для PageSelectDocumentContainer.xaml
   /// </summary>
   public partial class PageSelectDocumentContainer : UserControl, MainWizardPage
   {

      #region Member data

      private MainWizardController TheController;
      private MainWizardModel TheModel;

      #endregion

      #region Initialization methods
      public PageSelectDocumentContainer()
      {
         InitializeComponent();
         TheDocumentContainerTree.SelectionChanged += DocumentSelectionChanged;
      }

      public void SetController(MainWizardController controller, MainWizardModel model)
      {
         TheController = controller;
         TheModel      = model;
      
         TheDocumentContainerTree.SetController(TheController);
      }
      #endregion

      #region Public members of Navigation interface
      public string NavItemName()
      {
         return "NavDocumentContainer";
      }

      public string HelpTopicName()
      {
         return "24529";
      }

      public void PageActivated(bool goForward)
      {
         // Recomputed on every activation. For example, with SQL Server present but the agent
         // missing, the option is disabled and the fallback radio button is checked below, even if
         // the model held ByDocumentContainer.
         TheUseSelectedContainerRadioButton.IsEnabled = Tools.IsAbrCmdLineInstalled() && Tools.IsAbrSqlAgentInstalled() && Tools.IsSqlServerInstalled() && !TheModel.FarmVersion.IsSharepoint2007();

         // The earlier choice is restored only when it is still allowed.
         if ((TheModel.FindingWay == MainWizardModel.DatabaseFindingWay.ByDocumentContainer) && TheUseSelectedContainerRadioButton.IsEnabled)
         {
            TheUseSelectedContainerRadioButton.IsChecked = true;
         }
         else
         {
            TheRequiredContainerNotFoundRadioButton.IsChecked = true;
         }

         TheDocumentContainerTree.SetDataModel(TheModel);
         // Update is called explicitly after the tree is rebound to the model.
         Update();

         // The warnings are independent of which radio button is checked.
         if (Tools.IsSqlServerInstalled())
         {
            TheNoSqlServerWarning.Visibility = Visibility.Collapsed;
         }
         else
         {
            TheNoSqlServerWarning.Visibility = Visibility.Visible;
         }

         if (Tools.IsAbrSqlAgentInstalled())
         {
            TheNoAbrSqlAgentWarning.Visibility = Visibility.Collapsed;
         }
         else
         {
            TheNoAbrSqlAgentWarning.Visibility = Visibility.Visible;
         }

         if (Tools.IsAbrCmdLineInstalled())
         {
            TheNoAbrCmdLineWarning.Visibility = Visibility.Collapsed;
         }
         else
         {
            TheNoAbrCmdLineWarning.Visibility = Visibility.Visible;
         }

         if (!TheModel.FarmVersion.IsSharepoint2007())
         {
            TheSharePoint2007Warning.Visibility = Visibility.Collapsed;
         }
         else
         {
            TheSharePoint2007Warning.Visibility = Visibility.Visible;
         }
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
         // IsChecked is a nullable bool, so it is compared with true to treat null as unchecked.
         TheUseSelectedContainerPropertyGroup.IsEnabled = TheUseSelectedContainerRadioButton.IsChecked == true;

         if (TheUseSelectedContainerRadioButton.IsChecked == true)
         {
            // Only this option needs a tree selection; the fallback always allows Next.
            TheController.CanGoNext =  (TheDocumentContainerTree.SelectedFarmObject != null);
         }
         else
         {
            TheController.CanGoNext = true;
         }

         // Stays null when nothing is selected or the details carry no Location, and that null
         // reaches the model in either branch.
         FarmObjectLocation location = null;
         if (TheDocumentContainerTree.SelectedFarmObject == null)
         {
            TheInfoPanel.Visibility = Visibility.Collapsed;
         }
         else
         {
            TheFarmObjectName.Content = Tools.FormatFarmObjectName(TheDocumentContainerTree.SelectedFarmObject);
            // A browser is taken from the default farm on each Update and disposed by the using
            // block.
            using (FarmBrowser browser = TheModel.DefaultFarm.GetBrowser())
            {
               FarmObjectDetails details = browser.GetDetails(TheDocumentContainerTree.SelectedFarmObject);
               if (details.Location != null)
               {
                  location = details.Location;
                  TheFarmObjectServerName.Text = location.Server;
                  TheFarmObjectInstanceName.Text = location.Instance;
                  TheFarmObjectDatabaseName.Text = location.Database;
                  TheInfoPanel.Visibility = Visibility.Visible;

                  // Site objects get the site collection icon; every other type gets the site
                  // icon.
                  if (TheDocumentContainerTree.SelectedFarmObject.FarmObjectType == FarmObject.ObjectType.Site)
                  {
                     Uri icon = new Uri("/DataExtractor;component/MainWizard/Controls/Images/sp_site_collection.png", UriKind.Relative);
                     TheFarmObjectImage.Source = new BitmapImage(icon);
                  }
                  else
                  {
                     Uri icon = new Uri("/DataExtractor;component/MainWizard/Controls/Images/sp_site.png", UriKind.Relative);
                     TheFarmObjectImage.Source = new BitmapImage(icon);
                  }
               }
               else
               {
                  TheInfoPanel.Visibility = Visibility.Collapsed;
               }
            }
         }

         if (TheUseSelectedContainerRadioButton.IsChecked == true)
         {
            TheModel.SetPageSelectDocumentContainerData( MainWizardModel.DatabaseFindingWay.ByDocumentContainer, location, TheDocumentContainerTree.SelectedFarmObject);
         }
         else
         {
            // The fallback still passes any location found for a tree selection, but never the
            // selected object itself.
            TheModel.SetPageSelectDocumentContainerData( MainWizardModel.DatabaseFindingWay.ByKnownDatabase, location, null);
         }
      }

      #endregion

      #region Controls event handlers
      private void TheUseSelectedContainerRadioButton_Checked( object sender, RoutedEventArgs e )
      {
         Update();
      }

      private void TheRequiredContainerNotFoundRadioButton_Checked( object sender, RoutedEventArgs e )
      {
         Update();
      }

      private void DocumentSelectionChanged( Object sender, EventArgs e )
      {
         Update();
      }
      #endregion


   }
}
