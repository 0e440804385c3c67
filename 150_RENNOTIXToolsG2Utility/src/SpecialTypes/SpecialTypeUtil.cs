/*
 * Loads a companion assembly from the entry executable's folder when constructed, creates its
 * factory by type name and keeps the special-type handlers it returns. Every per-ID query picks
 * the first handler whose IsOfType accepts the ID and delegates to it; only the editor-factory
 * listing draws on all handlers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.SpecialTypes
{
    public sealed class SpecialTypeUtil : Singleton<SpecialTypeUtil>
    {
        private SpecialTypeUtil()
        {
            // The DLL must sit beside the entry executable; no other location is searched.
            string assemblyPath = $"{Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)}/{"RENNOTIX.Tools.SpecialTypes.dll"}";
            AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);

            object factoryObj = System.Activator.CreateInstance(Assembly.Load(assemblyName).GetType("RENNOTIX.Tools.SpecialTypes.Factory"));

            // The factory must implement ISpecialTypeUtilFactory; otherwise the as-cast gives null
            // and the next line throws.
            ISpecialTypeUtilFactory factory = factoryObj as ISpecialTypeUtilFactory;

            specialTypesUtils.AddRange(factory.CreateTypes());
        }

        public bool IsSpecialType( ResourceID resourceID )
        {
            return specialTypesUtils.Any( x => x.IsOfType(resourceID) );
        }

        public ISpecialTypeUtil GetSpecialType( ResourceID resourceID )
        {
            // Handlers are tried in factory order, so if two accept one ID the earlier one wins;
            // the result is null when none does.
            return specialTypesUtils.FirstOrDefault( x => x.IsOfType(resourceID) );
        }

        public IWrappedEntitySpecialTypeUtil GetWrappeEntitySpecialTypeUtil( ResourceID resourceID )
        {
            return GetSpecialType( resourceID ) as IWrappedEntitySpecialTypeUtil;
        }

        public ResourceID RemoveEntitySelectorParameters( ResourceID resourceID, System.Func<ResourceID, ResourceID> genericFunc )
        {
            // This and the following forwarding methods need an ID for which IsSpecialType is
            // true; with no match the call is made on null and throws NullReferenceException.
            return GetSpecialType( resourceID ).RemoveEntitySelectorParameters( resourceID, genericFunc );
        }

        public ResourceID RemoveAllEntitySelectorParameters( ResourceID resourceID, System.Func<ResourceID, ResourceID> genericFunc )
        {
            return GetSpecialType( resourceID ).RemoveAllEntitySelectorParameters( resourceID, genericFunc );
        }

        public ResourceID GetBaseTypeResource( ResourceID resourceID )
        {
            return GetSpecialType( resourceID ).GetBaseTypeResource( resourceID );
        }

        public ResourceID GetRuntimeType(ResourceID resourceID)
        {
            return GetSpecialType(resourceID).GetRuntimeType(resourceID);
        }

        public object CreateSelectorUtil( ResourceID resourceID, object loadContext )
        {
            return GetSpecialType( resourceID ).CreateSelectorUtil( resourceID, loadContext );
        }

        public IEnumerable<object> CreateEditorFactories ()
        {
            // The result is lazy: each enumeration of it asks every handler again.
            return specialTypesUtils.SelectMany( x => x.CreateEditorFactories() );
        }

        public object CreateEntityBinder( ResourceID resourceID, params object[] list )
        {
            return GetSpecialType( resourceID ).CreateEntityBinder( resourceID, list );
        }

        private List<ISpecialTypeUtil> specialTypesUtils = new List<ISpecialTypeUtil>();
    }
}
