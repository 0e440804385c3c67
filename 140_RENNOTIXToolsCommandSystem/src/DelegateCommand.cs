namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// Prototype for a command that operates on an instance's data.
	/// </summary>
	public delegate void CommandMethod();


	/// <summary>
	/// Implements a command object as two methods (do and undo) on an instance.
	/// </summary>
	public class DelegateCommand : Command
	{
		#region Fields
		private readonly CommandMethod	command;
		private readonly CommandMethod	undoCommand;
		#endregion


		#region Constructor
		/// <summary>
		/// Constructor: DelegateCommand
		/// </summary>
		public DelegateCommand(string commandName, CommandMethod command, CommandMethod undoCommand) : base (commandName)
		{
			this.command = command;
			this.undoCommand = undoCommand;
		}
		#endregion


		#region Methods
		#region Method: Reverse
		/// <summary>
		/// Returns a new command that is the inverse of this command.
		/// </summary>
		/// <param name="reversedName">The new command's name.</param>
		/// <returns>A new command that is the inverse of this command.</returns>
		public Command	Reverse(string reversedName)
		{
			// Swaps the two delegates without running either, unlike Execute.
			return new DelegateCommand(reversedName, undoCommand, command);
		}
		#endregion


		#region Method: Execute
		/// <summary>
		/// Execute's the command.
		/// </summary>
		/// <returns>An undo command. For example, if this command
		///			 is for inserting an item into a list, the undo command
		///			 should return a command to remove the item from the list.</returns>
		/// <remarks>Do not interact with the command system inside of this method.</remarks>
		public override Command Execute()
		{
			// The inverse is built only after command() returns, so an exception leaves no undo
			// entry.
			command();
			// The name is kept and the delegates swap, so executing the result runs undoCommand
			// and returns a command that runs command again.
			return new DelegateCommand(CommandName, undoCommand, command);
		}
		#endregion
		#endregion
	}
}
