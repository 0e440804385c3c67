/*
 * Singleton mapping each pool known to PoolFactory at construction time to a memory metric
 * description. Each description uses the pool name as its key, "<name> mem" as its display name,
 * StorageSize as its type, and the pool group. AddPoolMetricsIfMissing fills a metrics dictionary
 * with per-pool sizes for a platform and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class PoolMetrics : Singleton<PoolMetrics>
	{
		public const string POOL_COLUMN_GROUP_NAME = "Memory pools";

		private readonly Dictionary<PoolID, MetricDescription> poolMetricDescriptions = new Dictionary<PoolID, MetricDescription>();

		public MetricDescription this[PoolID poolID]
		{
			get
			{
				// A pool missing from the factory when the singleton was built makes this throw
				// KeyNotFoundException.
				return this.poolMetricDescriptions[poolID];
			}
		}

		private PoolMetrics()
		{
			foreach (Pool current in Singleton<PoolFactory>.Instance.All)
			{
				this.poolMetricDescriptions.Add(current.ID, new MetricDescription(current.ID.Name, string.Format("{0} mem", current.ID.Name), typeof(StorageSize), null, "Memory pools"));
			}
		}
		
		public static void AddPoolMetricsIfMissing(ResourceTypePoolInfo poolInfo, Dictionary<MetricDescription, object> additionalMetrics, TargetPlatformID targetPlatformID, string type, StorageSize size)
		{
			// All or nothing: if any single pool metric is already present, none are added,
			// including the missing ones.
			if (!ContainsPoolMetrics(additionalMetrics))
			{
				foreach (KeyValuePair<PoolID, StorageSize> current in poolInfo.GetPoolMetrics(targetPlatformID, type, size))
				{
					// Assigning through the indexer overwrites any equal key, and keys compare by
					// name only.
					additionalMetrics[Singleton<PoolMetrics>.Instance[current.Key]] = current.Value;
				}
			}
		}

		private static bool ContainsPoolMetrics(IDictionary<MetricDescription, object> additionalMetrics)
		{
			return PoolFactory.Instance.All.Any((Pool pool) => additionalMetrics.ContainsKey(Singleton<PoolMetrics>.Instance[pool.ID]));
		}
	}
}
