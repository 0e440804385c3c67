using System;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.TypeSystem;
namespace RENNOTIX.Tools.Editor.Model
{
    /// <summary>
    /// These values are the same as EdGraph::EReferenceType.
    /// </summary>
    [Flags]
    public enum EReferenceType
    {
        /// <summary>
        /// Flag values must match the native enum bit for bit, so they must not be renumbered.
        /// </summary>
        BREAKABLE = 0x01,
        RESYNC = 0x02,
        INITDEPENDENCY = 0x04,
        /// <summary>
        /// Combined value; tests must check each bit, not compare for equality.
        /// </summary>
        INITANDRESYNC = RESYNC | INITDEPENDENCY
    }
}
