namespace RENNOTIX.Tools.BudgetModel
{
	/// <summary>
	/// Indicates the type of change of a table change event.
	/// </summary>
	public enum TableChangeType
	{
		/// <summary>
		/// Add, Remove, Change and Reset are the kinds of change a table change event can report.
		/// </summary>
		Add,
		Remove,
		Change,
		Reset,
	}

	public delegate void TableChangeHandler( object source, TableChangeEventArgs e );
}
