using System.ComponentModel;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// Represents a method that will handle an <see cref="FileManager.Changed"/> event.
	/// </summary>
	/// <param name="file">The file that was changed.</param>
	/// <param name="change">The type of file change that was made.</param>
	/// <param name="propertyName">The property of the document that changed, if applicable.</param>
	internal delegate void FileManagerChangedHandler(EntityFile file, FileChangeType change, string propertyName);
	
	/// <summary>
	/// Indicates the type of change that was made to a file.
	/// </summary>
	internal enum FileChangeType
	{
		/// <summary>
		/// A file was added.
		/// </summary>
		Added,

		/// <summary>
		/// A file was removed.
		/// </summary>
		Removed,

		/// <summary>
		/// A file was changed.
		/// </summary>
		Changed,
	}
}
