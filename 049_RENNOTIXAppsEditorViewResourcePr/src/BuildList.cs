#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	/// <summary>
	/// Lists the builds and scenes found under a build robot folder, reloading in the background
	/// when its contents change. The lists are updated on the thread that created this object.
	/// </summary>
	public sealed class BuildList : DisposableUtil.ManagedStrictDisposable {
		#region Public members

		/// <summary>
		/// Initializes a new instance of the <see cref="BuildList"/> class.
		/// </summary>
		/// <param name="basePath">The path containing build robot file dumps.</param>
		public BuildList(String basePath) {
			// Store parameters.
			this.basePath = basePath;

			// Initialize async workers.
			this.initWorker.WorkerSupportsCancellation = true;
			// The init worker checks the folder and creates the watcher off the calling thread;
			// the load worker reads the builds.
			this.initWorker.DoWork += new DoWorkEventHandler(this.initWorker_DoWork);
			this.initWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.initWorker_RunWorkerCompleted);

			this.loadMasterWorker.WorkerSupportsCancellation = true;
			this.loadMasterWorker.DoWork += new DoWorkEventHandler(loadMasterWorker_DoWork);
			this.loadMasterWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.loadMasterWorker_RunWorkerCompleted);

			this.initWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Gets a sequence of builds.
		/// </summary>
		/// <value>The builds.</value>
		public IEnumerable<BuildInfo> Builds {
			// Sorted by label, newest first.
			get { return this.newList; }
		}

		/// <summary>
		/// Gets the scene names.
		/// </summary>
		/// <value>The scene names.</value>
		public IEnumerable<ResourceID> Scenes {
			get { return this.sceneList; }
		}

		/// <summary>
		/// Disposes the managed resources.
		/// </summary>
		protected override void DisposeManagedResources() {
			// Just in case.
			if (this.IsDisposed) {
				return;
			}
			// Attempt to detach.
			DisposableUtil.DisposeAndNull(ref this.basePathWatcher);
			this.initWorker.CancelAsync();
			DisposableUtil.DisposeAndNull(ref this.initWorker);
			this.loadMasterWorker.CancelAsync();
			DisposableUtil.DisposeAndNull(ref this.loadMasterWorker);
		}

		#endregion

		#region Private members

		/// <summary>
		/// The unchanged path.
		/// </summary>
		private readonly String basePath;

		/// <summary>
		/// Watches the base path for changes.
		/// </summary>
		private FileSystemWatcher basePathWatcher;

		// All builds.
		private readonly List<BuildInfo> masterList = new List<BuildInfo>();

		// Merged list of scenes.
		private readonly ObservableList<ResourceID> sceneList = new ObservableList<ResourceID>();

		// Merged list of recent builds per scene across all platforms.
		private readonly ObservableList<BuildInfo> newList = new ObservableList<BuildInfo>();

		/// <summary>
		/// Our worker.
		/// </summary>
		private BackgroundWorker loadMasterWorker = new BackgroundWorker();
		private BackgroundWorker initWorker = new BackgroundWorker();

		/// <summary>
		/// Posts watcher events and worker results back to the creating thread, so the lists and
		/// needsUpdate are only touched there.
		/// </summary>
		private readonly SafeAsyncOperation aop = SafeAsyncOperationManager.CreateOperation(null);

		/// <summary>
		/// Set whenever the base path has changed, causing a reload.
		/// </summary>
		private bool needsUpdate;

		/// <summary>
		/// Reacts to an update to the base path.
		/// </summary>
		private void basePathWatcher_Changed(Object sender, FileSystemEventArgs e) {
			// Watcher events arrive on a pool thread, so the reload is posted to the creating
			// thread.
			this.aop.Post(o => this.LoadMaster(), null);
		}

		/// <summary>
		/// Only one load runs at a time; a change during a load cancels it and starts a new one
		/// once it completes.
		/// </summary>
		private void LoadMaster() {
			// If our worker is busy, remember to update when they're finished and cancel them.
			if (this.loadMasterWorker.IsBusy) {
				this.needsUpdate = true;
				this.loadMasterWorker.CancelAsync();
				return;
			}

			// Otherwise, just run this operation.
			this.needsUpdate = false;
			this.loadMasterWorker.RunWorkerAsync(this.basePath);
		}

		/// <summary>
		/// Handles watching the base path for content changes.
		/// </summary>
		private void initWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
			// A null result means the folder was missing or unreachable; no watching or loading
			// happens then.
			this.aop.Post(_ => {
				FileSystemWatcher watcher = (FileSystemWatcher)e.Result;
				if (watcher == null) {
					return;
				}
				if (e.Cancelled || this.IsDisposed) {
					DisposableUtil.DisposeAndNull(ref watcher);
					return;
				}
				this.basePathWatcher = watcher;
				this.LoadMaster();
			}, null);
		}

		private void initWorker_DoWork(Object sender, DoWorkEventArgs args) {
			try {
				// Attempt to access the base path.
				if (!Directory.Exists(this.basePath)) {
					TraceSink.TraceWarning("RuntimeResourceService", "Unable to access build robot path \"{0}\":\n", this.basePath);
					return;
				}

				// Start watching path for changes.
				FileSystemWatcher watcher;
				try {
					watcher = new FileSystemWatcher(this.basePath);
				} catch (ArgumentException e) {
					throw new IOException("Unable to initialize file system watcher.", e);
				}
				watcher.IncludeSubdirectories = true;
				watcher.EnableRaisingEvents = true;
				// Only last-write changes are reported, across all subdirectories.
				watcher.NotifyFilter = NotifyFilters.LastWrite;
				watcher.Created += this.basePathWatcher_Changed;
				watcher.Deleted += this.basePathWatcher_Changed;
				watcher.Changed += this.basePathWatcher_Changed;

				args.Result = watcher;
			} catch (IOException e) {
				TraceSink.TraceWarning("RuntimeResourceService", "Unable to access build robot path \"{0}\":\n{1}", this.basePath, e);
			}
		}

		/// <summary>
		/// Handles changes to the master list.
		/// </summary>
		private void loadMasterWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
			this.aop.Post(_ => {
				if (!e.Cancelled && e.Error == null) {
					this.masterList.Clear();
					// A cancelled load leaves the previous list in place; a load stopped by an
					// IOException still delivers the builds read so far.
					this.masterList.AddRange((List<BuildInfo>)e.Result);
					this.UpdateFromMaster();
				}
				// Restarts the load when a change came in while the previous load was running.
				if (this.needsUpdate) {
					this.LoadMaster();
				}
			}, null);
		}

		private void UpdateFromMaster() {
			this.UpdateBuildsFromMaster();
			this.UpdateScenesFromMaster();
		}

		private void UpdateBuildsFromMaster() {
			// Sorted on a copy so the new list is replaced in one step rather than item by item.
			List<BuildInfo> newMaterList = new List<BuildInfo>(this.masterList);
			newMaterList.Sort(SortDescending);
			this.newList.Replace(newMaterList);
		}

		private void UpdateScenesFromMaster() {
			List<ResourceID> scenes = new List<ResourceID>();
			foreach (BuildInfo b in this.masterList) {
				// Several builds of one scene yield a single scene entry.
				ResourceID sceneID = SceneName.GetResourceIDFromSceneName(b.SceneName);
				if (!scenes.Contains(sceneID)) {
					scenes.Add(sceneID);
				}
			}
			scenes.Sort();
			// The scene list is replaced only when its content differs, so listeners are not
			// notified otherwise.
			if (!this.sceneList.SequenceEqual(scenes)) {
				this.sceneList.Replace(scenes);
			}
		}

		private static Int32 SortDescending(BuildInfo a, BuildInfo b) {
			// Labels are compared as strings, so build folders whose names sort by date or number
			// list newest first.
			return -a.Label.CompareTo(b.Label);
		}

		/// <summary>
		/// Worker thread method for populating cache of snapshot data.
		/// </summary>
		private static void loadMasterWorker_DoWork(Object sender, DoWorkEventArgs e) {
			String basePath = (String)e.Argument;

			TraceSink.TraceInfo("RuntimeResourceService", "Reading list of nightly builds from {0}...", basePath);
			List<BuildInfo> result = new List<BuildInfo>();
			Set<SnapshotMatch> matches = new Set<SnapshotMatch>();
			try {
				// Get recent builds.
				String[] buildsOnDisk = Directory.GetDirectories(basePath);
				// Folders are read in name order, so a snapshot found in several folders is kept
				// only in the first.
				Array.Sort(buildsOnDisk);

				// Iterate through builds.
				foreach (String recentBuild in buildsOnDisk) {
					// Manages a collection of nightly builds, one for each scene.
					Dictionary<String, BuildInfo> builds = new Dictionary<String, BuildInfo>();

					// Extract label and snapshot manager for recent build.
					String label = Path.GetFileName(recentBuild);
					GraphSnapshotManager mgr = new GraphSnapshotManager(recentBuild);

					// Add each snapshot to a nightly build list.
					foreach (SnapshotMatch match in mgr.GetSnapshots()) {
						if (!matches.Contains(match)) {
							BuildInfo b;
							if (!builds.TryGetValue(match.SceneName, out b)) {
								b = new BuildInfo(label, match.SceneName);
								result.Add(b);
								builds[match.SceneName] = b;
							}
							b.AddMatch(match);
							matches.Add(match);
						}
						// Cancellation is checked after each snapshot, so a cancelled load returns
						// no result.
						if (((BackgroundWorker)sender).CancellationPending) {
							TraceSink.TraceInfo("RuntimeResourceService", "Reading list of nightly builds from {0} cancelled!", basePath);
							e.Cancel = true;
							return;
						}
					}
				}
				TraceSink.TraceInfo("RuntimeResourceService", "Reading list of nightly builds from {0} completed, {1} builds found.", basePath, result.Count);
				e.Result = result;
			} catch (IOException exception) {
				TraceSink.TraceError("RuntimeResourceService", "Failed reading list of nightly builds from {0} ({1} builds found before failing): {2}", basePath, result.Count, exception);
				e.Result = result;
			}
		}

		#endregion
	}
}
