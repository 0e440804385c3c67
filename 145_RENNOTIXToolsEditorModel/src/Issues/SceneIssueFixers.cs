/*
 * Fixers for scene issues, each reached through a static Instance. The two invalid-reference
 * fixers share a base class that picks InvalidEntityReferenceIssue issues, checks out each issue's
 * source brick and fixes the issues one by one. One removes an obsolete override-delete and the
 * other an obsolete property override. ObsoletePropertyFixer instead strips stale property values
 * in a single undoable command.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues {
    /// <summary>
    /// Subclasses supply only the per-issue removal and the header text; selection, checkout and
    /// iteration are handled here.
    /// </summary>
    internal abstract class InvalidEntityReferenceIssueFixer : ISceneIssueFixer {

        protected abstract void Fix(Scene scene, SceneIssue issue);

        public abstract string GetHeader(int issueCount);

        public bool AppliesTo(SceneIssue issue) {
            return (issue.Type == IssueType.InvalidEntityReferenceIssue);
        }

        /// <summary>
        /// ToList runs the filter once, so later changes to the source sequence do not alter the
        /// result.
        /// </summary>
        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues) {
            return issues.Where(AppliesTo).ToList();
        }

        public void Fix(Scene scene, IEnumerable<SceneIssue> issues) {
            foreach (var issue in issues) {
                Fix(scene, issue);
            }
        }

        /// <summary>
        /// Several issues from one brick yield that brick only once.
        /// </summary>
        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues) {
            return issues.Select(issue => issue.FromBrick).Distinct();
        }
    }


    internal class InvalidOverrideDeletedEntityReferenceIssueFixer : InvalidEntityReferenceIssueFixer {
        public static InvalidOverrideDeletedEntityReferenceIssueFixer Instance = new InvalidOverrideDeletedEntityReferenceIssueFixer();

        public override string GetHeader(int issueCount) {
            // For example, 1 gives "Delete 1 obsolete override-delete" and 3 gives "Delete 3
            // obsolete override-deletes".
            return string.Format("Delete {0} obsolete override-delete{1}", issueCount
                , issueCount > 1 ? "s" : "");
        }

        protected override void Fix(Scene scene, SceneIssue issue) {
            var brick = issue.FromBrick;
            var entityId = issue.ToEntity.ID;
            // The entry is removed only if the brick still lists it, so one already removed by an
            // earlier issue is skipped.
            if (brick.OverrideDeletes.Contains(entityId)) {
                brick.RemoveObsoleteOverrideDelete(scene, entityId);
            }
        }
    }


    internal class InvalidPropertyOverrideEntityReferenceIssueFixer : InvalidEntityReferenceIssueFixer {
        public static InvalidPropertyOverrideEntityReferenceIssueFixer Instance = new InvalidPropertyOverrideEntityReferenceIssueFixer();

        public override string GetHeader(int issueCount) {
            return string.Format("Delete {0} obsolete property override{1}", issueCount
                , issueCount > 1 ? "s" : "");
        }

        /// <summary>
        /// Needs a non-null ToEntity and FromBrick; the removal is keyed by the target entity ID
        /// and the issue's property name.
        /// </summary>
        protected override void Fix(Scene scene, SceneIssue issue) {
            var entityId = issue.ToEntity.ID;
            var brick = issue.FromBrick;
            brick.RemoveObsoletePropertyOverride(scene, entityId, issue.Property);
        }
    }


    public class ObsoletePropertyFixer : ISceneIssueFixer {
        public static readonly ObsoletePropertyFixer Instance = new ObsoletePropertyFixer();

        public bool AppliesTo(SceneIssue issue) {
            return (issue.Type == IssueType.ObsoletePropertyIssue);
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues) {
            return issues.Where(AppliesTo).ToList();
        }

        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues) {
            var files = AffectedEntities(issues).Select(e => e.StorageManager);
            // Entities that share a storage manager give one file.
            return files.ToHashSet();
        }

        public string GetHeader(int issueCount) {
            if (issueCount == 1) {
                return "Fix obsolete property";
            }
            return "Fix obsolete " + string.Format("properties ({0})", issueCount);
        }

        /// <summary>
        /// Acts on every issue it is given, without the AppliesTo filter, and needs each FromEntity
        /// to be non-null.
        /// </summary>
        public void Fix(Scene scene, IEnumerable<SceneIssue> issues) {
            var propertiesToRemove = issues.Select(sceneIssue => System.Tuple.Create(sceneIssue.FromEntity.EntityData, sceneIssue.Property)).ToList();
            // ToList reads the old values now, before removal; a lazy query would only read them
            // at undo time, after they are gone.
            var undoData = propertiesToRemove.Select(tuple => System.Tuple.Create(tuple.Item1, tuple.Item2, tuple.Item1.GetPropertyValue(tuple.Item2))).ToList();

            // Undo restores the captured entity, property and value triples.
            var command = new DelegateCommand("Remove property values", () => scene.EntityData.RemovePropertyValues(propertiesToRemove), () => scene.EntityData.AddPropertyValues(undoData));
            CommandManager.ExecuteCommand(command);
        }

        private IEnumerable<Entity> AffectedEntities(IEnumerable<SceneIssue> issues) {
            // Issues without a source entity are dropped, so they add no file to check out.
            return AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
        }
    }
}
