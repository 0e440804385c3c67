using System;
using System.Collections.Generic;

using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// A singleton command queue.
	/// </summary>
	public static class CommandManager
	{
		#region Fields
		#region Events
		/// <summary>
		/// Raised with the new context (possibly null) as sender.
		/// </summary>
		private static EventHandler context_change;
		private static VoidFunc command_queue_changed;
		#endregion

		/// <summary>
		/// Shared by every context; order of addition is the order in which preparers are asked.
		/// </summary>
		private static readonly List<ICommandPreparer> commandPreparers = new List<ICommandPreparer>();
		/// <summary>
		/// Null until SetCommandContext; only CanUndo and CanRedo check for it, the other members
		/// dereference it directly.
		/// </summary>
		private static CommandContext context;
		#endregion


		#region Properties
		#region ContextChange
		/// <summary>
		/// Called when the context is changed.
		/// </summary>
		public static event EventHandler		ContextChange
		{
			add		{ context_change = (EventHandler) Delegate.Combine(context_change, value); }
			remove	{ context_change = (EventHandler) Delegate.Remove(context_change, value); }
		}
		#endregion


		#region CommandQueueChanged
		/// <summary>
		/// Called when the command queue has changed.
		/// </summary>
		public static event VoidFunc		CommandQueueChanged
		{
			add		{ command_queue_changed = (VoidFunc) Delegate.Combine(command_queue_changed, value); }
			remove	{ command_queue_changed = (VoidFunc) Delegate.Remove(command_queue_changed, value); }
		}
		#endregion
		#endregion


		#region Method: SetCommandContext
		/// <summary>
		/// Set the command context to <paramref name="context"/>.
		/// </summary>
		public static void	SetCommandContext(CommandContext context)
		{
			CommandManager.context = context;
			// Both events fire even when the same context is set again.
			RaiseContextChange();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: GetCommandContext
		/// <summary>
		/// Get the current command context.
		/// </summary>
		public static CommandContext	GetCommandContext()
		{
			return context;
		}
		#endregion


		#region Method: DestroyCommandContext
		/// <summary>
		/// Destroy the command context.
		/// </summary>
		public static void	DestroyCommandContext()
		{
			context = null;
			RaiseContextChange();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: ClearCommandContext
		/// <summary>
		/// Clear out the command queue. This will reset both the undo and redo queues.
		/// </summary>
		public static void	ClearCommandContext()
		{
			// The context raises its own StackChange; CommandQueueChanged is the manager-level
			// signal for the same change.
			context.Clear();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: CanUndo
		/// <summary>
		/// Can we undo anything? true, if yes; otherwise, false.
		/// </summary>
		public static bool	CanUndo
		{
			get
			{
				if (context == null)
					return false;
				return context.CanUndo;
			}
		}
		#endregion


		#region Method: Undo
		/// <summary>
		/// Undo an operation.
		/// </summary>
		/// <seealso cref="CanUndo"/>
		public static void Undo()
		{
			context.Undo();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: Undo
		/// <summary>
		/// Undo a number of operations.
		/// </summary>
		/// <param name="count">How many operations to undo?</param>
		public static void Undo(int count)
		{
			context.Undo(count);
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: CanRedo
		/// <summary>
		/// Can we redo anything?
		/// </summary>
		public static bool	CanRedo
		{
			get
			{
				if (context == null)
					return false;
				return context.CanRedo;
			}
		}
		#endregion


		#region Method: Redo
		/// <summary>
		/// Redo an operation.
		/// </summary>
		/// <seealso cref="CanRedo"/>
		public static void	Redo()
		{
			context.Redo();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: Redo
		/// <summary>
		/// Redo a number of operations.
		/// </summary>
		/// <param name="count">How many operations to redo?</param>
		public static void	Redo(int count)
		{
			context.Redo(count);
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: AddCommandPreparer
		/// <summary>
		/// Adds a command preparer.
		/// </summary>
		/// <param name="newCommandPreparer">The preparer to add.</param>
		/// <remarks>
		/// Command preparers are used to perform specializations before a command is 
		/// executed on the queue. (e.g. you are about to move a block and want
		/// to disconnect all links connected to it, you can add preparer to do that.)
		/// </remarks>
		public static void	AddCommandPreparer(ICommandPreparer newCommandPreparer)
		{	G2Debug.Assert(!commandPreparers.Contains(newCommandPreparer));

			// Duplicates are only caught by the debug assert; a preparer added twice would be
			// asked twice.
			commandPreparers.Add(newCommandPreparer);
		}


		/// <summary>
		/// Removes a command preparer.
		/// </summary>
		/// <param name="oldCommandPreparer">The preparer to remove.</param>
		public static void	RemoveCommandPreparer(ICommandPreparer oldCommandPreparer)
		{	G2Debug.Assert(commandPreparers.Contains(oldCommandPreparer));

			commandPreparers.Remove(oldCommandPreparer);
		}

		/// <summary>
		/// Gives all command listeners a chance to ok/deny a command.
		/// </summary>
		public static bool TryPrepareCommand(Command command)
		{
			// Stops at the first refusal, so later preparers are not called for that command; with
			// no preparers every command is allowed.
			foreach (ICommandPreparer preparer in commandPreparers)
			{
				// Preparers run before the command executes and may change state themselves, which
				// is not rolled back when a later preparer refuses.
				if (!preparer.TryPrepareCommand(command))
					return false;
			}
			return true;
		}
		#endregion

		
		#region Method: ExecuteCommand
		/// <summary>
		/// Performs a single command.
		/// </summary>
		/// <param name="command">The command to perform.</param>
		/// <remarks>An error is traced if the command could not be executed.</remarks>
		public static void ExecuteCommand(Command command)
		{
			bool	commandExecuted;
			// The only failure path is a preparer refusing, so a refusal here is traced as an
			// error instead of reported to the caller.
			bool	success = TryExecuteCommand(command, out commandExecuted);
            if (!success)
            {
                TraceSink.TraceError("CommandManager", "Command \"{0}\" executed with ExecuteCommand failed unexpectedly. Please modify the code to use TryExecuteCommand.", command.CommandName);
            }
		}
		#endregion


		#region Method: TryExecuteCommand
		/// <summary>
		/// Performs a single command.
		/// </summary>
		/// <param name="command">The command to perform.</param>
		/// <returns>true if the command can be executed; otherwise, false.</returns>
		/// <seealso cref="ExecuteCommand"/>
		public static bool	TryExecuteCommand(Command command)
		{
			bool	commandExecuted;
			return TryExecuteCommand(command, out commandExecuted);
		}


		/// <summary>
		/// Performs a single command.
		/// </summary>
		/// <param name="command">The command to perform.</param>
		/// <param name="commandWasExecuted">true if a command was executed; otherwise, false.</param>
		/// <returns>true if the command can be executed; otherwise, false.</returns>
		/// <seealso cref="ExecuteCommand"/>
		public static bool	TryExecuteCommand(Command command, out bool commandWasExecuted)
		{
			bool ret = context.TryExecuteCommand(command, out commandWasExecuted);
			// Raised even when the command was refused and nothing changed.
			RaiseCommandQueueChanged();
			return ret;
		}
		#endregion

		#region Method: BeginCommand
		/// <summary>
		/// Begins a composite command.
		/// </summary>
		/// <param name="name">The command's name.</param>
		public static void	BeginCommand(string name)
		{
			// 0 is the default id and also what EndNonEmptyCommand returns for a cancelled
			// composite.
			BeginCommand(name, 0);
		}


		/// <summary>
		/// Begins a composite command.
		/// </summary>
		/// <param name="name">The command's name.</param>
		/// <param name="id">The command's unique ID; Relates multiple commands together so they can combined together and appear as one command in the undo/redo queue.</param>
		public static void	BeginCommand(string name, uint id)
		{
			// Unlike the other members, this does not raise CommandQueueChanged; listeners learn
			// of the change at end or cancel.
			context.BeginCommand(name, id);
		}
		#endregion


		#region Method: EndCommand
		/// <summary>
		/// Ends a composite command.
		/// </summary>
		public static void	EndCommand()
		{	uint endedCommandID;
			context.EndCommand(out endedCommandID);
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: CancelCommand
		/// <summary>
		/// Perform an undo operation the currently executing composite operation and forget about it.
		/// </summary>
		public static void	CancelCommand()
		{
			context.CancelCommand();
			RaiseCommandQueueChanged();
		}
		#endregion


		#region Method: EndNonEmptyCommand
		/// <summary>
		/// Ends a composite command, but only if it isn't empty.
		/// </summary>
		public static void	EndNonEmptyCommand()
		{	uint endedCommandID;
			bool commandWasExecuted;
			EndNonEmptyCommand(out endedCommandID, out commandWasExecuted);
		}


		/// <summary>
		/// Ends a composite command, but only if it isn't empty.
		/// </summary>
		/// <param name="endedCommandID">The ID of the managed command. 0 is returned when CommandWasExecuted is false</param>
		public static void	EndNonEmptyCommand(out uint endedCommandID)
		{
			bool commandWasExecuted;
			EndNonEmptyCommand(out endedCommandID, out commandWasExecuted);
		}


		/// <summary>
		/// Ends a composite command, but only if it isn't empty.
		/// </summary>
		/// <param name="endedCommandID">The ID of the managed command. 0 is returned when CommandWasExecuted is false</param>
		/// <param name="commandWasExecuted">true if command is not empty; otherwise, false.</param>
		public static void	EndNonEmptyCommand(out uint endedCommandID, out bool commandWasExecuted)
		{
			context.EndNonEmptyCommand(out endedCommandID, out commandWasExecuted);
			RaiseCommandQueueChanged();
		}
		#endregion

		#region Methods
		private static void	RaiseContextChange()
		{
			if (context_change != null)
				context_change(context, null);
		}

		private static void	RaiseCommandQueueChanged()
		{
			if (command_queue_changed != null)
				command_queue_changed();
		}
		#endregion
	}
}
