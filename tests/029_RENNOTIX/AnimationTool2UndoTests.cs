/*
 * These tests cover the undo machinery. Property-change operations are applied through an
 * UndoContext, and transactions turn several operations into one undo step. An add operation over
 * IDetachable items refuses to undo when detaching would leave dependents behind. A dynamic model
 * wrapper records its sets on its owner's undo context. Each test builds its own context and
 * targets, so no state is shared between them.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Animation.Model;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;

namespace Tests.AnimationTool2
{
    [TestFixture]
    public class AnimationTool2UndoTests
    {
        /// <summary>
        /// Plain model whose Name and Count are changed by property name through the undo
        /// operations and the wrapper.
        /// </summary>
        public class Target
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// IDetachable stub: Detach clears Attached and reports Dependent, if set, in the
        /// dependencies list, which makes undoing an addition fail.
        /// </summary>
        private class Detachable : IDetachable
        {
            public bool Attached = true;
            public IDetachable Dependent;

            public bool Attach() { Attached = true; return true; }

            public void Detach(IList<IDetachable> dependencies)
            {
                Attached = false;
                if (Dependent != null)
                    dependencies.Add(Dependent);
            }
        }

        [Test]
        public void ChangePropertyOperationUndoesAndRedoesAndBelongsToOneContext()
        {
            var target = new Target { Name = "new" };
            var context = new UndoContext();
            // The target already holds "new" when the operation is added, so the first Undo writes
            // "old".
            var op = new ChangePropertyUndoOperation(target, "Name", "old", "new");
            context.AddOperation(op);

            context.Undo();
            Assert.AreEqual("old", target.Name);
            Assert.IsTrue(context.CanRedo);
            context.Redo();
            Assert.AreEqual("new", target.Name);

            // An operation already added to one context is rejected by a second one.
            Assert.Throws<InvalidOperationException>(() => new UndoContext().AddOperation(op));
        }

        [Test]
        public void TransactionUndoesAllItsOperationsAsOneStep()
        {
            var target = new Target { Name = "c" };
            var context = new UndoContext();
            var transaction = new UndoTransaction("rename twice");
            context.BeginTransaction(transaction);
            context.AddOperation(new ChangePropertyUndoOperation(target, "Name", "a", "b"));
            context.AddOperation(new ChangePropertyUndoOperation(target, "Name", "b", "c"));
            context.EndTransaction(transaction);

            // The transaction itself, not its two operations, is the top entry; one Undo reverses
            // both, from "c" back to "a", and leaves nothing to undo.
            Assert.AreSame(transaction, context.UndoTop);
            context.Undo();
            Assert.AreEqual("a", target.Name);
            Assert.IsFalse(context.CanUndo);
        }

        [Test]
        public void UndoingAnAdditionFailsWhenDependentsWouldBeLeftBehind()
        {
            var item = new Detachable { Dependent = new Detachable() };
            var op = new AddDetachableUndoOperation(item);

            // Undo detaches the item, which reports its Dependent, so the undo throws; a null item
            // is refused when the operation is built.
            Assert.Throws<InvalidOperationException>(() => op.Undo());
            Assert.Throws<ArgumentException>(() => new AddDetachableUndoOperation(null));
        }

        [Test]
        public void ModelWrapperRecordsSetsForUndoAndRejectsUnknownNames()
        {
            var owner = new BaseViewModel(null, new UndoContext());
            var model = new Target { Name = "old" };
            dynamic wrapper = new ModelWrapperViewModel<Target>(owner, model);

            wrapper.Name = "new";
            Assert.AreEqual("new", model.Name);
            owner.UndoContext.Undo();
            Assert.AreEqual("old", model.Name);

            // Reading a property Target lacks throws instead of yielding null.
            Assert.Throws<InvalidOperationException>(() => { var x = wrapper.Missing; });
        }

        [Test]
        public void ModelWrapperRecordsNoUndoForAValueSetToItsCurrentValue()
        {
            var owner = new BaseViewModel(null, new UndoContext());
            dynamic wrapper = new ModelWrapperViewModel<Target>(owner, new Target { Count = 3 });

            // Count is already 3, so this set adds no undo entry.
            wrapper.Count = 3;
            Assert.IsFalse(owner.UndoContext.CanUndo);
        }
    }
}
