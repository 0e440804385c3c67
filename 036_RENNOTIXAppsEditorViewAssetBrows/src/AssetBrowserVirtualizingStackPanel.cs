/*
 * Makes the panel's index-based BringIndexIntoView callable by other code as BringIntoView.
 */
using System.Windows.Controls;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public class AssetBrowserVirtualizingStackPanel : VirtualizingStackPanel
    {
        public new void BringIntoView(int index)
        {
            this.BringIndexIntoView(index);
        }
    }
}
