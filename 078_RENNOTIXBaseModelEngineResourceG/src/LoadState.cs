namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The load state enumeration.
	/// </summary>
	public enum LoadState
	{
		/// <summary>
		/// The unloaded state indicates that no attempt has been made to load the data.
		/// </summary>
		NotLoaded,

		/// <summary>
		/// The loading state is active when the loading operation is being performed.
		/// </summary>
		Loading,

		/// <summary>
		/// The updating state is active when the updating operation is being performed.
		/// </summary>
		Updating,

		/// <summary>
		/// The loaded state indicates that that data has been loaded and is available.
		/// </summary>
		Loaded,

		/// <summary>
		/// The failed state indicates that the operation failed.
		/// </summary>
		Failed
	}
}
