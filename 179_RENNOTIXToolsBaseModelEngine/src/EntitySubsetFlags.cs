using System;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Flags of an entity subset sent to the engine with SetEntitiesSubsetFlags.
    /// </summary>
    [Flags]
    public enum EntitySubsetFlags : uint
    {
        /// <summary>
        /// The subset's exposer catches (intercepts) it.
        /// </summary>
        ExposerCaugt = 1
    }
}
