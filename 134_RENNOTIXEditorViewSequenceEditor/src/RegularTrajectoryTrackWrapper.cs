using System;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Trajectory track of an entity that is not a morpheme animated character: moves the entity
    /// along trajectory resources, curve trajectories and camera interpolations.
    /// </summary>
    sealed class RegularTrajectoryTrackWrapper : TrajectoryTrackWrapperBase
    {
        public RegularTrajectoryTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override String Name { get { return "Trajectory"; } }

        /// <summary>
        /// Accepts animation resources that hold trajectory data.
        /// </summary>
        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            var helper = ResourceHelperManager.Instance.GetResourceInfo(r) as AnimationResourceHelper;
            return helper != null && helper.ContainsTrackData(AnimationResourceHelper.ContentType.Trajectory);
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            return new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectorySource.class].entitytype");
        }

        public override bool CanBeAddedToEntityTrackGroup(EntityTrackGroupWrapper entityWrapper)
        {
            return entityWrapper.EntityIsSpatial && !entityWrapper.EntityIsMorphemeCutsequenceAnimatable;
        }
    }
}
