/*
 * Checks the parameter validators and the validity rule of entity replace operations, finding
 * targets on the EntityReplacer singleton by display name. Validator picks one target and one of
 * its parameters. Check turns the validator's bool-plus-out-message result into null on success or
 * the message on failure, so the assertions compare strings directly.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityReplaceEngine;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityReplaceEngine
{
	[TestFixture]
	public class EntityReplaceTests
	{
		static EntityReplaceParameterValidator Validator(string target, string parameter)
		{
			// Single throws when no entry has the display name or when more than one does, so a
			// renamed or duplicated target or parameter fails the test here rather than at an
			// assertion.
			return Singleton<EntityReplacer>.Instance.Targets.Single(t => t.DisplayName == target)
				.Parameters.Single(p => p.DisplayName == parameter).Validator;
		}

		static string Check(EntityReplaceParameterValidator validator, string value)
		{
			string error;
			return validator(value, out error) ? null : error;
		}

		[Test]
		public void ParameterValidatorsAcceptOnlyWellFormedValues()
		{
			var name = Validator("Entity name", "New name");
			Assert.IsNull(Check(name, "Street Lamp"));
			Assert.AreEqual("Invalid entity name", Check(name, ""));
			// A single trailing space gets the same refusal as an empty name.
			Assert.AreEqual("Invalid entity name", Check(name, "Lamp "));

			var property = Validator("Property value", "Property name");
			Assert.IsNull(Check(property, "Light_2"));
			// A leading digit and a hyphen are refused, while letters with an underscore and
			// digit, and a lone letter, are accepted.
			Assert.AreEqual("Invalid property name", Check(property, "2Light"));
			Assert.AreEqual("Invalid property name", Check(property, "Light-2"));
			Assert.IsNull(Check(property, "L"));

			var type = Validator("Entity type", "New type");
			Assert.IsNull(Check(type, "assembly:/lamp.entity"));
			// A bracketed derived resource passes only with the entitytype suffix. Any other
			// suffix gets its own message, and text that is not a resource ID at all gets the
			// generic one.
			Assert.IsNull(Check(type, "[assembly:/lamp.entity].entitytype"));
			Assert.AreEqual("If the resource is derived, it must be an entitytype resource", Check(type, "[assembly:/lamp.entity].pc_tex"));
			Assert.AreEqual("Invalid resource ID", Check(type, "lamp entity"));
		}

		[Test]
		public void OperationIsValidOnlyWithItemsTargetAndOneValuePerParameter()
		{
			var town = new ResourceID("assembly:/town.entity");
			var items = new[] { new EntityListItem(new EntityID("lamp"), "Lamp", ResourceID.Empty, town, town, "", "", null) };
			var targets = Singleton<EntityReplacer>.Instance.Targets.ToList();
			var rename = targets.Single(t => t.DisplayName == "Entity name");
			var setValue = targets.Single(t => t.DisplayName == "Property value");

			// Each of the first three cases lacks one requirement: items, the target, or the
			// parameter values. Only the fourth has all three.
			Assert.IsFalse(new EntityReplaceOperation { Items = new EntityListItem[0], ReplaceTarget = rename, ParameterValues = new Dictionary<string, string> { { "New name", "Torch" } } }.IsValid);
			Assert.IsFalse(new EntityReplaceOperation { Items = items, ParameterValues = new Dictionary<string, string> { { "New name", "Torch" } } }.IsValid);
			Assert.IsFalse(new EntityReplaceOperation { Items = items, ReplaceTarget = rename }.IsValid);
			Assert.IsTrue(new EntityReplaceOperation { Items = items, ReplaceTarget = rename, ParameterValues = new Dictionary<string, string> { { "New name", "Torch" } } }.IsValid);
			// Only Property name gets a value, and "Light" passes that parameter's validator, yet
			// the operation is invalid, so the target's other parameters need values too.
			Assert.IsFalse(new EntityReplaceOperation { Items = items, ReplaceTarget = setValue, ParameterValues = new Dictionary<string, string> { { "Property name", "Light" } } }.IsValid);
		}
	}
}
