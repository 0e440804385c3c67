/*
 * Configures a sequence-editor track for character trajectory animation. The track adds a
 * checkable "Run AI in Gaps" menu item to its background menu and shows "AI" in gaps while that
 * flag is set. It accepts dragged animation resources only if they hold both bone and trajectory
 * data, and it always creates items of one fixed entity type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    sealed class CharacterTrajectoryTrackWrapper : TrajectoryTrackWrapperBase
    {
        /// <summary>
        /// Boolean property on the track entity; it is read by RunAIInGaps and toggled by the
        /// context menu.
        /// </summary>
        const string RUN_AI_IN_GAPS_PROPERTY_NAME = "m_bRunAIInGaps";

        public CharacterTrajectoryTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override String Name { get { return "Character Trajectory"; } }

        public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
        {
            base.AddContextCommandsToList(editor, hitTestInfo, commands);
            // The toggle is offered only when right-clicking empty track background, after the
            // base class has added its own commands.
            if (hitTestInfo.Area == HitTestArea.TrackBackground)
            {
                var runAIInGapsCommand = new ToolStripMenuItem("Run AI in Gaps", null, ToggleRunAIInGaps) { Checked = this.RunAIInGaps };
                commands.Add(new ToolStripSeparator());
                commands.Add(runAIInGapsCommand);
            }
        }

        private void ToggleRunAIInGaps(object sender, System.EventArgs e)
        {
            // ensure the doc is open to edit
            var result = EntityConstraints.CheckChangeEntitiesConstraint(new Entity[] { EntityInstance });
            // Lets the document offer to become editable and reports an error dialog; if either
            // step is refused, the flag stays unchanged.
            result = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);
            if (!result.IsAllowed)
            {
                return;
            }
            // Writes the inverse of the current value, so each click flips the flag.
            CoreEntityCommands.SetProperty(EntityInstance, RUN_AI_IN_GAPS_PROPERTY_NAME, !this.RunAIInGaps);
        }

        /// <summary>
        /// Returning null leaves gaps unlabeled when AI is not run there.
        /// </summary>
        public override String GapText { get { return RunAIInGaps ? "AI" : null; } }

        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            var helper = ResourceHelperManager.Instance.GetResourceInfo( r ) as AnimationResourceHelper;
            if( helper == null )
            {
                return false;
            }
            // Both checks must pass: a resource with bone data but no trajectory data, or the
            // reverse, is rejected.
            var hasJiggleData = helper.ContainsTrackData(AnimationResourceHelper.ContentType.Bones);
            var hasTapeData = helper.ContainsTrackData(AnimationResourceHelper.ContentType.Trajectory);
            if (!hasJiggleData)
            {
                return false;
            }
            if (!hasTapeData)
            {
                return false;
            }
            return true;
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            // The resource argument is ignored, so every dropped resource becomes the same
            // trajectory-source entity type.
            return new ResourceID( "[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectorySource.class].entitytype" );
        }

        public override bool CanBeAddedToEntityTrackGroup(EntityTrackGroupWrapper entityWrapper)
        {
            return entityWrapper.EntityIsMorphemeCutsequenceAnimatable;
        }

        /// <summary>
        /// Assumes the entity stores a boolean under this name.
        /// </summary>
        bool RunAIInGaps { get { return (bool)EntityInstance.GetPropertyValue(RUN_AI_IN_GAPS_PROPERTY_NAME); } }

        public override int DefaultHeight { get { return 21; } }
    }
}
