using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// <para>Saves and loads periodic data changes to/from a recovery folder, which can be
	/// used to recover data if the application crashes.</para>
	/// <para>Recovery folders have the following structure: LocalApplicationData/G2_Recover/Archive
	/// - Archive             (A folder that acts as an archive of old fileRecovery directories,
	/// | holds at most 500 compressed archives, the oldest are deleted)
	/// - $(PROCESSID)_index  (There may be multiple of these if the editor crashed)
	/// | - mission1.bkdt     (Content with index "index" that crashed with id 231242)
	/// | - recovery.xml      (Contains information about the contents of the fileRecovery folder)
	/// - $(PROCESSID)_index2 (Another editor is currently running with it's unique index)
	/// </para>
	/// </summary>
	public class FileRecovery : StrictDisposable
	{
		private Timer timer;
		private const string ARCHIVE_NAME = "Archive";
		private const string ZIP_EXTENSION = ".zip";
		private const int MAX_OLD_BACKUPS = 500;
		private const string RECOVERY_CHANNEL_NAME = "Recovery";

		private readonly string recoveryBasePath;
		private readonly string sessionPath;
		private readonly string archivePath;

		public bool PeriodicSaveEnabled
		{
			get { return timer.Enabled; }
			set { timer.Enabled = value; }
		}

		public string GetCurrentRecoveryPath()
		{
			string tempPath = Path.Combine(recoveryBasePath, sessionPath);
			return Path.Combine(tempPath, "Latest");
		}

		public RecoveryInformation FindRecoveryData()
		{
			RecoveryInformation result = FindRecoveryDataWithParentFolderName("Latest");
			return result;
		}

		public void ClearBackupArchive()
		{
			SafeDeleteDirectory(archivePath);
		}

		public RecoveryInformation SaveRecoveryInformationForMainFile(EntityFile mainFile)
		{
			// Archives the previous "Latest" contents before a new save reuses that folder. The
			// call is not awaited, so the move may still be running when this method returns.
			CompressRecoveryToBackupPathAsync(GetCurrentRecoveryPath(), archivePath, sessionPath);

			ResourceID resourceId = mainFile.ResourceID;
			//Because untitled documents don't have a resource id until they are saved, we need to give them
			//one that is unique enough to identify them without confusing them with the projects resource ids.
			if (mainFile is UnsavedFile)
			{
				resourceId = UnsavedFile.ConstructDefaultResourceID();
			}

			return RecoveryInformation.Create(resourceId, GetCurrentRecoveryPath());
		}

		public void CleanupRecoveryData(RecoveryInformation recoveryData)
		{
			string currentFolder = recoveryData.RecoveryPath;
			// Strips the last path segment, then keeps only the folder name above it. For
			// base\1234_0\Latest this yields "1234_0", which becomes the zip name prefix.
			string zipFileTempPath = currentFolder.Substring(0, currentFolder.LastIndexOf(Path.DirectorySeparatorChar));
			zipFileTempPath = zipFileTempPath.Substring(zipFileTempPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			CompressRecoveryToBackupPathAsync(currentFolder, archivePath, zipFileTempPath);
			// The parent is the session folder that held "Latest". Deleting it removes the whole
			// session after its contents were moved to the archive.
			DirectoryInfo parentFolder = Directory.GetParent(currentFolder);

			if (parentFolder != null)
			{
				currentFolder = parentFolder.FullName;
				SafeDeleteDirectory(currentFolder);
			}
		}

		public void CleanupCurrentRecoveryFolder()
		{
			// Archive current recovery folder.
			CompressRecoveryToBackupPathAsync(GetCurrentRecoveryPath(), archivePath, sessionPath);

			// Clear out stale data.
			SafeDeleteDirectory(Path.Combine(recoveryBasePath, sessionPath));
		}

		public FileRecovery()
		{
			// 180000 ms is a periodic save every three minutes.
			timer = new Timer { Interval = 180000 };
			timer.Tick += Timer_Tick;

			recoveryBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "G2_Recover");
			archivePath = Path.Combine(recoveryBasePath, ARCHIVE_NAME);

			int uniqueSessionId = 0;
			// Appends 0, 1, 2, ... to the process id until no folder of that name exists. A reused
			// process id therefore never writes into a crashed session's leftover folder, for
			// example 1234_0 then 1234_1.
			do
			{
				sessionPath = string.Format("{0}_{1}", Process.GetCurrentProcess().Id, uniqueSessionId);
				uniqueSessionId++;
			}
			while (Directory.Exists(Path.Combine(recoveryBasePath, sessionPath)));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref timer);
			}
		}

		/// <summary>
		/// This is async void, so callers cannot await it or observe failures. Every exception is
		/// therefore caught and traced here.
		/// </summary>
		private static async void CompressRecoveryToBackupPathAsync(string currentRecoverPath, string archivePath, string sessionPath)
		{
			if (Directory.Exists(currentRecoverPath) == false)
			{
				return;
			}

			string archiveSessionName = Guid.NewGuid().ToString();

			string dest = Path.Combine(archivePath, archiveSessionName);
			string zipFileName = Path.Combine(archivePath, sessionPath + "_" + archiveSessionName) + ZIP_EXTENSION;

			try
			{
				Directory.CreateDirectory(archivePath);
				// Moving the folder first lets the next save recreate "Latest" at once while the
				// slow zip runs on the moved copy under a unique GUID name.
				Directory.Move(currentRecoverPath, dest);


				//Compress
				await Task.Run(() =>
				{
					ZipFile.CreateFromDirectory(dest, zipFileName);
					//After the compressed archive is zipped we delete the directory that was moved
					SafeDeleteDirectory(dest);

					DirectoryInfo d = new DirectoryInfo(archivePath);
					List<FileInfo> allFiles = d.EnumerateFiles().ToList();
					// Counts every file in the archive folder, not only zips. With 503 files and a
					// limit of 500, the three with the oldest creation time are deleted.
					int numberToDelete = allFiles.Count() - MAX_OLD_BACKUPS;
					if (numberToDelete > 0)
					{
						foreach (FileInfo fileInfo in allFiles.OrderBy(x => x.CreationTimeUtc).Take(numberToDelete))
						{
							try
							{
								fileInfo.Delete();
							}
							catch (IOException e)
							{
								TraceSink.TraceWarning(RECOVERY_CHANNEL_NAME, $"{nameof(FileRecovery)}: Could not delete archive {fileInfo.DirectoryName}:\n{e}");
							}
							catch (SecurityException e)
							{
								TraceSink.TraceWarning(RECOVERY_CHANNEL_NAME, $"{nameof(FileRecovery)}: Don't have permission to delete archive {fileInfo.DirectoryName}:\n{e}");
							}
						}
					}
				});
			}
			catch (Exception e)
			{
				TraceSink.TraceWarning(RECOVERY_CHANNEL_NAME, $"{nameof(FileRecovery)}: Could not compress {currentRecoverPath} to {zipFileName}:\n{e}");
			}
		}

		private bool ProcessIDUsedByOtherRunningEditor(string processIDStr)
		{
			// The folder name prefix must be numeric. Convert.ToInt32 throws on anything else.
			int processID = Convert.ToInt32(processIDStr);

			// Ensure that the id is not this process.
			if (processID == Process.GetCurrentProcess().Id)
			{
				return false;
			}

			Process[] processes = Process.GetProcesses();
			foreach (Process process in processes)
			{
				// Search the currently running editors and make sure we don't return an id for them.
				if (process.Id == processID && process.ProcessName == Process.GetCurrentProcess().ProcessName)
				{
					return true;
				}
			}

			return false;
		}

		private RecoveryInformation FindRecoveryDataWithParentFolderName(string specificParentFolderName)
		{
			if (Directory.Exists(recoveryBasePath) == false)
			{
				return null;
			}

			// Searches every subfolder, including one named Archive, for recovery.xml files.
			string[] recoveryFiles = Directory.GetFiles(recoveryBasePath, "recovery.xml", SearchOption.AllDirectories);
			foreach (string recoveryFile in recoveryFiles)
			{
				DirectoryInfo parentFolder = Directory.GetParent(recoveryFile);
				bool matchesTipe = parentFolder != null && parentFolder.Name.Equals(specificParentFolderName, StringComparison.OrdinalIgnoreCase);
				// A null folder name accepts recovery files in any folder.
				if (specificParentFolderName == null || matchesTipe)
				{
					RecoveryInformation recoveryData = RecoveryInformation.Load(recoveryFile);

					// Skips empty recoveries and saves interrupted before they finished, since
					// these cannot be restored.
					if (!recoveryData.ResourcesToRecover.IsNullOrEmpty() && recoveryData.IsFinishedSaving)
					{
						if (parentFolder != null)
						{
							DirectoryInfo grandParentFolder = Directory.GetParent(parentFolder.FullName);
							if (grandParentFolder != null)
							{
								string parentFolderName = grandParentFolder.Name;
								// The session folder is named "<pid>_<n>", so the text before '_'
								// is the process id. A folder without '_' makes IndexOf return -1,
								// and Substring then throws.
								parentFolderName = parentFolderName.Substring(0, parentFolderName.IndexOf('_'));
								// Data belonging to another running editor is still in use and
								// must not be offered for recovery.
								if (ProcessIDUsedByOtherRunningEditor(parentFolderName) == false)
								{
									return recoveryData;
								}
							}
						}
					}
				}
			}

			return null;
		}

		private static void SafeDeleteDirectory(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
			catch (IOException e)
			{
				TraceSink.TraceWarning(RECOVERY_CHANNEL_NAME, $"{nameof(FileRecovery)}: Could not delete folder {path}:\n{e}");
			}
		}

		private void Timer_Tick(object sender, EventArgs args)
		{
			if (Workspace.Instance.CurrentDocument == null)
			{
				return;
			}

			// Saving in the middle of a transaction would capture a half-applied edit. Instead the
			// save is deferred to the end of the root transaction, and the flag makes sure the
			// handler is subscribed only once.
			if (Workspace.Instance.CurrentDocument.IsTransactionInProgress)
			{
				if (!saveToRecoveryAtTransactionEnd)
				{
					saveToRecoveryAtTransactionEnd = true;
					Workspace.Instance.CurrentDocument.RootTransactionEnded += Document_RootTransactionEnded;
				}
				return;
			}

			Workspace.Instance.SaveDocumentToRecoveryIfModified();
			ResetTimer();
		}

		private bool saveToRecoveryAtTransactionEnd = false;

		private void Document_RootTransactionEnded(IEntityDocument document)
		{
			Workspace.Instance.SaveDocumentToRecoveryIfModified();
			// Unsubscribes through CurrentDocument. If the current document has changed since the
			// subscription, the handler stays attached to the old one.
			Workspace.Instance.CurrentDocument.RootTransactionEnded -= Document_RootTransactionEnded;
			saveToRecoveryAtTransactionEnd = false;
			ResetTimer();
		}

		private void ResetTimer()
		{
			// A disabled timer stays disabled, and restarting it is skipped.
			if (!timer.Enabled)
			{
				return;
			}
			timer.Stop();
			timer.Start();
		}
	}
}
