/*
 * Groups undo operations, possibly from several undo contexts, so that they are undone and redone
 * as one step. Operations are kept in the order they were added. Undo walks them backwards and
 * Redo walks them forwards. Before calling its context's internal undo or redo, each step checks
 * that the operation still points to this action and sits on top of the matching stack.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Windows.Undo
{
    public class UndoGlobalAction
    {
        private List<UndoOperationBase> _operations;

        internal UndoGlobalAction()
        {
            _operations = new List<UndoOperationBase>();
        }

        /// <summary>
        /// Adding the same operation twice throws, so each operation appears in the list once.
        /// </summary>
        internal void AddOperation(UndoOperationBase operation)
        {
            int index = _operations.IndexOf(operation);
            if(index != -1)
                throw new InvalidOperationException("Operation is already added to global action!");
            _operations.Add(operation);
        }

        /// <summary>
        /// Removing an operation that is not in the list throws.
        /// </summary>
        internal void RemoveOperation(UndoOperationBase operation)
        {
            int index = _operations.IndexOf(operation);
            if (index == -1)
                throw new InvalidOperationException("Operation not linked to global action!");

            _operations.RemoveAt(index);
        }

        internal void Undo()
        {
            // Undo operations not on top doesn't make sense, so undo in reverse order.
            for (int i = _operations.Count - 1; i >= 0; i--)
            {
                var op = _operations[i];
                if(op.GlobalAction != this)
                    throw new InvalidOperationException("GlobalAction doesn't match!");
                // An operation that is no longer on top of its context's undo stack aborts the
                // loop with an exception, after any later operations have already been undone.
                if(op.Context.UndoTop != op)
                    throw new InvalidOperationException("Operation is not top on the undo stack?!");
                op.Context.UndoInternal();
            }
        }

        /// <summary>
        /// Redo runs in list order, the reverse of undo, and each operation must be on top of its
        /// context's redo stack.
        /// </summary>
        internal void Redo()
        {
            foreach (var op in _operations)
            {
                if (op.GlobalAction != this)
                    throw new InvalidOperationException("GlobalAction doesn't match!");
                if (op.Context.RedoTop != op)
                    throw new InvalidOperationException("Operation is not top on the redo stack?!");
                op.Context.RedoInternal();
            }
        }
    }
}
