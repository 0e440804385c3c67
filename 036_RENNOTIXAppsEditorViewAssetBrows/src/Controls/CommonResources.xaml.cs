/*
 * Code-behind for a XAML resource dictionary; its constructor loads the markup.
 */
using System.Windows;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    public partial class CommonResources : ResourceDictionary
    {
        public CommonResources()
        {
            InitializeComponent();
        }
    }
}
