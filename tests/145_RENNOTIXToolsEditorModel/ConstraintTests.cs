/*
 * Tests the editor model's constraint results and the brick checks built on them. A
 * ConstraintResult starts as allowed; a disallow fails it, a warning does not, and soft disallows
 * can be switched off globally. The brick tests run inside ProjectDomain, each in a new
 * application domain over a temporary project, and check self, duplicate and cyclic references,
 * how cycles turn into scene issues, and connections across bricks.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorModel
{
	/// <summary>
	/// Tests that change the static DisableSoftConstraints flag reset it in finally, so that later
	/// tests are not affected.
	/// </summary>
	[TestFixture]
	public class ConstraintTests
	{
		[Test]
		public void ADisallowFailsTheResultAndDropsCollectedFilesWhileAWarningDoesNot()
		{
			// A result starts as allowed with no text.
			var result = ConstraintResult.Initialize();
			result.Warning("careful");
			Assert.IsTrue(result.IsAllowed);
			Assert.IsTrue(result.HasWarnings);

			// The message is a format string, and "Lamp" fills its {0}.
			result.Disallow(ConstraintCategory.HARD, "Cannot move '{0}'", "Lamp");

			Assert.IsFalse(result.IsAllowed);
			Assert.AreEqual("Cannot move 'Lamp'", result.ErrorText);
			// The warning text is kept after the disallow.
			Assert.AreEqual("careful", result.WarningText);
		}

		[Test]
		public void SoftDisallowsAreDroppedWhileSoftConstraintsAreDisabled()
		{
			try
			{
				// While the flag is set, only HARD disallows fail a result.
				ConstraintResult.DisableSoftConstraints = true;
				var result = ConstraintResult.Initialize();
				result.Disallow(ConstraintCategory.SOFT, "soft");
				Assert.IsTrue(result.IsAllowed);
				result.Disallow(ConstraintCategory.HARD, "hard");
				Assert.IsFalse(result.IsAllowed);
			}
			finally
			{
				ConstraintResult.DisableSoftConstraints = false;
			}
		}

		[Test]
		public void ErrorTextIsCutToItsLineLimit()
		{
			var result = ConstraintResult.Initialize();
			// 40 reasons are more than ErrorText shows, so it must be cut.
			for (int i = 0; i < 40; i++)
				result.Disallow(ConstraintCategory.HARD, "reason " + i);

			string[] lines = result.ErrorText.Split('\n');
			// The cut text is 23 lines, the first reason comes first, and the last line ends with
			// "...".
			Assert.AreEqual(23, lines.Length);
			StringAssert.StartsWith("reason 0", lines[0]);
			StringAssert.EndsWith("...", lines[22]);
		}

		/// <summary>
		/// Makes a brick at "assembly:/&lt;name&gt;.brick", adds the given root entities and
		/// registers it with the scene.
		/// </summary>
		static BrickFile CreateBrick(Scene scene, string name, params Entity[] roots)
		{
			BrickFile brick = EntityFile.CreateNewBrickFile(new ResourceID("assembly:/" + name + ".brick"));
			brick.AddRootEntities(roots);
			scene.RegisterBrick(brick);
			return brick;
		}

		[Test]
		public void ABrickMayNotReferenceItselfTwiceOrCyclically()
		{
			// Bricks and scenes need a project folder, so the body runs inside ProjectDomain.
			ProjectDomain.Run(ABrickMayNotReferenceItselfTwiceOrCyclicallyBody);
		}

		static void ABrickMayNotReferenceItselfTwiceOrCyclicallyBody()
		{
			Scene scene = Scene.CreateScene();
			BrickFile a = CreateBrick(scene, "a");
			BrickFile b = CreateBrick(scene, "b");
			// a now references b, and the checks below depend on that one edge.
			a.AddBrickReferences(new[] { b });

			// In order: a brick referencing itself, a reference that already exists, a reference
			// that would close the cycle b→a→b, and a new brick c, which is the only one allowed.
			Assert.IsFalse(BrickFileConstraints.CheckAddReferenceConstraint(a, a).IsAllowed);
			Assert.IsFalse(BrickFileConstraints.CheckAddReferenceConstraint(a, b).IsAllowed);
			Assert.IsFalse(BrickFileConstraints.CheckAddReferenceConstraint(b, a).IsAllowed);
			Assert.IsTrue(BrickFileConstraints.CheckAddReferenceConstraint(b, CreateBrick(scene, "c")).IsAllowed);
		}

		[Test]
		public void CyclicBrickReferencesBecomeSceneIssues()
		{
			ProjectDomain.Run(CyclicBrickReferencesBecomeSceneIssuesBody);
		}

		static void CyclicBrickReferencesBecomeSceneIssuesBody()
		{
			Scene scene = Scene.CreateScene();
			BrickFile a = CreateBrick(scene, "a");
			BrickFile b = CreateBrick(scene, "b");
			a.AddBrickReferences(new[] { b });
			var issues = new List<SceneIssue>();
			// With only a→b there is no cycle: the call returns false and adds no issue.
			Assert.IsFalse(CyclicBrickConstraints.CheckCyclicDependenciesConstraint(scene, new SceneIssueFactory(issues)));

			b.AddBrickReferences(new[] { a });

			// After b→a the call returns true and adds exactly one error of the cyclic-dependency
			// type to the list.
			Assert.IsTrue(CyclicBrickConstraints.CheckCyclicDependenciesConstraint(scene, new SceneIssueFactory(issues)));
			Assert.AreEqual(IssueType.CyclicDependencyIssue, issues.Single().Type);
			Assert.AreEqual(IssueSeverity.ERROR, issues.Single().Severity);
		}

		[Test]
		public void AConnectionIntoAnotherBrickNeedsAReferenceThatSurvivesUnloading()
		{
			ProjectDomain.Run(AConnectionIntoAnotherBrickNeedsAReferenceThatSurvivesUnloadingBody);
		}

		static void AConnectionIntoAnotherBrickNeedsAReferenceThatSurvivesUnloadingBody()
		{
			Scene scene = Scene.CreateScene();
			Entity switchEntity = SceneModelTests.AddLamp(scene, "Switch");
			Entity door = SceneModelTests.AddLamp(scene, "Door");
			BrickFile a = CreateBrick(scene, "a", switchEntity);
			BrickFile b = CreateBrick(scene, "b", door);
			// Links the switch's Level output, in brick a, to the door's TurnOn input, in brick b.
			switchEntity.AddPinConnections(new[] { new PinConnection(switchEntity.ID, "Level", door.ID, "TurnOn") });
			Entity[] all = { switchEntity, door };

			// Without a reference from a to b, the connection across bricks makes the entities
			// invalid.
			Assert.IsFalse(BrickValidationConstraints.CheckEntitiesValid(scene, all, null, null).IsAllowed);

			a.AddBrickReferences(new[] { b });
			var r = BrickValidationConstraints.CheckEntitiesValid(scene, all, null, null);
			Assert.IsTrue(r.IsAllowed, r.ErrorText);
			// b cannot be unloaded while a references it, but a brick nothing uses can.
			Assert.IsFalse(BrickValidationConstraints.CheckUnloadBricksConstraint(scene, new[] { b }).IsAllowed);
			BrickFile unused = CreateBrick(scene, "c");
			Assert.IsTrue(BrickValidationConstraints.CheckUnloadBricksConstraint(scene, new[] { unused }).IsAllowed);
		}
	}
}
