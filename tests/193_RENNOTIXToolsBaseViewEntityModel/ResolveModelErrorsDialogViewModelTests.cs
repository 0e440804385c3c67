/*
 * Tests ResolveModelErrorsDialogViewModel on a duplicate-ID scene. A scene with two entities
 * sharing one ID is validated with the load-time rules, and the InteractiveFixes it yields feed
 * the dialog. The dialog's duplicate tree model is bound to a TreeViewAdv, and
 * KeepEntityNodeCheckBox is driven through reflection to check the tick rules, IsValid and the
 * owner DuplicateEntityIDFix ends with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using NUnit.Framework;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.View.EntityModelFixing;

namespace Tests.EntityModelFixing
{
	[TestFixture]
	public class ResolveModelErrorsDialogViewModelTests
	{
		static readonly ResourceID Type = new ResourceID("[assembly:/types/thing.entitytype].pc_entitytype");

		// The fixes a validation run offers for a scene where two entities share one ID.
		static IEnumerable<IInteractiveFix> DuplicateFixes(out EntityData first, out EntityData second)
		{
			var scene = EntitySceneData.CreateScene();
			first = new EntityData("first", Type);
			second = new EntityData("second", Type);
			scene.AddChildren(new[] { first, second });
			// The IDs collide only after both entities are in the scene.
			second.ID = first.ID;
			Dictionary<ResourceID, string> noErrors = null;
			// The type resolver answers every requested ID with a null EntityType and a null error
			// map; the last lambda returns null for any ID.
			var runner = new ValidationRunner(scene, new ResourceID("assembly:/scenes/a.entity"), RuleDatabase.LoadTimeRules,
				(Set<ResourceID> ids, out Dictionary<ResourceID, string> errors) => { errors = noErrors; return ids.ToDictionary(id => id, id => (RENNOTIX.Tools.TypeSystem.EntityType)null); },
				id => null);
			Assert.IsFalse(runner.IsValid(new CollectionErrorMessageContext(new List<ErrorMessage>(), "test".AsOrigin())));
			return runner.InteractiveFixes;
		}

		[Test]
		public void TickingOneEntityPerDuplicatedID_MakesTheDialogValidAndMovesTheTick()
		{
			EntityData first, second;
			var dialog = new ResolveModelErrorsDialogViewModel { Fixes = DuplicateFixes(out first, out second) };
			Assert.IsFalse(dialog.IsValid.Value);

			var tree = new TreeViewAdv { Model = dialog.DuplicatesViewModel.TreeModel };
			// The checkbox is created by type name with the argument true. Its non-public
			// SetCheckState and GetCheckState are then called directly instead of through mouse
			// events.
			var checkBox = (NodeCheckBox)Activator.CreateInstance(typeof(ResolveModelErrorsDialogViewModel).Assembly.GetType("RENNOTIX.ToolsBase.View.EntityModelFixing.KeepEntityNodeCheckBox"), true);
			MethodInfo set = checkBox.GetType().GetMethod("SetCheckState", BindingFlags.Instance | BindingFlags.NonPublic);
			MethodInfo get = checkBox.GetType().GetMethod("GetCheckState", BindingFlags.Instance | BindingFlags.NonPublic);
			Func<TreeNodeAdv, CheckState> state = node => (CheckState)get.Invoke(checkBox, new object[] { node });

			TreeNodeAdv group = tree.Root.Children.Single();
			// One group row per shared ID: its Tag is that ID, and its children are first and
			// second in that order.
			Assert.AreEqual(first.ID, group.Tag);
			Assert.AreEqual(2, group.Children.Count);
			TreeNodeAdv firstNode = group.Children[0], secondNode = group.Children[1];

			// Ticking the group row turns it Indeterminate, and the dialog stays invalid.
			set.Invoke(checkBox, new object[] { group, CheckState.Checked });
			Assert.AreEqual(CheckState.Indeterminate, state(group));
			Assert.IsFalse(dialog.IsValid.Value, "the group row keeps no tick");

			set.Invoke(checkBox, new object[] { firstNode, CheckState.Checked });
			Assert.IsTrue(dialog.IsValid.Value);
			Assert.AreEqual(CheckState.Checked, state(firstNode));

			// Ticking second unticks first, so each ID has a single owner.
			set.Invoke(checkBox, new object[] { secondNode, CheckState.Checked });
			Assert.AreEqual(CheckState.Unchecked, state(firstNode), "one owner per ID");
			Assert.AreEqual(CheckState.Checked, state(secondNode));

			set.Invoke(checkBox, new object[] { secondNode, CheckState.Unchecked });
			Assert.AreEqual(CheckState.Checked, state(secondNode), "unticking is ignored");
			Assert.IsTrue(dialog.IsValid.Value);

			var fix = (DuplicateEntityIDFix)dialog.Fixes.Single();
			// The owner list holds only second, the last entity ticked.
			CollectionAssert.AreEquivalent(new[] { second }, fix.EntityIDOwners);

			// Assigning an empty array clears the tree model to null.
			dialog.Fixes = new IInteractiveFix[0];
			Assert.IsNull(dialog.DuplicatesViewModel.TreeModel);
			CollectionAssert.IsEmpty(dialog.Fixes);
		}
	}
}
