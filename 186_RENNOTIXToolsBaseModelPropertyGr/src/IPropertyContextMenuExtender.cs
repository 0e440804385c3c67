/*
 * Lets extensions modify a ContextMenuStrip for a given property wrapper.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IPropertyContextMenuExtender
    {
        void ExtendContextMenu(IPropertyWrapper target, ContextMenuStrip menu);
    }
}
