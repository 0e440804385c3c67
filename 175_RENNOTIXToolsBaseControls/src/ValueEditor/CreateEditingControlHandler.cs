/*
 * Factory callback returning a Windows Forms Control for a given value node.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate Control CreateEditingControlHandler(ValueEditorControl sender, IValueNode node);
}
