using System;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// Prototype for a handler that optimizes a composite command before it is pushed onto the commands stack.
	/// </summary>
	public delegate void CompositeCommandOptimizeHandler(CompositeCommand command);


	/// <summary>
	/// A collection of commands to be treated as one atomic command.
	/// </summary>
	/// <seealso cref="Command"/>
	/// <seealso cref="CommandContext"/>
	public sealed class CompositeCommand : Command
	{	static private CompositeCommandOptimizeHandler compositeCommandOptimizeHandler;

		/// <summary>
		/// Carried into the inverse built by Execute, so undo and redo keep the same id.
		/// </summary>
		private readonly uint				ID;
		private readonly CommandContext		context;
		private readonly List<Command>		commands = new List<Command>();


		#region Constructor
		/// <summary>
		/// Constructor: CompositeCommand
		/// </summary>
		internal CompositeCommand(string name, uint id, CommandContext context) : base(name)
		{
			ID = id;
			this.context = context;
		}
		#endregion


		#region Method: Execute
		/// <summary>
		/// Execute the command and returns an undoing operation.
		/// </summary>
		public override Command Execute()
		{
			// The inverse gets the same name, id and context, so repeated undo/redo keep the
			// grouping.
			CompositeCommand	command = new CompositeCommand(CommandName, CommandID, context);
			// Undo entries are taken last-first, so steps are reversed in the opposite order from
			// how they were done; each inverse is appended, making the new composite's order the
			// reverse again. Example: recorded [a, b, c] runs c, b, a and stores [c', b', a'].
			while (commands.Count > 0)
			{
				// This empties the list, so a composite can be executed only once; the returned
				// composite is the one to keep.
				Command inverse = PopUndoCommand().Execute();
				G2Debug.Assert(inverse != null, "Undo and redo commands must return an inverse command.");
				command.PushUndoCommand(inverse);
			}
			return command;
		}
		#endregion


		#region PushUndoCommand
		/// <summary>
		/// Push an undo command onto the stack.
		/// </summary>
		internal void	PushUndoCommand(Command command)
		{
			commands.Add(command);
		}
		#endregion


		#region PopUndoCommand
		/// <summary>
		/// Pop an undo command from the end of stack.
		/// </summary>
		private Command		PopUndoCommand()
		{	G2Debug.Assert(commands.Count > 0);

			int					index = commands.Count - 1;
			Command				command = commands[index];
			commands.RemoveAt(index);
			return command;
		}
		#endregion


		#region Property: Commands
		/// <summary>
		/// The collection of commands that make up this command.
		/// </summary>
		public IEnumerable<Command> Commands
		{
			get
			{
				// Last-added first, which is the order Execute runs them in.
				for (int i = commands.Count-1; i >= 0; i--)
					yield return commands[i];
			}
		}
		#endregion

		/// <summary>
		/// The unique ID identifying this command. This is used to relate multiple composite
		/// commands together so they appear as one command in the undo/redo window.
		/// </summary>
		internal uint CommandID
		{
			get { return ID; }
		}

		/// <summary>
		/// Called after the composite command is created, but before it is pushed onto the commands stack
		/// </summary>
		public static event CompositeCommandOptimizeHandler OptimizeCompositeCommand
		{
			add		{ compositeCommandOptimizeHandler = (CompositeCommandOptimizeHandler) Delegate.Combine(compositeCommandOptimizeHandler, value); }
			remove	{ compositeCommandOptimizeHandler = (CompositeCommandOptimizeHandler) Delegate.Remove(compositeCommandOptimizeHandler, value); }
		}

		#region Method: RemoveCommand
		/// <summary>
		/// Remove a command from the composite.
		/// </summary>
		/// <remarks>This method is only called by an OptimizationHandler.</remarks>
		public void RemoveCommand(Command command)
		{
			// Matches by Equals, so only the first equal entry is removed.
			bool found = commands.Remove(command);
			G2Debug.Assert(found);
		}
		#endregion

		#region Method: CommandsInExecutionOrder
		/// <summary>
		/// Returns commands in execution order (vs. Commands property which return commands in undo order)
		/// </summary>
		public IEnumerable<Command> CommandsInExecutionOrder
		{
			get { return commands; }
		}
		#endregion


		#region Method: Flatten
		/// <summary>
		/// Removes all commands from <paramref name="command"/> and re-inserts them in the command list (in execution order) at the point where it contained <paramref name="command"/>.
		/// </summary>
		/// <remarks>This method is only called by an optimization handler</remarks>
		public void Flatten(CompositeCommand command)
		{
			// The child's entries take the child's place in the same order, keeping execution
			// order. Example: [x, C, y] with C = [p, q] becomes [x, p, q, y].
			int pos = commands.IndexOf(command);
			G2Debug.Assert(pos >= 0);

			for (int i = 0; i < command.commands.Count; i++)
			{
				commands.Insert(pos, command.commands[i]);
				pos++;
			}
			// The child is emptied so its entries are not owned by two composites.
			command.commands.Clear();
			// After the inserts, pos points at the child itself, now shifted past its entries.
			commands.RemoveAt(pos);
		}
		#endregion

		internal static void Optimize(CompositeCommand command)
		{
			// Handlers run on every ended composite, nested ones included, before it is placed
			// into its parent or the undo stack.
			if (compositeCommandOptimizeHandler != null)
				compositeCommandOptimizeHandler(command);
		}

	}
}
