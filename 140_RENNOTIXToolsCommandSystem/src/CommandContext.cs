using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// A collection of undoable/redoable commands.
	/// </summary>
	/// <seealso cref="Command"/>
	public sealed class CommandContext
	{
		#region Delegates
		#region Delegate: CommandBeginningDelegate
		/// <summary>
		/// What gets called after a command is beginning to execute.
		/// </summary>
		/// <param name="name">The command's name</param>
		public delegate void CommandBeginningDelegate(string name);
		#endregion


		#region Delegate: CommandEndedDelegate
		/// <summary>
		/// What gets called after a command has ended execution.
		/// </summary>
		public delegate void CommandEndedDelegate();
		#endregion
		#endregion


		#region Fields
		#region Stacks
		/// <summary>
		/// Composites under construction; only the innermost (top) one receives new undo commands,
		/// and while any exist undo is refused.
		/// </summary>
		private readonly Stack<CompositeCommand>	compositeStack = new Stack<CompositeCommand>();
		/// <summary>
		/// Holds the inverse commands returned by Execute, so popping one and executing it performs
		/// the undo.
		/// </summary>
		private readonly Stack<Command>				undoStack = new Stack<Command>();
		private readonly Stack<Command>				redoStack = new Stack<Command>();
		#endregion


		#region Events
		private CommandBeginningDelegate			command_beginning;
		private CommandEndedDelegate				command_ended;
		private EventHandler						stack_change;
		#endregion
		#endregion


		#region Method: Clear
		/// <summary>
		/// Clear out both undo and redo stacks.
		/// </summary>
		public void Clear()
		{
			undoStack.Clear();
			redoStack.Clear();
			RaiseStackChange();
		}
		#endregion


		#region Undo
		#region Method: CanUndo
		/// <summary>
		/// Can anything be undone?
		/// </summary>
		public bool CanUndo
		{
			get
			{
				if (undoStack.Count == 0)
					return false;
				if (compositeStack.Count > 0)
					return false;
				return true;
			}
		}
		#endregion


		#region Method: Undo
		/// <summary>
		/// Undo a certain number of operations.
		/// </summary>
		/// <param name="count">The number of operations to perform an undo operation on.</param>
		public void Undo(int count)
		{
			if (compositeStack.Count == 0)
			{
				// Listeners get one begin/end pair for the whole batch rather than one per
				// command.
				RaiseCommandBeginning("Undoing multiple commands");
				// Stops early when the history runs out, so a count larger than the stack is
				// allowed; zero or negative counts still raise the events.
				while (count-- > 0 && undoStack.Count > 0)
				{
					Command	command = undoStack.Peek();
					// A refused command stays on the undo stack and ends the batch; commands
					// already undone in this batch stay undone.
					if (!TryPrepareCommand(command))
						break;
					undoStack.Pop();
					// Executing the inverse yields the redo command; it is pushed only after
					// Execute returns, so an exception leaves the command off both stacks.
					redoStack.Push(command.Execute());
				}
				RaiseCommandEnded();
				RaiseStackChange();
			}
			else
				G2Debug.Fail("Unable to undo. Command \"{0}\" is still under construction", compositeStack.Peek().CommandName);
		}


		/// <summary>
		/// Undo an operation.
		/// </summary>
		/// <seealso cref="CanUndo"/>
		public void Undo()
		{	G2Debug.Assert(undoStack.Count > 0);

			if (compositeStack.Count == 0)
			{	Command	command = undoStack.Peek();
				// Refusal returns before any event is raised, so listeners see nothing for a
				// refused undo.
				if (!TryPrepareCommand(command))
					return;
				RaiseCommandBeginning(command.CommandName);
					undoStack.Pop();
					redoStack.Push(command.Execute());
				RaiseCommandEnded();
				RaiseStackChange();
			}
			else
				G2Debug.Fail("Unable to undo. Command \"{0}\" is still under construction", compositeStack.Peek().CommandName);
		}
		#endregion


		#region Method: UndoStack
		/// <summary>
		/// Get the undo stack.
		/// </summary>
		public IEnumerable<Command> UndoStack
		{
			get { return undoStack; }
		}
		#endregion
		#endregion


		#region Redo

		#region Method: CanRedo
		/// <summary>
		/// Can anything be redone?
		/// </summary>
		public bool CanRedo
		{
			get { return redoStack.Count > 0; }
		}
		#endregion


		#region Method: Redo
		/// <summary>
		/// Redo a certain number of operations.
		/// </summary>
		/// <param name="count">The number of operations to perform a redo operation on.</param>
		public void Redo(int count)
		{
			// Redo has no composite check, unlike Undo, so it runs even while a composite is being
			// built.
			RaiseCommandBeginning("Redoing multiple commands");
			while (count-- > 0 && redoStack.Count > 0)
			{

				Command	command = redoStack.Peek();
				if (!TryPrepareCommand(command))
					break;
				redoStack.Pop();
				undoStack.Push(command.Execute());
			}
			RaiseCommandEnded();
			RaiseStackChange();
		}


		/// <summary>
		/// Redo an operation.
		/// </summary>
		/// <seealso cref="CanRedo"/>
		public void Redo()
		{	G2Debug.Assert(redoStack.Count > 0);

			Command	command = redoStack.Peek();
			// Same order as Undo: ask the preparers first, then pop, so a refused command stays
			// redoable.
			if (!TryPrepareCommand(command))
				return;
			RaiseCommandBeginning(command.CommandName);
				redoStack.Pop();
				undoStack.Push(command.Execute());
			RaiseCommandEnded();
			RaiseStackChange();
		}
		#endregion


		#region Method: RedoStack
		/// <summary>
		/// Get the redo stack.
		/// </summary>
		public IEnumerable<Command> RedoStack
		{
			get { return redoStack; }
		}
		#endregion
		#endregion


		#region Method: TryExecuteCommand
		/// <summary>
		/// Performs a single command and then adds it to the undo stack.
		/// </summary>
		/// <param name="command">The command to perform.</param>
		/// <param name="commandWasExecuted">true if the command was executed; otherwise, false.</param>
		/// <returns>true if command can executed; otherwise, false.</returns>
		public bool TryExecuteCommand(Command command, out bool commandWasExecuted)
		{
			commandWasExecuted = false;

			// A refused command is neither executed nor recorded, and commandWasExecuted stays
			// false.
			if (!TryPrepareCommand(command))
				return false;

			RaiseCommandBeginning(command.CommandName);
				Command undoCommand = command.Execute();
				G2Debug.Assert(undoCommand != null, string.Format("Undo command for '{0}' is missing.", command.CommandName));
			RaiseCommandEnded();


			// Inside a composite the undo step goes into the composite; the history only changes
			// when the outermost EndCommand runs.
			if (compositeStack.Count > 0)							// If there's a composite command being constructed...
				compositeStack.Peek().PushUndoCommand(undoCommand);	//...push the undo operation onto the stack of operations.
			else
			{
				// A new edit makes the redo history unreachable, so it is dropped before the undo
				// is recorded.
				redoStack.Clear();									// The redo stack is cleared only when a command completes (not when it is under construction)
				undoStack.Push(undoCommand);						// Otherwise, push the command onto the undo stack.
			}
			RaiseStackChange();

			commandWasExecuted = true;
			return true;
		}
		#endregion


		#region Method: BeginCommand
		/// <summary>
		/// Delegate that gets called when a command begins to execute.
		/// </summary>
		public event CommandBeginningDelegate CommandBeginning
		{
			add	{ command_beginning = (CommandBeginningDelegate) Delegate.Combine(command_beginning, value); }
			remove	{ command_beginning = (CommandBeginningDelegate) Delegate.Remove(command_beginning, value); }
		}


		/// <summary>
		/// Begin a new composite command.
		/// </summary>
		/// <param name="name">The command's name</param>
		public void BeginCommand(string name, uint id)
		{
			// Begin is raised here, but the matching end is raised by EndCommand or CancelCommand,
			// so each BeginCommand must be paired with one of them.
			RaiseCommandBeginning(name);
			CompositeCommand	command = new CompositeCommand(name, id, this);
			compositeStack.Push(command);
			RaiseStackChange();
		}
		#endregion


		#region Method: EndCommand
		/// <summary>
		/// Delegate that gets called when a command has finished execution.
		/// </summary>
		public event CommandEndedDelegate CommandEnded
		{
			add		{ command_ended = (CommandEndedDelegate) Delegate.Combine(command_ended, value); }
			remove	{ command_ended = (CommandEndedDelegate) Delegate.Remove(command_ended, value); }
		}


		/// <summary>
		/// Ends a composite command.
		/// </summary>
		public void EndCommand(out uint endedCommandID)
		{	G2Debug.Assert(compositeStack.Count > 0);

			CompositeCommand	command = compositeStack.Pop();
			// Optimize handlers may flatten or remove entries before the composite is stored, so
			// they see the finished contents.
			CompositeCommand.Optimize(command);

			// Only the outermost composite reaches the undo stack; nested ones become single
			// entries of their parent.
			if (compositeStack.Count == 0)							// If all composite commands have been completed...
			{
				redoStack.Clear();									// The redo stack is cleared only when a command completes (not when it is under construction)
				undoStack.Push(command);							// Push the composite command onto the undo stack.
			}
			else													// Otherwise, we are still involved in a number of composite commands being constructed...
				compositeStack.Peek().PushUndoCommand(command);		//...push the undo operation onto the stack of operations.

			RaiseCommandEnded();
			RaiseStackChange();

			endedCommandID = command.CommandID;
		}
		#endregion


		#region Method: CancelCommand
		/// <summary>
		/// Perform an undo operation the currently executing composite operation and forget about it.
		/// </summary>
		public void CancelCommand()
		{	G2Debug.Assert(compositeStack.Count > 0);

			CompositeCommand	command = compositeStack.Peek();
			
			// The result is ignored: a refused cancel still rolls back, because the partial edit
			// must not be left half applied.
			TryPrepareCommand(command);

			compositeStack.Pop();
			// The returned redo command is discarded, so a cancelled composite leaves no trace in
			// either stack; no StackChange is raised here.
			command.Execute();

			RaiseCommandEnded();
		}


		/// <summary>
		/// A composite is allowed only if every command inside it is; the preparers never see the
		/// composite itself, only the leaf commands.
		/// </summary>
		private static bool TryPrepareCommand(Command command)
		{
			CompositeCommand composite = command as CompositeCommand;
			if (composite == null)
				return CommandManager.TryPrepareCommand(command);

			foreach (Command c in composite.Commands)
			{
				if (!TryPrepareCommand(c))
					return false;
			}
			return true;
		}
		#endregion


		#region Method: EndNonEmptyCommand
		/// <summary>
		/// Ends a composite command, but only if it isn't empty.
		/// </summary>
		/// <param name="commandWasExecuted">true if command is not empty; otherwise, false.</param>
		public void EndNonEmptyCommand(out uint endedCommandID, out bool commandWasExecuted)
		{	G2Debug.Assert(compositeStack.Count > 0);

			CompositeCommand	command = compositeStack.Peek();
			// Only checks for a first element; an empty composite has nothing to undo, so
			// cancelling it just pops it.
			IEnumerator<Command>	enumerator = command.Commands.GetEnumerator();
			if (enumerator.MoveNext())
			{
				EndCommand(out endedCommandID);
				commandWasExecuted = true;
			}
			else
			{
				CancelCommand();
				// 0 doubles as the "nothing ended" value, so callers cannot tell this from a
				// composite begun with id 0.
				endedCommandID = 0;
				commandWasExecuted = false;
			}
		}
		#endregion


		#region Method: StackChange
		/// <summary>
		/// Delegate that gets called... gets called when the stack changes.
		/// </summary>
		public event EventHandler StackChange
		{
			add		{ stack_change = (EventHandler) Delegate.Combine(stack_change, value); }
			remove	{ stack_change = (EventHandler) Delegate.Remove(stack_change, value); }
		}
		#endregion


		#region Methods
		private void RaiseCommandBeginning(string name)
		{
			if (command_beginning != null)
				command_beginning(name);
		}

		private void RaiseCommandEnded()
		{
			if (command_ended != null)
				command_ended();
		}

		private void RaiseStackChange()
		{
			if (stack_change != null)
				stack_change(this, null);
		}
		#endregion
	}
}
