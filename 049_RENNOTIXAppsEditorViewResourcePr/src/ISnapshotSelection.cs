using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// What one side (old or new) of the resource profiler shows: no data, the live scene, a build
	/// snapshot set or a list of snapshot files, each given by the paths it is loaded from.
	/// </summary>
	public interface ISnapshotSelection
	{
		IEnumerable<string> Paths { get; }
	}
}
