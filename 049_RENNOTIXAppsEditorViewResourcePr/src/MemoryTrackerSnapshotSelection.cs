using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Resource graph files to load as snapshots into the runtime resource list
	/// </summary>
	internal sealed class MemoryTrackerSnapshotSelection : ISnapshotSelection
	{
		public MemoryTrackerSnapshotSelection(IEnumerable<string> paths, bool allStatesPresent)
		{
			// The paths are copied, so later changes to the caller's sequence do not alter this
			// selection.
			this.paths				= new List<string>(paths);
			this.allStatesPresent	= allStatesPresent;
		}

		public IEnumerable<string> Paths
		{
			get
			{
				return this.paths;
			}
		}

		public bool AllStatesPresent
		{
			get
			{
				return this.allStatesPresent;
			}
		}

		private readonly bool allStatesPresent;
		private readonly List<string> paths = new List<string>();
	}
}
