/*
 * Checks that SceneIssuesViewModel lists issues already held by the SceneIssues collection when
 * the view model is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.SceneIssues;
using RENNOTIX.Tools.Editor.Model.Issues;

namespace Tests.SceneIssues
{
	[TestFixture]
	public class SceneIssuesViewModelTests
	{
		[Test]
		public void IssuesPresentBeforeTheViewModelIsMadeAreListed()
		{
			var issues = new RENNOTIX.Tools.Editor.Model.Issues.SceneIssues();
			var issue = new SceneIssue { Description = "Cycle" };
			issues.Synchronize(new HashSet<SceneIssue> { issue });

			var viewModel = new SceneIssuesViewModel(issues);

			// One issue synchronized beforehand gives one row, wrapping the same instance.
			Assert.AreEqual(1, viewModel.Count);
			Assert.AreSame(issue, viewModel.SceneIssueViewModels.Single().SceneIssue);
		}
	}
}
