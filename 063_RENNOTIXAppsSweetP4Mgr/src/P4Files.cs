using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using P4API;
using System.IO;

namespace RENNOTIX.Apps.Sweet.P4Mgr
{
	/// <summary>
	/// Manages all file commands for Perforce
	/// </summary>
	public class P4Files
	{
		P4Mgr m_p4Mgr;

		internal P4Files(P4Mgr mgr)
		{
			m_p4Mgr = mgr;
		}

		#region Public Methods

		/// <summary>
		/// Opens files for add within Perforce
		/// </summary>
		/// <param name="fileList">The files to add</param>
		/// <returns>Whether or not the files were opened for add</returns>
		public bool Add(string changelist, params string[] fileList)
		{
			return RunFileListCommand("add", changelist, fileList);
		}

		/// <summary>
		/// This function checks all perforce managed files in local directory and under against the version 
		/// that it has in the depot. If the two are not the same, the file will be in the result list. Files
		///	can fail integrity check due to unknown reasons such as the file being hidden by user. 
		/// </summary>
		/// <param name="dir">directory to check</param>
		/// <returns> returns a list of client files (full path) that do not match the version in depot. Empty list if nothing has changed.</returns>
		public List<string> CheckConsistency(string dir)
		{
			if (string.IsNullOrEmpty(dir))
			{
				return null;
			}

			// A folder without the wildcard is made recursive, so "C:\src" becomes "C:\src\...".
			if (!dir.EndsWith("..."))
			{
				dir += @"\...";
			}

			List<string> flags = new List<string>();
			flags.Add("-se");
			flags.Add(dir);
			P4RecordSet result;
			// "-se" lists unopened files whose disk content differs from the have revision. A null
			// result returns null, while an empty list means nothing differs.
			result = m_p4Mgr.Run("diff", flags.ToArray());

			if (result == null)
				return null;

			List<string> changedFiles = new List<string>();
			foreach (P4Record record in result)
			{
				changedFiles.Add(record["clientFile"]);
			}
			return changedFiles;
		}

		/// <summary>
		/// Converts a local path to a perforce-format path (without revision). Returns null on error. 
		///
		/// The path can end with the perforce wildcard "...", which means that the function will return a Perforce 
		/// folder path. If a non- "..." is passed in, the function expects a full path plus a full file name.
		/// </summary>
		public string ConvertLocalToP4Path(string localPath)
		{
			// "*" is rejected here, while "..." is passed on to "where".
			if (localPath.Contains("*"))
			{
				return null;
			}

			P4Where where = this.Where(localPath);
			if (where == null)
			{
				return null;
			}

			return where.DepotPath;
		}

		/// <summary>
		/// Converts a perforce-format path (without revision) to local format. Returns null on error
		/// </summary>
		public string ConvertP4ToLocalPath(string depotPath)
		{
			// Only depot or client syntax is accepted; a local path returns null without querying
			// the server.
			if (!depotPath.StartsWith("//"))
			{
				return null;
			}

			P4Where where = this.Where(depotPath);
			if (where == null)
			{
				return null;
			}

			return where.LocalPath;
		}

		/// <summary>
		/// Converts a client perforce-format (without revision) to local format. Returns null on error.
		/// </summary>
		public string ConvertP4ClientToLocalPath(string clientPath, string clientName)
		{
			return ConvertP4ClientToLocal(clientPath, clientName);
		}

		/// <summary>
		/// Converts a perforce-format (without revision) path from the current client to local format. Returns null on error.  This method should be used sparingly since it has to query the server for this information
		/// </summary>
		public string ConvertP4ClientToLocalPath(string clientPath)
		{
			return ConvertP4ClientToLocal(clientPath, m_p4Mgr.P4ClientName);
		}

		private string ConvertP4ClientToLocal(string clientPath, string clientName)
		{
			if (string.IsNullOrEmpty(clientPath))
			{
				return null;
			}

			// first, try to translate using "p4 where" if it's for the current client... it's accurate and more forgiving with regards to bad client view mappings
			if (clientName == m_p4Mgr.P4ClientName)
			{
				P4Where where = this.Where(clientPath);
				if (where == null)
				{
					return null;
				}
				return where.LocalPath;
			}
			else
			{
				// if it's for some other client, we'll just string translate and return the result.  We cannot and don't want to use "p4 where", since that works only off of the current
				// client spec that is set in the P4Mgr... 
				string localClientRoot = m_p4Mgr.Clientspec.GetRoot(clientName, true);
				// The root is given a trailing separator so that the replaced prefix leaves
				// exactly one backslash. For example, "D:\ws" becomes "D:\ws\".
				if (!localClientRoot.EndsWith(@"\"))
				{
					localClientRoot += @"\";
				}
				string result = clientPath.Replace("//" + clientName + "/", localClientRoot);
				// Remaining forward slashes become backslashes so that the result is a local
				// Windows path.
				return result.Replace("/", @"\");
			}
		}

		/// <summary>
		/// Marks the files for deletion and checks that they are gone from disk afterwards. Cannot delete directories
		/// </summary>
		/// <param name="fileList">The files to delete</param>
		/// <returns>Whether or not the files were opened for delete and removed from disk</returns>
		public bool Delete(string changelist, params string[] fileList)
		{
			// A server failure returns before any disk check, and RunFileListCommand has already
			// recorded its own error.
			if (!RunFileListCommand("delete", changelist, fileList))
			{
				return false;
			}

			// The first file still on disk fails the whole call, even though the server side
			// already succeeded for all files.
			foreach (string file in fileList)
			{
				if (File.Exists(file))
				{
					m_p4Mgr.Errors.Add("Error: the file " + file + " still exists after a p4 delete operation. A handle on the file may prevent the operation on the file.");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns a list of directories in a particular repository folder.  The string that should be passed in should end in ... perforce syntax for all folders recursively.
		/// </summary>
		/// <param name="dir">The directory / wildcard to list the directories of</param>
		/// <returns>The list of directories, or null if none were found</returns>
		public List<string> Dirs(string dir, int? revision, params string[] dirsArgs)
		{
			if (string.IsNullOrEmpty(dir))
			{
				return null;
			}

			List<string> flags = new List<string>();

			if (dirsArgs != null && dirsArgs.Length > 0)
				flags.AddRange(dirsArgs);

			if (revision.HasValue)
				flags.Add(dir + "#" + Convert.ToString(revision));
			else
				flags.Add(dir);

			P4RecordSet result;

			result = m_p4Mgr.Run("dirs", flags.ToArray());

			// No matching folders gives null rather than an empty list.
			if (result == null || result.Records.Length == 0)
				return null;

			List<string> dirList = new List<string>();

			foreach (P4Record record in result)
			{
				dirList.Add(record["dir"]);
			}

			return dirList;
		}

		/// <summary>
		/// Asserts that the file has been marked for edit
		/// </summary>
		/// <param name="file">The file to edit</param>
		/// <returns></returns>
		public bool Edit(string changelist, params string[] fileList)
		{
			// Old errors are cleared first so that only this edit's errors are printed. They stay
			// in Errors after return.
			m_p4Mgr.DiscardErrors();
			bool success = RunFileListCommand("edit", changelist, fileList);
			foreach (string err in m_p4Mgr.Errors)
			{
				Console.WriteLine(err);
			}
			return success;
		}

		/// <summary>
		/// Determines if a specified file exists in the depot...
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <returns></returns>
		public bool FileExistsInPerforce(string file)
		{
			// Null covers both a failed fstat and a path matching more than one file. Either way
			// the file is reported as absent.
			Dictionary<string, string> stats = FileStat(file, null);
			if (stats == null)
				return false;
			// A single stat result is wrapped so that the same headAction rules as the batch path
			// apply.
			return FileExistsInPerforceBatch(file, new Dictionary<string, Dictionary<string, string>>
				{ { file, stats }});
		}

		/// <summary>
		/// Determines if a specified file exists in the depot...
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <param name="batchData">optional batch information from a previous fstat operation</param>
		/// <returns>boolean value</returns>
		public bool FileExistsInPerforceBatch(string file, Dictionary<string, Dictionary<string, string>> batchData)
		{
			if (batchData == null || !batchData.ContainsKey(file))
				return false;
			Dictionary<string, string> stats = batchData[file];
			// A file with no headAction, for example one only opened for add and never submitted,
			// counts as existing.
			if (stats.ContainsKey("headAction"))
			{
				string headAction = stats["headAction"];
				// a deleted head only counts when the file is opened for add again
				if (headAction == "delete" || headAction == "move/delete")
				{
					// With a deleted head, the file exists only when it is opened again as add,
					// branch or move/add in this stat data.
					return stats.ContainsKey("action") && (stats["action"] == "add" || stats["action"] == "branch" || stats["action"] == "move/add");
				}
			}
			return true;
		}

		/// <summary>
		/// Helper function converts the flat list of P4Record objects to a Hashtable given the key value - this is used for fstat.
		/// </summary>
		private static Hashtable GetAllFields(P4Record p4Record)
		{
			Hashtable containerHashtable = new Hashtable();

			// for each regular field in the first record
			foreach (string key in p4Record.Fields.Keys)
			{
				containerHashtable.Add(key, p4Record.Fields[key]);
			}

			// for each of the careted array records, add to the hashtable
			foreach (string key in p4Record.ArrayFields.Keys)
			{
				for (int ii = 0; ii < p4Record.ArrayFields[key].Length; ii++)
				{
					// Array fields are flattened by appending the index, so an array "otherOpen"
					// with two entries becomes "otherOpen0" and "otherOpen1". Hashtable.Add throws
					// if that name already exists as a regular field.
					containerHashtable.Add(string.Format("{0}{1}", key, ii), p4Record.ArrayFields[key][ii]);
				}
			}

			// return the hashtable!
			return containerHashtable;
		}

		/// <summary>
		/// Retrieves the fstat dictionary for a given file
		/// </summary>

		/// <param name="file">the file to retrieve fstat for, local path</param>
		/// <param name="revision">the revision for which to STAT the file - null for the existing version</param>
		/// <param name="fstatArgs">listing of parameters to be passed into fstat, used primarily in for folder fstat calls to limit subset search</param>
		/// <returns>dictionary of keys/values retrieved from the included file from the server.</returns>
		public Dictionary<string, string> FileStat(string file, int? revision, params string[] fstatArgs)
		{
			if (string.IsNullOrEmpty(file))
			{
				return null;
			}

			List<string> flags = new List<string>();

			if (fstatArgs != null && fstatArgs.Length > 0)
				flags.AddRange(fstatArgs);

			if (revision.HasValue)
				flags.Add(file + "#" + Convert.ToString(revision));
			else
				flags.Add(file);

			P4RecordSet result;

			result = m_p4Mgr.Run("fstat", flags.ToArray());

			// Exactly one record is required. A path that matches several files, such as a "..."
			// path, yields null just like a failed command.
			if (result == null || result.Records.Length != 1)
				return null;

			Dictionary<string, string> returnValues = new Dictionary<string, string>();

			Hashtable valuesHashtable = GetAllFields(result.Records[0]);

			foreach (string key in valuesHashtable.Keys)
			{
				returnValues.Add(key, valuesHashtable[key].ToString());
			}

			return returnValues;
		}

		/// <summary>
		/// Retrieves fstat data on all the files inside a folder, and returns it as a dictionary of file to dictionary of values.
		/// </summary>
		/// <param name="folder">Folder to fstat, recursively.  Must end with '...' to be a valid folder.</param>
		/// <param name="fstatArgs">Additional, optional arguments on fstat command</param>
		/// <returns>The dictionary of information about each of the files inside the folder. key = local path, value = dictionary of information about the file returned by fstat.</returns>
		public Dictionary<string, Dictionary<string, string>> FileStatOnFolder(string folder, params string[] fstatArgs)
		{
			if (string.IsNullOrEmpty(folder) || !folder.EndsWith("..."))
				throw new ArgumentException("folder is empty or does not end with ...");

			List<string> flags = new List<string>();

			if (fstatArgs != null && fstatArgs.Length > 0)
				flags.AddRange(fstatArgs);

			flags.Add(folder);

			P4RecordSet result;

			result = m_p4Mgr.Run("fstat", flags.ToArray());

			if (result == null)
				return null;

			// Keys are lower-cased with backslashes and the comparer ignores case. Callers must
			// look files up with backslash separators, but any casing matches.
			Dictionary<string, Dictionary<string, string>> returnValues = new Dictionary<string, Dictionary<string, string>>(StringComparer.CurrentCultureIgnoreCase);
			// for every file...

			foreach (P4Record record in result.Records)
			{
				// get its hashtable
				Hashtable table = GetAllFields(record);

				// extract the local path from it 
				string localPath = table["clientFile"].ToString().Replace("/", "\\").ToLowerInvariant();

				// A repeated client path makes the first Add throw before anything is written, so
				// the earlier entry stays intact. Any other exception inside this block is
				// swallowed as well, and that file is left partly filled or missing.
				try
				{
					// create a new path for this in the dictionary...
					returnValues.Add(localPath, new Dictionary<string, string>());

					// populate the dictionary of key/value pairs from the fstat hashtable
					foreach (string key in table.Keys)
					{
						returnValues[localPath].Add(key, table[key].ToString());
					}
				}
				catch (Exception)
				{
					// if the file is found in multiple places (like if you integrated from an Engine branch to Main), then it will throw when it 
					// tries to re-add it to the dictionary, and the later entry is skipped
				}
			}

			return returnValues;
		} // end of method

		/// <summary>
		/// Base method for checking whether a file is being edited or added...
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <param name="actions">the action to check against</param>
		/// <param name="client">the client to check it out, defaults to current client</param>
		/// <param name="p4Result">the p4 data result structure for more in-depth analysis</param>
		/// <returns></returns>
		public bool IsOpenForAction(string file, string client, string[] actions, out P4RecordSet p4Result)
		{
			p4Result = null;

			if (string.IsNullOrEmpty(file))
			{
				return false;
			}

			List<string> flags = new List<string>();

			// "*" asks about every client with -a, while null or empty falls back to the current
			// client.
			if (client == "*")
			{
				flags.Add("-a");
			}
			else if (!string.IsNullOrEmpty(client))
			{
				flags.Add("-C");
				flags.Add(client);
			}

			flags.Add(file);

			P4RecordSet result;

			result = m_p4Mgr.Run("opened", flags.ToArray());

			if (result == null || result.Records.Length == 0)
				return false;

			// Only the first opened record is examined. With a wildcard path, later opened files
			// never affect the answer.
			if (!result[0].Fields.ContainsKey("action") || string.IsNullOrEmpty(result[0].Fields["action"]))
			{
				return false;
			}

			bool isInAction = false;

			foreach (string action in actions)
			{
				if (result[0].Fields["action"] == action)
				{
					isInAction = true;
					break;
				}
			}

			// p4Result is filled only on a match, so callers get null whenever this returns false.
			if (isInAction)
				p4Result = result;
			return isInAction;
		}

		/// <summary>
		/// Determines whether or not a file is open for add.
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <returns></returns>
		public bool IsOpenForAdd(string file)
		{
			return IsOpenForAdd(file, null);
		}

		/// <summary>
		/// Determines whether or not a file is open for add.
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <param name="client">the name of the client to check it out - defaults to current client</param>
		/// <returns></returns>
		public bool IsOpenForAdd(string file, string client)
		{
			P4RecordSet p4Result;
			return IsOpenForAction(file, client, new string[] { "add", "branch", "move/add" }, out p4Result);
		}

		/// <summary>
		/// Determines whether or not a file is open for delete.
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <returns></returns>
		public bool IsOpenForDelete(string file)
		{
			return IsOpenForDelete(file, null);
		}

		/// <summary>
		/// Determines whether or not a file is open for delete.
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <param name="client">the name of the client to check it out - defaults to current client</param>
		/// <returns></returns>
		public bool IsOpenForDelete(string file, string client)
		{
			P4RecordSet p4Result;
			return IsOpenForAction(file, client, new string[] { "delete", "move/delete" }, out p4Result);
		}

		/// <summary>
		/// Determines whether or not a file is open for edit
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <returns></returns>
		public bool IsOpenForEdit(string file)
		{
			return IsOpenForEdit(file, null);
		}

		/// <summary>
		/// Determines whether or not a file is open for edit.
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		/// <param name="client">the name of the client to check it out - defaults to current client</param>
		/// <returns></returns>
		public bool IsOpenForEdit(string file, string client)
		{
			P4RecordSet p4Result;
			return IsOpenForAction(file, client, new string[] { "edit", "integrate" }, out p4Result);
		}

		/// <summary>
		/// Returns true if file is open for edit by a user other than the current one.
		/// </summary>
		public bool IsOpenForEditByAnotherUser(string file)
		{
			bool openForEditByOtherUser = false;
			Dictionary<string, string> stats = FileStat(file, null);

			if (stats == null)
				return false;

			// if Exclusive Edit, then check fstat's otherOpen[0] to see
			// if it's at least 1 (file is opened by a different user)
			int otherOpenCount;
			if (stats.ContainsKey("otherOpen") && int.TryParse(stats["otherOpen"], out otherOpenCount) && otherOpenCount > 0)
			{
				return true;
			}
			return openForEditByOtherUser;
		}

		/// <summary>
		/// Returns true if the file is checked out in exclusive mode
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		public bool IsExclusiveEdit(string file)
		{
			Dictionary<string, string> stats = FileStat(file, null);

			if (stats == null)
				return false;
			// Only a head type ending exactly in "+l" counts; for example "binary+l" matches. A
			// stat without headType returns false.
			return stats.ContainsKey("headType") && stats["headType"].EndsWith("+l");
		}

		/// <summary>
		/// Returns true if the file is checked out synch'd to HEAD
		/// </summary>
		/// <param name="file">the file to check, local, full path</param>
		public bool IsSynchedToHead(string file)
		{
			Dictionary<string, string> stats = FileStat(file, null);
			if (stats == null)
				return false;
			// The revisions are compared as strings. A file not synced to this client has no
			// haveRev and gives false.
			return stats.ContainsKey("haveRev") && stats.ContainsKey("headRev") && stats["haveRev"] == stats["headRev"];
		}

		/// <summary>
		/// A data structure representing an affected file
		/// </summary>
		private struct AffectedFile
		{
			public string depotFile;
			public string clientFile;
			public string action;
		}

		/// <summary>
		/// Integrates two depot files...
		/// </summary>
		/// <param name="fromFile">the depot path to integrate from (remote)</param>
		/// <param name="toFile">the depot path to integrate to (local)</param>
		/// <returns></returns>
		public bool Integrate(string changelist, string fromFile, string toFile)
		{
			List<string> flags = new List<string>();

			if (!string.IsNullOrEmpty(changelist))
			{
				flags.Add("-c");
				flags.Add(changelist);
			}

			// Both paths are passed only when neither is empty. Otherwise the command runs with
			// just the changelist flag.
			if (!string.IsNullOrEmpty(fromFile) && !string.IsNullOrEmpty(toFile))
			{
				flags.Add(fromFile);
				flags.Add(toFile);
			}

			P4RecordSet result = m_p4Mgr.Run("integrate", flags.ToArray());

			// A result with no records still carries the server's errors, warnings and messages,
			// and these are put into the recorded error.
			if (result == null || result.Records.Length == 0)
			{
				if (result != null)
				{
					m_p4Mgr.Errors.Add(string.Format("The following problem happened while trying to integrate:\n{0}", GetP4ErrorsWarnings(result)));
				}
				else
				{
					m_p4Mgr.Errors.Add("There was a problem while trying to integrate");
				}
				return false;
			}

			List<AffectedFile> affectedFiles = new List<AffectedFile>();
			foreach (P4Record record in result)
			{
				AffectedFile af = new AffectedFile();
				af.depotFile = record["depotFile"];
				af.clientFile = record["clientFile"];
				af.action = record["action"];
				affectedFiles.Add(af);
			}
			return true;
		}

		/// <summary>
		/// Renames (changes) a single file to a new name.  The new name must not exist in perforce or on disk. The pair of rename operations looks like the following:
		/// a.. mark fromFile for delete
		/// b.. mark toFile for add
		/// </summary>
		/// <param name="changelist">The changelist to put the rename into, or null / empty string for default, or "new" for a new changelist</param>
		/// <param name="fromFile">the depot path to rename from</param>
		/// <param name="toFile">the depot path to rename to</param>
		/// <returns>returns if the operation was successful</returns>
		public bool Rename(string changelist, string fromFile, string toFile, bool skipDiskMove = false)
		{
			List<string> flags = new List<string>();

			if (!string.IsNullOrEmpty(changelist))
			{
				flags.Add("-c");
				flags.Add(changelist);
			}

			if (skipDiskMove)
			{
				// "-k" updates the server's record of the move while leaving the file where it is
				// on disk.
				flags.Add("-k");
			}

			// Both paths are passed only when neither is empty. Otherwise the command runs with
			// just the flags.
			if (!string.IsNullOrEmpty(fromFile) && !string.IsNullOrEmpty(toFile))
			{
				flags.Add(fromFile);
				flags.Add(toFile);
			}

			P4RecordSet result = m_p4Mgr.Run("rename", flags.ToArray());

			if (result == null || result.Records.Length == 0)
			{
				if (result != null)
				{
					m_p4Mgr.Errors.Add(string.Format("The following problem happened while trying to rename {0} to {1}:{2}", fromFile, toFile, GetP4ErrorsWarnings(result)));
				}
				else
				{
					m_p4Mgr.Errors.Add("There was a problem while trying to rename");
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Formats and returns the P4 messages, if any, found in a P4RecordSet
		/// </summary>
		/// <param name="results">the p4 record</param>
		public string GetP4ErrorsWarnings(P4RecordSet results)
		{
			string retVal = "";
			// Each non-empty group starts with a newline and a tab, so one error and one warning
			// give "\n\tE\n\tW". No messages gives an empty string.
			if (results.Errors.Any())
			{
				retVal += "\n\t";
				retVal += String.Join("\n\t", results.Errors);
			}
			if (results.Warnings.Any())
			{
				retVal += "\n\t";
				retVal += String.Join("\n\t", results.Warnings);
			}
			if (results.Messages.Any())
			{
				retVal += "\n\t";
				retVal += String.Join("\n\t", results.Messages);
			}
			return retVal;
		}

		/// <summary>
		/// Lock the file...  This means nobody else can submit it until it is unlocked.
		/// </summary>
		/// <param name="fileList">The files to lock</param>
		/// <returns></returns>
		public bool Lock(string changelist, params string[] fileList)
		{
			return RunFileListCommand("lock", changelist, fileList);
		}

		/// <summary>
		/// Reopen all files passed in under a new changelist and/or a new type.  
		/// </summary>
		/// <param name="changelist">The changelist to reopen the file under.  Pass in null for the default changelist</param>
		/// <param name="type">The new update type.  Pass in null or an empty string if you don't want to change the existing update type.</param>
		/// <param name="fileList">The files to reopen</param>
		/// <returns>if true, it indicates success, and all files were reopened.</returns>
		public bool Reopen(string changelist, string type, params string[] fileList)
		{
			if (fileList == null || fileList.Length == 0)
				return false;

			List<string> flags = new List<string>();

			if (!string.IsNullOrEmpty(changelist))
			{
				flags.Add("-c");
				flags.Add(changelist);
			}

			if (!string.IsNullOrEmpty(type))
			{
				flags.Add("-t");
				flags.Add(type);
			}

			foreach (string file in fileList)
			{
				flags.Add(file);
			}

			P4RecordSet result = m_p4Mgr.Run("reopen", flags.ToArray());
			// Success needs one record per entry, so a "..." entry that reopens several files
			// gives a count that does not match.
			return (result != null && result.Records.Length == fileList.Length);
		}

		/// <summary>
		/// Resolves files
		/// </summary>
		/// <param name="resolveArgs">a listing of flags for the command, and wildcarded paths</param>
		/// <returns>whether the command succeeded or not</returns>
		public bool Resolve(params string[] resolveArgs)
		{
			if (resolveArgs == null || resolveArgs.Length == 0)
				return false;

			P4RecordSet result = m_p4Mgr.Run("resolve", resolveArgs);
			// Success is judged by the server's info messages, not by records. Any other outcome
			// adds an error and returns false.
			if (result != null && result.Messages.Length > 0)
			{
				return true;
			}
			else
			{
				if (result != null && (result.Errors.Length > 0 || result.Warnings.Length > 0))
				{
					StringBuilder errMsg = new StringBuilder("The following problem happened while trying to integrate:");
					if (result.Errors.Length > 0)
						errMsg.AppendFormat("{0}{1}", Environment.NewLine, String.Join(Environment.NewLine, result.Errors));
					if (result.Warnings.Length > 0)
						errMsg.AppendFormat("{0}{1}", Environment.NewLine, String.Join(Environment.NewLine, result.Warnings));

					m_p4Mgr.Errors.Add(errMsg.ToString());
				}
				else
				{
					m_p4Mgr.Errors.Add("There was a problem while trying to resolve");
				}
				return false;
			}
		}

		/// <summary>
		/// Revert the file.  This throws away any changes, and takes the file off the edit list.
		/// </summary>
		/// <param name="fileList">
		/// The file to revert
		/// File name (including path) for the file to revert. 
		/// If the name ends in the ellipsis operator (...) all files in the specified directory and from that point 
		/// in the hierarchy downward are reverted. Flags can be interleaved with filenames in any order.
		/// </param>
		/// <returns>Boolean to indicate success</returns>
		public bool Revert(string changelist, params string[] fileList)
		{
			return RunFileListCommand("revert", changelist, fileList);
		}

		/// <summary>
		/// Revert the file.  This throws away any changes, and takes the file off the edit list.
		/// </summary>
		/// <param name="changelist">The changelist to revert the file from (null for default, "-1" for all)</param>
		/// <param name="fileList">
		/// The file to revert
		/// File name (including path) for the file to revert. 
		/// If the name ends in the ellipsis operator (...) all files in the specified directory and from that point 
		/// in the hierarchy downward are reverted. Flags can be interleaved with filenames in any order.
		/// </param>
		/// <param name="skipDiskRevert">Whether you only want to make Perforce think that the revert has happened, but want to leave the file on disk untouched.  The file 
		/// may or may not move, and may or may not go away on disk either.</param>
		/// <returns>Boolean to indicate success</returns>
		public bool RevertWithoutTouchingDisk(string changelist, string[] fileList, bool skipDiskRevert = false)
		{
			return RunFileListCommand("revert", changelist, fileList, skipDiskRevert);
		}

		/// <summary>
		/// Revert unchanged files
		/// Note: only removes files that exactly match the file from the depot, undone deletes and adds are left intact on disk.
		/// </summary>
		/// <param name="fileList">
		/// The file(s) to revert (wild-cards supported)
		/// </param>
		/// <returns>Boolean to indicate success</returns>
		public bool RevertUnchanged(string changelist, params string[] fileList)
		{
			if (fileList == null || fileList.Length == 0)
				return false;

			List<string> flags = new List<string>();
			// "-a" limits the revert to open files whose content is unchanged.
			flags.Add("-a");

			if (!string.IsNullOrEmpty(changelist))
			{
				flags.Add("-c");
				flags.Add(changelist);
			}

			foreach (string file in fileList)
			{
				flags.Add(file);
			}

			P4RecordSet result = m_p4Mgr.Run("revert", flags.ToArray());

			// A null result is treated as success here, and only server errors produce false.
			if (result == null || result.Errors.Length == 0)
			{
				return true;
			}
			m_p4Mgr.Errors.Add(string.Format("The following error(s) occurred while trying to {0} files (if unchanged): {1}\n", "revert", string.Join("\n", result.Errors)));
			return false;
		}

		/// <summary>
		/// Revision-control for a specific file, this returns a dictionary of the changes from the perforce depot, keyed so that the most recent change has the highest number and the earliest has 1. 
		/// </summary>
		/// <param name="file">The file you'd like the history for, and can be p4 mapped path, or full local path to the file.</param>
		/// <returns>revisions</returns>
		public Dictionary<int, Dictionary<string, string>> RevisionHistory(string file)
		{
			List<string> flags = new List<string>();
			// "-l" makes the change records carry the full description rather than a shortened
			// one.
			flags.Add("-l");
			flags.Add(file);

			P4RecordSet result = m_p4Mgr.Run("changes", flags.ToArray());
			if (result == null)
				return null;

			// number the changes so that the first (most recent) record gets the record count, and the following ones count down to 1.
			Dictionary<int, Dictionary<string, string>> descendingRevisions = new Dictionary<int, Dictionary<string, string>>();
			int ii = 0;

			foreach (P4Record record in result)
			{
				Dictionary<string, string> values = new Dictionary<string, string>();

				foreach (string fieldName in record.Fields.Keys)
				{
					values.Add(fieldName, record[fieldName]);
				}

				// The key counts down from the record total, so with three changes the first
				// record returned gets 3, the next 2 and the last 1. A larger key therefore means
				// a later position in the server's listing, not a revision number.
				descendingRevisions.Add(result.Records.Length - ii, values);
				ii++;
			}
			return descendingRevisions;
		}

		/// <summary>
		/// Retrieves the file with a specified revision and puts it into the output file
		/// </summary>
		/// <param name="file">The file to retrieve, and can be p4 mapped path, or full local path to the file.</param>
		/// <param name="revision">The revision to retrieve</param>
		/// <param name="outputFilePath">Output file path to write it to on disk</param>
		/// <returns>Whether it succeeded</returns>
		public bool RetrieveFileRevision(string file, int revision, string outputFilePath)
		{
			List<string> flags = new List<string>();
			// "-o" writes the content to the output path and "-q" suppresses the header line. For
			// example, "//d/x.txt" with revision 4 is requested as "//d/x.txt#4".
			flags.Add("-o");
			flags.Add(outputFilePath);
			flags.Add("-q");
			flags.Add(file + "#" + Convert.ToString(revision));

			P4RecordSet result = m_p4Mgr.Run("print", flags.ToArray());

			// Only a null result counts as failure; the output file itself is not checked.
			if (result == null)
			{
				m_p4Mgr.Errors.Add(string.Format("The following error(s) happened while trying to {0} file: {1}\n", "print", file));
				return false;
			}
			return true;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Runs a particular p4 command against an array of files
		/// </summary>
		/// <param name="p4Cmd">The p4 command to execute</param>
		/// <param name="fileList">The list of files / directories on which to execute the command</param>
		/// <returns>Success or failure</returns>
		private bool RunFileListCommand(string p4Cmd, string changelist, string[] fileList, bool skipDiskAction = false)
		{
			List<string> flags = new List<string>();

			if (!string.IsNullOrEmpty(changelist))
			{
				flags.Add("-c");
				flags.Add(changelist);
			}

			if (skipDiskAction)
			{
				flags.Add("-k");
			}

			// This check runs after the changelist and -k flags are built, but before anything is
			// sent. A null or empty list never reaches the server.
			if (fileList == null || fileList.Length == 0)
				return false;

			// even if we're process files by their wildcards, it's possible that the particular perforce command gets through the files that can be 
			// processed by it, but leaves some not processed - if any of the inputs are *, we allow it anyway, as long as we reported the problems
			bool doWildCardsMatch = false;
			// Only an entry ending in "..." turns off the per-file record count. An entry
			// containing "*" is still counted as one file.
			foreach (string file in fileList)
			{
				if (file.EndsWith("..."))
				{
					doWildCardsMatch = true;
					break;
				}
			}

			flags.AddRange(fileList);
			P4RecordSet result = m_p4Mgr.Run(p4Cmd, flags.ToArray());

			if (result == null)
			{
				m_p4Mgr.Errors.Add(string.Format("The following error(s) happened while trying to {0} files:\n{1}\n", p4Cmd, string.Join("\n", fileList)));
				return false;
			}

			// Without a "..." entry, each file must produce exactly one record. For example, three
			// files and two records means failure. An error is recorded only when the server sent
			// warnings or messages, so false can come back with nothing added to Errors.
			if (!doWildCardsMatch && result.Records.Length != fileList.Length)
			{
				string problem = "";
				if (result.Warnings.Length > 0)
				{
					problem = string.Join("\n", result.Warnings);
				}
				else if (result.Messages.Length > 0)
				{
					problem = string.Join("\n", result.Messages);
				}
				if (problem != "")
				{
					m_p4Mgr.Errors.Add(string.Format("The following problems were found while trying to {0}:\n{1}", p4Cmd, problem));
				}
				return false;
			}
			return true;
		}

		#endregion

		#region Public Methods for getting the 'where' for a file

		/// <summary>
		/// Takes a string and runs the 'where' command to determine the file location of the 'in' file: in the perforce depot the local path, or in the client view perforce path
		/// </summary>
		/// <param name="path">The input path - either a perforce path (//depot/path), client view (//clientname/something), or a local path (testdata\blah)</param>
		/// <returns>A strong-typed list of where the file resides</returns>
		public P4Where Where(string path)
		{
			P4RecordSet result = m_p4Mgr.Run("where", path);
			if (result == null)
				return null;

			// we shouldn't trust the first record, since it may be an unmapping, and instead peek into it
			int index = -1;
			string unmapping = null;
			// The path kind is decided only by a leading "//". Anything else, including a relative
			// path, is treated as local.
			bool isLocalPath = !path.StartsWith(@"//");
			// Walk every record instead of taking the first. A record carrying "unmap" only
			// remembers its lower-cased local path, and any other record becomes the candidate, so
			// for a local path the last mapped record wins.
			for (int ii = 0; ii < result.Records.Length; ii++)
			{
				if (result.Records[ii].Fields.ContainsKey("unmap"))
				{
					unmapping = result.Records[ii]["path"].ToLower();
				}
				else
				{
					index = ii;
				}

				// if it's a depot or client path, a mapping whose local path is unmapped again is discarded
				if (!isLocalPath && index != -1 && result.Records[index]["path"].ToLower() == unmapping)
				{
					index = -1;
				}
			}

			if (index == -1)
				return null;

			// All three paths come from the single chosen record.
			P4Where whereResult = new P4Where();
			whereResult.ClientViewPath = result.Records[index]["clientFile"];
			whereResult.DepotPath = result.Records[index]["depotFile"];
			whereResult.LocalPath = result.Records[index]["path"];

			return whereResult;
		}

		#endregion
	}
};
