using System;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.MainWizard.Controls;
using DataExtractor.Models;
using DataExtractor.Properties;


namespace DataExtractor.MainWizard
{
    public partial class PageSelectLiveFarm : UserControl, MainWizardPage
    {
        /// <summary>
        /// Page for choosing the target farm location. It has no check on leaving.
        /// </summary>
        private MainWizardController _controller;
        private MainWizardModel _model;

        public PageSelectLiveFarm()
        {
            InitializeComponent();
            TheTargetFarmTree.SelectionChanged += new EventHandler(FarmTree_OnSelectionChanged);
        }

        private void FarmTree_OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            _model.SetPageSelectLiveFarm(TheTargetFarmTree.SelectedFarmObject);
            // Next needs a selected farm object.
            _controller.CanGoNext = TheTargetFarmTree.SelectedFarmObject != null;
        }

        public void PageActivated(bool goForward)
        {
            // The tree gets the model on every activation, so it reflects earlier pages.
            TheTargetFarmTree.SetDataModel(_model);
            UpdateNextButton();
        }

        public void PageDeactivated()
        {
        }

        public bool PageCanBeDeactivated()
        {
            return true;
        }

        public void SetController(MainWizardController controller, MainWizardModel model)
        {
            _controller = controller;
            _model = model;
            TheTargetFarmTree.SetController(_controller);
        }

        public string NavItemName()
        {
            return "NavTargetFolder";
        }

        public string HelpTopicName()
        {
            return "24536";
        }
    }
}
