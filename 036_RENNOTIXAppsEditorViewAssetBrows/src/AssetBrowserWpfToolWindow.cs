/*
 * Hosts an AssetBrowserView, built with the favorites manager, in a dockable WPF tool window.
 * Selection, help topics and shortcut keys are all forwarded to that view. Only key-down events
 * are reported as supported; key-up is never handled.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Favorites;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Misc;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public class AssetBrowserWpfToolWindow : WpfToolWindow<AssetBrowserView>, IResourceChooser, IHasHelpTopics,IKeyboardShortcutScope
    {
        public AssetBrowserWpfToolWindow(IFavoritesManager favoritesManager)
            : base(new AssetBrowserView(favoritesManager), "DockKey_UnifiedAssetView")
        {
            // The help tag string is assigned as given.
            Tag = "Help: Asset Browser ; Template";
        }

        /// <summary>
        /// Activates the window first, then moves focus to the view's search field.
        /// </summary>
        public void ActivateAndFocusSearch()
        {
            Activate();
            Control.FocusSearch();
        }

        public IEnumerable<ResourceID> SelectedResources
        {
            get { return Control.SelectedResources; }
        }

        public bool HandleShortcutKey(Keys keys)
        {
            return Control.HandleShortcutKey(keys);
        }

        /// <summary>
        /// Repeat count and previous key state are ignored; every key-down goes to the same
        /// handler.
        /// </summary>
        public bool HandleShortcutKeyDown(System.Windows.Forms.Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(System.Windows.Forms.Keys keys)
        {
            // Always false, consistent with SupportedEvents reporting key-down only.
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        public IEnumerable<HelpTopic> HelpTopics
        {
            get { return Control.HelpTopics; }
        }
    }
}
