/*
 * Shows the current command context's redo and undo stacks as one list, and lets a double-click
 * step the context back or forward to a chosen row. The view listens to
 * CommandManager.ContextChange to rebind to whichever context is current, and to that context's
 * StackChange to rebuild the list. Fill places the redo entries first and records their count, so
 * the double-click handler can turn a row index into a redo or undo count.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Tools.Editor.Views.CommandHistory
{
    /// <summary>
    /// Lists the commands of the current command context: undone ones (redoable) at the top,
    /// then the undo stack, most recent first. Double-clicking a row undoes or redoes up to and
    /// including it.
    /// </summary>
    public class CommandHistoryView : DockWindow
    {
        private readonly ListBox list;
        private CommandContext context;
        /// <summary>
        /// Number of leading rows that are redo entries. Fill resets it on every rebuild, and it is
        /// 0 when there is no context.
        /// </summary>
        private int redoCount;

        public CommandHistoryView()
        {
            Text = "Command History";
            list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            list.DoubleClick += OnListDoubleClick;
            Controls.Add(list);

            CommandManager.ContextChange += OnContextChange;
            AttachContext();
        }

        private void OnContextChange(object sender, EventArgs e)
        {
            AttachContext();
        }

        private void AttachContext()
        {
            // The old context is unsubscribed first, so it stops calling Fill. GetCommandContext
            // may return null, which leaves the list empty.
            if (context != null)
                context.StackChange -= OnStackChange;
            context = CommandManager.GetCommandContext();
            if (context != null)
                context.StackChange += OnStackChange;
            Fill();
        }

        private void OnStackChange(object sender, EventArgs e)
        {
            Fill();
        }

        private void Fill()
        {
            list.BeginUpdate();
            list.Items.Clear();
            redoCount = 0;
            if (context != null)
            {
                var redo = context.RedoStack.Reverse().ToList();
                redoCount = redo.Count;
                foreach (var command in redo)
                    list.Items.Add("(undone) " + command.CommandName);
                foreach (var command in context.UndoStack)
                    list.Items.Add(command.CommandName);
            }
            list.EndUpdate();
        }

        private void OnListDoubleClick(object sender, EventArgs e)
        {
            int index = list.SelectedIndex;
            if (index < 0 || context == null)
                return;
            // Example with redoCount 2: row 0 calls Redo(2) and row 1 calls Redo(1). Row 2, the
            // most recent undo entry, calls Undo(1), and row 3 calls Undo(2).
            if (index < redoCount)
                context.Redo(redoCount - index);
            else
                context.Undo(index - redoCount + 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ContextChange is static, so without this the CommandManager would keep calling a
                // disposed view.
                CommandManager.ContextChange -= OnContextChange;
                if (context != null)
                    context.StackChange -= OnStackChange;
            }
            base.Dispose(disposing);
        }
    }
}
