/*
 * Process-wide registry that maps a resource header's type code to the one shared IMetricHelper
 * instance that reads its extra metrics.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Resource;
using JetBrains.Annotations;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public sealed class MetricHelperManager : Singleton<MetricHelperManager>
	{
		private readonly Dictionary<string, IMetricHelper> helpers = new Dictionary<string, IMetricHelper>
		{
			{ "TEXT", new TextureMetricHelper() },
			{ "LOCR", new LocalizedResourceMetricHelper() },
		};

		[UsedImplicitly]
		private MetricHelperManager()
		{
		}

		public IMetricHelper GetHelperForResourceType(string type)
		{
			IMetricHelper helper;
			// Unknown type codes leave helper null, so callers skip type-specific metrics; a null
			// type makes the dictionary lookup throw.
			helpers.TryGetValue(type, out helper);
			return helper;
		}
	}
}
