using System.Collections.Generic;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
    /// <summary>
    /// A context object that resource packer receive instead of the whole database.
    /// 
    /// Defined here to avoid circular dependencies.
    /// </summary>
    public interface IResourcePackerContext
    {
        /// <returns>null if there exists more than one provider for resource resId</returns>
        IProviderContext GetProvider(ResourceID resId);
        /// <summary>
        /// Must be called for each resource before PackResource.
        /// </summary>
        void LoadResource(IProviderContext provider, ResourceID id); // not loaded resources cannot be packed. make sure that all resources are loaded before packing them
        void SaveResource(IProviderContext provider, ResourceID id); // exports a single resource; like save as
        void PackResource(IProviderContext provider, IResourcePacker packer, ResourceID source, ResourceID target, Dictionary<string, string> options);
        /// <summary>
        /// LockResource and UnlockResource take only an ID, unlike the load, save and pack calls
        /// that also need a provider from GetProvider, which can be null.
        /// </summary>
        void LockResource(ResourceID id);
        void UnlockResource(ResourceID id);

        /// <summary>
        /// Synchronizes resource with data in source control.
        /// Overwrites local changes! Raises conflict event if not possible to resolve (binary changes etc.).
        /// </summary>
        bool SyncWithSourceControl(ResourceID id, ISourceControl sourceControl, IErrorContext errorContext);

    }
}
