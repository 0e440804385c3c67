namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.G2Utility;
    using TelmeVex;
    /// <summary>
    /// Builds and shows the right-click menus of the sequence editor for tracks, items and handles.
    /// Each menu is built anew on every popup, so enabled states reflect the selection at that
    /// moment.
    /// </summary>
    internal class ContextMenus
    {
        #region Creation

        private readonly SequenceEditorControl editor;
        public ContextMenus(SequenceEditorControl editor)
        {
            this.editor = editor;
        }

        #endregion

        /// <summary>
        /// Shows the menu for a click on a track or group title. Editing commands appear only when
        /// the editor is not read-only and the hit was in a title area.
        /// </summary>
        public void PopupNodeContextMenu(Point position, Action onContextMenuOpenedCallback = null, Action onContextMenuClosedCallback = null)
        {
            var commands = new List<ToolStripItem>();

            var isTrackArea = editor.HitTestInfo.Area == HitTestArea.TrackTitleArea ||
                              editor.HitTestInfo.Area == HitTestArea.GroupTitleArea;

            if (!editor.ReadOnly)
            {
                if (isTrackArea)
                {
                    AddContextMenuItem(commands, "Delete", Resources.Delete, OnDeleteNodesClicked, CanDeleteSelection());

                    commands.Add(new ToolStripSeparator());

                    AddContextMenuItem(commands, "Lock", Resources.Lock, OnLockNodesClicked, CanLockNodes());
                    AddContextMenuItem(commands, "Unlock", Resources.Unlock, OnUnlockNodesClicked, CanUnlockNodes());
                    commands.Add(new ToolStripSeparator());
                }
            }

            // Track-specific commands are added only when exactly one node is selected, so
            // HeadNode is the node they apply to.
            if (NxEnum.Count<ISequenceNode>(editor.Selection.Nodes) == 1)
            {
                var track = editor.Selection.HeadNode;

                track.AddContextCommandsToList(editor, editor.HitTestInfo, commands);
            }

            ShowContextMenu(position, commands, onContextMenuOpenedCallback, onContextMenuClosedCallback);
        }

        /// <summary>
        /// Shows the menu for a click on a track item. Item-specific commands are added only when
        /// exactly one item is selected; otherwise item stays null.
        /// </summary>
        public void PopupItemContextMenu(Point position, Action onContextMenuOpenedCallback = null, Action onContextMenuClosedCallback = null)
        {
            var commands = new List<ToolStripItem>();
            var item = default(ITrackItem);

            if (NxEnum.Count<ITrackItem>(editor.Selection.TrackItems) == 1)
            {
                item = editor.Selection.HeadTrackItem;
            }

            if (!editor.ReadOnly)
            {
                if (item != null)
                {
                    if (item.Editor != null)
                    {
                        // The handle is inserted only if RaiseBeginningChanges agrees, but
                        // RaiseEndedChanges is always called so every begin is paired with an end.
                        commands.Add(new ToolStripMenuItem("Add new handle", null,
                            (_, __) =>
                            {
                                if (editor.RaiseBeginningChanges("Add new handle"))
                                {
                                    editor.TrackItemEditors.InsertNewHandle(position);
                                }
                                editor.RaiseEndedChanges();
                            }) { Enabled = true });
                    }

                    commands.Add(new ToolStripSeparator());
                }

                var editItemCommands = new List<ToolStripItem>();

                AddContextMenuItem(editItemCommands, "Delete", Resources.Delete, OnDeleteItemsClicked, CanDeleteSelection());
                // ItemHasErrors reads HeadTrackItem without a null check, so this line needs a
                // selection that has a head item.
                AddContextMenuItem(editItemCommands, "Errors...", Resources.Warning, OnErrorsClicked, ItemHasErrors());
                editItemCommands.Add(new ToolStripSeparator());

                AddContextMenuItem(editItemCommands, "Group", Resources.Group, OnGroupItemsClicked, CanGroupItems());
                AddContextMenuItem(editItemCommands, "Ungroup", Resources.Ungroup, OnUngroupItemsClicked, CanUngroupItems());
                editItemCommands.Add(new ToolStripSeparator());

                AddContextMenuItem(editItemCommands, "Lock", Resources.Lock, OnLockItemsClicked, CanLockItems());
                AddContextMenuItem(editItemCommands, "Unlock", Resources.Unlock, OnUnlockItemsClicked, CanUnlockItems());
                editItemCommands.Add(new ToolStripSeparator());

                AddContextMenuItem(editItemCommands, "Align Left", Resources.AlignObjectsLeft, OnAlignLeftItemsClicked, CanAlignItems());
                AddContextMenuItem(editItemCommands, "Align Right", Resources.AlignObjectsRight, OnAlignRightItemsClicked, CanAlignItems());
                // Arrange Side by Side is always enabled, unlike the align commands that check
                // CanAlignItems.
                AddContextMenuItem(editItemCommands, "Arrange Side by Side", Resources.ArrangeSideBySide, OnArrangeItemsSideBySideClicked, true);
                editItemCommands.Add(new ToolStripSeparator());

                // The editing block goes before the item's own commands, so the shared commands
                // always come first in the menu.
                commands.AddRange(editItemCommands.ToArray());
            }

            if (item != null)
            {
                var commandList = item.GetContextCommands();
                if (commandList != null)
                {
                    commands.AddRange(commandList);
                }
            }

            ShowContextMenu(position, commands, onContextMenuOpenedCallback, onContextMenuClosedCallback);
        }

        /// <summary>
        /// Shows the menu for a click on a handle. HeadHandle and its Editor are dereferenced
        /// unconditionally, so a handle with an editor must be selected.
        /// </summary>
        public void PopupHandleContextMenu(Point position, Action onContextMenuOpenedCallback = null, Action onContextMenuClosedCallback = null)
        {
            var commands = new List<ToolStripItem>();

            if (!editor.ReadOnly)
            {
                var editHandleCommands = new List<ToolStripItem>();

                AddContextMenuItem(editHandleCommands, "Delete", Resources.Delete, OnDeleteHandlesClicked, CanDeleteHandles());

                commands.AddRange(editHandleCommands.ToArray());

                commands.Add(new ToolStripSeparator());
            }

            var itemEditor = this.editor.Selection.HeadHandle.Editor;
            var commandList = itemEditor.GetContextCommands(this.editor);
            if (commandList!=null)
            {
                commands.AddRange(commandList);
            }

            ShowContextMenu(position, commands, onContextMenuOpenedCallback, onContextMenuClosedCallback);
        }

        /// <summary>
        /// Builds a fresh ContextMenuStrip from the given items and shows it at the position,
        /// relative to the editor.
        /// </summary>
        private void ShowContextMenu(Point position, IEnumerable<ToolStripItem> commands, Action onOpenedCallback = null, Action onClosedCallback = null)
        {
            var cms = new ContextMenuStrip();
            cms.Items.AddRange(commands.ToArray());
            if (onOpenedCallback != null)
            {
                cms.Opened += (sender, e) => onOpenedCallback();
            }
            if (onClosedCallback != null)
            {
                cms.Closed += (sender, e) => onClosedCallback();
            }

            // Separators are added freely by the callers and by track, item and editor command
            // lists, so adjacent duplicates are collapsed here before showing.
            NxCommon.HideDoubleSeparators(cms);

            cms.Show(editor, position);
        }

        #region CanDelete/OnDelete

        /// <summary>
        /// Checks if the current selection can be deleted
        /// </summary>
        /// <returns>True, if the selection can be deleted</returns>
        private bool CanDeleteSelection()
        {
            return editor.CanDeleteSelection();
        }

        /// <summary>
        /// Deletes the selected Node
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnDeleteNodesClicked(object sender, EventArgs e)
        {
            editor.DeleteSelection();
        }

        /// <summary>
        /// Checks if the currently selected node(s) can be locked
        /// </summary>
        /// <returns>True, if the selected items can be locked</returns>
        private bool CanLockNodes()
        {
            // True only if at least one selected node is a track that is not yet locked. Non-track
            // nodes never count.
            return editor.Selection.Nodes != null &&
                   !editor.Selection.Nodes.Objects().IsEmpty() &&
                   NxEnum.Cast<ISequenceNode>(editor.Selection.Nodes).Any(node => node is ITrack && !editor.TrackLayout.IsNodeLocked(node));
        }

        /// <summary>
        /// Locks the currently selected track(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnLockNodesClicked(object sender, EventArgs e)
        {
            editor.LockSelection();
        }

        /// <summary>
        /// Checks if the currently selected node(s) can be unlocked
        /// </summary>
        /// <returns>True, if the selected items can be unlocked</returns>
        private bool CanUnlockNodes()
        {
            // True only if at least one selected node is a track that is currently locked.
            return editor.Selection.Nodes != null &&
                   !editor.Selection.Nodes.Objects().IsEmpty() &&
                   NxEnum.Cast<ISequenceNode>(editor.Selection.Nodes).Any(node => node is ITrack && editor.TrackLayout.IsNodeLocked(node));
        }

        /// <summary>
        /// Unlocks the currently selected track(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnUnlockNodesClicked(object sender, EventArgs e)
        {
            editor.UnlockSelection();
        }

        /// <summary>
        /// Deletes the currently selected item(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnDeleteItemsClicked(object sender, EventArgs e)
        {
            editor.DeleteSelection();
        }

        #endregion

        #region CanGroup/OnGroup

                /// <summary>
        /// Checks if the currently selected item(s) can be grouped
        /// </summary>
        /// <returns>True, if the selected items can be grouped</returns>
        private bool CanGroupItems()
        {
            // Grouping needs at least two selected items; a single item cannot form a group.
            return editor.Selection.Type == SelectionType.Item && editor.Selection.Count > 1;
        }

        /// <summary>
        /// Lists each error of the head item on its own line as " - description". A null
        /// ErrorMessages gives an empty list.
        /// </summary>
        private void OnErrorsClicked(object sender, EventArgs e)
        {
            using (var dialog = new ErrorDescriptionDialog())
            {
                var messages = new StringBuilder();
                var errors = editor.Selection.HeadTrackItem.ErrorMessages ?? Enumerable.Empty<ErrorMessage>();
                foreach (var error in errors)
                {
                    messages.AppendFormat(" - {0}{1}", error.Description, Environment.NewLine);
                }
                dialog.SetErrorText(messages.ToString());

                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Checks if the currently selected item(s) has error(s)
        /// </summary>
        /// <returns>True, if the selected items has error(s)</returns>
        private bool ItemHasErrors()
        {
            return editor.Selection.HeadTrackItem.HasErrors;
        }
        /// <summary>
        /// groups the currently selected item(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnGroupItemsClicked(object sender, EventArgs e)
        {
            editor.GroupSelection();
        }

        /// <summary>
        /// Checks if the currently selected item(s) can be ungrouped
        /// </summary>
        /// <returns>True, if the selected items can be ungrouped</returns>
        private bool CanUngroupItems()
        {
            // True when at least one selected item already belongs to an item group.
            if (editor.Selection.IsEmpty)
                return false;

            if (editor.Selection.Type != SelectionType.Item)
                return false;

            foreach (var item in editor.Selection.TrackItems)
            {
                if (editor.TrackItems.IsInItemGroup(item))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// ungroups the currently selected item(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnUngroupItemsClicked(object sender, EventArgs e)
        {
            editor.UngroupSelection();
        }

        #endregion

        #region CanLock/OnLock

        /// <summary>
        /// Checks if the currently selected item(s) can be locked
        /// </summary>
        /// <returns>True, if the selected items can be locked</returns>
        private bool CanLockItems()
        {
            // Offered for any non-empty item selection, whatever the current lock state of the
            // items.
            return !editor.Selection.IsEmpty && editor.Selection.Type == SelectionType.Item;
        }

        /// <summary>
        /// Locks the currently selected item(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnLockItemsClicked(object sender, EventArgs e)
        {
            editor.LockSelection();
        }

        /// <summary>
        /// Checks if the currently selected item(s) can be unlocked
        /// </summary>
        /// <returns>True, if the selected items can be unlocked</returns>
        private bool CanUnlockItems()
        {
            return !editor.Selection.IsEmpty && editor.Selection.Type == SelectionType.Item;
        }

        /// <summary>
        /// Unlocks the currently selected item(s)
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnUnlockItemsClicked(object sender, EventArgs e)
        {
            editor.UnlockSelection();
        }

        #endregion

        #region CanAlign/OnAlign

        /// <summary>
        /// Checks if the currently selected items can be aligned relatively to each other
        /// </summary>
        /// <returns>True, if the selected items can be aligned</returns>
        private bool CanAlignItems()
        {
            if (editor.Selection.IsEmpty || editor.Selection.Type != SelectionType.Item)
                return false;

            return editor.TrackItems.CanAlignSelection();
        }

        /// <summary>
        /// Aligns all currently selected items to the start of the head item
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnAlignLeftItemsClicked(object sender, EventArgs e)
        {
            // Left alignment uses the head item's start as the common time; true selects alignment
            // by start.
            editor.TrackItems.AlignSelection(editor.Selection.HeadTrackItem.Start, true);
        }

        /// <summary>
        /// Aligns all currently selected items to the end of the head item
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnAlignRightItemsClicked(object sender, EventArgs e)
        {
            // An item with a LoopCount of int.MaxValue uses Start + Length as its end. Other items
            // use CalcItemEndTime, which can account for their loops.
            if (editor.Selection.HeadTrackItem.LoopCount == int.MaxValue)
                editor.TrackItems.AlignSelection(editor.Selection.HeadTrackItem.Start + editor.Selection.HeadTrackItem.Length, false);
            else
                editor.TrackItems.AlignSelection(editor.TrackItems.CalcItemEndTime(editor.Selection.HeadTrackItem), false);
        }

        /// <summary>
        /// Arranges all selected track items side by side
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnArrangeItemsSideBySideClicked(object sender, EventArgs e)
        {
            editor.TrackItems.ArrangeSelectionSideBySide();
        }

        #endregion

        #region CanDelete/OnDelete

        /// <summary>
        /// Checks if the handles can be deleted that are currently selected
        /// </summary>
        /// <returns>True, if the handles can be deleted</returns>
        private bool CanDeleteHandles()
        {
            return CanDeleteSelection();
        }

        /// <summary>
        /// Deletes the selected handle
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void OnDeleteHandlesClicked(object sender, EventArgs e)
        {
            editor.DeleteSelection();
        }

        #endregion

        #region add context menu item

        /// <summary>
        /// Adds a command entry to the context menu
        /// </summary>
        /// <param name="commandList">the existing command list</param>
        /// <param name="name">the name of the command</param>
        /// <param name="image">the image that represents the command</param>
        /// <param name="clickHandler">the method to call when hit</param>
        /// <param name="enabled">flag: is the command enabled</param>
        private void AddContextMenuItem(List<ToolStripItem> commandList, string name, Bitmap image, EventHandler clickHandler, bool enabled)
        {
            // Magenta pixels of the resource bitmap are made transparent. The bitmap itself is
            // changed, so the same resource is treated again on every popup.
            image.MakeTransparent(Color.Magenta);
            commandList.Add(new ToolStripMenuItem(name, image, clickHandler) { Enabled = enabled });
        }

        #endregion
    }
}
