/*
 * Static editor actions that change which brick holds the selected entities: override-delete them
 * in the active brick, restore override-deleted ones, or move them into the active brick. Each
 * action first runs VerifyDocumentAndScene and stops if it fails. It then builds a
 * ConstraintResult from the main entity selection and runs the entity or document command only
 * when that result is allowed. The move action also collects into the same result the files to
 * check out and the include files to remove before it moves anything.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Model;
using System.Linq;

namespace RENNOTIX.Tools.Editor
{
	public static class BrickFileActions
	{
		public static void OverrideDeleteSelectedEntitiesInActiveBrick(EntityDocument document)
		{
			if (! VerifyDocumentAndScene(document))
				return;

			var entities = SelectionManager.Instance.GetMainSelection<Entity>();
			var brick = document.SceneEntity.ActiveBrick;
			var constraintResult = BrickFileConstraints.CheckOverrideDeleteEntitiesConstraint(entities, brick);

			// The returned result replaces the constraint result, so the command runs only if both
			// the brick constraint and the document's modifiability check allow it.
			constraintResult = document.TryEnsureModifiableWithDialogOnError(constraintResult);
			if (constraintResult.IsAllowed)
				CoreEntityCommands.OverrideDeleteEntities(brick, entities);
		}

		public static void OverrideDeleteRestoreSelectedEntities(EntityDocument document)
		{
			if (! VerifyDocumentAndScene(document))
				return;

			var entities = SelectionManager.Instance.GetMainSelection<Entity>();
			// Unlike override-delete, the restore check takes only the entities and no target
			// brick.
			var constraintResult = BrickFileConstraints.CheckOverrideDeleteRestoreEntitiesConstraint(entities);

			constraintResult = document.TryEnsureModifiableWithDialogOnError(constraintResult);
			if(constraintResult.IsAllowed)
				CoreEntityCommands.OverrideDeleteRestoreEntities(entities);
		}

		public static void MoveSelectedEntitiesToActiveBrick(EntityDocument document)
		{
			if (!VerifyDocumentAndScene(document))
				return;

			var scene = document.SceneEntity;
			var selectedEntitySet = Util.CreateDisjointEntityInSameBrickSet(SelectionManager.Instance.GetMainSelection<Entity>());
			var destinationBrick = scene.ActiveBrick;
			// Entities already stored in the active brick are skipped. If nothing is left, an
			// information dialog is shown and no constraint work is done.
			var entitiesToMove = selectedEntitySet.Where(e => e.ContainingBrickFile != destinationBrick).ToArray();
			if (entitiesToMove.Length <= 0)
			{
				Dialog.ShowInformation("All entities are already in the active brick.");
				return;
			}

			// One ConstraintResult is passed through every later check, so errors, checkouts and
			// removals all build up in the same object.
			ConstraintResult constraintResult = new ConstraintResult();

			// Validation sees each moved entity together with its same-brick subtree, while the
			// checkouts and the move itself use only entitiesToMove.
			var entitiesAndDependents = entitiesToMove.SelectMany(e => Util.SubTreeInSameBrick(e)).ToHashSet();
			constraintResult = BrickValidationConstraints.CheckMoveEntitiesToBrickConstraint(scene, entitiesAndDependents, destinationBrick, constraintResult);
			if (!constraintResult.IsAllowed)
			{
				Dialog.ShowError(constraintResult.ErrorText);
				return;
			}

			constraintResult = EntityConstraints.CollectEntitiesCheckouts(entitiesToMove, constraintResult);

			// The file to check out depends on each entity's parent storage. An include file that
			// is contained in the active brick is checked out itself. An include file elsewhere,
			// or any non-include storage, makes the destination brick the file to check out.
			foreach (var parent in entitiesToMove)
			{
				var brickFile = parent.Parent.StorageManager;

				if (brickFile.IsInclude)
				{
					if (BrickFileConstraints.IsContainedInActiveBrick(parent.Parent))
						constraintResult.AddFilesToCheckOut(brickFile);
					else
					{
						constraintResult.AddFilesToCheckOut(destinationBrick);
					}
				}
				else
				{
					constraintResult.AddFilesToCheckOut(destinationBrick);
				}
			}

			// Include files left behind in the source bricks are queued for removal and go through
			// the merge-or-delete query. The final IsAllowed check covers everything collected
			// since the move validation.
			var includeFilesLeftBehind = Util.IncludeFilesDirectlyInSameBricks(entitiesToMove);
			constraintResult.AddFilesToRemove(includeFilesLeftBehind);

			constraintResult = DocumentActions.TryEnsureMergeIncludeFilesQueryDelete(document, includeFilesLeftBehind, constraintResult);

			if (!constraintResult.IsAllowed)
			{
				Dialog.ShowError(constraintResult.ErrorText);
				return;
			}

			DocumentCommands.MoveEntitiesToBrick(document, entitiesToMove, destinationBrick);
		}

		/// <summary>
		/// The order of checks matters: the scene is read only after the unsaved check, and
		/// ActiveBrick only after the scene is known to be non-null.
		/// </summary>
		private static bool VerifyDocumentAndScene(EntityDocument document)
		{
			if (document.IsUnsaved)
			{
				Dialog.ShowError("Scene has not been saved. You cannot change storage managers in an unsaved scene.");
				return false;
			}

			var scene = document.SceneEntity;
			if (scene == null)
			{
				Dialog.ShowError("Document does not have a valid scene.");
				return false;
			}

			if(scene.ActiveBrick == null)
			{
				Dialog.ShowError("Active brick is not set to valid brick.");
				return false;
			}

			return true;
		}
	}
}
