using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	/// <summary>
	/// Provides functionality for a resource editor (i.e., WorldEditor.dll).
	/// Note that most of the methods should be proxied to a host application.
	/// </summary>
	public interface IAssemblyResourceEditor
	{
		/// <summary>
		/// Returns the ResourceID of the current resource checked out in the editor.
		/// </summary>
		ResourceID CurrentResource { get; }

		/// <summary>
		/// Returns true if the user has changed the resource since the last time it has been saved or if
		/// the user has changed it, but not saved the new data.
		/// </summary>
		bool IsChanged { get; }

		/// <summary>
		/// Creates a new resource of the type specific to the editor (i.e., reset to a new level) 
		/// and brings the editor to the foreground.
		/// </summary>
		/// <returns>True on success, false otherwise</returns>
		bool CreateNew();

		/// <summary>
		/// Prompts the user to select a resource (generally through the Resource Selector dialog using 
		/// the resource extension specific to that editor) to edit.
		/// </summary>
		/// <returns>True on success (resource loaded), false otherwise</returns>
		bool Open();

		/// <summary>
		/// Save changes to a existing resource to either a path on disk or a source control database.
		/// If the current resource has never been saved to disk (i.e., was just created), it will act 
		/// similar to that of SaveAs().
		/// </summary>
		/// <returns>True if the data in the host application is saved successfully, false otherwise.</returns>
		bool Save();

		/// <summary>
		/// Perform a "save as" operation based on the folder where the resource is being stored.  This will 
		/// generally bring up the Resource Selector dialog.
		/// </summary>
		/// <returns>True if the resource is saved successfully, false otherwise.</returns>
		bool SaveAs();
		
		/// <summary>
		/// Queries if the given resource has any uncommitted changes and prompts the user if she wishes 
		/// to commit those changes.
		/// </summary>
		/// <returns>True if it is safe to close the resource, false otherwise.</returns>
		bool CanClose();

		/// <summary>
		/// If necessary to cleanup the current resource, close the current resource
		/// and make the editor ready for a new resource.
		/// </summary>
		/// <param name="abandon">
		/// If true, don't prompt the user to save before closing anything.  Important 
		/// for when you don't have the time to prompt the user.
		/// </param>
		/// <returns>True if the resource is closed successfully, false otherwise.</returns>
		bool Close(bool abandon);

		/// <summary>
		/// Check out the current resource from source control.
		/// </summary>
		/// <returns>True if the resource is checked out successfully, false otherwise.</returns>
		bool Checkout();

		/// <summary>
		/// Tell the host to start reporting back modification to the underlying resource.
		/// </summary>
		void StartMonitoringChanges();

		/// <summary>
		/// Tell the host to stop reporting modification to the underlying resource.
		/// </summary>
		void StopMonitoringChanges();

		/// <summary>
		/// Marks currently active resource as modified (in response to changes not 
		/// reported by IAssemblyResourceEditorBlock)
		/// </summary>
		void MarkAsModified();
		
		/// <summary>
		/// Programmatically set the currently active resource id and name.  This causes a regular Open() operation.
		/// This will generally be needed by a resource editor plugin on spawn if the editor plugin was told to open a resource when its
		/// not already open.
		/// </summary>
		/// <param name="id">The id of the resource to open.</param>
		/// <param name="isModified">True if the resource is considered modified (unsaved), false otherwise.</param>
		void SetCurrentID(ResourceID id, bool isModified);
	}
}
