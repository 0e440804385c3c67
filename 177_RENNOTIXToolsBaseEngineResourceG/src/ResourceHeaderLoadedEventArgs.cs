/*
 * Immutable payload for ResourceHeaderLoader's event, bundling the queued load info with whatever
 * the header pass produced.
 */
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public sealed class ResourceHeaderLoadedEventArgs
	{
		private readonly ResourceLoadedCallbackInfo info;
		private readonly ResourceHeader header;
		private readonly Dictionary<MetricDescription, object> metrics;

		private readonly Dictionary<string, ResourceID> languageToReferenceMap;

		/// <summary>
		/// On failure the loader passes null for header, metrics and map, with the reason in the
		/// info's errorMessage. On success the map is null unless the resource carried one, and the
		/// loader removes it from metrics first.
		/// </summary>
		public ResourceHeaderLoadedEventArgs(ResourceLoadedCallbackInfo info, ResourceHeader header,
			Dictionary<MetricDescription, object> metrics, Dictionary<string, ResourceID> languageToReferenceMap)
		{
			this.info = info;
			this.header = header;
			this.metrics = metrics;
			this.languageToReferenceMap = languageToReferenceMap;
		}

		public ResourceLoadedCallbackInfo Info
		{
			get { return info; }
		}

		public Dictionary<MetricDescription, object> Metrics
		{
			get { return metrics; }
		}

		public Dictionary<string, ResourceID> LanguageToReferenceMap
		{
			get { return languageToReferenceMap; }
		}

		public ResourceHeader Header
		{
			get { return header; }
		}
	}
}
