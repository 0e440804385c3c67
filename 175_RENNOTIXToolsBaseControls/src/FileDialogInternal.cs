/*
 * Declares the shell file dialog interfaces, their enums, the filter structure and two class types
 * for COM interop, plus a helper that turns a path into a shell item. A dialog object is made from
 * one of the class types and used through a cast to IFileOpenDialog or IFileSaveDialog. It is
 * configured through SetOptions, SetFileTypes and the folder and name setters, may get an
 * IFileDialogEvents sink through Advise, and is then shown, with the choice read back as an
 * IShellItem. The declarations hold no logic; what matters is that their layouts, method order,
 * GUIDs and numbers match what the shell expects.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// COM interop declarations of the Windows shell file dialogs (IFileDialog and its events,
	/// IShellItem) used by FileDialog. Where the shell dialogs do not exist, creating the dialog
	/// object fails.
	/// </summary>
	internal static class FileDialogInternal
	{
		/// <summary>
		/// Codes an IFileDialogEvents method returns to the dialog; only these two success values
		/// are named.
		/// </summary>
		internal enum HRESULT : int
		{
			S_OK = 0,
			S_FALSE = 1,
		}

		/// <summary>
		/// Forms of name that GetDisplayName can return; the values are fixed by the shell and must
		/// stay as they are.
		/// </summary>
		internal enum SIGDN : uint
		{
			SIGDN_NORMALDISPLAY = 0x00000000,
			SIGDN_PARENTRELATIVEPARSING = 0x80018001,
			SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
			SIGDN_PARENTRELATIVEEDITING = 0x80031001,
			SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
			SIGDN_FILESYSPATH = 0x80058000,
			SIGDN_URL = 0x80068000,
		}

		/// <summary>
		/// Option bits for SetOptions and GetOptions, combined with |. SetOptions replaces the
		/// whole set, so read the current options first when only some bits should change.
		/// </summary>
		[Flags]
		internal enum FOS : uint
		{
			FOS_OVERWRITEPROMPT = 0x00000002,
			FOS_STRICTFILETYPES = 0x00000004,
			FOS_NOCHANGEDIR = 0x00000008,
			FOS_PICKFOLDERS = 0x00000020,
			FOS_FORCEFILESYSTEM = 0x00000040,
			FOS_ALLNONSTORAGEITEMS = 0x00000080,
			FOS_NOVALIDATE = 0x00000100,
			FOS_ALLOWMULTISELECT = 0x00000200,
			FOS_PATHMUSTEXIST = 0x00000800,
			FOS_FILEMUSTEXIST = 0x00001000,
			FOS_CREATEPROMPT = 0x00002000,
			FOS_SHAREAWARE = 0x00004000,
			FOS_NOREADONLYRETURN = 0x00008000,
			FOS_NOTESTFILECREATE = 0x00010000,
			FOS_HIDEMRUPLACES = 0x00020000,
			FOS_HIDEPINNEDPLACES = 0x00040000,
			FOS_NODEREFERENCELINKS = 0x00100000,
			FOS_DONTADDTORECENT = 0x02000000,
			FOS_FORCESHOWHIDDEN = 0x10000000,
			FOS_DEFAULTNOMINIMODE = 0x20000000,
		}

		/// <summary>
		/// Answers an OnShareViolation handler writes to its out parameter.
		/// </summary>
		internal enum FDE_SHAREVIOLATION_RESPONSE
		{
			FDESVR_DEFAULT = 0,
			FDESVR_ACCEPT = 1,
			FDESVR_REFUSE = 2,
		}

		internal enum FDE_OVERWRITE_RESPONSE
		{
			FDEOR_DEFAULT = 0,
			FDEOR_ACCEPT = 1,
			FDEOR_REFUSE = 2,
		}

		/// <summary>
		/// Sequential layout with two wide-string pointers matches one entry of the array
		/// SetFileTypes takes; the marshaler copies both strings to native memory for the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct COMDLG_FILTERSPEC
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszSpec;
		}

		/// <summary>
		/// Interface methods must be declared in the shell's slot order; adding, removing or
		/// reordering one shifts every later slot and calls the wrong function.
		/// </summary>
		[ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IShellItem
		{
			void BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);
			void GetParent(out IShellItem ppsi);
			void GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
			void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
			void Compare(IShellItem psi, uint hint, out int piOrder);
		}

		[ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IFileDialog
		{
			/// <summary>
			/// PreserveSig lets a cancelled or failed dialog return its HRESULT as an int instead
			/// of throwing; the other methods throw for a failure code.
			/// </summary>
			[PreserveSig]
			int Show(IntPtr parent);
			/// <summary>
			/// cFileTypes must equal the array length, because the shell reads that many entries.
			/// </summary>
			void SetFileTypes(uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray)] COMDLG_FILTERSPEC[] rgFilterSpec);
			void SetFileTypeIndex(uint iFileType);
			void GetFileTypeIndex(out uint piFileType);
			/// <summary>
			/// The cookie returned here is what Unadvise needs to detach the same sink.
			/// </summary>
			void Advise(IFileDialogEvents pfde, out uint pdwCookie);
			void Unadvise(uint dwCookie);
			void SetOptions(FOS fos);
			void GetOptions(out FOS pfos);
			void SetDefaultFolder(IShellItem psi);
			void SetFolder(IShellItem psi);
			void GetFolder(out IShellItem ppsi);
			void GetCurrentSelection(out IShellItem ppsi);
			void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
			void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
			void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
			void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
			void GetResult(out IShellItem ppsi);
			void AddPlace(IShellItem psi, int fdap);
			void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
			void Close(int hr);
			void SetClientGuid([In] ref Guid guid);
			void ClearClientData();
			void SetFilter(IntPtr pFilter);
		}

		/// <summary>
		/// An IUnknown-based interop interface does not inherit its base's slots, so every
		/// IFileDialog method is declared again with new, in the same order, before the open
		/// dialog's own methods.
		/// </summary>
		[ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IFileOpenDialog : IFileDialog
		{
			[PreserveSig]
			new int Show(IntPtr parent);
			new void SetFileTypes(uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray)] COMDLG_FILTERSPEC[] rgFilterSpec);
			new void SetFileTypeIndex(uint iFileType);
			new void GetFileTypeIndex(out uint piFileType);
			new void Advise(IFileDialogEvents pfde, out uint pdwCookie);
			new void Unadvise(uint dwCookie);
			new void SetOptions(FOS fos);
			new void GetOptions(out FOS pfos);
			new void SetDefaultFolder(IShellItem psi);
			new void SetFolder(IShellItem psi);
			new void GetFolder(out IShellItem ppsi);
			new void GetCurrentSelection(out IShellItem ppsi);
			new void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			new void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
			new void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
			new void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
			new void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
			new void GetResult(out IShellItem ppsi);
			new void AddPlace(IShellItem psi, int fdap);
			new void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
			new void Close(int hr);
			new void SetClientGuid([In] ref Guid guid);
			new void ClearClientData();
			new void SetFilter(IntPtr pFilter);
			/// <summary>
			/// These give raw interface pointers, so the caller must wrap and release them itself.
			/// </summary>
			void GetResults(out IntPtr ppenum);
			void GetSelectedItems(out IntPtr ppsai);
		}

		/// <summary>
		/// Same redeclaration as IFileOpenDialog: the inherited methods first, then the save
		/// dialog's own.
		/// </summary>
		[ComImport, Guid("84bccd23-5fde-4cdb-aea4-af64b83d78ab"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IFileSaveDialog : IFileDialog
		{
			[PreserveSig]
			new int Show(IntPtr parent);
			new void SetFileTypes(uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray)] COMDLG_FILTERSPEC[] rgFilterSpec);
			new void SetFileTypeIndex(uint iFileType);
			new void GetFileTypeIndex(out uint piFileType);
			new void Advise(IFileDialogEvents pfde, out uint pdwCookie);
			new void Unadvise(uint dwCookie);
			new void SetOptions(FOS fos);
			new void GetOptions(out FOS pfos);
			new void SetDefaultFolder(IShellItem psi);
			new void SetFolder(IShellItem psi);
			new void GetFolder(out IShellItem ppsi);
			new void GetCurrentSelection(out IShellItem ppsi);
			new void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			new void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
			new void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
			new void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
			new void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
			new void GetResult(out IShellItem ppsi);
			new void AddPlace(IShellItem psi, int fdap);
			new void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
			new void Close(int hr);
			new void SetClientGuid([In] ref Guid guid);
			new void ClearClientData();
			new void SetFilter(IntPtr pFilter);
			void SetSaveAsItem(IShellItem psi);
			void SetProperties(IntPtr pStore);
			void SetCollectedProperties(IntPtr pList, int fAppendDefault);
			void GetProperties(out IntPtr ppStore);
			void ApplyProperties(IShellItem psi, IntPtr pStore, IntPtr hwnd, IntPtr pSink);
		}

		/// <summary>
		/// Implemented on the managed side and handed to Advise; the dialog calls back into it
		/// while Show runs.
		/// </summary>
		[ComImport, Guid("973510DB-7D7F-452B-8975-74A85828D354"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IFileDialogEvents
		{
			/// <summary>
			/// PreserveSig on these two lets the returned HRESULT reach the dialog as written. The
			/// methods without it report success unless they throw, in which case the exception
			/// becomes a failure HRESULT.
			/// </summary>
			[PreserveSig]
			HRESULT OnFileOk([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
			[PreserveSig]
			HRESULT OnFolderChanging([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psiFolder);
			void OnFolderChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
			void OnSelectionChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
			void OnShareViolation([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, out FDE_SHAREVIOLATION_RESPONSE pResponse);
			void OnTypeChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
			void OnOverwrite([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, out FDE_OVERWRITE_RESPONSE pResponse);
		}

		/// <summary>
		/// ComImport classes with no body: new on them creates the shell object by its class id,
		/// and the instance is used only through a cast to the matching interface.
		/// </summary>
		[ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7"), ClassInterface(ClassInterfaceType.None)]
		internal class FileOpenDialogRCW
		{
		}

		[ComImport, Guid("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B"), ClassInterface(ClassInterfaceType.None)]
		internal class FileSaveDialogRCW
		{
		}

		/// <summary>
		/// PreserveSig = false turns a failing HRESULT into an exception, and the out parameter is
		/// marshaled straight to an IShellItem.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IntPtr pbc,
			[In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);

		/// <summary>
		/// The shell item of a path, or null when the shell cannot resolve it.
		/// </summary>
		internal static IShellItem GetShellItemForPath(string path)
		{
			// The interface id comes from the Guid attribute on IShellItem, so the shell hands
			// back exactly that interface.
			Guid iid = typeof(IShellItem).GUID;
			try
			{
				IShellItem item;
				SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out item);
				return item;
			}
			catch (COMException)
			{
				// A failure code the runtime maps to no more specific exception arrives as
				// COMException.
				return null;
			}
			catch (System.IO.FileNotFoundException)
			{
				// The runtime maps the file-not-found code to FileNotFoundException rather than
				// COMException, so it needs its own catch.
				return null;
			}
		}
	}
}
