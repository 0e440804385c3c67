/*
 * Creates a WinForms control for a given child property wrapper.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IChildPropertyExtender
    {
        Control CreateChildExtenderControl(IPropertyWrapper child);
    }
}
