/*
 * Tests the action system: ToolStrip items follow their action's condition and name, compound
 * conditions recompute from their sources, and a checked condition drives an action's checked
 * state and takes back its clicks. Conditions and actions register by name in the shared
 * ActionManager.Instance. Every name therefore gets a GUID suffix so tests cannot collide.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ActionSystem
{
    [TestFixture]
    public class ActionSystemTests
    {
        [OneTimeSetUp]
        public void StartOperationTracking()
        {
            // Actions check the user operations in progress before they run, as in the editor.
            CurrentOperations.Initialize();
        }

        private static string Unique(string name)
        {
            return name + Guid.NewGuid().ToString("N");
        }

        [Test]
        public void ToolStripItem_FollowsTheActionsConditionAndRunsIt()
        {
            var canSave = new SimpleCondition(Unique("CanSave"), false);
            var group = new ActionGroup(Unique("File"), "File");
            int saved = 0;
            var save = new DelegateAction(Unique("Save"), "Save", group, canSave, () => saved++);

            using (var strip = new ToolStrip())
            {
                // Registering the strip adds an item for each action in the group; the item starts
                // disabled because canSave is false.
                group.RegisterToolStrip(strip);
                var item = strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Save");
                Assert.IsFalse(item.Enabled);

                // Running the action through the manager by its qualified name still honours the
                // false condition.
                ActionManager.Instance.ExecuteAction(save.QualifiedName);
                Assert.AreEqual(0, saved, "A disabled action must not run");

                canSave.Value = true;
                Assert.IsTrue(item.Enabled);
                item.PerformClick();
                ActionManager.Instance.ExecuteAction(save.QualifiedName);
                // The count is 2: one run from the click and one from the manager.
                Assert.AreEqual(2, saved);

                save.DisplayName = "Save All";
                Assert.AreEqual("Save All", item.Text);
            }
        }

        [Test]
        public void CompoundConditions_FollowTheirSources()
        {
            var a = new SimpleCondition(Unique("A"), false);
            var bName = Unique("B");
            var b = new SimpleCondition(bName, true);

            var both = CompoundCondition.AND(a, b);
            // The OR looks b up by name, so it follows the same condition as the AND.
            var either = CompoundCondition.OR(a, ActionManager.Instance.GetCondition(bName));
            var notB = CompoundCondition.NOT(bName);

            // With a false and b true, AND is false, OR is true and NOT b is false.
            Assert.AreEqual(new[] { false, true, false }, new[] { both.State, either.State, notB.State });

            a.Value = true;
            Assert.AreEqual(new[] { true, true, false }, new[] { both.State, either.State, notB.State });

            // Changing b by name through the manager updates all three compounds.
            ActionManager.Instance.SetCondition(bName, false);
            Assert.AreEqual(new[] { false, true, true }, new[] { both.State, either.State, notB.State });
        }

        [Test]
        public void CheckedCondition_ChecksTheActionAndClickingTogglesIt()
        {
            var showGrid = new SimpleCondition(Unique("ShowGrid"), true);
            var action = new DelegateAction(Unique("Grid"), "Grid", true, Condition.True, null);
            // Once the checked condition is assigned, Checked reads that condition's current
            // value, true here.
            action.CheckedCondition = showGrid;
            Assert.IsTrue(action.Checked);

            action.Click();
            Assert.IsFalse(action.Checked);
            Assert.IsFalse(showGrid.Value, "Clicking writes the checked state back to its condition");
        }
    }
}
