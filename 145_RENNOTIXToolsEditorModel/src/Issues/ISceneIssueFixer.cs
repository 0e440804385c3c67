using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues
{
	/// <summary>
	/// Fixes a group of scene issues. Files are checked out first, then Fix runs on the issues that
	/// AppliesTo accepts.
	/// </summary>
	public interface ISceneIssueFixer
	{
		/// <summary>
		/// Check if given scene issue is applicable to this fixer
		/// </summary>
		/// <param name="issues"></param>
		bool AppliesTo(SceneIssue issues);
		/// <summary>
		/// Check if the given issues are applicable to this fixer and return ones that are
		/// </summary>
		/// <param name="issues"></param>
		IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues);
		/// <summary>
		/// Fix the issues of the fixer's type in the scene.
		/// </summary>
		/// <param name="issues">Invariants due to prior operations that include actions of the checkout and the closure of all brick files other than the
		/// first encountered.</param>
		/// <param name="scene">Scene of focus for issue fixing.</param>
		void Fix(Scene scene, IEnumerable<SceneIssue> issues);

		/// <summary>
		/// Collect the entity files that are to be checked out by this fixer
		/// </summary>
		/// <param name="issues">Issues to use for the operation.</param>
		/// <returns>List of entity files to be checked out before the fix.</returns>
		IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues);
		/// <summary>
		/// Get the header label for the issue group.
		/// </summary>
		/// <param name="issueCount">Number of the given group's issues.</param>
		/// <returns>Header as the displayable string.</returns>
		string GetHeader(int issueCount);
	}
}
