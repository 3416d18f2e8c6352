/*
 * Code-behind for a header control whose HeaderName property reads and writes the text of its
 * HeaderNameTextBlock element.
 */
using System.Windows.Controls;

namespace DataExtractor
{
    public partial class PageHeader : UserControl
    {
        public PageHeader()
        {
            InitializeComponent();
        }

        public string HeaderName
        {
            get { return HeaderNameTextBlock.Text; }
            set { HeaderNameTextBlock.Text = value; }
        }
    }
}
