/*
 * Declares an IEntityCommands implementation whose only method always throws, along with a
 * copy/cut mode enum and a delegate type for transform-change callbacks.
 */
using System;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Editor.EntityCommands
{
    public sealed class UndoableEntityCommands : IEntityCommands
    {
        /// <summary>
        /// Throws NotImplementedException before reading either argument, so entityData is left
        /// unchanged.
        /// </summary>
        public void SetEntityIDAndRemoveLocalReferences(EntityData entityData, EntityID newEntityID)
        {
            throw new NotImplementedException("This command has not been implemented for live scenes.");
        }
    }
    
    public enum CopyMethod { Copy, Cut }
    /// <summary>
    /// The second argument says whether the property is being reset to its default rather than set
    /// to value.
    /// </summary>
    public delegate bool TransformChanging(object value, bool bSetToDefault);
}
