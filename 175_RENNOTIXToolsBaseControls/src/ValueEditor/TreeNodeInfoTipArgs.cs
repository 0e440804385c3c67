/*
 * Info-tip data for one cell: its node, column, tooltip window and screen rectangle, each settable
 * only inside this assembly.
 */
using System.Drawing;
using TelmeVex;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public class TreeNodeInfoTipArgs
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can create instances.
        /// </summary>
        internal TreeNodeInfoTipArgs()
        {
        }

        public ValueEditorControl.TreeNode Node { get; internal set; }
        public ValueColumn Column { get; internal set; }
        public NxTooltipWindow TooltipWindow { get; internal set; }
        public Rectangle CellScreenRectangle { get; internal set; }
    }
}
