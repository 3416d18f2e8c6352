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
            get { return (string)GetValue(IndicatorTextProperty); }
            set { SetValue(IndicatorTextProperty, value); }
        }


        // Using a DependencyProperty as the backing store for IndicatorText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IndicatorTextProperty =
            DependencyProperty.Register("IndicatorText", typeof(String),
            typeof(LoadingIndicator), new PropertyMetadata(null, new PropertyChangedCallback(OnIndicatorTextChanged)));

        /// <summary>
        /// Bindings, styles and the CLR property set the dependency property, and this callback
        /// copies the value into the label.
        /// </summary>
        private static void OnIndicatorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingIndicator control = d as LoadingIndicator;
            control.TheText.Content = e.NewValue as string;
        }
    }
}
