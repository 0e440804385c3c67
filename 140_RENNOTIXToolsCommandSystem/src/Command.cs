namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// Base class for undoable/redoable operations.
	/// </summary>
	/// <seealso cref="CommandContext"/>
	/// <seealso cref="DelegateCommand"/>
	/// <seealso cref="CompositeCommand"/>
	public abstract class Command
	{
		#region Fields
		/// <summary>
		/// Set once by the constructor; CompositeCommand reuses it when building its inverse, so
		/// undo and redo keep the same name.
		/// </summary>
		private readonly string commandName;
		#endregion

	
		#region Method: Execute
		/// <summary>
		/// Execute's the command.
		/// </summary>
		/// <returns>An undo command. For example, if this command
		///			 is for inserting an item into a list, the undo command
		///			 should return a command to remove the item from the list.</returns>
		/// <remarks>Do not interact with the command system inside of this method.</remarks>
		public abstract Command Execute();
		#endregion


		#region Property: CommandName
		/// <summary>
		/// The command's name.
		/// </summary>
		public string CommandName
		{
			get { return commandName; }
		}
		#endregion


		/// <summary>
		/// Constructor: Command
		/// </summary>
		protected Command(string commandName)
		{
			// No check is made here; a null name passes through to the CommandBeginning listeners
			// and to the trace in ExecuteCommand.
			this.commandName = commandName;
		}
	}
}
