namespace RENNOTIX.Tools.Editor.Model.Constraints {
    using System.Collections.Generic;
    using System;
    using System.Linq;

    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    /// Defines constraints for building, changing and updating bricks.
    /// </summary>
    public static class BrickFileConstraints {

        // ----------------------------------------------
        // low-level queries when asking for constraints
        // ----------------------------------------------

        /// <summary>
        /// Indicates whether the given entity is contained in the given brick, or any brick
        ///  if brick is null.
        /// </summary>
        public static bool IsContainedInBrick(Entity entity, BrickFile brick) {
            var eb = entity.ContainingBrickFile;
            // A null brick means "any brick". An entity with no containing brick is never counted
            // as contained, not even when brick is null.
            return eb != null && (brick == null || brick == eb);
        }

        /// <summary>
        /// Shorthand for checking whether an entity is contained in its scene's
        ///  active brick.
        /// </summary>
        public static bool IsContainedInActiveBrick(Entity entity) {
            // A scene-less entity is treated as not contained. If the scene has no active brick,
            // this asks whether the entity is in any brick.
            return entity.Scene != null && IsContainedInBrick(entity,
                                                              entity.Scene.ActiveBrick);
        }

        /// <summary>
        /// Indicates whether the targetEntity is reachable over the reference
        ///  relation from the source entity's brick. If the target entity is null,
        ///  the method returns true;
        /// </summary>
        public static bool IsReachable(Entity sourceEntity, Entity targetEntity) {

            if (targetEntity == null) {
                return true;
            }

            // The scene is reachable from every source, whatever brick the source sits in.
            if (targetEntity == sourceEntity.Scene) {
                return true;
            }

            var sb = sourceEntity.ContainingBrickFile;
            var tb = targetEntity.ContainingBrickFile;

            // Either brick may be null here. A source without a brick belongs to the scene itself and
            // reaches every target; otherwise IsBrickReachable calls HasBrickReferenceTo on the source.
            return sb == null || IsBrickReachable(sb, tb);

        }

        /// <summary>
        /// Indicates whether the specified entity is reachable over the reference
        ///  relation from the scene's active brick.
        /// </summary>
        public static bool IsReachableFromActiveBrick(Entity entity) {

            // Any entity that is a Scene counts as reachable, including a different scene.
            if (entity is Scene) {
                return true;
            }

            // A scene-less entity has no active brick to be reached from.
            if (entity.Scene == null) {
                return false;
            }

            var ab = entity.Scene.ActiveBrick;
            // With no active brick there is nothing to restrict against, so every entity passes.
            if (ab == null) {
                return true;
            }

            var b = entity.ContainingBrickFile;
            return IsBrickReachable(ab, b);

        }

        /// <summary>
        /// Determines whether a brick may directly or indirectly be referenced
        ///  by another brick.
        /// </summary>
        public static bool IsBrickReachable(BrickFile sourceBrick, BrickFile targetBrick) {
            // Identity comes first, so a brick always reaches itself without a graph lookup. The
            // second test is on the live brick references and does not consult a BrickGraph.
            return sourceBrick == targetBrick || sourceBrick.HasBrickReferenceTo(targetBrick);
        }

        // ----------------------------------------------
        // constraint checking
        // ----------------------------------------------

        /// <summary>
        /// Requires that the entity is contained in its scene's active brick.
        /// </summary>
        public static ConstraintResult CheckContainedInActiveBrickConstraint(Entity entity,
                                                                             ConstraintResult result = null) {

            result = ConstraintResult.Initialize(result);

            // A scene-less entity is a HARD failure and returns early, because the active-brick
            // test below needs a scene.
            if (entity.Scene == null) {
                result.Disallow(ConstraintCategory.HARD, "Entity {0} is not in scene.",
                                new object[] { entity.Name });
                return result;
            }

            if (!IsContainedInActiveBrick(entity)) {
                result.Disallow(ConstraintCategory.SOFT,
                                "Entity {0} is not in active brick.",
                                new object[] { entity.Name });
            }

            return result;
        }

        /// <summary>
        /// Requires that all the given entities are contained in the same
        ///  brick.
        /// </summary>
        public static ConstraintResult CheckContainedInSameBrickConstraint(IEnumerable<Entity> entities,
                                                                           ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);
            // Duplicate entities are removed first. Entities without a brick contribute a null
            // entry, so mixing a null with one real brick counts as two bricks and is disallowed.
            // An empty input also yields no single brick and is disallowed.
            var distinctEntities = entities.Distinct();
            var bricks = distinctEntities.Select(e => e.ContainingBrickFile).Distinct();
            if(!EnumerableUtil.IsSingle(bricks)) {
                result.Disallow(ConstraintCategory.SOFT,
                                "Entities are not contained in the same brick");
            }

            return result;

        }

        /// <summary>
        /// Requires that all entities are contained in the current (active)
        ///  brick.
        /// </summary>
        public static ConstraintResult CheckContainedInActiveBrickConstraint(
            IEnumerable<Entity> entities, ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            // The entity list is enumerated twice, once to detect offenders and once to list them,
            // so it should be a repeatable sequence.
            if (entities.Any(entity => !IsContainedInActiveBrick(entity))) {

                var offenders = entities.Where(entity => !IsContainedInActiveBrick(entity));
                // Offender names are joined one per line, for example "A\nB" for the entities A
                // and B.
                var offenderNames = string.Join("\n", offenders.Select(e => e.Name));

                result.Disallow(ConstraintCategory.SOFT,
                                "Some entities are not contained in active brick:\n{0}",
                                new object[] { offenderNames });
            }

            return result;
        }

        /// <summary>
        /// Requires the entity to reside in a brick which is referenced from the
        ///  given source brick.
        /// </summary>
        public static ConstraintResult CheckIsReachableFromBrickConstraint(BrickFile brick,
                                                                           Entity entity,
                                                                           ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            // A null ContainingBrickFile only passes if brick itself is null. Otherwise the lookup
            // goes through brick.HasBrickReferenceTo.
            if (!IsBrickReachable(brick, entity.ContainingBrickFile)) {
                result.Disallow(ConstraintCategory.SOFT,
                                "The brick containing entity '{0}' is not referenced from brick {1}",
                                    new object[] { entity.Name, brick.Name });
            }

            return result;
        }


        /// <summary>
        /// Requires the entity to reside in a brick which is referenced from the
        ///  current active brick.
        /// </summary>
        public static ConstraintResult CheckIsReachableFromActiveBrickConstraint(Entity entity,
                                                                                 ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            if (entity.Scene == null && !(entity is Scene)) {
                result.Disallow(ConstraintCategory.HARD, "Entity {0} is not in scene.",
                                new object[] { entity.Name });
                return result;
            }

            if(!IsReachableFromActiveBrick(entity)) {
                    result.Disallow(ConstraintCategory.SOFT,
                                    "The brick containing entity '{0}' is not referenced from the active brick",
                                        new object[] { entity.Name });

            }

            return result;

        }

        /// <summary>
        /// Requires that the given entities may be overridden deleted by the given brick
        ///  (which is stored in the brick checking context). This requires that the
        ///   entities do not reside in the given brick, are not yet override deleted
        ///   and that the entities are reachable from the deleting brick.
        /// </summary>
        public static ConstraintResult CheckOverrideDeleteEntitiesConstraint(
                                           IEnumerable<Entity> entities, 
                                           BrickFile deletingBrick,
                                           ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            // Each failing entity is reported and skipped with continue, so a single result can
            // hold several disallow messages.
            foreach(var entity in entities) {

                if(entity.Scene == null) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Entity '{0}' is not in a scene",
                                    new object[] { entity.Name });
                    continue;
                }

                var eb = entity.ContainingBrickFile;

                // An entity cannot be override-deleted by its own brick; it would simply be
                // deleted there.
                if (deletingBrick == eb) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Cannot override-delete entity '{0}' in its own brick",
                                    new object[] { entity.Name });
                    continue;
                }

                if(deletingBrick.DoesOverrideDelete(entity)) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Entity '{0}' is already override-deleted by brick '{1}'",
                                    new object[] { entity.Name, deletingBrick.Name });
                    continue;
                }

                // This scene-wide test runs after the per-brick test. Deletion by the same
                // deleting brick is therefore already reported as HARD, and only other bricks end
                // up in this SOFT message.
                var overrideDeletedBy = entity.Scene.FindOverrideDeletingBricks(entity);
                if (!overrideDeletedBy.IsEmpty()) {

                    var bricks = string.Join(", ",
                                             overrideDeletedBy.Select(b => b.Name));
                    result.Disallow(ConstraintCategory.SOFT,
                                    "Entity '{0}' is already override-deleted by bricks: {1}",
                                    new object[] { entity.Name,  bricks });
                    continue;
                }

                // Reachability is checked only for entities that passed every earlier test.
                result = CheckIsReachableFromBrickConstraint(deletingBrick, 
                                                             entity, 
                                                             result);

            }

            // The deleting brick is queued for check-out even when the result is disallowed, and
            // even when the entity list is empty.
            result.AddFilesToCheckOut(deletingBrick);

            return result;

        }

        /// <summary>
        /// Requires the entities to be overridden by the given brick (which is stored
        ///  in the brick checking context).
        /// </summary>
        public static ConstraintResult CheckOverrideDeleteRestoreEntitiesConstraint(
                                            IEnumerable<Entity> entities, 
                                            ConstraintResult previousResult = null) {

            ConstraintResult result = ConstraintResult.Initialize(previousResult);

            foreach(var entity in entities) {

                if(entity.Scene == null) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Entity '{0}' is not in a scene",
                                    new object[] { entity.Name });
                    continue;
                }

                // The bricks found here are the ones whose override-deletes would be removed, so
                // they are the files to check out. An empty set adds nothing.
                var bricks = entity.Scene.FindOverrideDeletingBricks(entity);
                if (bricks.IsEmpty()) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Entity '{0}' is not override-deleted",
                                    new object[] { entity.Name });
                }

                // This line runs even after the HARD disallow for an entity that is not deleted;
                // in that case the collection is empty.
                result.AddFilesToCheckOut(bricks);

            }

            return result;
        }

        /// <summary>
        /// Checks whether a new brick may be created or loaded. In both cases
        ///  a dedicated entity file serves as root of the brick's tree of entity
        ///  files. This entity file required - also whether it is contained in the
        ///  same scene.
        /// </summary>
        public static ConstraintResult CheckCreateOrLoadBrickConstraint(EntityFile mainFile,
                                                                        ConstraintResult previousResult = null) {

            ConstraintResult result = ConstraintResult.Initialize(previousResult);

            // Creating and loading share this single rule: a saved main file that is a brick is
            // required.
            result = CheckMainFileValidConstraint(mainFile, result);

            return result;
        }

        /// <summary>
        /// Ensures that the active brick may be unloaded. This is not possible if
        ///  any entity other than the currently open main file has a reference
        ///  to an entity of the active brick. Otherwise (and if main file resides
        ///  in the root of the scene), it is safe to unload.
        /// </summary>
        public static ConstraintResult CheckUnloadBricksConstraint(EntityFile mainFile,
                                                                   Scene scene,
                                                                   IEnumerable<BrickFile> brickFiles,
                                                                   ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            result = CheckMainFileValidConstraint(mainFile, result);
            // An invalid main file returns early. The cast below depends on mainFile being a
            // BrickFile.
            if(!result.IsAllowed) {
                return result;
            }

            // The input is materialised once, because it is enumerated several times below and is
            // also passed to the validation check.
            var bricks = brickFiles.ToArray();

            var mainBrick = (BrickFile)mainFile;
            if(bricks.Contains(mainBrick)) {
                result.Disallow(ConstraintCategory.HARD,
                                "Cannot unload brick '{0}' since it is the main file",
                                new object[] { mainBrick.Name });
                return result;
            }


            if(bricks.Any(f => f is SceneFile || f is DummySceneFile)) {
                result.Disallow(ConstraintCategory.HARD,
                                "Cannot unload scene brick");
                return result;
            }

            // Structural validation runs on a copy of the graph with these bricks removed.
            // Entities that would then reference unreachable bricks produce SOFT failures.
            result = BrickValidationConstraints.CheckUnloadBricksConstraint(scene, bricks,
                                                                            result);
            if(!result.IsAllowed) {
                return result;
            }

            // Bricks that reference an unloaded brick have to be edited to drop that reference, so
            // they are checked out. Bricks inside the unloaded set are excluded, since they go
            // away themselves. Example: unloading {B, C} where A→B and C→B checks out only A.
            var toCheckOut = bricks.SelectMany(b => b.BrickBackReferences).Except(bricks);

            result.AddFilesToCheckOut(toCheckOut);

            return result;
        }

        /// <summary>
        /// Requires there to be a non-ambiguous opened file, a brick which
        ///  resides inside a scene.
        /// </summary>
        public static ConstraintResult CheckMainFileValidConstraint(EntityFile mainFile,
                                                                    ConstraintResult result = null) {

            result = ConstraintResult.Initialize(result);

            if (mainFile == null) {
                result.Disallow(ConstraintCategory.HARD,
                                "No main file is loaded");
                return result;
            }

            // This test must come before the BrickFile test; an unsaved file gets its own message
            // even if it is also a brick.
            if(mainFile is UnsavedFile) {
                result.Disallow(ConstraintCategory.HARD,
                                "Cannot manipulate bricks when the scene has not been saved");
                return result;
            }

            if (!(mainFile is BrickFile)) {
                result.Disallow(ConstraintCategory.HARD,
                                "The opened file '{0}' is not a brick, scene or template",
                                new object[] { mainFile.Name });
                return result;
            }

            return result;
        }
        
        /// <summary>
        /// Requires a brick to reference another brick. For this purpose detection of
        ///  cyclic references is done. The brick not being the scene is also required.
        ///  Both bricks are expected to belong to the same scene.
        /// </summary>
        public static ConstraintResult CheckAddReferenceConstraint(BrickFile from,
                                                                   IEnumerable<BrickFile> to,
                                                                   ConstraintResult result = null) {

            result = ConstraintResult.Initialize(result);

            foreach (BrickFile toBrick in to) {
            
                if (from == toBrick) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Cannot add a reference from '{0}' to itself.",
                                    new object[] { from.Name });
                    continue;
                }

                // Every brick implicitly reaches the scene, so an explicit reference to it is
                // disallowed.
                if (toBrick.IsScene) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Cannot add a reference from '{0}' to the scene.",
                                    new object[] { from.Name });
                    continue;
                }

                // Only a direct duplicate is HARD. An indirect path already existing is not
                // rejected here.
                if (from.BrickReferences.Contains(toBrick)) {
                    result.Disallow(ConstraintCategory.HARD,
                                    "Reference from '{0}' to '{1}' already exists.",
                                    new object[] { from.Name, toBrick.Name });
                    continue;
                }

                // BricksOnGraphPath is taken to contain the bricks that already lead to from. If
                // toBrick is among them, adding from→toBrick would close a cycle.
                var bricksOnGraphPath = from.BricksOnGraphPath;
                if (bricksOnGraphPath.Contains(toBrick)) {
                    result.Disallow(ConstraintCategory.SOFT,
                                    "Cannot add a cyclic reference from '{0}' to '{1}'.",
                                    new object[] { from.Name, toBrick.Name });
                    continue;
                }
            }

            return result;


        }

        /// <summary>
        /// Convenience overload for AddReferenceConstraint with one target brick file.
        /// </summary>
        public static ConstraintResult CheckAddReferenceConstraint(BrickFile from, 
                                                                   BrickFile to,
                                                                   ConstraintResult result = null) {

            // The single target is wrapped in an array so both overloads share the same per-target
            // rules.
            return CheckAddReferenceConstraint(from, new BrickFile[] { to }, result);

        }

        /// <summary>
        /// Checks whether the given brick resource IDs may be loaded. This will only
        ///  prevent loading of the same brick more than once. Environment checking
        ///  is subject of deserialization, as far as we see.
        /// </summary>
        public static ConstraintResult CheckAddBrickResourcesConstraint(EntityFile mainFile,
                                                                        Scene scene,
                                                                        IEnumerable<ResourceID> brickResourceIDs,
                                                                        ConstraintResult previousResult = null) {

            var result = ConstraintResult.Initialize(previousResult);

            result = CheckCreateOrLoadBrickConstraint(mainFile, result);
            if(!result.IsAllowed) {
                return result;
            }

            // The request is allowed as long as at least one ID is not yet registered; IDs that
            // are already loaded are silently passed over. An empty ID list counts as all loaded
            // and is disallowed.
            var unloadedBricks = brickResourceIDs
                                    .Where(rid => !scene.IsBrickRegistered(rid));
            if (unloadedBricks.IsEmpty()) {
                result.Disallow(ConstraintCategory.HARD,
                                "All brick(s) already loaded.");
            }

            return result;

        }

        /// <summary>
        /// Adds a brick file (the given source) to the files to check out.
        /// </summary>
        public static ConstraintResult CheckReferenceModificationConstraint(
            BrickFile from, ConstraintResult previousResult = null) {

            ConstraintResult result = ConstraintResult.Initialize(previousResult);

            // Changing a brick's references edits only the source brick file, so that is the only
            // file checked out.
            result.AddFilesToCheckOut(from);

            return result;

        }

    }

}
