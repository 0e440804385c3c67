/*
 * Keeps one shared registry that maps special property names and dynamic type groups to property
 * editor factories; factories must be registered before lookup, since lookups have no fallback.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using JetBrains.Annotations;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public sealed class DefaultFactoryManager : Singleton<DefaultFactoryManager>
    {
        private readonly Dictionary<string, IPropertyEditorFactory> factoriesBySpecialPropertyName =
            new Dictionary<string, IPropertyEditorFactory>();

        private readonly Dictionary<DynamicTypeGroup, IPropertyEditorFactory> factoriesByDynamicTypeGroup =
            new Dictionary<DynamicTypeGroup, IPropertyEditorFactory>();

        /// <summary>
        /// Private, so no outside code can create another instance with new.
        /// </summary>
        [UsedImplicitly]
        private DefaultFactoryManager()
        {
        }

        public void RegisterFactoryBySpecialPropertyName(string specialPropertyName, IPropertyEditorFactory factory)
        {
            // Registering a name again replaces the earlier factory instead of throwing; a null
            // name throws ArgumentNullException.
            factoriesBySpecialPropertyName[specialPropertyName] = factory;
        }

        public IPropertyEditorFactory GetFactoryBySpecialPropertyName(string specialPropertyName)
        {
            // An unregistered name throws KeyNotFoundException rather than returning null.
            return factoriesBySpecialPropertyName[specialPropertyName];
        }

        public void RegisterFactoryByDynamicTypeGroup(DynamicTypeGroup dynamicTypeGroup, IPropertyEditorFactory factory)
        {
            // Registering the same group again overwrites its factory.
            factoriesByDynamicTypeGroup[dynamicTypeGroup] = factory;
        }

        public IPropertyEditorFactory GetFactoryByDynamicTypeGroup(DynamicTypeGroup dynamicTypeGroup)
        {
            // Throws KeyNotFoundException when the group was never registered.
            return factoriesByDynamicTypeGroup[dynamicTypeGroup];
        }
    }
}
