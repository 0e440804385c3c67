/*
 * Reports each cyclic brick reference found in a scene as an error issue and tells the caller
 * whether any cycle exists.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
	public static class CyclicBrickConstraints
    {
        /// <summary>
        /// Builds a BrickGraph for the scene and creates one ERROR CyclicDependencyIssue with NoFix
        /// for each pair from GetCyclicReferences. It returns true when at least one pair was
        /// found.
        /// </summary>
        public static bool CheckCyclicDependenciesConstraint(Scene scene, IIssueFactory issueFactory)
		{
			var brickGraph = new BrickGraph(scene);
			var possibleCycleRoots = brickGraph.GetCyclicReferences();
			foreach (var possibleCycleRoot in possibleCycleRoots)
			{
				string description = string.Format("Cyclic dependency from '{0}' to '{1}'", possibleCycleRoot.Key.Name, possibleCycleRoot.Value.Name);
				issueFactory.Create(IssueType.CyclicDependencyIssue,
			                        IssueSeverity.ERROR,
			                        null,
			                        null,
									possibleCycleRoot.Key, possibleCycleRoot.Value,
			                        NoFix.Instance,
			                        null,
			                        null,
			                        description);
			}
			return !possibleCycleRoots.IsEmpty();
		}
    }
}
