using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Resource graph file to load as snapshot into the generic runtime resource view
	/// </summary>
	internal sealed class ResourceGraphDocumentSnapshotSelection : ISnapshotSelection
	{
		public ResourceGraphDocumentSnapshotSelection(IEnumerable<string> paths)
		{
			// The paths are copied here, so the selection keeps the set it was built with.
			this.paths = new List<string>(paths);
		}

		public IEnumerable<string> Paths
		{
			get
			{
				return this.paths;
			}
		}

		private readonly List<string> paths = new List<string>();
	}
}
