using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	/// <summary>
	/// The program's shared state: the data it publishes about itself.
	/// </summary>
	internal static class App
	{
		public static readonly ServedData ServedData = new ServedData();
	}

	/// <summary>
	/// What the server tells about its current state, written to ResourceServerData/serveddata.txt.
	/// </summary>
	internal sealed class ServedData
	{
		public readonly List<string> currentBuildRules = new List<string>();

		public void WriteData()
		{
			File.WriteAllLines(Path.Combine(ProjectPath.Path, "ResourceServerData", "serveddata.txt"), currentBuildRules);
		}
	}

	internal sealed partial class ResourceServer
	{
		private List<BuildRuleBase> buildRules
		{
			get { return BuildManager.Instance.BuildRules.ToList(); }
		}

		/// <summary>
		/// Forgets the hashes of build-rule files, so they are read afresh.
		/// </summary>
		private void ClearProcessedBuildRuleCache()
		{
			foreach (ResourceID id in md5Cache.Keys.Where(id => string.Equals(id.Extension, "buildrule", StringComparison.OrdinalIgnoreCase)).ToList())
			{
				Lazy<MD5CacheInfo> removed;
				md5Cache.TryRemove(id, out removed);
			}
		}
	}
}
