/*
 * Builds the main-toolbar strip for scene search: a button that opens the search window and an
 * editable combo box that runs a quick search when Enter is pressed. The constructor creates the
 * controls and subscribes to three events. The editor service's ready event registers the strip as
 * a custom main toolbar. Panel initialisation restores the combo text and history from user
 * settings, and panel closing saves them. Each successful search moves its expression to the top
 * of a case-insensitive history capped at twenty entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;


namespace RENNOTIX.Editor.SceneSearchService
{
    internal sealed class SceneSearchToolbar
    {
        private const string SETTING_PREFIX = "SceneSearchToolbar.";
        private const string TEXT_KEY = "Text";
        private const string COMBO_ITEMS_KEY = "ComboItems";

        /// <summary>
        /// Upper bound on remembered search expressions in the combo list.
        /// </summary>
        private const int MAX_ITEM_COUNT = 20;

        private readonly SceneSearchService sceneSearchService;

        private readonly ToolStripEx toolbar;
        private readonly ToolStripButton searchButton;
        private readonly ToolStripComboBox searchCombo;


        public SceneSearchToolbar(SceneSearchService service)
        {
            this.sceneSearchService = service;

            this.toolbar = new ToolStripEx();
            // The tag carries the help topic for this toolbar.
            this.toolbar.Tag = new HelpTopic("Scene Searching#Entity Search Toolbar", "Entity Search Toolbar");

            this.searchButton = new ToolStripButton(Properties.Resources.FindIcon)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = "Opens the Scene Search Window"
            };
            this.searchButton.Click += this.SearchButtonClicked;
            this.toolbar.Items.Add(this.searchButton);

            this.searchCombo = new ToolStripComboBox { Width = 150 };
            this.searchCombo.KeyDown += this.SearchComboKeyDown;
            this.toolbar.Items.Add(this.searchCombo);


            IEditorService editorService = ServiceManager.Instance.GetServiceInstance<IEditorService>();
            // The toolbar cannot be added yet; registration waits until the editor signals it
            // accepts custom main toolbars.
            editorService.ReadyForCustomMainToolbars += this.EditorServiceReadyForCustomMainToolbars;

            // We need to hook to the panel service to be able to load the settings and store them when the form is going down
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += this.PanelServiceInitializationFinished;
            panelService.Closing += this.PanelServiceClosing;
        }

        private void PanelServiceClosing(IPanelService service)
        {
            SaveSettings();
        }

        private void PanelServiceInitializationFinished()
        {
            LoadSettings();
        }

        /// <summary>
        /// Stored items are appended to whatever the combo already holds; the saved text is applied
        /// after the list is filled.
        /// </summary>
        private void LoadSettings()
        {
            IUserSettingsService userSettings = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            IUserSettings settings = userSettings.UserSettings;
            string toolbarText;

            List<string> strings;
            if (settings.TryGetSetting(SETTING_PREFIX + COMBO_ITEMS_KEY, out strings))
            {
                this.searchCombo.Items.AddRange(strings.Cast<object>().ToArray());
            }
            if (settings.TryGetSetting(SETTING_PREFIX + TEXT_KEY, out toolbarText))
            {
                this.searchCombo.Text = toolbarText;
            }
        }

        private void SaveSettings()
        {
            IUserSettingsService userSettings = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            IUserSettings settings = userSettings.UserSettings;
            settings.SetUserSetting(SETTING_PREFIX + TEXT_KEY, this.searchCombo.Text);

            // Every combo item is stored as its string form, together with the current text.
            List<string> strings = new List<string>(
                        from object item in this.searchCombo.Items
                        select item.ToString());
            settings.SetUserSetting(SETTING_PREFIX + COMBO_ITEMS_KEY, strings);
        }

        private void EditorServiceReadyForCustomMainToolbars(IEditorService editorService)
        {
            editorService.RegisterCustomMainToolbar(this.toolbar);
        }

        private void SearchComboKeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so only a plain Enter triggers a search, not Shift+Enter
            // or Ctrl+Enter.
            if (e.KeyData == Keys.Return)
            {
                this.PerformSearchAnywhere(this.searchCombo.Text.Trim());
                // Marks the key as consumed so the combo box does no further processing of Enter.
                e.Handled = true;
            }
        }

        private void PerformSearchAnywhere(string expr)
        {
            // Whitespace-only input trims to empty, so nothing is searched and the history is
            // unchanged.
            if (!string.IsNullOrEmpty(expr))
            {
                this.sceneSearchService.SearchAnyWhereInCurrentScene(expr);

                // Removes at most one existing entry matching case-insensitively. For example,
                // with [a, b, c] a search for "B" removes "b", and the insert below gives [B, a,
                // c].
                for (int i = 0; i < this.searchCombo.Items.Count; i++)
                {
                    if (expr.Equals((this.searchCombo.Items[i].ToString()), StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.searchCombo.Items.RemoveAt(i);
                        break;
                    }
                }

                this.searchCombo.Items.Insert(0, expr);

                // At most one entry can exceed the cap after a single insert. With 20 entries and
                // a new expression, the list reaches 21 and index 20, the oldest, is dropped.
                if (this.searchCombo.Items.Count > MAX_ITEM_COUNT)
                {
                    this.searchCombo.Items.RemoveAt(MAX_ITEM_COUNT);
                }

                // Puts the trimmed, searched expression back in the editable box.
                this.searchCombo.Text = expr;
            }
        }

        private void SearchButtonClicked(object sender, EventArgs e)
        {
            this.sceneSearchService.ActivateSearchWindow();
        }
    }
}
