// Stands in for the Windows find-file API (kernel32 FindFirstFileEx and its declarations), which
// the MD5 cache uses to read a file's last-write time: the same answers from System.IO.
using System;
using System.IO;

namespace resourceserver
{
	internal enum FINDEX_INFO_LEVELS
	{
		FindExInfoStandard,
		FindExInfoBasic
	}

	internal enum FINDEX_SEARCH_OPS
	{
		FindExSearchNameMatch,
		FindExSearchLimitToDirectories,
		FindExSearchLimitToDevices
	}

	internal struct WIN32_FIND_DATA
	{
		public FileAttributes dwFileAttributes;
		public long ftLastWriteTime;
		public string cFileName;

		/// <summary>
		/// The last-write time as a Windows file time.
		/// </summary>
		public long GetLastWriteTimeAsLong()
		{
			return ftLastWriteTime;
		}
	}

	/// <summary>
	/// The result of a search: invalid when nothing was found.
	/// </summary>
	internal sealed class SafeFindHandle : IDisposable
	{
		public SafeFindHandle(bool isInvalid)
		{
			IsInvalid = isInvalid;
		}

		public bool IsInvalid { get; private set; }

		public void Dispose()
		{
		}
	}

	internal static class Win32
	{
		/// <summary>
		/// Finds the file or folder named by fileName and fills findData with it.
		/// </summary>
		public static SafeFindHandle FindFirstFileEx(string fileName, FINDEX_INFO_LEVELS infoLevel, ref WIN32_FIND_DATA findData, FINDEX_SEARCH_OPS searchOp, IntPtr searchFilter, int additionalFlags)
		{
			FileSystemInfo info = File.Exists(fileName) ? (FileSystemInfo)new FileInfo(fileName) : new DirectoryInfo(fileName);
			if (!info.Exists || (searchOp == FINDEX_SEARCH_OPS.FindExSearchLimitToDirectories && !(info is DirectoryInfo)))
				return new SafeFindHandle(true);
			findData.dwFileAttributes = info.Attributes;
			findData.ftLastWriteTime = info.LastWriteTimeUtc.ToFileTimeUtc();
			findData.cFileName = info.Name;
			return new SafeFindHandle(false);
		}
	}
}
