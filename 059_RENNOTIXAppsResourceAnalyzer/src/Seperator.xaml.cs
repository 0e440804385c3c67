using System.Windows.Controls;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for Seperator.xaml
    /// </summary>
    public partial class Seperator : UserControl
    {
        /// <summary>
        /// Empty control with no layout or behaviour of its own.
        /// </summary>
        public Seperator()
        {
            InitializeComponent();
        }
    }
}
