/*
 * Turns ActionGroup contents into WPF MenuItems. Nested groups become submenus by recursion, and
 * each leaf item's click is wired to its action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ActionSystem
{
    /// <summary>
    /// Fills a WPF element's context menu from action groups, as ActionGroup does for WinForms
    /// tool strips.
    /// </summary>
    public static class ActionsToWpfContextMenu
    {
        /// <summary>
        /// Replaces the element's context menu entries with the actions of the groups, one
        /// separated block a group.
        /// </summary>
        public static void RebuildContextMenu(FrameworkElement element, IEnumerable<ActionGroup> groups)
        {
            // An existing ContextMenu is kept and only its items are replaced, so any other
            // settings on the menu stay as they were.
            if (element.ContextMenu == null)
            {
                element.ContextMenu = new ContextMenu();
            }

            ItemCollection items = element.ContextMenu.Items;
            items.Clear();

            // Null and empty groups are skipped. A separator is added only when items already
            // exist, so none appears before the first visible block. If every action of the first
            // group is hidden, it adds nothing, and no separator comes before the next group.
            foreach (ActionGroup group in groups.Where(g => g != null && !g.IsEmpty))
            {
                if (items.Count > 0)
                {
                    items.Add(new Separator());
                }
                AddActions(items, group);
            }
        }

        private static void AddActions(ItemCollection items, ActionGroup group)
        {
            foreach (Action action in group.Actions)
            {
                // A disabled action is left out only when it asks to be hidden. Otherwise it is
                // shown greyed out.
                if (action.HideWhenDisabled && !action.Enabled)
                {
                    continue;
                }

                MenuItem item = new MenuItem { Header = action.DisplayName, IsEnabled = action.Enabled };
                // A nested group becomes a submenu and gets no click handler or check state of its
                // own.
                if (action.IsActionGroup)
                {
                    AddActions(item.Items, (ActionGroup)action);
                }
                else
                {
                    item.IsCheckable = action.IsCheckable;
                    // Check and enabled state are copied when the menu is built, so later changes
                    // to the action show only after the next rebuild.
                    item.IsChecked = action.Checked;
                    Action clicked = action;
                    item.Click += (sender, e) =>
                    {
                        // Exceptions thrown by the action are caught and passed to
                        // CrashHandler.CrashOnException, so they do not leave the WPF click
                        // handler.
                        try
                        {
                            clicked.Click();
                        }
                        catch (System.Exception error)
                        {
                            CrashHandler.CrashOnException(error);
                        }
                    };
                }
                items.Add(item);
            }
        }
    }
}
