using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Represents a method that will handle an <see cref="EntityDocument.FileAdded"/> or <see cref="EntityDocument.FileInvalidated"/>
	/// event of an <see cref="EntityDocument"/>.
	/// </summary>
	/// <param name="sender">The entity document that invoked the event.</param>
	/// <param name="file">The entity file that was added or invalidated.</param>
	public delegate void EntityFileAddedHandler(EntityDocument sender, EntityFile file);
	
	/// <summary>
	/// Represents a method that will handle an <see cref="EntityDocument.FilePropertyChanged"/> event of an <see cref="EntityDocument"/>.
	/// </summary>
	/// <param name="sender">The entity document that invoked the event.</param>
	/// <param name="file">The entity file that was changed.</param>
	/// <param name="propertyName">The name of the property that was changed.</param>
	public delegate void EntityFileChangedHandler(EntityDocument sender, EntityFile file, string propertyName);
	
	/// <summary>
	/// Represents a method that will handle an <see cref="EntityDocument.FileRemoved"/> event of an <see cref="EntityDocument"/>.
	/// </summary>
	/// <param name="sender">The entity document that invoked the event.</param>
	/// <param name="file">The entity file that was removed.</param>
	public delegate void EntityFileRemovedHandler(EntityDocument sender, EntityFile file);
	
	/// <summary>
	/// Indicates how to take action if the user tries to open a document but there is already an untitled empty document open.
	/// </summary>
	public enum DocumentChangeBehavior
	{
		/// <summary>
		/// Both documents will remain open.
		/// </summary>
		KeepAll,
		
		/// <summary>
		/// The currently-open empty document will be closed.
		/// </summary>
		CloseCurrent,
		
		/// <summary>
		/// All other open documents will be closed.
		/// </summary>
		CloseAllOther,
	}
}
