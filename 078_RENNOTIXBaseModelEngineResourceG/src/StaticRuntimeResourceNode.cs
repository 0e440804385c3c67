/*
 * Runtime resource node whose data is pushed in through Update, which replaces its references,
 * records the load outcome and raises a change event carrying a metric dictionary.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class StaticRuntimeResourceNode : RuntimeResourceNode
	{
		public StaticRuntimeResourceNode(ResourceID resourceID, bool root, GlobalResourceGraphState globalResourceGraphState)
		: base(resourceID, root, globalResourceGraphState)
		{
		}
		public void Update(StorageSize size, TimeSpan? packTime, string type, bool newSuccess, string errorMessage,
			IDictionary<MetricDescription, object> additionalMetrics, IEnumerable<ResourceReference> newReferences)
		{
			references.Replace(newReferences);
			this.success = newSuccess;
			this.loaded = true;

			// Copies the caller's metrics so the writes below leave the passed dictionary
			// untouched; the fixed keys then overwrite any entries with the same keys.
			var metrics = new Dictionary<MetricDescription, object>(additionalMetrics);
			ExtractPoolMetrics(metrics);

			metrics[FILESIZE] = size;
			metrics[PACK_TIME] = RuntimeResourceList.GetMetricValue(packTime);
			metrics[TYPE] = RuntimeResourceList.GetMetricValue(type);
			metrics[LOAD_STATE] = State;
			metrics[ERROR_MESSAGE] = RuntimeResourceList.GetMetricValue(errorMessage);
			RaiseRuntimeResourceListItemChanged(metrics);
		}
		/// <summary>
		/// Before the first Update it reports NotLoaded; after that, Failed or Loaded follows the
		/// success flag from the latest Update.
		/// </summary>
		private LoadState State
		{
			get
			{
				if (!loaded) return LoadState.NotLoaded;
				if (!success) return LoadState.Failed;
				return LoadState.Loaded;
			}
		}
		private bool loaded;
		private bool success;
	}
}
