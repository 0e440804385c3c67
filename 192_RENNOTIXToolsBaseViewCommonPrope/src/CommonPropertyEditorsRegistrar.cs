/*
 * Registers the shared ArrayPropertyEditorFactory instance with the shared DefaultFactoryManager
 * for properties in the Array dynamic type group.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public static class CommonPropertyEditorsRegistrar
    {
        public static void RegisterCommonPropertyEditors()
        {
            var factoryManager = Singleton<DefaultFactoryManager>.Instance;
            factoryManager.RegisterFactoryByDynamicTypeGroup( DynamicTypeGroup.Array, Singleton<ArrayPropertyEditorFactory>.Instance );

        }
    }
}
