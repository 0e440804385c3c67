/*
 * Carries the node a drag begins from, together with a payload and a set of allowed effects that
 * handlers may replace.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public class TreeNodeStartDragEventArgs
    {
        private ValueEditorControl.TreeNode node;
        private object data;
        /// <summary>
        /// Defaults to DragDropEffects.All, so a handler that leaves it alone permits every effect.
        /// </summary>
        private DragDropEffects effects = DragDropEffects.All;

        internal TreeNodeStartDragEventArgs(ValueEditorControl.TreeNode node)
        {
            this.node = node;
            // The payload starts out as the node itself; a handler can swap in other data through
            // the Data property.
            this.data = node;
        }

        public ValueEditorControl.TreeNode Node
        {
            get
            {
                return node;
            }
        }

        public object Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        public DragDropEffects Effects
        {
            get { return effects; }
            set { effects = value; }
        }
    }
}
