/*
 * Wraps the shell file dialog interface in a class with settable properties and events. ShowDialog
 * gets a dialog object from the subclass through CreateDialog, copies the non-empty properties,
 * file types, places and option flags into it through Initialize, and hooks the events while the
 * dialog is shown. On success it stores the chosen file system path in FileName. Subclasses add
 * dialog-specific flags by overriding UpdateOptions, and the small classes before it carry
 * filters, extra places and event arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Name and Spec are copied into pszName and pszSpec of the native filter entry.
	/// </summary>
	public class FilterSpec
	{
		public FilterSpec(string name, string spec)
		{
			Name = name;
			Spec = spec;
		}

		public string Name { get; private set; }
		public string Spec { get; private set; }
	}

	public class FolderChangingEventArgs : System.ComponentModel.CancelEventArgs
	{
		public FolderChangingEventArgs(string folder)
		{
			Folder = folder;
		}

		public string Folder { get; private set; }
	}

	/// <summary>
	/// Response starts as Default; a handler sets another value to answer the dialog.
	/// </summary>
	public class OverwriteEventArgs : EventArgs
	{
		public OverwriteEventArgs(string path)
		{
			Path = path;
			Response = FileDialogEventResponse.Default;
		}

		public string Path { get; private set; }
		public FileDialogEventResponse Response { get; set; }
	}

	public class ShareViolationEventArgs : EventArgs
	{
		public ShareViolationEventArgs(string path)
		{
			Path = path;
			Response = FileDialogEventResponse.Default;
		}

		public string Path { get; private set; }
		public FileDialogEventResponse Response { get; set; }
	}

	/// <summary>
	/// Location defaults to Bottom and is passed to AddPlace as its integer value.
	/// </summary>
	public class FileDialogPlace
	{
		public FileDialogPlace(string path)
		{
			Path = path;
			Location = FileDialogPlaceLocation.Bottom;
		}

		public string Path { get; private set; }
		public FileDialogPlaceLocation Location { get; set; }
	}

	public abstract class FileDialog
	{
		private readonly List<FilterSpec> filters = new List<FilterSpec>();
		private readonly List<FileDialogPlace> places = new List<FileDialogPlace>();

		/// <summary>
		/// Strings start empty rather than null, and Initialize skips empty values, so the dialog
		/// keeps its own defaults for them.
		/// </summary>
		public FileDialog()
		{
			this.Title = "";
			this.DefaultFolder = "";
			this.Folder = "";
			this.FileName = "";
			this.DefaultExtension = "";
			this.CheckPathExists = true;
			this.RestoreDirectory = false;
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Appearance")]
		public string Title { get; set; }

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Appearance")]
		public string OkButtonLabel { get; set; }

		[System.ComponentModel.Category("Appearance")]
		public IList<FileDialogPlace> Places
		{
			get { return this.places; }
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Data")]
		public string DefaultFolder { get; set; }

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Data")]
		public string Folder { get; set; }

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Data")]
		public string FileName { get; set; }

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Behavior")]
		public string DefaultExtension { get; set; }

		[System.ComponentModel.Category("Behavior")]
		public IList<FilterSpec> FileTypes
		{
			get { return this.filters; }
		}

		[System.ComponentModel.DefaultValue(0)]
		[System.ComponentModel.Category("Behavior")]
		public int FileTypeIndex { get; set; }

		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.Category("Behavior")]
		public bool CheckPathExists { get; set; }

		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Category("Behavior")]
		public bool RestoreDirectory { get; set; }

		public event EventHandler<FolderChangingEventArgs> FolderChanging;
		public event EventHandler FolderChanged;
		public event EventHandler SelectionChanged;
		public event EventHandler TypeChanged;
		public event EventHandler<OverwriteEventArgs> Overwrite;
		public event EventHandler<ShareViolationEventArgs> ShareViolation;
		public event System.ComponentModel.CancelEventHandler FileOk;

		internal abstract FileDialogInternal.IFileDialog CreateDialog();

		/// <summary>
		/// Returns true only when Show returns 0; a cancel or any other result returns false and
		/// leaves FileName unchanged. The event delegates are read once here, so handlers added
		/// while the dialog is open are not called.
		/// </summary>
		public bool ShowDialog(Control parent)
		{
			FileDialogInternal.IFileDialog dialog = this.CreateDialog();
			this.Initialize(dialog);

			using (var events = new FileDialogEvents(this, dialog, this.FolderChanging, this.FolderChanged,
				this.SelectionChanged, this.TypeChanged, this.Overwrite, this.ShareViolation, this.FileOk))
			{
				// A null parent gives a zero owner handle.
				if (dialog.Show(parent != null ? parent.Handle : IntPtr.Zero) == 0)
				{
					FileDialogInternal.IShellItem result;
					dialog.GetResult(out result);
					string resultPath;
					// The result is read as a file system path and replaces FileName.
					result.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out resultPath);
					this.FileName = resultPath;
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Paths that GetShellItemForPath cannot turn into a shell item are skipped, for the
		/// default folder, the folder and the places alike.
		/// </summary>
		private void Initialize(FileDialogInternal.IFileDialog dialog)
		{
			if (!string.IsNullOrEmpty(this.Title))
			{
				dialog.SetTitle(this.Title);
			}
			if (!string.IsNullOrEmpty(this.OkButtonLabel))
			{
				dialog.SetOkButtonLabel(this.OkButtonLabel);
			}
			if (!string.IsNullOrEmpty(this.FileName))
			{
				dialog.SetFileName(this.FileName);
			}
			if (!string.IsNullOrEmpty(this.DefaultExtension))
			{
				dialog.SetDefaultExtension(this.DefaultExtension);
			}

			if (!string.IsNullOrEmpty(this.DefaultFolder))
			{
				FileDialogInternal.IShellItem defaultFolder = FileDialogInternal.GetShellItemForPath(this.DefaultFolder);
				if (defaultFolder != null)
				{
					dialog.SetDefaultFolder(defaultFolder);
				}
			}
			if (!string.IsNullOrEmpty(this.Folder))
			{
				FileDialogInternal.IShellItem folder = FileDialogInternal.GetShellItemForPath(this.Folder);
				if (folder != null)
				{
					dialog.SetFolder(folder);
				}
			}

			// File types are sent only when at least one exists, and FileTypeIndex is sent along
			// with them unchanged.
			if (this.FileTypes.Count > 0)
			{
				dialog.SetFileTypes((uint)this.FileTypes.Count,
					this.FileTypes.Select(f =>
						new FileDialogInternal.COMDLG_FILTERSPEC
						{
							pszName = f.Name,
							pszSpec = f.Spec,
						}).ToArray());
				dialog.SetFileTypeIndex((uint)this.FileTypeIndex);
			}

			if (this.Places.Count > 0)
			{
				foreach (var place in this.Places)
				{
					FileDialogInternal.IShellItem placeLocation = FileDialogInternal.GetShellItemForPath(place.Path);
					if (placeLocation != null)
					{
						dialog.AddPlace(placeLocation, (int)place.Location);
					}
				}
			}

			// Options are read, changed and written back, so any flag UpdateOptions does not touch
			// keeps the dialog's own value.
			FileDialogInternal.FOS options;
			dialog.GetOptions(out options);
			this.UpdateOptions(ref options);
			dialog.SetOptions(options);
		}

		/// <summary>
		/// Sets or clears the path-must-exist and no-change-directory flags from CheckPathExists
		/// and RestoreDirectory. Overrides can change further flags and keep these two by calling
		/// the base method.
		/// </summary>
		internal virtual void UpdateOptions(ref FileDialogInternal.FOS options)
		{
			SetOption(ref options, FileDialogInternal.FOS.FOS_PATHMUSTEXIST, this.CheckPathExists);
			SetOption(ref options, FileDialogInternal.FOS.FOS_NOCHANGEDIR, this.RestoreDirectory);
		}

		/// <summary>
		/// Sets the flag bits when value is true and clears them otherwise; all other bits are left
		/// as they are.
		/// </summary>
		internal static void SetOption(ref FileDialogInternal.FOS options, FileDialogInternal.FOS flag, bool value)
		{
			if (value)
			{
				options |= flag;
			}
			else
			{
				options &= ~flag;
			}
		}
	}
}
