namespace RENNOTIX.Tools.CommandSystem
{
	/// <summary>
	/// Lets outside code allow or refuse each leaf command before it runs, for execute, undo and
	/// redo alike.
	/// </summary>
	public interface ICommandPreparer
	{
		#region Method: TryPrepareCommand
		/// <summary>
		/// Invoked when commands execute (and it is your opportunity to perform some logic).
		/// </summary>
		/// <param name="command">The command about to be executed.</param>
		/// <returns>true if the command can be executed; otherwise, false.</returns>
		bool	TryPrepareCommand(Command command);
		#endregion
	}
}
