namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Supports all the methods to combine set of changes into one transaction
	/// </summary>
	public delegate void BeginChangesHandler( object sender, string description );

	/// <summary>
	/// Supports all the methods to combine set of changes into one transaction
	/// </summary>
	public delegate void EndChangesHandler( object sender, bool cancelChanges );
}
