/*
 * Lets plugins add property editor factories to the entity property grid, fetch the default
 * factory, and select a named property of an entity; ReadyForPropertyEditors passes the service
 * itself to its handlers.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services
{
    public delegate void ReadyForPropertyEditorsHandler(IEntityPropertyGridService service);
    public interface IEntityPropertyGridService : IPlugin
    {
        event ReadyForPropertyEditorsHandler ReadyForPropertyEditors;

        void AddPropertyEditorFactory(IPropertyEditorFactory factory);
        IPropertyEditorFactory GetDefaultFactory();
        bool SelectProperty(Entity entity, string propertyName);
    }
}
