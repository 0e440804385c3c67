/*
 * Checks the undo/redo command system against an integer field. Each DelegateCommand adds its
 * amount on execute and subtracts it on undo. SetUp installs a fresh command context and resets
 * value, and TearDown destroys the context, so no history carries over between tests. The tests
 * cover undo and redo history, composite scopes that become one undo step or roll back when left
 * uncommitted, and an empty scope.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.CommandSystem;

namespace Tests.CommandSystem
{
    [TestFixture]
    public class CommandContextTests
    {
        private int value;

        private DelegateCommand Add(int amount)
        {
            // The name "Add N" lets tests check undo stack order.
            return new DelegateCommand("Add " + amount, () => value += amount, () => value -= amount);
        }

        [SetUp]
        public void NewContext()
        {
            value = 0;
            CommandManager.SetCommandContext(new CommandContext());
        }

        [TearDown]
        public void DropContext()
        {
            CommandManager.DestroyCommandContext();
        }

        [Test]
        public void UndoRedo_RunsTheInverseAndANewCommandDropsTheRedoHistory()
        {
            CommandManager.ExecuteCommand(Add(1));
            CommandManager.ExecuteCommand(Add(10));
            // Undoing both commands takes 11 back to 0.
            CommandManager.Undo(2);
            Assert.AreEqual(0, value);
            Assert.IsFalse(CommandManager.CanUndo);

            // Redo reapplies only Add 1; Add 10 is still redoable.
            CommandManager.Redo();
            Assert.AreEqual(1, value);
            Assert.IsTrue(CommandManager.CanRedo);

            CommandManager.ExecuteCommand(Add(100));
            Assert.AreEqual(101, value);
            // Executing a new command clears the redo list, so Add 10 is lost.
            Assert.IsFalse(CommandManager.CanRedo);
            // The undo stack lists the newest command first.
            Assert.AreEqual(new[] { "Add 100", "Add 1" }, CommandManager.GetCommandContext().UndoStack.Select(c => c.CommandName).ToArray());
        }

        [Test]
        public void CompositeScope_IsOneUndoStepAndLeavingItUncommittedRollsBack()
        {
            // The format arguments fill in the step name "Add 1 and 2".
            using (var scope = new CompositeCommandScope("Add {0} and {1}", 1, 2))
            {
                CommandManager.ExecuteCommand(Add(1));
                CommandManager.ExecuteCommand(Add(2));
                scope.Commit();
            }

            Assert.AreEqual(3, value);
            Assert.AreEqual(new[] { "Add 1 and 2" }, CommandManager.GetCommandContext().UndoStack.Select(c => c.CommandName).ToArray());

            using (new CompositeCommandScope("abandoned"))
            {
                CommandManager.ExecuteCommand(Add(50));
                Assert.AreEqual(53, value);
            }

            // Disposing the scope without Commit undid the 50 (53 → 3) and added no undo entry.
            Assert.AreEqual(3, value);
            Assert.AreEqual(1, CommandManager.GetCommandContext().UndoStack.Count());

            CommandManager.Undo();
            // One undo reverts both adds of the composite step, 3 → 0.
            Assert.AreEqual(0, value);
        }

        [Test]
        public void EmptyScope_CommittedIfNonEmpty_LeavesNoUndoStep()
        {
            using (var scope = new CompositeCommandScope("nothing"))
            {
                // Nothing was executed, so there is no undo step to add.
                scope.CommitIfNonEmpty();
            }

            Assert.IsFalse(CommandManager.CanUndo);
        }
    }
}
