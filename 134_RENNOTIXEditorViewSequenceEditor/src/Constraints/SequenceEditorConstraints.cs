// <summary>
// Constraint helpers for sequence editor trables.
// </summary>

using System.Collections.Generic;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor.Constraints
{
	/// <summary>
	/// Constraint helper class for G2 sequence editor trables.
	/// </summary>
	public static class SequenceEditorConstraints
	{
		/// <summary>
		/// Checks the constraints for adding a camera track to a given sequence node.
		/// </summary>
		/// <param name="sequenceNode">The sequence node.</param>
        /// <param name="sequenceEntity">The sequence entity.</param>
		/// <param name="previousResult">The results of preceding constraint checks to include.</param>
		/// <returns>The constraint check results.</returns>
		/// <remarks>
		/// The categories of the results are user-defined.
		/// </remarks>
		public static ConstraintResult CheckCreateCameraTrackConstraint(
			ISequence sequenceNode,
			Entity sequenceEntity,
			ConstraintResult previousResult = null)
		{
			// Folds in results from earlier checks, so callers can chain several checks into one
			// result.
			ConstraintResult results = ConstraintResult.Initialize(previousResult);

            // The one-camera-track rule is checked first and returns at once; the sequence edit
            // check is then skipped.
            if (sequenceNode.HasCameraTrack())
			{				
				results.Disallow(ConstraintCategory.HARD, "A sequence can only have one camera track");
				return results;
			}

            results = CheckEditSequenceConstraint(sequenceEntity, results);
            return results;
		}

		/// <summary>
		/// Checks the constraints for creating a track's target entity and the track entity.
		/// </summary>
        /// <param name="sequenceEntity">The sequence entity.</param>
        /// <param name="targetEntities">The target entities.</param>
		/// <param name="previousResult">The results of preceding constraint checks to include.</param>
		/// <returns>The constraint check results.</returns>
		/// <remarks>
		/// The categories of the results are user-defined.
		/// </remarks>
		public static ConstraintResult CheckCreateEntityTracksConstraint(
            Entity sequenceEntity,
			IEnumerable<Entity> targetEntities,
			ConstraintResult previousResult = null)
		{
            // Entity creation and sequence editing are both checked before any target, so the same
            // result can carry errors from both.
            ConstraintResult results = ConstraintResult.Initialize(previousResult);

            // Check if creating a new entity is valid.
            results = EntityConstraints.CheckCreateEntityConstraint(sequenceEntity, results);

            // Check if the sequence entity can be edited.
            results = CheckEditSequenceConstraint(sequenceEntity, results);

            // Target entities are not looked at once the sequence itself is refused.
            if (!results.IsAllowed)
            {
                return results;                
            }

            // An empty target list adds nothing, and the result stays as the sequence checks left
            // it.
            foreach (Entity targetEntity in targetEntities)
            {
                // A null entry stands for a target that could not be resolved; the whole request
                // is refused rather than skipping it.
                if (targetEntity == null)
                {
                    results.Disallow(ConstraintCategory.HARD, "Some target entities could not be found");
                    return results;
                }

                // Each target must be reachable from the active brick; the first unreachable one
                // stops the loop.
                results = BrickFileConstraints.CheckIsReachableFromActiveBrickConstraint(targetEntity, results);
                if (!results.IsAllowed)
                {
                    return results;
                }
            }

		    return results;
		}

		/// <summary>
		/// Checks the constraints for creating a track item.
		/// </summary>
		/// <param name="trackEntity">The parent timeline track entity.</param>
		/// <param name="previousResult">The results of preceding constraint checks to include.</param>
		/// <returns>The constraint check results.</returns>
		/// <remarks>
		/// The categories of the results are user-defined.
		/// </remarks>
		public static ConstraintResult CheckCreateTrackItemConstraint(
            Entity trackEntity,
			ConstraintResult previousResult = null)
        {
            // Creating an item changes the track entity, so both the creation rule and the change
            // rule apply to the track.
            ConstraintResult results = ConstraintResult.Initialize(previousResult);

			// Check if creating a new entity is valid.
            results = EntityConstraints.CheckCreateEntityConstraint(trackEntity, results);

            // Check if the parent entity can be edited.
            results = EntityConstraints.CheckChangeEntitiesConstraint(new[] { trackEntity }, results);

            return results;
		}

		/// <summary>
		/// Checks the constraints for editing a timeline item.
		/// </summary>
		/// <param name="item">The timeline item.</param>
		/// <param name="previousResult">The results of preceding constraint checks to include.</param>
		/// <returns>The constraint check results.</returns>
		/// <remarks>
		/// The categories of the results are user-defined.
		/// </remarks>
		public static ConstraintResult CheckEditItemConstraint(
			ItemBase item,
			ConstraintResult previousResult = null)
		{
            // Editing an item is treated as changing its own entity only; the parent track is not
            // checked.
            ConstraintResult results = ConstraintResult.Initialize(previousResult);

            // Check if the entity can be changed.
            results = EntityConstraints.CheckChangeEntitiesConstraint(new[] { item.EntityInstance }, results);

            return results;
		}

		/// <summary>
		/// Checks the constraints for editing a sequence.
		/// </summary>
        /// <param name="sequenceEntity">The sequence entity.</param>
		/// <param name="previousResult">The results of preceding constraint checks to include.</param>
		/// <returns>The constraint check results.</returns>
		/// <remarks>
		/// The categories of the results are user-defined.
		/// </remarks>
		public static ConstraintResult CheckEditSequenceConstraint(
            Entity sequenceEntity,
			ConstraintResult previousResult = null)
        {
	        // Editing a sequence is the same as changing the sequence entity; other checks reuse
	        // this so the rule lives in one place.
	        ConstraintResult results = ConstraintResult.Initialize(previousResult);

	        // Check if the sequence entity can be changed.
            results = EntityConstraints.CheckChangeEntitiesConstraint(new[] { sequenceEntity }, results);

            return results;
        }
        
	}
}
