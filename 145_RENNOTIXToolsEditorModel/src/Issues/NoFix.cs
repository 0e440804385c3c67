using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues {
    /// <summary>
    /// Represents the lack of a fixer for an issue.
    /// </summary>
    public class NoFix : ISceneIssueFixer {
        /// <summary>
        /// Shared stateless instance used as the fixer for issues that cannot be fixed.
        /// </summary>
        public static readonly NoFix Instance = new NoFix();

        public bool AppliesTo(SceneIssue issues) {
            // Always false because None is not a valid fixer.
            return false;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues) {
            // Empty because "No" issues apply.
            return new SceneIssue[0];
        }

        public void Fix(Scene scene, IEnumerable<SceneIssue> issues) {
            // This is intentionally empty.
        }

        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues) {
            // Returns null rather than an empty sequence, so callers must check for null.
            return null;
        }

        /// <summary>
        /// A count of 1 gives "No fix for issue". Any other count gives the plural form, e.g. "No
        /// fix for issues (3)".
        /// </summary>
        public string GetHeader(int issueCount) {
            if (issueCount == 1) {
                return "No fix for issue";
            }
            return "No fix for " + string.Format("issues ({0})", issueCount);
        }
    }
}
