/*
 * Opens material editing by resource ID, for either a material instance or a material class.
 */
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services
{
    public interface IMaterialEditorService : IPlugin
    {
        void EditMaterialInstance(ResourceID id);
        void EditMaterialClass(ResourceID id);
    }
}
