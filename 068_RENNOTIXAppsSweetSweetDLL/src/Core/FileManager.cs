/*
 * Routes Sweet's file operations through a source-control connection that is created on first use,
 * and falls back to plain disk work when there is no connection. IsConnected builds the connection
 * from environment variables and raises ConnectionStatusChanged, and the operations check it
 * before touching source control. Errors from this class and from the connection accumulate until
 * DiscardErrors, and callers read them after a failed call. Every move is recorded for the session
 * so the overlap checks can consult it. The *Batch queries read one snapshot built by
 * CollectBatchData instead of querying each file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.P4Mgr;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
	// Sweet's file operations under source control, through the P4Mgr connection (P4PORT, P4USER
	// and P4CLIENT from the environment). Without a connection the operations act on the disk
	// alone and the status queries answer false.
	public static class FileManager
	{
		/// <summary>
		/// Name of the folder-tag XML that SaveFolderTagFile writes inside the root folder it is
		/// given.
		/// </summary>
		public const string FolderTagFileName = "FolderTags.xml";

		/// <summary>
		/// Null until Connect succeeds, and stays null when P4PORT is unset or construction threw.
		/// While null, each read of IsConnected calls Connect again, which also raises
		/// ConnectionStatusChanged again.
		/// </summary>
		static P4Mgr.P4Mgr p4;
		/// <summary>
		/// Errors raised by this class itself, such as connection failures; Errors() merges them
		/// with those the connection keeps.
		/// </summary>
		static readonly List<string> errors = new List<string>();
		/// <summary>
		/// Every (from, to) pair passed to MoveFile, whether or not the move succeeded; no member
		/// of this class removes entries.
		/// </summary>
		static readonly List<Tuple<string, string>> pendingMoves = new List<Tuple<string, string>>();

		/// <summary>
		/// Raised after each connection attempt that gets past the P4PORT check, whether it
		/// succeeded or failed.
		/// </summary>
		public static event EventHandler ConnectionStatusChanged;

		public static bool IsConnected
		{
			get
			{
				// A null connection triggers a new attempt; a connection object that exists but
				// reports not connected is not rebuilt.
				if (p4 == null)
				{
					Connect();
				}
				return p4 != null && p4.IsConnected;
			}
		}

		/// <summary>
		/// Without P4PORT it returns at once, with no connection, no error and no event. Otherwise
		/// a throw from the constructor is recorded in errors and leaves p4 null, and the event
		/// still fires.
		/// </summary>
		static void Connect()
		{
			string port = Environment.GetEnvironmentVariable("P4PORT");
			if (string.IsNullOrEmpty(port))
			{
				return;
			}
			try
			{
				p4 = new P4Mgr.P4Mgr(port, Environment.GetEnvironmentVariable("P4USER"), Environment.GetEnvironmentVariable("P4CLIENT"));
			}
			catch (Exception e)
			{
				errors.Add("Unable to connect to source control at " + port + ": " + e.Message);
				p4 = null;
			}
			// The handlers refresh the project tree, so they run on the main window's thread; the
			// first connection may be made on a pool thread (the tree's icon refresh).
			var handler = ConnectionStatusChanged;
			var form = MainForm.mainForm;
			if (handler != null && form != null && form.InvokeRequired)
			{
				// BeginInvoke queues the call and returns, so Connect does not wait for the
				// handlers; the sender is null because the class is static.
				form.BeginInvoke(handler, null, EventArgs.Empty);
			}
			else if (handler != null)
			{
				handler(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns a new list, so a later DiscardErrors does not empty a list the caller already
		/// holds.
		/// </summary>
		public static IEnumerable<string> Errors()
		{
			var all = new List<string>(errors);
			if (p4 != null && p4.Errors != null)
			{
				all.AddRange(p4.Errors);
			}
			return all;
		}

		public static void DiscardErrors()
		{
			errors.Clear();
			if (p4 != null)
			{
				p4.DiscardErrors();
			}
		}

		/// <summary>
		/// Offline it only clears the read-only flag and reports success. Online, files unknown to
		/// the depot or already open for edit or add count as done; any other file is opened for
		/// edit in the default changelist.
		/// </summary>
		public static bool CheckoutFile(string path)
		{
			if (!IsConnected)
			{
				MakeWritable(path);
				return true;
			}
			if (!p4.Files.FileExistsInPerforce(path) || p4.Files.IsOpenForEdit(path) || p4.Files.IsOpenForAdd(path))
			{
				return true;
			}
			return p4.Files.Edit(P4Changelists.Default, path);
		}

		/// <summary>
		/// Offline there is nothing to record, so it succeeds; a file already open for add is not
		/// added a second time.
		/// </summary>
		public static bool AddFile(string path)
		{
			if (!IsConnected)
			{
				return true;
			}
			if (p4.Files.IsOpenForAdd(path))
			{
				return true;
			}
			return p4.Files.Add(P4Changelists.Default, path);
		}

		/// <summary>
		/// A depot file is marked for delete and the method returns that result without touching
		/// the disk itself. Otherwise a pending add is reverted, the local file is cleared of
		/// read-only and deleted, and the result is always true.
		/// </summary>
		public static bool DeleteFile(string path)
		{
			if (IsConnected && p4.Files.FileExistsInPerforce(path))
			{
				return p4.Files.Delete(P4Changelists.Default, path);
			}
			if (IsConnected && p4.Files.IsOpenForAdd(path))
			{
				p4.Files.Revert(P4Changelists.Default, path);
			}
			if (File.Exists(path))
			{
				MakeWritable(path);
				File.Delete(path);
			}
			return true;
		}

		public static bool Revert(string path)
		{
			return !IsConnected || p4.Files.Revert(P4Changelists.Default, path);
		}

		public static bool SyncFile(string path)
		{
			return !IsConnected || p4.Sync.ToHead(path);
		}

		/// <summary>
		/// A depot file is opened for edit if needed and renamed through source control. Any other
		/// file is moved on disk, creating the target folder, and online is opened for add at its
		/// new place. Example: an untracked a\x.wav moved to b\x.wav is File.Move'd, then passed to
		/// AddFile(b\x.wav).
		/// </summary>
		public static bool MoveFile(string fromPath, string toPath)
		{
			// Recorded before anything else, so even a failed move counts in the overlap checks.
			pendingMoves.Add(Tuple.Create(fromPath, toPath));
			if (IsConnected && p4.Files.FileExistsInPerforce(fromPath))
			{
				if (!p4.Files.IsOpenForEdit(fromPath) && !p4.Files.Edit(P4Changelists.Default, fromPath))
				{
					return false;
				}
				return p4.Files.Rename(P4Changelists.Default, fromPath, toPath);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(toPath));
			File.Move(fromPath, toPath);
			if (IsConnected)
			{
				return AddFile(toPath);
			}
			return true;
		}

		/// <summary>
		/// Keeps each file's path relative to the folder: with fromPath C:\a, the file C:\a\s\x.wav
		/// goes to toPath + \s\x.wav. A failed move does not stop the loop; result turns false once
		/// any move fails.
		/// </summary>
		public static bool MoveFolder(string fromPath, string toPath)
		{
			bool result = true;
			foreach (var file in Directory.GetFiles(fromPath, "*", SearchOption.AllDirectories))
			{
				result &= MoveFile(file, toPath + file.Substring(fromPath.Length));
			}
			// The source tree is deleted only when no file remains anywhere below it, so empty
			// subfolders go with it, while a single leftover file keeps the whole tree.
			if (Directory.Exists(fromPath) && !Directory.EnumerateFileSystemEntries(fromPath, "*", SearchOption.AllDirectories).Any(File.Exists))
			{
				Directory.Delete(fromPath, true);
			}
			return result;
		}

		// True when a move to toPath would land on a file that an earlier move of this session
		// left behind or took away.
		public static bool WouldMoveFileOperationOverlapExistingAddMoveDeleteOperation(string fromPath, string toPath)
		{
			// Compares case-insensitively against both ends of every recorded move; fromPath plays
			// no part.
			return pendingMoves.Any(m => string.Equals(m.Item1, toPath, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(m.Item2, toPath, StringComparison.OrdinalIgnoreCase))
				|| (IsConnected && (p4.Files.IsOpenForAdd(toPath) || p4.Files.IsOpenForDelete(toPath)));
		}

		public static bool WouldMoveFolderOperationOverlapExistingMoveAddDeleteOperation(string fromPath, string toPath)
		{
			// The added separator limits the match to entries inside the folder: with toPath C:\a,
			// C:\a\x matches but C:\ab\x does not. Only the recorded moves are consulted here, not
			// source-control state.
			string prefix = toPath.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
			return pendingMoves.Any(m => m.Item1.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				|| m.Item2.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
		}

		public static bool FileExistsInPerforce(string path)
		{
			return IsConnected && p4.Files.FileExistsInPerforce(path);
		}

		public static bool IsOpenForEdit(string path)
		{
			return IsConnected && p4.Files.IsOpenForEdit(path);
		}

		public static bool IsOpenForAdd(string path)
		{
			return IsConnected && p4.Files.IsOpenForAdd(path);
		}

		public static bool IsOpenForMove(string path)
		{
			// Offline nothing can be open, so the answer is false.
			if (!IsConnected)
			{
				return false;
			}
			var stats = p4.Files.FileStat(path, null);
			// Reads the fstat action field; both move/add and move/delete count.
			return stats != null && stats.ContainsKey("action") && stats["action"].StartsWith("move/");
		}

		/// <summary>
		/// Offline the default changelist counts as empty; online, a null answer also counts as
		/// empty.
		/// </summary>
		public static bool IsChangelistEmpty()
		{
			if (!IsConnected)
			{
				return true;
			}
			var opened = p4.Changelists.GetOpenedFiles(P4Changelists.Default, p4.P4ClientName, false);
			return opened == null || opened.Count == 0;
		}

		// fstat of every file below rootPath (or of the file rootPath names), keyed by local path
		// with backslash separators (as FileStatOnFolder keys it), for the *Batch queries.
		public static Dictionary<string, Dictionary<string, string>> CollectBatchData(string rootPath)
		{
			if (!IsConnected)
			{
				return new Dictionary<string, Dictionary<string, string>>();
			}
			// A file path gets ... appended directly and a folder gets \... through Path.Combine.
			// A null result becomes an empty map, so the batch lookups simply find nothing.
			return p4.Files.FileStatOnFolder(File.Exists(rootPath) ? rootPath + "..." : Path.Combine(rootPath, "...")) ?? new Dictionary<string, Dictionary<string, string>>();
		}

		public static bool FileExistsInPerforceBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			// Slashes become backslashes to match the keys of the batch data.
			return IsConnected && p4.Files.FileExistsInPerforceBatch(path.Replace('/', '\\'), batchData);
		}

		public static bool IsOpenForEditBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			return BatchAction(path, batchData) == "edit";
		}

		public static bool IsOpenForAddBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			var action = BatchAction(path, batchData);
			// A move target counts as an add as well.
			return action == "add" || action == "move/add";
		}

		public static bool IsOpenForMoveBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			var action = BatchAction(path, batchData);
			return action != null && action.StartsWith("move/");
		}

		public static bool IsOpenForEditByAnotherUserBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			var stats = BatchStats(path, batchData);
			// The presence of the otherOpen key alone decides; its value is not read.
			return stats != null && stats.ContainsKey("otherOpen");
		}

		public static bool IsSynchedToHeadRevisionBatch(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			var stats = BatchStats(path, batchData);
			// The revision strings are compared as text; if either field is absent the answer is
			// false.
			return stats != null && stats.ContainsKey("haveRev") && stats.ContainsKey("headRev") && stats["haveRev"] == stats["headRev"];
		}

		static Dictionary<string, string> BatchStats(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			Dictionary<string, string> stats;
			// Null batch data or a path missing from it gives null, which makes each query built
			// on it answer false.
			if (batchData == null || !batchData.TryGetValue(path.Replace('/', '\\'), out stats))
			{
				return null;
			}
			return stats;
		}

		static string BatchAction(string path, Dictionary<string, Dictionary<string, string>> batchData)
		{
			var stats = BatchStats(path, batchData);
			string action;
			return stats != null && stats.TryGetValue("action", out action) ? action : null;
		}

		// The path as the file system spells it (each existing component's own casing).
		public static string GetFilePathWithCorrectCasing(string path)
		{
			// Walks from the root one component at a time, swapping each component for the
			// directory entry that matches it ignoring case. After the first missing component,
			// the rest keep the caller's spelling. Example: c:\proj\SOUNDS with a folder Sounds on
			// disk gives c:\proj\Sounds, and the root stays as GetPathRoot returned it.
			var fullPath = Path.GetFullPath(path);
			var root = Path.GetPathRoot(fullPath);
			string result = root;
			foreach (var part in fullPath.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
			{
				var match = Directory.Exists(result)
					? Directory.EnumerateFileSystemEntries(result).Select(Path.GetFileName).FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase))
					: null;
				result = Path.Combine(result, match ?? part);
			}
			return result;
		}

		// Writes the folder tags of the script (logical folder path -> tag) beside the script.
		public static void SaveFolderTagFile(string rootPath, IEnumerable<KeyValuePair<string, string>> folderTags)
		{
			// An existing file is checked out before it is overwritten, and a new one is added
			// only after it has been written to disk. A null tag is written as an empty attribute.
			string path = Path.Combine(rootPath, FolderTagFileName);
			bool existed = File.Exists(path);
			if (existed)
			{
				CheckoutFile(path);
			}
			new XElement("FolderTags", folderTags.Select(kvp =>
				new XElement("Folder", new XAttribute("path", kvp.Key), new XAttribute("tag", kvp.Value ?? string.Empty)))).Save(path);
			if (!existed)
			{
				AddFile(path);
			}
		}

		/// <summary>
		/// Clears only the read-only bit and keeps the other attributes; a missing file is ignored.
		/// </summary>
		static void MakeWritable(string path)
		{
			if (File.Exists(path))
			{
				File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
			}
		}
	}
}
