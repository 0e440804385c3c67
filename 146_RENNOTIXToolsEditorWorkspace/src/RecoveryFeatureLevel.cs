namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Describes the type of recovery features that are enabled.
	/// </summary>
	public enum RecoveryFeatureLevel
	{
		/// <summary>
		/// All features enabled as normal.
		/// </summary>
		Normal,

		/// <summary>
		/// All features enabled; only option that should be used for normal workflows.
		/// </summary>
		DoNotConfirmDelete,

		/// <summary>
		/// Features disabled; extremely risky to set. Only use for cleanup purposes.
		/// </summary>
		Disabled,
	}
}
