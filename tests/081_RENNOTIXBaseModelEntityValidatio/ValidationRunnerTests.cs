/*
 * Builds a scene of two entities forced to share one ID. The validation runner must report the
 * clash and offer a fix, and it applies the fix only once an owner of the ID is chosen. The owner
 * keeps the ID and the other entity gets a new one.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityValidation
{
	[TestFixture]
	public class ValidationRunnerTests
	{
		static readonly ResourceID Type = new ResourceID("[assembly:/types/thing.entitytype].pc_entitytype");

		[Test]
		public void DuplicateIDs_AreReportedAndFixedKeepingTheChosenOwner()
		{
			var scene = EntitySceneData.CreateScene();
			var first = new EntityData("first", Type);
			var second = new EntityData("second", Type);
			scene.AddChildren(new[] { first, second });
			second.ID = first.ID;
			var shared = first.ID;

			Dictionary<ResourceID, string> noErrors = null;
			// The type loader maps every requested ID to a null entity type and reports no errors,
			// and the second lookup returns null for every ID.
			var runner = new ValidationRunner(scene, new ResourceID("assembly:/scenes/a.entity"), RuleDatabase.LoadTimeRules,
				(Set<ResourceID> ids, out Dictionary<ResourceID, string> errors) => { errors = noErrors; return ids.ToDictionary(id => id, id => (RENNOTIX.Tools.TypeSystem.EntityType)null); },
				id => null);
			var messages = new List<ErrorMessage>();
			var context = new CollectionErrorMessageContext(messages, "test".AsOrigin());

			bool canFix;
			Assert.IsFalse(runner.IsValid(context, out canFix));
			Assert.IsTrue(canFix);
			StringAssert.Contains("Shared by", messages.Single().Description);

			var fix = (DuplicateEntityIDFix)runner.InteractiveFixes.Single();
			Assert.IsFalse(runner.ApplyFixes(new DirectEntityCommands(), context), "an unconfigured fix is not applied");
			// Picking second as the owner lets the next ApplyFixes succeed, and first is the
			// entity that gets a new ID.
			fix.EntityIDOwners.Add(second);
			Assert.IsTrue(runner.ApplyFixes(new DirectEntityCommands(), context));
			Assert.AreEqual(shared, second.ID);
			Assert.AreNotEqual(shared, first.ID);
			Assert.IsTrue(runner.IsValid(context));
		}
	}
}
