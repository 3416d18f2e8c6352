/*
 * Lets the user pick one of three extraction ways with radio buttons and writes the choice into
 * the shared wizard model. On activation the page checks the selected objects in the model. When
 * they span more than one site collection, the SharePoint-format and live-site options are
 * disabled and the page falls back to as-is. Activation and each Checked handler route through
 * Update, which reads the buttons back into an enum value and always lets the wizard move on.
 * SetController must run before activation, since the other members use the stored controller and
 * model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DataExtractor.MainWizard
{
    public partial class PageSpecifyDataExtractionWay : UserControl, MainWizardPage
    {
        private MainWizardController TheController;
        private MainWizardModel TheModel;

        public PageSpecifyDataExtractionWay()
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
            return "NavDataExtractionWay";
        }

        public string HelpTopicName()
        {
            return "24535";
        }

        public void PageActivated(bool goForward)
        {
            bool selectedObjectsAreFromDifferentSiteCollections = AreSelectedObjectsFromDifferentSiteCollections();
            TheExtractInSharePointFormatRadioButton.IsEnabled = !selectedObjectsAreFromDifferentSiteCollections;
            TheExtractToLiveSiteRadioButton.IsEnabled = !selectedObjectsAreFromDifferentSiteCollections;

            // Starting from as-is means a saved choice that is now disabled ends up as as-is
            // rather than as a disabled checked button. For example, live-site becomes as-is after
            // picking objects from two site collections.
            TheExtractAsIsRadioButton.IsChecked = true;

            if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.InSharePointFormat && TheExtractInSharePointFormatRadioButton.IsEnabled)
            {
                TheExtractInSharePointFormatRadioButton.IsChecked = true;
            }
            else if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite && TheExtractToLiveSiteRadioButton.IsEnabled)
            {
                TheExtractToLiveSiteRadioButton.IsChecked = true;
            }

            // Called explicitly because setting IsChecked on a button that is already checked
            // raises no Checked event, so the model could otherwise keep a stale value.
            Update();
        }

        public void PageDeactivated()
        {
        }

        public bool PageCanBeDeactivated()
        {
            return true;
        }

        private void Update()
        {
            TheModel.SetPageSpecifyDataExtractionWayData(MakeDataExtractionWay());

            TheController.CanGoNext = true;
        }

        /// <summary>
        /// Checks the buttons in order; when neither of the first two is checked the result is
        /// live-site.
        /// </summary>
        private MainWizardModel.DataExtractionWay MakeDataExtractionWay()
        {
            if (TheExtractAsIsRadioButton.IsChecked == true)
            {
                return MainWizardModel.DataExtractionWay.AsIs;
            }
            else if (TheExtractInSharePointFormatRadioButton.IsChecked == true)
            {
                return MainWizardModel.DataExtractionWay.InSharePointFormat;
            }
            else
            {
                return MainWizardModel.DataExtractionWay.ToLiveSite;
            }
        }

        /// <summary>
        /// The first non-empty site collection URL becomes the reference, and any later URL that
        /// differs returns true at once. An empty list gives false. With URLs A, A, B the third
        /// object returns true; empty URLs before the first non-empty one are skipped as the
        /// reference.
        /// </summary>
        private bool AreSelectedObjectsFromDifferentSiteCollections()
        {
            List<ObjectToExtract> objectsToExtract = TheModel.ObjectsToExtract;

            string mainSiteCollectionUrl = null;

            foreach (ObjectToExtract objectToExtract in objectsToExtract)
            {
                if (String.IsNullOrEmpty(mainSiteCollectionUrl))
                {
                    mainSiteCollectionUrl = objectToExtract.TheFarmObject.SiteCollectionUrl;
                }

                if (mainSiteCollectionUrl != objectToExtract.TheFarmObject.SiteCollectionUrl)
                {
                    return true;
                }
            }

            return false;
        }

        private void TheExtractAsIsRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TheExtractInSharePointFormatRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TheExtractToLiveSiteRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }
    }
}
