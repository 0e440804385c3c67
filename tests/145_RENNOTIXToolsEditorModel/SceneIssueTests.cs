/*
 * Validates a lamp carrying the property m_fOldBrightness and expects exactly one
 * obsolete-property issue for that entity and property. It then expects the issue's fixer to
 * remove the value in a way that a single Undo reverses.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;

namespace Tests.EditorModel
{
	[TestFixture]
	public class SceneIssueTests
	{
		[Test]
		public void AnObsoletePropertyIsReportedAndItsFixCanBeUndone()
		{
			Scene scene = Scene.CreateScene();
			Entity lamp = SceneModelTests.AddLamp(scene, "Lamp");
			lamp.EntityData.SetPropertyValue("m_fOldBrightness", 0.5f);
			var issues = new List<SceneIssue>();

			BrickValidationConstraints.CheckEntitiesValid(scene, new[] { lamp }, null, null, new SceneIssueFactory(issues));

			SceneIssue issue = issues.Single();
			Assert.AreEqual(IssueType.ObsoletePropertyIssue, issue.Type);
			Assert.AreSame(lamp, issue.FromEntity);
			Assert.AreEqual("m_fOldBrightness", issue.Property);
			Assert.IsTrue(issue.Fixer.AppliesTo(issue));

			// Fix records its change as a command, so a command context has to exist before it
			// runs. The finally block destroys the context so no later test inherits its undo
			// history.
			CommandManager.SetCommandContext(new CommandContext());
			try
			{
				issue.Fixer.Fix(scene, issues);
				Assert.IsFalse(lamp.EntityData.PropertyValues.ContainsKey("m_fOldBrightness"));

				CommandManager.Undo();
				Assert.AreEqual(0.5f, lamp.EntityData.PropertyValues["m_fOldBrightness"]);
			}
			finally
			{
				CommandManager.DestroyCommandContext();
			}
		}
	}
}
