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
        /// Window around the ChunkViewControl; no behaviour of its own.
        /// </summary>
        public ChunkWindow()
        {
            InitializeComponent();
        }
    }
}
