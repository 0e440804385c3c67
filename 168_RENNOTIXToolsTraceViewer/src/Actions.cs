/*
 * Builds the commands for a trace view and groups them for the toolbar, the context menu and the
 * keyboard. The commands that act on messages share one condition, which the SelectedItems setter
 * keeps in step with the current selection, so they enable and disable together. Their handlers
 * read the same stored selection, mostly only its first item. Clear, Reload and the settings
 * dialog act on the view passed in, and the copy commands build text and hand it to the view. The
 * keyboard group holds the whole context menu group, so each shortcut set on those commands works
 * through it.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Action = ActionSystem.Action;
    using DelegateAction = ActionSystem.DelegateAction;
    using ActionExecuter = ActionSystem.ActionExecuter;
    using ActionGroup = ActionSystem.ActionGroup;
    using Condition = ActionSystem.Condition;
    using Properties;
    using Base;
    using G2Utility;
    using G2Utility.WikiHelp;
    using Trace;
    using ToolsBase.Controls;

    internal sealed class Actions
    {
        private readonly TraceView view;

        private readonly Action showFocusedMessage;

        private readonly Action copySelectedMessages;

        private readonly Action showSettings;

        /// <summary>
        /// Shared enabling condition of the four message commands; only UpdateSelection changes it,
        /// so it reflects the selection only after SelectedItems has been assigned.
        /// </summary>
        private readonly ActionSystem.SimpleCondition itemsSelected =
            new ActionSystem.SimpleCondition(null);

        private readonly ActionGroup toolbarGroup = new ActionGroup(null);

        private readonly ActionGroup contextMenuGroup = new ActionGroup(null);

        private readonly ActionGroup keyboardGroup = new ActionGroup(null);

        /// <summary>
        /// Starts as an empty array so the handlers can enumerate it before any selection is set;
        /// the setter never stores null either.
        /// </summary>
        private IEnumerable<TraceMessage> selectedItems = new TraceMessage[0];

        public Actions(TraceView view)
        {
            this.view = view;

            // --------
            // Copy selected message(s)
            // ...........................................................
            {
                // Ctrl+C copies each selected message in full, one per line.
                var a = new DelegateAction(
                    null,
                    "Copy selected message(s)",
                    itemsSelected,
                    OnCopySelectedMessages);
                a.Image = Resources.Copy;
                a.Shortcut = Keys.Control | Keys.C;
                this.copySelectedMessages = a;
            }

            // --------
            // Copy channel and body of selected message(s)
            // ...........................................................
            Action copySelectedMessagesChannelAndBody;
            {
                var a = new DelegateAction(
                    null,
                    "Copy channel and body of selected message(s)",
                    itemsSelected,
                    OnCopySelectedMessagesChannelAndBody);
                a.Image = Resources.Copy;
                copySelectedMessagesChannelAndBody = a;
            }

            // --------
            // Mark process as terminated
            // ...........................................................
            Action markProcessAsTerminated;
            {
                var a = new DelegateAction(
                    null,
                    "Mark process as terminated",
                    itemsSelected,
                    OnMarkProcessAsTerminated);
                a.Image = Resources.MarkAsTerminated;
                markProcessAsTerminated = a;
            }

            // --------
            // Show selected message
            // ...........................................................
            {
                // Enter opens a dialog for the first selected item only, not for the whole
                // selection.
                var a = new DelegateAction(
                    null,
                    "Show selected message",
                    itemsSelected,
                    OnShowFocusedMessage);
                a.Image = Resources.ShowMessage;
                a.Shortcut = Keys.Enter;
                this.showFocusedMessage = a;
            }

            // --------
            // Clear
            // ...........................................................
            Action clear;
            {
                var a = new DelegateAction(
                    null,
                    "Clear",
                    Condition.True,
                    view.Clear);
                a.Image = Resources.cross;
                clear = a;
            }

            // --------
            // Show settings dialog
            // ...........................................................
            {
                // The view is put in Tag and read back by OnShowSettings to build the dialog.
                var a = new DelegateAction(
                    null,
                    "Show settings dialog",
                    Condition.True,
                    new ActionExecuter(OnShowSettings));
                a.Image = Resources.Action_Settings;
                a.UsingEllipses = true;
                a.Tag = view;
                this.showSettings = a;
            }

            // --------
            // Reload
            // ...........................................................
            Action reload;
            {
                var a = new DelegateAction(
                    null,
                    "Reload",
                    Condition.True,
                    view.Reload);
                a.Image = Resources.arrow_refresh;
                a.Description = "Reloads the view with the contents of the event log (F5)";
                a.Shortcut = Keys.F5;
                reload = a;
            }

            // --------
            // Help
            // ...........................................................
            Action help;
            {
                var a = new DelegateAction(
                    null,
                    "Help",
                    Condition.True,
                    OnHelp);
                a.Image = Resources.question_frame;
                a.Description = "Show help.";
                a.Shortcut = Keys.F1;
                help = a;
            }

            // add actions to toolbar group
            {
                // Clear and settings are the same action objects that are also added to the
                // context menu, so both places show one instance of each.
                ActionGroup g = this.toolbarGroup;
                g.AddAction(clear, true);
                g.AddAction(showSettings, true);
            }

            // add actions to context menu
            {
                ActionGroup g = this.contextMenuGroup;
                g.AddAction(clear, true);
                g.AddAction(showFocusedMessage, true);
                g.AddAction(copySelectedMessages, true);
                g.AddAction(copySelectedMessagesChannelAndBody, true);
                g.AddAction(markProcessAsTerminated, true);
                g.AddAction(showSettings, true);
                g.AddAction(reload, true);
                g.AddAction(help, true);
            }

            // add whole context menu group to keyboard group
            this.keyboardGroup.AddAction(this.contextMenuGroup, true);
        }

        public Action ShowFocusedMessage
        {
            get { return this.showFocusedMessage; }
        }

        public Action ShowSettings
        {
            get { return this.showSettings; }
        }

        public Action CopySelectedMessages
        {
            get { return this.copySelectedMessages; }
        }

        public ActionGroup ToolbarGroup
        {
            get { return this.toolbarGroup; }
        }

        public ActionGroup ContextMenuGroup
        {
            get { return this.contextMenuGroup; }
        }

        public ActionGroup KeyboardGroup
        {
            get { return this.keyboardGroup; }
        }

        public IEnumerable<TraceMessage> SelectedItems
        {
            get
            {
                return this.selectedItems;
            }
            set
            {
                // A null value is stored as an empty sequence, so the handlers can enumerate it
                // and call Any or First without a null check; the condition is then recomputed,
                // which enables or disables every selection command at once.
                this.selectedItems = value ?? Enumerable.Empty<TraceMessage>();
                this.UpdateSelection();
            }
        }

        /// <summary>
        /// Uses only the first selected message: its process key goes to the view, so selecting
        /// messages from several processes marks just one process. Does nothing on an empty
        /// selection.
        /// </summary>
        private void OnMarkProcessAsTerminated()
        {
            if (this.selectedItems.Any())
            {
                var message = this.selectedItems.First();
                this.view.MarkProcessAsTerminated(new ProcessKey(message));
            }
        }

        private void OnCopySelectedMessages()
        {
            // Each message text is trimmed and followed by a line break, so two selected messages
            // give two lines plus a trailing newline; an empty selection sends an empty string.
            var s = new StringBuilder();
            foreach (TraceMessage message in this.selectedItems)
            {
                s.AppendLine(message.ToString().Trim());
            }

            view.SafeSetText(s.ToString());
        }

        private void OnCopySelectedMessagesChannelAndBody()
        {
            var s = new StringBuilder();
            foreach (TraceMessage message in this.selectedItems)
            {
                // Same layout as the full copy, but with only the channel and body text of each
                // message.
                string channelAndBody = message.ToChannelAndBodyString();
                s.AppendLine(channelAndBody.Trim());
            }

            view.SafeSetText(s.ToString());
        }

        /// <summary>
        /// The dialog is built from the view stored in the action's Tag; settings are assigned back
        /// to this view only when the dialog returns OK, and on any other result nothing is
        /// assigned.
        /// </summary>
        private void OnShowSettings(Action a)
        {
            using (var dlg = new SettingsDialog(
                a.Tag as TraceView))
            {
                dlg.Settings = this.view.Settings;
                var result = dlg.ShowDialog(this.view);
                if (result == DialogResult.OK)
                {
                    this.view.Settings = dlg.Settings;
                }
            }
        }

        private void OnShowFocusedMessage()
        {
            // Checks the condition rather than the sequence, so it relies on SelectedItems having
            // gone through the setter; First would throw on an empty sequence.
            if (this.itemsSelected.Value)
            {
                using (var dlg = new MessageView())
                {
                    dlg.Message = this.selectedItems.First();
                    dlg.ShowDialog();
                }
            }
        }

        private void OnHelp()
        {
            // Opens the help topic named for this tool through a shared dispatcher instance, with
            // the view passed as the owner.
            var topic = new HelpTopic("Trace Viewer");
            DisposableSingleton<HelpTopicDispatcher>.Instance.Open(this.view, topic);
        }

        private void UpdateSelection()
        {
            // Runs on every assignment of SelectedItems and is the only place the shared condition
            // changes.
            this.itemsSelected.Value = !this.selectedItems.IsNullOrEmpty();
        }
    }
}
