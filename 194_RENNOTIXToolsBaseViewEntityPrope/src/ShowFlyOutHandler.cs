using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// Asks for the fly-out editor of the factory to be shown below the source panel.
    /// </summary>
    internal delegate void ShowFlyOutHandler(InlinePropertyEditorPanel source, IPropertyEditorFactory factory, EntityPropertyWrapper target);
}
