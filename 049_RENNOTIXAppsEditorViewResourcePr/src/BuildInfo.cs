#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	/// <summary>
	/// A set of associated engine resource graph snapshots.
	/// </summary>
	public sealed class BuildInfo : ISnapshotSelection {
		/// <summary>
		/// Builds are keyed by label and scene name: BuildList makes one per scene inside each
		/// build folder, with the folder name as label.
		/// </summary>
		private readonly String sceneName;
		private readonly String label;

		/// <summary>
		/// A set of snapshots one per target platform.
		/// </summary>
		private readonly Dictionary<TargetPlatformID, SnapshotMatch> matches = new Dictionary<TargetPlatformID, SnapshotMatch>();

		/// <summary>
		/// Initializes a new instance of the <see cref="BuildInfo"/> class.
		/// </summary>
		/// <param name="label">The variable-part of the name of the build.</param>
		/// <param name="sceneName">The constant-part of the name of the build.</param>
		public BuildInfo(String label, String sceneName) {
			this.label = label;
			this.sceneName = sceneName;
		}

		/// <summary>
		/// A sequence of paths to all files associated with this build.
		/// </summary>
		public IEnumerable<String> Paths {
			get {
				// Only the last match added per platform contributes a path.
				return this.matches.Values.Select(match => match.Path);
			}
		}

		/// <summary>
		/// Gets the scene name (constant part of the name).
		/// </summary>
		/// <value>The scene name.</value>
		public String SceneName {
			get { return this.sceneName; }
		}

		/// <summary>
		/// Gets the variable-part of the build name.
		/// </summary>
		public String Label {
			get { return this.label; }
		}

		/// <summary>
		/// A sequence of snapshot matches one per target platform.
		/// </summary>
		public IEnumerable<SnapshotMatch> Matches {
			get { return this.matches.Values; }
		}

		/// <summary>
		/// Returns <see langword="true"/> if this target platform exists in this build.
		/// </summary>
		/// <param name="targetPlatformID">The target platform identifier.</param>
		public bool ContainsTargetPlatform(TargetPlatformID targetPlatformID) {
			return this.matches.Values.Any(match => match.TargetPlatform.ID == targetPlatformID);
		}

		/// <summary>
		/// Associates a snapshot with this build.
		/// </summary>
		public void AddMatch(SnapshotMatch match) {
			// Every match in a build must belong to the same scene as the build.
			G2Debug.Assert(match.SceneName == this.SceneName);
			this.matches[match.TargetPlatform.ID] = match;
		}

		/// <summary>
		/// Returns the variable-portion of the build name.
		/// </summary>
		public override String ToString() {
			// For example "label (PC, Console)", listing the platforms that have a snapshot.
			return String.Format("{0} ({1})", this.label, StringUtil.Join(", ", this.matches.Keys));
		}
	}
}
