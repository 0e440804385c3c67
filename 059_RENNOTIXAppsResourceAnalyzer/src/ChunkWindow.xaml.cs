using System.Windows.Controls;
using System.Windows;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for ChunkWindow.xaml
    /// </summary>
    public partial class ChunkWindow : Window
    {
        /// <summary>
        /// Plain window with no content or behaviour of its own.
        /// </summary>
        public ChunkWindow()
        {
            InitializeComponent();
        }
    }
}
