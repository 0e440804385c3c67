/*
 * Binds one ToolStripItem to one Action, keeping the item's enabled, visible, checked and text
 * state in step with the action and forwarding the item's clicks to it. The constructor subscribes
 * to the action's Changed event and the item's Disposed event, then runs UpdateItem and a state
 * refresh so the item starts in sync. A Changed call with stateChanged true touches only Enabled,
 * Visible and Checked. Any other change re-runs UpdateItem for the text, tooltip, image, shortcut
 * display and Name. Disposing the item detaches the binder from the action.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ActionSystem
{
    internal sealed class ActionItemBinder
    {
        public ActionItemBinder(ToolStripItem item, Action action)
        {
            item.Overflow = ToolStripItemOverflow.AsNeeded;
            item.AutoToolTip = false;

            Action = action;
            this.item = item;

            // Storing the binder in Tag lets code that holds only the item reach the binder and
            // its Action.
            item.Tag = this;

            action.Changed += action_Changed;
            item.Disposed += item_Disposed;

            // Action groups get no Click handler, so clicking a group's item never calls
            // Action.Click.
            if (!action.IsActionGroup)
                item.Click += item_Click;

            UpdateItem();
            // Passing true applies Enabled, Visible and Checked, which UpdateItem does not set.
            action_Changed(action, true);
        }

        public Action Action
        {
            get;
            private set;
        }

        private void item_Click(object sender, EventArgs e)
        {
            // Exceptions from the action go to CrashHandler.CrashOnException instead of escaping
            // the Click event.
            try {
                Action.Click();
            } catch (Exception error) {
                CrashHandler.CrashOnException(error);
            }
        }
        private void item_Disposed(object sender, EventArgs e)
        {
            // Detaching here stops the action from calling back into the binder of a disposed
            // item.
            Action.Changed -= action_Changed;
        }

        private void action_Changed(Action sender, bool stateChanged)
        {
            G2Debug.Assert(sender == Action);

            if (stateChanged) {
                bool newEnabled = Action.Enabled;

                if (newEnabled != item.Enabled) {
                    item.Enabled = newEnabled;
                }

                // With HideWhenDisabled, visibility mirrors the enabled state, so a disabled
                // action's item disappears.
                if (Action.HideWhenDisabled) {
                    if (item.Visible != newEnabled) {
                        item.Visible = newEnabled;
                    }
                }

                // Only menu items and tool strip buttons carry a check mark; other item types
                // ignore Checked.
                if (Action.IsCheckable) {
                    var toolStripMI = item as ToolStripMenuItem;
                    var toolStripButton = item as ToolStripButton;

                    if (toolStripMI != null) {
                        toolStripMI.Checked = Action.Checked;
                    } else if (toolStripButton != null) {
                        toolStripButton.Checked = Action.Checked;
                    }
                }
            } else {
                UpdateItem();
            }
        }

        private void UpdateItem()
        {
            // Tooltip mode applies to items on a toolbar or its overflow, not to menus. A toolbar
            // button gives true; a menu entry inside a dropdown gives false.
            bool useToolTip = (item.IsOnOverflow || !item.IsOnDropDown) &&
                !(item.Owner is ContextMenuStrip) &&
                !(item.Owner is MenuStrip);

            if (useToolTip) {
                // Mnemonic markers are removed, and a shortcut is added in brackets. For example,
                // "&Open" with Ctrl+O becomes "Open (Ctrl+O)".
                string noMnemonicName = Action.DisplayName.Replace("&", "");

                if (Action.Shortcut != Keys.None)
                    noMnemonicName += string.Format(" ({0})", keysConverter.ConvertToString(Action.Shortcut));

                item.ToolTipText = string.IsNullOrEmpty(Action.Description) ? noMnemonicName :
                    string.Format("{0}\n{1}", noMnemonicName, Action.Description);

                // With an image and no ToolbarText, the item's existing Text is left unchanged.
                if (Action.Image == null) {
                    item.Text = string.IsNullOrEmpty(Action.ToolbarText) ?
                        Action.DisplayName : Action.ToolbarText;
                } else if (!string.IsNullOrEmpty(Action.ToolbarText)) {
                    item.Text = Action.ToolbarText;
                }
            } else {
                item.Text = Action.DisplayName;

                if (!string.IsNullOrEmpty(Action.Description))
                    item.ToolTipText = Action.Description;
            }

            // The ellipsis is added only to non-empty text of non-group actions.
            if (!string.IsNullOrEmpty(item.Text)) {
                if (!Action.IsActionGroup && Action.UsingEllipses)
                    item.Text += "...";
            }

            item.Image = Action.Image;

            string shortcutKeyDisplayString = "";

            // In tooltip mode the shortcut already appears in the tooltip, so the menu display
            // string stays empty.
            if (!useToolTip && Action.Shortcut != Keys.None)
                shortcutKeyDisplayString = keysConverter.ConvertToString(Action.Shortcut);

            var menuItem = item as ToolStripMenuItem;

            if (Action.Shortcut != Keys.None && menuItem != null)
                menuItem.ShortcutKeyDisplayString = shortcutKeyDisplayString;

            item.Name = Action.QualifiedName;
        }

        private readonly ToolStripItem item;
        private static readonly KeysConverter keysConverter = new KeysConverter();
    }
}
