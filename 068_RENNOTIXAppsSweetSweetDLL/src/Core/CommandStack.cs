/*
 * Keeps undo and redo history as two stacks. PushCommand records an edit that has already been
 * applied and either merges it into the newest entry or pushes it. Undo moves the newest entry to
 * the redo stack after reverting it, and Redo re-executes it and moves it back.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class CommandStack
    {
        private readonly Stack<Command> doStack;
        private readonly Stack<Command> redoStack;

        public CommandStack()
        {
            doStack = new Stack<Command>();
            redoStack = new Stack<Command>();
        }

        public void Clear()
        {
            doStack.Clear();
            redoStack.Clear();
        }

        public void PopCommand()
        {
            // Stack.Pop throws InvalidOperationException when the undo stack is empty, unlike
            // Undo, which checks the count first.
            doStack.Pop();
        }

        public void PushCommand(Command command)
        {
            // Any new edit empties the redo stack, because redoing older commands on top of the
            // new state would no longer match it.
            redoStack.Clear();
            // When the newest entry absorbs the new command, nothing is pushed, so one Undo
            // reverts both edits together.
            if (doStack.Count == 0 || !doStack.Peek().Merge(command))
            {
                doStack.Push(command);
            }
        }

        public void Undo()
        {
            if (doStack.Count > 0)
            {
                var command = doStack.Pop();
                command.Undo();
                redoStack.Push(command);
            }
        }

        public void Redo()
        {
            if (redoStack.Count > 0)
            {
                var command = redoStack.Pop();
                command.Execute();
                doStack.Push(command);
            }
        }

        /// <summary>
        /// Calls to this method are removed from the build unless DEBUG_PRINT_COMMAND_STACK is
        /// defined.
        /// </summary>
        [Conditional("DEBUG_PRINT_COMMAND_STACK")]
        private void LogTopmostStackStates()
        {
        }
    }
}
