/*
 * Bridges the native file dialog's event callbacks to the .NET handlers a FileDialog supplies. The
 * constructor registers this object with the dialog interface through Advise and keeps the
 * returned cookie, which Dispose hands to Unadvise to detach it again. Each callback reads its
 * handler field and returns a default result when it is null. Otherwise it turns the shell item or
 * index into a path or number, writes that back onto the FileDialog where relevant, and raises the
 * handler. Cancel flags and Response values set on the event args are mapped back to HRESULTs or
 * native response enums.
 */
namespace RENNOTIX.ToolsBase.Controls
{
	using System;
	using System.ComponentModel;

	sealed class FileDialogEvents : FileDialogInternal.IFileDialogEvents, IDisposable
	{
		#region Constructors

        /// <summary>
        /// The delegates are stored as passed, and delegates are immutable, so handlers subscribed
        /// to the source events after construction are never seen by this instance.
        /// </summary>
        public FileDialogEvents(FileDialog dialog, FileDialogInternal.IFileDialog dialogInterface,
            EventHandler<FolderChangingEventArgs> folderChanging,
            EventHandler folderChanged, EventHandler selectionChanged,
            EventHandler typeChanged, EventHandler<OverwriteEventArgs> overwrite,
            EventHandler<ShareViolationEventArgs> shareViolation, CancelEventHandler fileOk)
		{
            this.dialog = dialog;
            this.dialogInterface = dialogInterface;

            // Registration happens before the handler fields are assigned; the out cookie is the
            // only handle for unregistering later and is kept read-only for Dispose.
            dialogInterface.Advise(this, out this.eventCookie);

            this.folderChanging = folderChanging;
            this.folderChanged = folderChanged;
            this.selectionChanged = selectionChanged;
            this.typeChanged = typeChanged;
            this.overwrite = overwrite;
            this.shareViolation = shareViolation;
            this.fileOk = fileOk;
		}

		#endregion

        #region Methods

        /// <summary>
        /// Explicit implementation, so it is reached only through IDisposable, for example in a
        /// using block; it unregisters with the same cookie Advise returned.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.dialogInterface.Unadvise(this.eventCookie);
        }


		public FileDialogInternal.HRESULT OnFileOk(FileDialogInternal.IFileDialog pfd)
		{
		    var handler = fileOk;

            if (handler == null) 
                return FileDialogInternal.HRESULT.S_OK;

		    // A new CancelEventArgs starts with Cancel false, so a handler that never touches it
		    // lets the file be accepted.
		    var e = new CancelEventArgs();
		    handler(this, e);

		    // S_FALSE tells the dialog to refuse the OK and stay open; S_OK lets it close.
		    return e.Cancel ? FileDialogInternal.HRESULT.S_FALSE : FileDialogInternal.HRESULT.S_OK;
		}
        
		public FileDialogInternal.HRESULT OnFolderChanging(FileDialogInternal.IFileDialog pfd, FileDialogInternal.IShellItem psiFolder)
		{
		    var handler = this.folderChanging;

            if (handler == null) 
                return FileDialogInternal.HRESULT.S_OK;

		    string path;
		    // A folder with no file-system path makes GetDisplayName fail; the exception is
		    // swallowed and the handler receives a null path instead.
		    try
		    {
		        psiFolder.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out path);
		    }
		    catch (Exception)
		    {
		        path = null;
		    }

		    var e = new FolderChangingEventArgs(path);
		    handler(this, e);

		    // A handler that sets Cancel yields S_FALSE; every other outcome yields S_OK.
		    return e.Cancel ? FileDialogInternal.HRESULT.S_FALSE : FileDialogInternal.HRESULT.S_OK;
		}
        
		public void OnFolderChange(FileDialogInternal.IFileDialog pfd)
		{
		    var handler = this.folderChanged;

            // With no subscriber the method returns before GetFolder, so dialog.Folder is left
            // unchanged.
            if (handler == null) 
                return;

		    FileDialogInternal.IShellItem item;
            this.dialogInterface.GetFolder(out item);

		    string path;
		    // A virtual folder has no file-system path; Folder is then cleared.
		    try
		    {
		        item.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out path);
		    }
		    catch (Exception)
		    {
		        path = null;
		    }

		    // Folder is written before the handler runs, so the handler reads the new value.
		    this.dialog.Folder = path;

		    handler(this, EventArgs.Empty);
		}

		public void OnSelectionChange(FileDialogInternal.IFileDialog pfd)
		{
		    var handler = this.selectionChanged;

            // With no subscriber, FileName is not updated either.
            if (handler == null) 
                return;

		    FileDialogInternal.IShellItem item;
            this.dialogInterface.GetCurrentSelection(out item);

		    // When nothing is selected, FileName keeps its previous value but the handler is still
		    // raised.
		    if (item != null)
		    {
		        string path;
		        item.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out path);

                this.dialog.FileName = path;
		    }
            handler(this, EventArgs.Empty);
		}

		public void OnShareViolation(FileDialogInternal.IFileDialog pfd, FileDialogInternal.IShellItem psi, out FileDialogInternal.FDE_SHAREVIOLATION_RESPONSE pResponse)
		{
		    var handler = this.shareViolation;

            if (handler != null)
            {
		        string path;
                psi.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out path);

		        var e = new ShareViolationEventArgs(path);
		        handler(this, e);

		        // Each of the three defined responses maps to its native counterpart; any other
		        // value cast into Response throws instead of reaching the dialog.
		        switch (e.Response)
		        {
                    case FileDialogEventResponse.Default:
                        pResponse = FileDialogInternal.FDE_SHAREVIOLATION_RESPONSE.FDESVR_DEFAULT;
                        break;
                    case FileDialogEventResponse.Accept:
                        pResponse = FileDialogInternal.FDE_SHAREVIOLATION_RESPONSE.FDESVR_ACCEPT;
                        break;
                    case FileDialogEventResponse.Refuse:
                        pResponse = FileDialogInternal.FDE_SHAREVIOLATION_RESPONSE.FDESVR_REFUSE;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                return;
            }

            // Without a subscriber the dialog's default handling is requested.
            pResponse = FileDialogInternal.FDE_SHAREVIOLATION_RESPONSE.FDESVR_DEFAULT;
		}

		public void OnTypeChange(FileDialogInternal.IFileDialog pfd)
		{
		    var handler = this.typeChanged;

            if (handler == null) 
                return;

		    uint fileTypeIndex;
            this.dialogInterface.GetFileTypeIndex(out fileTypeIndex);
		    // The native index is unsigned and is cast to int as is; it is stored before the
		    // handler runs so the handler sees it.
		    this.dialog.FileTypeIndex = (int)fileTypeIndex;
		    handler(this, EventArgs.Empty);
		}

		public void OnOverwrite(FileDialogInternal.IFileDialog pfd, FileDialogInternal.IShellItem psi, out FileDialogInternal.FDE_OVERWRITE_RESPONSE pResponse)
		{
		    var handler = this.overwrite;

            if (handler != null)
            {
		        string path;
                psi.GetDisplayName(FileDialogInternal.SIGDN.SIGDN_FILESYSPATH, out path);

		        var e = new OverwriteEventArgs(path);
		        handler(this, e);

		        // Same mapping as for share violations, using the overwrite response values.
		        switch (e.Response)
		        {
                    case FileDialogEventResponse.Default:
                        pResponse = FileDialogInternal.FDE_OVERWRITE_RESPONSE.FDEOR_DEFAULT;
                        break;
                    case FileDialogEventResponse.Accept:
                        pResponse = FileDialogInternal.FDE_OVERWRITE_RESPONSE.FDEOR_ACCEPT;
                        break;
                    case FileDialogEventResponse.Refuse:
                        pResponse = FileDialogInternal.FDE_OVERWRITE_RESPONSE.FDEOR_REFUSE;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                return;
            }

            // Without a subscriber the dialog's default overwrite handling is requested.
            pResponse = FileDialogInternal.FDE_OVERWRITE_RESPONSE.FDEOR_DEFAULT;
		}

		#endregion

        #region Fields

        private readonly FileDialog dialog;
        private readonly FileDialogInternal.IFileDialog dialogInterface;
        /// <summary>
        /// Cookie returned by Advise; Dispose needs it to unregister.
        /// </summary>
        private readonly uint eventCookie;

        private readonly EventHandler<FolderChangingEventArgs> folderChanging;
		private readonly EventHandler folderChanged;
		private readonly EventHandler selectionChanged;
		private readonly EventHandler typeChanged;
		private readonly EventHandler<OverwriteEventArgs> overwrite;
		private readonly EventHandler<ShareViolationEventArgs> shareViolation;
		private readonly CancelEventHandler fileOk;

        #endregion
	}
}
