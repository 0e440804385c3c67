/*
 * Regenerates FaceFX lipsync animation sets from .wav files tracked in Perforce and checks the
 * results back in. Main connects, reads options, syncs the FaceFX actors, then for each folder
 * argument rebuilds the shared static Index of keys (sound paths without extension), decides per
 * key whether its animset must be added, regenerated or deleted, and syncs what that needs.
 * UpdateAnimationSets then deletes stale animsets and runs FaceFX Studio in parallel batches to
 * write new ones, opening them in changelists. UpdateFaceFxActors must run before indexing because
 * ActorRevision feeds the regeneration test, and audio indexing must precede animset indexing,
 * which reads and fills Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Perforce.P4;
using System.Diagnostics;

namespace BatchGenerateLipsync
{
	class Program
	{
		/// <summary>
		/// Per-key record: where the animset lives in the depot and locally, the live (non-deleted)
		/// audio revisions that feed it, and the action chosen for it.
		/// </summary>
		private class AnimSetUpdateInfo
		{
			public string AnimsetDepotPath = string.Empty;
			public string AnimsetFilePath = string.Empty;
			public List<FileMetaData> AudioFileStats = new List<FileMetaData>();
			public UpdateActions UpdateAction = UpdateActions.None;
		}

		/// <summary>
		/// None means no decision yet; the indexing pass only examines entries still at None and
		/// sets Add, Update or Delete on them.
		/// </summary>
		private enum UpdateActions
		{
			None = 0,
			Add = 1,
			Update = 2,
			Delete = 3,
			Ignore = 4,
			FixCasing = 5,
		}

		#region Properties
		static bool ForceAnimsetCreation { get; set; }
		static bool AutoSubmit { get; set; }
		static bool Quiet { get; set; }
		/// <summary>
		/// Keyed case-insensitively by the path under the sound input root with ".wav" removed, so
		/// sound paths that differ only in case share one entry; replaced for each processed
		/// folder.
		/// </summary>
		static Dictionary<string, AnimSetUpdateInfo> Index { get; set; }
		static int MaxThreads { get; set; }
		/// <summary>
		/// Changelist floor: any existing animset whose newest change is below this value is
		/// regenerated.
		/// </summary>
		static int LowestRevisionRequired { get; set; }
		/// <summary>
		/// Highest head changelist of the two FaceFX actors, set by UpdateFaceFxActors; animsets
		/// older than it are regenerated.
		/// </summary>
		static int ActorRevision { get; set; }
		/// <summary>
		/// With MaxThreads and TasksPerChangeList this caps batch size: at most JobsPerTask keys
		/// per FaceFX process, and with defaults 7 * 20 * 25 = 3500 keys per changelist under
		/// -autosubmit.
		/// </summary>
		static int JobsPerTask { get; set; }
		static int TasksPerChangeList { get; set; }
		static string P4Root { get; set; }

		/// <summary>
		/// Falls back to a default FaceFX 2015 install folder when the setting is absent.
		/// </summary>
		static string FaceFxInstallPath { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "FaceFxInstallPath") ?? @"C:\Program Files (x86)\FaceFX\FaceFX 2015\"; } }
		static string FaceFxStudioExe { get { return @"facefx-studio"; } }
		static string AssemblyPath { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "AssemblyDataFolder"); } }
		/// <summary>
		/// A trailing "/" is appended so a folder can be concatenated directly; any doubled slash
		/// is collapsed where the search path is built.
		/// </summary>
		static string SoundInputPath { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "LipsyncSoundInput") + "/"; } }
		static string AnimationOutputPath { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "LipsyncAnimationOutput") + "/"; } }
		static string ActorFileName { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "LipsyncActor"); } }
		static string AnalysisActorFilename { get { return RENNOTIX.Tools.G2Utility.ProjectPath.GetSettingsString("G2", "LipsyncAnalysisActor"); } }
		#endregion

		/// <summary>
		/// Returns 0 only when every folder batch succeeded; several failures instead end the
		/// process with exit code 1 via Environment.Exit.
		/// </summary>
		static int Main(string[] args)
		{
            // defaults
            Utilities.Verbose = false;
            Utilities.TestMode = false;
			ForceAnimsetCreation = false;
			AutoSubmit = false;
			MaxThreads = 7;
			JobsPerTask = 20;
			TasksPerChangeList = 25;
			LowestRevisionRequired = 327302; // speech graph dependency

			// connect to p4
            if (!P4.Connect())
			{
				Console.WriteLine("failed to connect to p4");
				Environment.Exit(1);
			}

			Console.WriteLine("BatchGenerateLipsync");

			// check for extant project path
			var settingsFileStat = P4.GetClientFile(RENNOTIX.Tools.G2Utility.ProjectPath.MainSettingsFilePath);
			// Needs a project path that exists on disk and a settings file that Perforce knows,
			// since P4Root is derived from the settings file's depot path.
			if (string.IsNullOrWhiteSpace(RENNOTIX.Tools.G2Utility.ProjectPath.Path) || !Directory.Exists(RENNOTIX.Tools.G2Utility.ProjectPath.Path) || settingsFileStat == null)
			{
				Console.WriteLine("  Failed to resolve the project path. Exiting");
				return 1;
			}
			// Strips the settings file name from its depot path, leaving the depot folder; e.g.
			// "//depot/proj/settings.ini" gives "//depot/proj/".
			P4Root = settingsFileStat.DepotPath.Path.Replace(Path.GetFileName(RENNOTIX.Tools.G2Utility.ProjectPath.MainSettingsFilePath), string.Empty);

            // arg processing
            int argIndex = 0;
			// Options must come first: the loop stops at the first argument without a leading
			// dash, and argIndex then marks where the folder list begins.
			for (argIndex = 0; argIndex < args.Length; argIndex++)
			{
				if (!args[argIndex].StartsWith("-"))
                {
                    break;
				}

                // Matching is on the lowercased argument, so option switches are case-insensitive.
                switch (args[argIndex].ToLower())
				{
					case "-force":
						ForceAnimsetCreation = true;
						break;
					case "-autosubmit":
						AutoSubmit = true;
						break;
                    case "-quiet":
                    case "-q":
                        Quiet = true;
                        break;
                    case "-?":
					case "-help":
					case "-h":
						Console.WriteLine("BatchGenerateLipsync.exe [-Force|-NoSubmit|-h|-q] [folder]");
						return 0;
					default:
						if (args[argIndex].StartsWith("-revision:"))
						{
							int lowestRev = -1;
							// Skips the 10-character "-revision:" prefix; a value that doesn't
							// parse leaves the default floor unchanged.
							if (int.TryParse(args[argIndex].Substring(10), out lowestRev))
								LowestRevisionRequired = lowestRev;
							break;
						}
                        Console.WriteLine("  Unknown argument: " + args[argIndex]);
                        break;
                }
			}
            Utilities.Verbose = !Quiet;


			// update facefx
			UpdateFaceFxActors();


            // parse the args as a list of files/folders to process
            bool updateFailed = false;
            // With no folder arguments a single empty string is used, which searches the whole
            // sound input tree.
            IEnumerable<string> paths = (args.Length > argIndex) ? args.Skip(argIndex) : new[] { "" };
			foreach (var directoryPart in paths)
			{
				// filter input
				Index = new Dictionary<string, AnimSetUpdateInfo>(StringComparer.InvariantCultureIgnoreCase);
				// Normalizes to forward slashes with no trailing slash, e.g. "dlg\hero\" becomes
				// "dlg/hero", so it can be joined with "/" and the depot roots.
				string audioBaseFolder = directoryPart.Replace("\\", "/").Replace("//", "/").TrimEnd('/');
				string animsetBaseFolder = audioBaseFolder;
				Console.WriteLine("  Processing " + audioBaseFolder);



				// index files
				IndexP4AudioFiles(audioBaseFolder);
				IndexP4AnimsetsAndSetUpdateActions(animsetBaseFolder);




				// update animation sets
				int updateErrorCode = UpdateAnimationSets(audioBaseFolder);
				if (updateErrorCode != 0)
				{
                    updateFailed = true;
					Console.WriteLine("Warning: Batch exited with error code " + updateErrorCode + ". Proceeding with next batch.");
				}
			}

            // return the exit code, if we've just completed normally, we return 0
            Console.WriteLine("Done.");
            if (!Quiet)
            {
                Console.WriteLine("\nPress any key...");
                Console.ReadKey();
            }
            return updateFailed ? 1 : 0;
        }

		/// <summary>
		/// Syncs the analysis and main actors, installs the analysis actor into FaceFX's "Analysis
		/// Actors" folder, and records their newest changelist; any failure ends the process.
		/// </summary>
		private static void UpdateFaceFxActors()
		{
			string analysisActorp4Path = P4Root + AnalysisActorFilename;
			string actorp4Path = P4Root + ActorFileName;
			var actorsToSync = new List<string> { analysisActorp4Path, actorp4Path };
			var fstats = P4.GetDepotFiles(actorsToSync); // we need this to get the P4 path

			if (!P4.Sync(fstats))
			{
				Console.WriteLine("Failed to update FaceFx actors");
				Environment.Exit(1);
			}

			try
			{
				// copy the analysis actor over to the FaceFx Analysis Actors directory
				string localPath = Path.Combine(RENNOTIX.Tools.G2Utility.ProjectPath.Path, AnalysisActorFilename.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
				string destPath = Path.Combine(FaceFxInstallPath, "Analysis Actors", Path.GetFileName(localPath));
				File.Copy(localPath, destPath, true);
				var destFi = new FileInfo(destPath);
				// The copy keeps the source attributes, and synced Perforce files are normally
				// read-only, so the flag is cleared so a later copy or FaceFX can overwrite it.
				destFi.IsReadOnly = false;
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to copy analysis actor.\n{0}", e.Message);
				Environment.Exit(1);
			}

			// Max throws if the depot query returned no files; here both actors were just synced,
			// so at least one stat is expected.
			ActorRevision = fstats.Max(fileMetaData => fileMetaData.HeadChange);
			Utilities.WriteLine("  Actor changelist #" + ActorRevision);
		}
		/// <summary>
		/// Builds Index entries from the depot's .wav files under the folder, one per key, mapping
		/// each to its animset path under the animation output root.
		/// </summary>
		private static void IndexP4AudioFiles(string audioBaseFolder)
		{
			// run fstat
			string searchp4Path = P4Root + (SoundInputPath + audioBaseFolder + @"/....wav").Replace("//", "/");
			Console.WriteLine("  Indexing: " + searchp4Path);

			Console.WriteLine("    running p4 command...");
			IEnumerable<FileMetaData> fstats = P4.GetDepotFiles(searchp4Path);
			if (fstats == null)
			{
				Console.WriteLine("Failed to run fstat, check error");
				Environment.Exit(1);
			}

			// create source path we need to determine the p4 directory on the client
			var adjustedProjectPath = (RENNOTIX.Tools.G2Utility.ProjectPath.Path.EndsWith(Path.DirectorySeparatorChar.ToString())
				? RENNOTIX.Tools.G2Utility.ProjectPath.Path
				: RENNOTIX.Tools.G2Utility.ProjectPath.Path + Path.DirectorySeparatorChar);

			// process results
			Console.WriteLine("    building index...");
			foreach (var stat in fstats)
			{
				if (!string.IsNullOrEmpty(stat.DepotPath.ToString()))
				{
					// add to (or insert) an animset update entry
					var key = RENNOTIX.Tools.G2Utility.StringUtil.Replace(stat.DepotPath.ToString(), P4Root + SoundInputPath, "", StringComparison.InvariantCultureIgnoreCase);
					if (key.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase))
						key = key.Substring(0, key.Length - 4);

					// Deleted audio still gets an entry with no stats so that its animset can
					// later be marked for delete.
					bool markedForDelete = stat.HeadAction == FileAction.Delete ||
										   stat.HeadAction == FileAction.MoveDelete;

					// A second stat for the same key (a case-only duplicate) only adds its live
					// revision to the existing entry.
					if (Index.ContainsKey(key)) // existing update entry
					{
						if (!markedForDelete)
							Index[key].AudioFileStats.Add(stat);
						continue;
					}

					// else, need to create a new update entry, it's gonna be named after the directory the wav was actually in
					var actualAudioFolder = stat.DepotPath.ToString().Substring(0, stat.DepotPath.ToString().LastIndexOf('/'));
					Utilities.WriteLine(@"      " + actualAudioFolder);

					// The animset mirrors the sound tree: P4Root + output root + key + ".animset".
					var animsetDepotPath = string.Format(@"{0}{1}{2}.animset", P4Root, AnimationOutputPath, key);
					var updateInfo = new AnimSetUpdateInfo
					{
						AnimsetDepotPath = animsetDepotPath,
						AnimsetFilePath = RENNOTIX.Tools.G2Utility.StringUtil.Replace(animsetDepotPath, P4Root, adjustedProjectPath, StringComparison.InvariantCultureIgnoreCase).Replace('/', Path.DirectorySeparatorChar),
					};
					if (!markedForDelete)
						updateInfo.AudioFileStats.Add(stat);
					Index[key] = updateInfo;
				}
			}
			Console.WriteLine("    Done.");
		}
		/// <summary>
		/// Sets each Index entry's action by comparing it with the existing animsets, gathers every
		/// file that must be synced first, and syncs them in one call; a sync failure ends the
		/// process.
		/// </summary>
		private static void IndexP4AnimsetsAndSetUpdateActions(string animsetBaseFolder)
		{
			// run p4 fstat
			string searchp4Path = P4Root + (AnimationOutputPath + animsetBaseFolder + @"/....animset").Replace("//", "/");
			Console.WriteLine("  Indexing: " + searchp4Path);
			Console.WriteLine("    running p4 command...");
			// Keys are built the same way as audio keys, relative to the output root without
			// extension, so the two can be matched.
			var fstats = P4.GetDepotFiles(searchp4Path);
			// Animset depot paths that differ only in case collapse into one entry.
			var animsetPerforceLookup = fstats.GroupBy(fstat => KeyFromFStat(fstat), StringComparer.InvariantCultureIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.InvariantCultureIgnoreCase);

			// filter on extant animsets - include missing files but exclude extant and Ignore'd files
			int dirtyCount = 0;
			Console.WriteLine("  Gathering animsets for update...");
			List<string> filesForSync = new List<string>();
			foreach (var p in Index.Where(p => p.Value.UpdateAction == UpdateActions.None))
			{
				// we didn't find the animset
				if (!animsetPerforceLookup.ContainsKey(p.Key))
				{
					if (p.Value.AudioFileStats.Count > 0)
					{
						var unsynced = p.Value.AudioFileStats.Where(s => !P4.HasLatestRevision(s));
						foreach (var stat in unsynced.Select(s => s.DepotPath.ToString()))
							filesForSync.Add(stat);
						p.Value.UpdateAction = UpdateActions.Add;
						dirtyCount++;
					}
					continue;
				}

				// the animset exists...
				// compute extant timestamps
				int maxAudioChange = -1;
				if (p.Value.AudioFileStats.Count > 0)
					maxAudioChange = p.Value.AudioFileStats.Max(s => s.HeadChange);
				Utilities.WriteLine("  Audio changelist #" + maxAudioChange);

				// select out devfiles
				var audioFileStats = p.Value.AudioFileStats.Where(s => s.HeadAction != FileAction.Delete &&
																	   s.HeadAction != FileAction.MoveDelete).ToArray();
				var logString = string.Join("\n", audioFileStats.Select(fileMetaData => "    " + fileMetaData.DepotPath));
				Utilities.WriteLine("  Audio files:\n" + logString);

				var animsetfstat = animsetPerforceLookup[p.Key];
				// Newest changelist touching the animset, the larger of its head change and its
				// change fields.
				int maxChange = Math.Max(animsetfstat.HeadChange, animsetfstat.Change);
				// True when the animset's head revision is a delete or move-delete.
				var extantMarkedForDelete = (animsetfstat.HeadAction == FileAction.Delete ||
											 animsetfstat.HeadAction == FileAction.MoveDelete) &&
										  (animsetfstat.HeadAction != FileAction.Add ||
										   !File.Exists(animsetfstat.ClientPath.ToString()));
				Utilities.WriteLine("  Animset changelist #" + maxChange);

				// The animset exists but no live audio remains: it is marked Delete unless already
				// deleted at head, after queuing it for sync if stale.
				if (audioFileStats.Length == 0)
				{
					if (maxChange > -1)
					{
						if (!P4.HasLatestRevision(animsetfstat))
							filesForSync.Add(p.Value.AnimsetDepotPath);
						if (!extantMarkedForDelete)
						{
							p.Value.UpdateAction = UpdateActions.Delete;
							Utilities.WriteLine("  Animset marked for delete: " + p.Value.AnimsetDepotPath);
						}
					}
					continue;
				}

				// Regenerates when forced, when the animset is deleted at head, or when the audio,
				// the actors or the revision floor is newer than it; e.g. audio at 400100 against
				// an animset at 400000 gives yes.
				bool updateAnimset = ForceAnimsetCreation ||
									 extantMarkedForDelete ||
									 maxAudioChange > maxChange ||
									 ActorRevision > maxChange ||
									 LowestRevisionRequired > maxChange;
				Utilities.WriteLine("  animset requires update: " + (ForceAnimsetCreation ? "forced" : (updateAnimset ? "yes" : "no")));
				if (!updateAnimset)
					continue;

				// we're set to update this animset, sync the required revision of the audio
				var alreadySynced = p.Value.AudioFileStats.Where(s => !P4.HasLatestRevision(s));
				foreach (var stat in alreadySynced.Select(s => s.DepotPath.ToString()))
					filesForSync.Add(stat);

				// sync the current revision of the animset
				if (!P4.HasLatestRevision(animsetfstat))
					filesForSync.Add(p.Value.AnimsetDepotPath);

				// A deleted animset is re-created as an Add rather than opened for edit.
				p.Value.UpdateAction = extantMarkedForDelete ? UpdateActions.Add : UpdateActions.Update;
				dirtyCount++;
			}
			Console.WriteLine("  Update report:\n    {0} files index\n    {1} files requires sync\n    {2} animsets requires updating\n    {3} animsets marked for delete\n", Index.Count, filesForSync.Count, dirtyCount, Index.Where(p => p.Value.UpdateAction == UpdateActions.Delete).Count());

			if (filesForSync.Count > 0)
			{
				Console.WriteLine("  Syncing files...");
				if (!P4.Sync(filesForSync))
				{
					Console.Error.WriteLine("Failed to sync one or more files");
					Environment.Exit(1);
				}
			}
		}
		/// <summary>
		/// Deletes Delete entries only under -autosubmit, in a submitted changelist of their own,
		/// then generates Update and Add entries; returns 1 when a changelist cannot be created or
		/// a partition fails.
		/// </summary>
		private static int UpdateAnimationSets(string audioBaseFolder)
		{
			// handle animsets to be deleted
			var deleteList = Index.Where(p => p.Value.UpdateAction == UpdateActions.Delete).Select(p => p.Value.AnimsetDepotPath);
			if (deleteList.Count() > 0 && AutoSubmit)
			{
				Console.WriteLine("  Creating changeslist...");
				var changeList = P4.CreateChangeList("Deleting old animsets");
				if (changeList == -1)
				{
					Console.WriteLine("  Failed to create a changelist in P4. Exiting.");
					return 1;
				}

                Console.WriteLine("  Marking animsets for delete...");
                if (!P4.ChangelistFileOperation(deleteList.ToList(), FileAction.Delete, changeList))
                {
					Console.WriteLine("Failed to delete one or more files");
					Environment.Exit(1);
				}

				Console.WriteLine(" Submitting changelist #{0} ...", changeList);
				if (!P4.Submit(changeList, true))
				{
					Console.WriteLine("Failed to submit one or more files, please see the log for specifics");
					Environment.Exit(1);
				}
            }

            // handle animation sets to be updated or added
            Console.WriteLine("\n  Processing animsets:");
            var updateVar = Index.Where(p => p.Value.UpdateAction == UpdateActions.Update || p.Value.UpdateAction == UpdateActions.Add);
			if (AutoSubmit)
			{
				// Under -autosubmit the work is split into changelists of this many keys; e.g.
				// 8000 keys give partitions of 3500, 3500 and 1000.
				int jobsPerChangelist = MaxThreads * JobsPerTask * TasksPerChangeList;
				while (updateVar.Count() > 0)
				{
					if (UpdateAnimationSetPartition(audioBaseFolder, updateVar.Take(jobsPerChangelist)) != 0)
						return 1;
					// The query is lazy and re-evaluated, and actions don't change during a
					// partition, so Skip steps past the keys already processed.
					updateVar = updateVar.Skip(jobsPerChangelist);
				}
			}
			else
			{
				// Without -autosubmit every key goes into a single changelist that is left
				// pending.
				return UpdateAnimationSetPartition(audioBaseFolder, updateVar);
			}
			return 0;
		}
		/// <summary>
		/// Order matters: existing animsets are opened for edit before FaceFX writes them, and new
		/// ones are marked for add only after generation, once they exist on disk.
		/// </summary>
		private static int UpdateAnimationSetPartition(string audioBaseFolder, IEnumerable<KeyValuePair<string, AnimSetUpdateInfo>> indexPartition)
		{
			// Both lists are taken before FaceFX runs, so edit covers only Update files already
			// present locally and add covers only Add files not yet written.
			var checkoutList = indexPartition.Where(p => p.Value.UpdateAction == UpdateActions.Update).Where(p => File.Exists(p.Value.AnimsetFilePath)).Select(p => p.Value.AnimsetDepotPath).ToList();
			var addList = indexPartition.Where(p => p.Value.UpdateAction == UpdateActions.Add).Where(p => !File.Exists(p.Value.AnimsetFilePath)).Select(p => p.Value.AnimsetDepotPath).ToList();
			if (checkoutList.Count() > 0 || addList.Count() > 0)
			{
				Console.WriteLine("  Creating changeslist...");
				var changeList = P4.CreateChangeList("Autogenerated animsets");
				if (changeList == -1)
				{
					Console.WriteLine("  Failed to create a changelist in P4. Exiting.");
					return 1;
				}

				if (checkoutList.Count() > 0)
				{
					Console.WriteLine("  Marking animsets for edit...");
					if (!P4.ChangelistFileOperation(checkoutList, FileAction.Edit, changeList))
					{
						Console.WriteLine("Failed to check out one or more files");
						Environment.Exit(1);
					}
				}

				// Runs the FaceFX batches for every Add and Update key of this partition and
				// returns only when all processes have finished.
				RunFaceFXTasks(GetUpdateList(indexPartition));

				if (addList.Count() > 0)
				{
					Console.WriteLine("  Marking animsets for add...");
					if (!P4.ChangelistFileOperation(addList, FileAction.Add, changeList))
					{
						Console.WriteLine("Failed to add one or more files");
						Environment.Exit(1);
					}
				}
                
				if (AutoSubmit)
				{
					// make sure we marked everything we generated for add or submit
					if (addList.Count + checkoutList.Count != P4.ReopenFiles(P4Root + (AnimationOutputPath + audioBaseFolder + @"/....animset").Replace("//", "/"), changeList))
					{
						Console.WriteLine("Failed to reopen all files");
						Environment.Exit(1);
					}

					Console.WriteLine(" Submitting changelist #{0} ...", changeList);
					if (!P4.Submit(changeList, true))
					{
						Console.WriteLine("Failed to submit {0}.", changeList);
						Environment.Exit(1);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Groups the partition's keys into ';'-joined batches, one per FaceFX process.
		/// </summary>
		private static IEnumerable<string> GetUpdateList(IEnumerable<KeyValuePair<string, AnimSetUpdateInfo>> indexPartition)
		{
			var updateVar = indexPartition.Where(p => p.Value.UpdateAction == UpdateActions.Update || p.Value.UpdateAction == UpdateActions.Add).Select(p => p.Key);

			// Spreads keys across MaxThreads, at least 1 and at most JobsPerTask per batch; e.g.
			// 100 keys give 100 / 7 = 14 per batch, eight batches, while 3 keys give one key per
			// batch.
			int keysPerTask = Math.Min(Math.Max(updateVar.Count() / MaxThreads, 1), JobsPerTask);
			int index = 0;
			// The counter in the key selector numbers items in order, so consecutive runs of
			// keysPerTask keys share a group that is then joined with ';'.
			updateVar = updateVar.GroupBy(s => index++ / keysPerTask, (i, e) => e.Aggregate((s1, s2) => s1 + ';' + s2));
			return updateVar;
		}
		/// <summary>
		/// Runs one FaceFX Studio process per batch string, never more than MaxThreads at once, and
		/// returns when all have completed.
		/// </summary>
		private static void RunFaceFXTasks(IEnumerable<string> updateList)
		{
			// Each task receives its batch string as state, creates the output folder of every
			// key, then runs the lipsyncgen.py script with paths passed as environment variables.
			Action<object> action = (object obj) =>
			{
				var key = (string)obj;
				var localOutputDirectory = Path.Combine(RENNOTIX.Tools.G2Utility.ProjectPath.Path, AnimationOutputPath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
				try
				{
					foreach (var f in key.Split(';'))
					{
						Console.WriteLine("    " + f);
						// Output subfolders must exist before FaceFX writes the animsets; a
						// failure here ends the whole process.
						Directory.CreateDirectory(Path.Combine(localOutputDirectory, Path.GetDirectoryName(f)));
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("An exception occured.\n{0}", e.Message);
					Environment.Exit(1);
				}
				
				var process = new Process();
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.FileName = Path.Combine(FaceFxInstallPath, FaceFxStudioExe);
				process.StartInfo.Arguments = " -nosplash -exec lipsyncgen.py -noautoexec";
				// The generation script reads its batch of keys as a ';'-separated list of
				// relative paths, with this platform's separators, from this variable.
				process.StartInfo.EnvironmentVariables.Add("LIPSYNCGEN_FILES", key.Replace('/', Path.DirectorySeparatorChar));
				process.StartInfo.EnvironmentVariables.Add("ASSEMBLY_PATH", Path.Combine(RENNOTIX.Tools.G2Utility.ProjectPath.Path, AssemblyPath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
				process.StartInfo.EnvironmentVariables.Add("SOUND_LOCALIZATION", Path.Combine(RENNOTIX.Tools.G2Utility.ProjectPath.Path, SoundInputPath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
				process.StartInfo.EnvironmentVariables.Add("ANIMSET_LOCALIZATION", localOutputDirectory);
				process.StartInfo.EnvironmentVariables.Add("ACTOR_FILENAME", Path.Combine(RENNOTIX.Tools.G2Utility.ProjectPath.Path, ActorFileName.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
				process.StartInfo.EnvironmentVariables.Add("ANALYSIS_ACTOR", Path.GetFileNameWithoutExtension(AnalysisActorFilename));
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
				try
				{
					process.Start();
				}
				catch (Exception e)
				{
					Console.WriteLine("An exception occured.\n{0}", e.Message);
					if (!File.Exists(process.StartInfo.FileName))
					{
						Console.Error.WriteLine("{0} does not exist! Ensure you've installed FaceFX studio", process.StartInfo.FileName);
						Environment.Exit(1);
					}
				}

				// execute command and redirect console output so we wait for it to run to completion
				var errorsTask = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				string errors = errorsTask.Result;
				process.WaitForExit();

				if (!string.IsNullOrEmpty(errors))
				{
					Console.WriteLine("  Python errors for key:" + errors);
				}
			};

			// convert list into tasks
			var tasks = updateList.Select(key => new Task(action, key)).ToList();

			// process batchs in parallel on separate threads
			var tasksInQueue = new List<Task>();
			// Starts queued tasks until MaxThreads are running, then drops the completed ones and
			// polls again every 50 ms until both lists are empty.
			while (tasks.Count > 0 || tasksInQueue.Count > 0)
			{
				while (tasks.Count > 0 && tasksInQueue.Count < MaxThreads)
				{
					var task = tasks.First();
					tasksInQueue.Add(task);
					tasks.Remove(task);
					task.Start();
				}
				
				// update our queued task list
				tasksInQueue = tasksInQueue.Where(t => !t.IsCompleted).ToList();
				System.Threading.Thread.Sleep(50);
			}
		}
		
		/// <summary>
		/// Turns an animset depot path into an Index key by dropping the extension and the depot
		/// output root, e.g. ".../Anim/dlg/hero/line01.animset" to "dlg/hero/line01".
		/// </summary>
		private static string KeyFromFStat(FileMetaData fstat)
		{
			// convert file to key
			var p = fstat.DepotPath.ToString();
			// Unlike the audio key, this removal of the output root is case-sensitive.
			var key = p.Substring(0, p.LastIndexOf('.')).Replace(P4Root + AnimationOutputPath, "");
			return key;
		}		
	}
}
