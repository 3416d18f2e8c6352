/*
 * Wraps a text block so wizard pages can set their header text through the HeaderName property.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace DataExtractor.MainWizard
{
    public partial class WizardPageHeader : UserControl
    {
        public WizardPageHeader()
        {
            InitializeComponent();
        }

        public String HeaderName
        {
            get { return TheHeaderNameTextBlock.Text; }
            set { TheHeaderNameTextBlock.Text = value; }
        }
    }
}
