/*
 * A command-line tool that finds scene asset files (entity, include, template and brick
 * extensions) under the folder mapped from the "assembly:/" resource ID, reads each file's format
 * version and upgrades files below a minimum version. Arguments only set flags. The steps then run
 * in a fixed order: report lowest versions, detect files below minVersion, upgrade them in
 * parallel into ".upgraded" siblings, and commit by replacing each original with its ".upgraded"
 * file. Detect fills the in-memory list that upgrade drains. Between runs, the ".upgraded" files
 * and their write times are the only state kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.Connection;
using System.Globalization;
using System.Runtime.Serialization;

namespace RENNOTIX.Apps.UpgradeSceneVersions
{
	class Program
	{
		/// <summary>
		/// Printed with exit code 1 after an unknown argument, and with exit code 0 when no action
		/// flag is given.
		/// </summary>
		static void PrintUsage()
		{
			Console.WriteLine("Usage:");
			Console.WriteLine("UpgradeSceneVersions [minVersion:versionNumber] [detect] [upgrade] [createChangelist]");
			Console.WriteLine(" minVersion:versionNumber : ");
			Console.WriteLine("    Specifies the minimum version a scene file should have after the upgrade.");
			Console.WriteLine("    Only files with older versions will be upgraded");
			Console.WriteLine("    Default is : '{0}", FileFormatVersion.version);
			Console.WriteLine(" detect : ");
			Console.WriteLine("    Detects which files should be upgraded");
			Console.WriteLine(" findlowestversion : ");
			Console.WriteLine("    Finds the lowest version numbers used over alles files");
			Console.WriteLine(" upgrade : ");
			Console.WriteLine("    Upgrades files, and writes them with a '.upgraded' extension");
			Console.WriteLine("    This option will turn on 'detect'");
			Console.WriteLine(" createChangelist : ");
			Console.WriteLine("    Find all '.upgraded' files. Checks out and modifies the affected files");
		}

		/// <summary>
		/// Returns 1 for a malformed or out-of-range argument and 0 otherwise, including when only
		/// usage was printed.
		/// </summary>
		static int Main(string[] rawArgs)
		{
			G2Application app = new G2Application(rawArgs, "Code-Editor Bugs", false);

			Console.WriteLine("UpgradeSceneVersions");

			Console.WriteLine("Current file format version: {0}", FileFormatVersion.version);

			Console.WriteLine("****************************************");
			Console.WriteLine("While this tool is running DO NOT: ");
			Console.WriteLine("  * Run perforce operations");
			Console.WriteLine("  * Make any scene file modifications");
			Console.WriteLine("****************************************");

			bool upgrade = false;
			bool detect = false;
			bool findlowestversion = false;
			bool commitUpgrade = false;
			// By default every file older than the current format version qualifies for upgrade.
			uint minimumVersion = FileFormatVersion.version;

			foreach (string arg in app.Args)
			{
				if (arg.StartsWith("minVersion:"))
				{
					string verString = arg.Substring("minVersion:".Length);
					// NumberStyles.None accepts digits only, so "minVersion:12" yields 12, while
					// "minVersion:", "minVersion:-1" or "minVersion: 12" are rejected.
					if (!UInt32.TryParse(verString, NumberStyles.None, CultureInfo.InvariantCulture, out minimumVersion))
					{
						Console.Error.WriteLine("Invalid version number for minVersion option : {0}", verString);
						return 1;
					}
					else if (minimumVersion > FileFormatVersion.version)
					{
						Console.Error.WriteLine("minVersion is '{0}', but must be less than or equal to '{1}'", minimumVersion, FileFormatVersion.version);
						return 1;
					}
				}
				else if (arg == "detect")
					detect = true;
				else if (arg == "findlowestversion")
					findlowestversion = true;
				else if (arg == "upgrade")
				{
					upgrade = true;
					// Upgrading consumes the list that detection builds, so it cannot run on its
					// own.
					detect = true;
				}
				else if (arg == "createChangelist")
					commitUpgrade = true;
				else
				{
					Console.Error.WriteLine("Invalid command line argument : {0}", arg);
					PrintUsage();
					return 1;
				}
			}

			// Without an action flag nothing is scanned or changed.
			if (!detect && !upgrade && !commitUpgrade && !findlowestversion)
			{
				PrintUsage();
				return 0;
			}

			// The dispatcher is bound to the current thread and registered as the main dispatcher
			// before the source-control object is created.
			ManualDispatcher dispatcher = new ManualDispatcher(Thread.CurrentThread);
			RemoteCallManager.SetMainDispatcher(dispatcher);

			SourceControl sourceControl = new SourceControl();

			try
			{
				List<string> filesToUpgrade = new List<string>();
				// Each kind doubles as the file extension searched for.
				HashSet<string> assetKindsToCheck = new HashSet<string>
				{
					"entity",
					"include",
					"template",
					"brick"
				};

				// find version
				if (findlowestversion)
				{
					Console.WriteLine("Finding lowest version for all files");

					// Seeded with the current version, so a kind whose files are all unreadable,
					// or that has no files, reports the current version.
					int lowestVersionAllKinds = (int) FileFormatVersion.version;

					ResourceID globalResourceID = new ResourceID("assembly:/");
					string sourceFolderPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(globalResourceID);

					foreach (string myAssetKind in assetKindsToCheck)
					{
						int lowestVersionThisKind = (int) FileFormatVersion.version;
						string[] filesInFolder = Directory.GetFiles(sourceFolderPath, String.Format("*.{0}", myAssetKind), SearchOption.AllDirectories);
						foreach (string filepath in filesInFolder)
						{
							// Files returning -1 are reported and left out of the minimum.
							int fileVersion = GetVersion(filepath);
							if (fileVersion == -1)
								Console.WriteLine("Cannot detect version of file {0}", filepath);
							else
								lowestVersionThisKind = Math.Min(fileVersion, lowestVersionThisKind);
						}
						lowestVersionAllKinds = Math.Min(lowestVersionThisKind, lowestVersionAllKinds);
						Console.WriteLine("\tLowest file version of {0} files is {1}", myAssetKind, lowestVersionThisKind);
					}
					Console.WriteLine("Lowest file version for all files is {0}", lowestVersionAllKinds);
				}


					// Scanning runs on one thread; ShouldUpgrade parses every candidate not
					// skipped by an up-to-date ".upgraded" file.
					if (detect)
					{
						ResourceID globalResourceID = new ResourceID("assembly:/");
						string sourceFolderPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(globalResourceID);

						foreach (string myAssetKind in assetKindsToCheck)
						{
							Console.WriteLine("Detecting {0} files to upgrade", myAssetKind);
							string[] filesInFolder = Directory.GetFiles(sourceFolderPath, String.Format("*.{0}", myAssetKind), SearchOption.AllDirectories);
							foreach (string filepath in filesInFolder)
							{
								if (ShouldUpgrade(filepath, minimumVersion))
								{
									Console.WriteLine("Marked for upgrade: {0}", filepath);
									filesToUpgrade.Add(filepath);
								}
							}
						}

						Console.WriteLine("Sorting files");
						// Sorted in descending, case-insensitive order because workers take from
						// the end, so files are handed out in ascending order: ["b","A","c"]
						// becomes ["c","b","A"] and "A" goes first.
						filesToUpgrade.Sort((string a, string b) => string.Compare(b, a, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase));
					}

					if (upgrade)
					{
						Console.WriteLine("Upgrading");

						List<Thread> threads = new List<Thread>();

						// One worker per processor.
						for (int i = 0; i < Environment.ProcessorCount; ++i)
						{
							Thread worker = new Thread(delegate()
							{
								while (true)
								{
									string filePath;
									// The list is shared by every worker, so the emptiness check
									// and removal must happen together under the lock; breaking
									// out of the lock block releases it.
									lock (filesToUpgrade)
									{
										if (EnumerableUtil.IsEmpty(filesToUpgrade))
											break;
										int last = filesToUpgrade.Count - 1;
										filePath = filesToUpgrade[last];
										filesToUpgrade.RemoveAt(last);
									}

									Console.WriteLine("Upgrading: {0}", filePath);
									// The upgrade runs outside the lock so files are processed in
									// parallel.
									UpgradeSceneFile(filePath);
								}
							});
							worker.Start();
							threads.Add(worker);
						}
						// Waiting for every worker ensures all ".upgraded" files are written
						// before a commit step in the same run searches for them.
						foreach (Thread thread in threads)
							thread.Join();
					}

				if (commitUpgrade)
				{
					ResourceID globalResourceID = new ResourceID("assembly:/");
					string sourceFolderPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(globalResourceID);

					Console.WriteLine("Finding upgraded files");
					// commit scene data on top of the files we just checked out
					string[] upgradedFiles = Directory.GetFiles(sourceFolderPath, "*.upgraded", SearchOption.AllDirectories);
					// Each upgraded file is checked against its original and either committed,
					// discarded or left for a later run.
					foreach (string filePath in upgradedFiles)
						CommitFile(filePath);
				}
			}
			finally
			{
				// Dispose runs even when a step throws.
				if (sourceControl != null)
					sourceControl.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Returns the header's format version, or -1 when the file cannot be parsed as XML or
		/// entity data; the resource ID only serves the error message.
		/// </summary>
		static int GetVersion(string filePath)
		{
			ResourceID globalResourceID = new ResourceID("assembly:/");
			ResourceID resourceId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath, globalResourceID.ProtocolName);

			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				XmlDocument document;
				try
				{
					document = EntityDataXMLReader.ReadXmlDocument(stream);
				}
				catch (SerializationException e)
				{
					Console.WriteLine("Unable to read file {0} : {1}", resourceId, e.Message);
					return -1;
				}
				catch (XmlException e)
				{
					Console.WriteLine("Unable to read file {0} : {1}", resourceId, e.Message);
					return -1;
				}
				return (int)EntityDataXMLReader.GetFileFormatVersion(document);
			}
		}

		/// <summary>
		/// Skips files whose ".upgraded" copy is newer than the original, unreadable files and
		/// files already at or above the minimum. With minimum 20, a file at version 18 is marked
		/// and one at 20 is not.
		/// </summary>
		static bool ShouldUpgrade(string filePath, uint minimumVersion)
		{
			FileInfo newFileInfo = new FileInfo(filePath + ".upgraded");
			if (newFileInfo.Exists)
			{
				// if the old file has been updated after the new file, then we should re-upgrade
				FileInfo currFileInfo = new FileInfo(filePath);
				// With the original written at t=5 and the copy at t=9 the file is skipped; equal
				// times fall through to the version check and can cause a re-upgrade.
				if (currFileInfo.LastWriteTime < newFileInfo.LastWriteTime)
					return false;
			}

			int version = GetVersion(filePath);
			if (version == -1)
				return false;
			else if (version >= minimumVersion)
				return false;

			return true;
		}

		/// <summary>
		/// Reads the original, upgrades the parsed XML in memory and writes the result beside it; a
		/// read failure returns before anything is written.
		/// </summary>
		static void UpgradeSceneFile(string filePath)
		{
			ResourceID globalResourceID = new ResourceID("assembly:/");
			ResourceID resourceId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath, globalResourceID.ProtocolName);

			XmlDocument document;
			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				try
				{
					document = EntityDataXMLReader.ReadXmlDocument(stream);
				}
				catch (SerializationException e)
				{
					Console.WriteLine("Unable to read file {0} : {1}", resourceId, e.Message);
					return;
				}
				catch (XmlException e)
				{
					Console.WriteLine("Unable to read file {0} : {1}", resourceId, e.Message);
					return;
				}
			}

			// A document with no root element cannot be upgraded or given a header.
			if (document.DocumentElement == null)
			{
				Console.WriteLine("No document element in file: {0}", resourceId);
				return;
			}

			// Call this to convert the document from one format to another
			SceneVersionManager.Upgrade(document);

			// we need to re set the correct file format version, as it rightfully was unchanged during upgrade
			EntityDataXMLWriter.SetHeader(document.DocumentElement);

			// save to .upgraded file
			using (FileStream stream = new FileStream(filePath + ".upgraded", FileMode.Create, FileAccess.Write))
				document.Save(stream);
		}

		/// <summary>
		/// Replaces the original with its ".upgraded" copy, first making sure the copy still
		/// matches the original it was built from.
		/// </summary>
		static void CommitFile(string upgradedFilePath)
		{
			// Strips the suffix: "a/b.entity.upgraded" gives "a/b.entity".
			string filePath = upgradedFilePath.Substring(0, upgradedFilePath.Length - ".upgraded".Length);

			// delete old file if it has a .upgraded version
			FileInfo upgradedFileInfo = new FileInfo(upgradedFilePath);
			FileInfo origFileInfo = new FileInfo(filePath);
			// An orphaned copy is deleted so later runs do not find it again.
			if (!origFileInfo.Exists)
			{
				Console.WriteLine("Original file no longer exists, canceling upgrade: {0}", upgradedFilePath);
				upgradedFileInfo.Delete();
				return;
			}
			else if (upgradedFileInfo.LastWriteTime < origFileInfo.LastWriteTime)
			{
				// The original was edited after the upgrade, so the copy would discard those
				// edits.
				Console.WriteLine("Upgraded file is older that the original file, canceling upgrade: {0}", upgradedFilePath);
				upgradedFileInfo.Delete();
				return;
			}

			ResourceID globalResourceID = new ResourceID("assembly:/");
			ResourceID resourceId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath, globalResourceID.ProtocolName);

			if (ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, resourceId))
			{
				// Checkout forces the latest revision. The upgraded copy was made from the local
				// file, so it is dropped when checkout changes that file.
				byte[] contentBeforeCheckout = File.ReadAllBytes(filePath);
				// On a failed checkout the ".upgraded" file is kept, so a later run can retry the
				// commit.
				if (!ResourceSourceControl.CheckOut(SourceControl.Instance, resourceId, GetLatestAction.ForceGetLatestRevision))
				{
					Console.WriteLine("Unable to checkout original file, skipping upgrade: {0}", filePath);
					return;
				}
				// A byte-for-byte comparison catches any content the forced checkout brought in.
				if (!contentBeforeCheckout.SequenceEqual(File.ReadAllBytes(filePath)))
				{
					Console.WriteLine("Original file changed on checkout, canceling upgrade: {0}", upgradedFilePath);
					upgradedFileInfo.Delete();
					return;
				}
				// A failed lock leaves the file checked out, and the ".upgraded" copy stays for a
				// retry.
				if (!SourceControlUtil.Lock(SourceControl.Instance, new string[] { filePath }))
				{
					Console.WriteLine("Unable to lock original file, skipping upgrade: {0}", filePath);
					return;
				}
			}

			// FileInfo caches attributes from before the checkout, which may have cleared the
			// read-only flag, so they are reloaded here.
			origFileInfo.Refresh();
			// A read-only original here usually means the file is not under source control and was
			// never made writable; the copy is kept.
			if (origFileInfo.IsReadOnly)
			{
				Console.WriteLine("Original file is read-only, skipping upgrade: {0}", filePath);
				return;
			}
			else
			{
				// The original is deleted first because MoveTo fails when the destination exists.
				origFileInfo.Delete();
				upgradedFileInfo.MoveTo(filePath);
				Console.WriteLine("Comitted file: {0}", filePath);
			}
		}
	}
}
