using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	/// <summary>
	/// Provides functionality for a resource editor (i.e., WorldEditor.dll) to inform a host (i.e., 
	/// Front-End.exe or PsiAssetTool.exe) of high-level information about the resource type it supports.
	/// </summary>
	public interface IAssemblyResourceSpecification
	{
		/// <summary>
		/// Returns the last part of the filename the current resource represents (i.e., the 
		/// extension of a playable world file is ".G2Play"
		/// </summary>
		string ResourceExtension { get; }

		/// <summary>
		/// Returns the "root notion", or folder where all resources of this extension will live.  This will
		/// generally be used to control where the Open/Save dialogs start when opening their "No selected resource 
		/// yet" mode (for instance, if you open the Open dialog to View a ".G2Play" file, the Resource Selector 
		/// dialog will be directed to look at a folder like "art/levels/worldedit". Note that you don't need to 
		/// worry about the extension here, that is handled like the world selector - all files with that extension
		/// will appear.
		/// </summary>
		ResourceID ResourceRootFolder { get; }

		/// <summary>
		/// Returns a human resource name like "world", or "behavior tree" to display in titles, etc.
		/// </summary>
		string ResourceName { get; }

		/// <summary>
		/// Create a new resource of this type.
		/// </summary>
		void CreateNewResource();

		/// <summary>
		/// Save the given resource.
		/// </summary>
		/// <param name="id">The resource the save goes to (save as)</param>
		/// <param name="saveAs">Whether this is a save as operation or not.</param>
		void SaveResource(ResourceID id, bool saveAs);

		/// <summary>
		/// Opens the specified resource.
		/// </summary>
		/// <param name="id">The id of the resource to load.</param>
		void LoadResource(ResourceID id);

		/// <summary>
		/// Unload/free any resource related data.
		/// </summary>
		void ClearResourceData();
		
		/// <summary>
		/// Allows the editor to be the teller of what the current resource name is inside the Front-End. 
		/// Note that no nuge about the Save state (* prefix) is done here: that is the responsibility of 
		/// the Front-End.
		/// </summary>
		/// <param name="newTitle">The string to apply to the window title sans save state.</param>
		/// <param name="isModified">True if the resource is modified (unsaved), false otherwise</param>
		void UpdateWindowTitle(string newTitle, bool isModified);

		/// <summary>
		/// Updates the UI to reflect source control status.
		/// </summary>
		/// <param name="isUnderSourceControl">If true, display resource as under SCC.</param>
		/// <param name="isReadOnly">If true, display resource as read-only.</param>
		void UpdateSourceControlStatus(bool isUnderSourceControl, bool isReadOnly);
	}
}
