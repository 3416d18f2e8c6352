using System;
using System.Windows;
using System.Windows.Controls;

namespace DataExtractor.MainWizard.Controls
{
    /// <summary>
    /// Interaction logic for LoadingIndicator.xaml
    /// </summary>
    public partial class LoadingIndicator : UserControl
    {
        public LoadingIndicator()
        {
            InitializeComponent();
        }

        public string IndicatorText
        {
            // Content stays null until a value is set, so this getter can only be read after
            // IndicatorText has been assigned.
            get { return TheText.Content.ToString(); }
            set { TheText.Content = value; }
        }


        // Using a DependencyProperty as the backing store for IndicatorText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("IndicatorText", typeof(String),
            typeof(LoadingIndicator), new PropertyMetadata(null, new PropertyChangedCallback(OnIndicatorTextChanged)));

        /// <summary>
        /// Bindings and styles set the dependency property, and this callback copies the value into
        /// the label. Setting the CLR property directly does not update the dependency property.
        /// </summary>
        private static void OnIndicatorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingIndicator control = d as LoadingIndicator;
            control.IndicatorText = e.NewValue as string;
        }
    }
}
