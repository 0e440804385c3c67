/*
 * Naming rules for pairing old and new versions of data fields: an old field carries a " (old)"
 * suffix, and a new field keeps its plain name. The singleton caches one derived "old" metric
 * description per metric name.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class RuntimeResourceDiffUtil : Singleton<RuntimeResourceDiffUtil>
	{
		private const string OLD_VERSION_FIELD_NAME_SUFFIX = " (old)";

		private readonly Dictionary<string, MetricDescription> oldMetricDescriptions = new Dictionary<string, MetricDescription>();

		private RuntimeResourceDiffUtil()
		{
		}

		public static string GetVersionedFieldName(string fieldName, DataVersion version)
		{
			string result;
			if (version == DataVersion.Old)
			{
				result = fieldName + OLD_VERSION_FIELD_NAME_SUFFIX;
			}
			else
			{
				result = fieldName;
			}
			return result;
		}

		public static string GetNonVersionedFieldName(string fieldName)
		{
			string result;
			if (IsOldFieldName(fieldName))
			{
				// Strips the suffix; for example "Size (old)" becomes "Size", and a name without
				// the suffix comes back unchanged.
				result = fieldName.Substring(0, fieldName.Length - OLD_VERSION_FIELD_NAME_SUFFIX.Length);
			}
			else
			{
				result = fieldName;
			}
			return result;
		}

		public static bool IsOldFieldName(string fieldName)
		{
			return fieldName.EndsWith(OLD_VERSION_FIELD_NAME_SUFFIX);
		}

		/// <summary>
		/// New returns the input as is. Old returns a cached description that is built once with
		/// the suffixed name and display name and is based on the input, so it inherits type,
		/// description, group and hidden. For example, "Size" becomes "Size (old)".
		/// </summary>
		public MetricDescription GetVersionedMetricDescription(MetricDescription metricDescription, DataVersion version)
		{
			if (version == DataVersion.New)
			{
				return metricDescription;
			}
			if (!this.oldMetricDescriptions.TryGetValue(metricDescription.Name, out MetricDescription result))
			{
				this.oldMetricDescriptions[metricDescription.Name] = (result = new MetricDescription(RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceDiffUtil.GetVersionedFieldName(metricDescription.Name, DataVersion.Old), RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceDiffUtil.GetVersionedFieldName(metricDescription.DisplayName, DataVersion.Old), metricDescription));
			}
			return result;
		}
	}
}
