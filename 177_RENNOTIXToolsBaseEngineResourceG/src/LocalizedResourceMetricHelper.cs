/*
 * Turns a localized resource's payload into a single metric that holds its language-to-reference
 * map. LoadMetrics passes the stream to RuntimeLocalizedResource.Deserialize and rejects a failed
 * or empty result. It wraps the map in a one-entry dictionary keyed by LanguageToReferenceMap,
 * which ResourceHeaderLoader later takes out of the metrics and passes on separately.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	internal sealed class LocalizedResourceMetricHelper : IMetricHelper
	{
		public const string LOCALIZATION_COLUMN_GROUP_NAME = "Localization";
		public static readonly MetricDescription LanguageToReferenceMap = new MetricDescription("LanguageToReferenceMap", "Reference languages",
			typeof(Dictionary<string, ResourceID>), "Map from language code to reference resource ID.", LOCALIZATION_COLUMN_GROUP_NAME);

		public Dictionary<MetricDescription, object> LoadMetrics(Stream stream, ResourceHeader header, bool littleEndian, IErrorContext context)
		{
			Dictionary<string, ResourceID> languageToReferenceMap =
				RuntimeLocalizedResource.Deserialize(stream, header, littleEndian, context);
			// A null map means Deserialize has already reported the error through the context.
			if (languageToReferenceMap == null)
				return null;
			if (languageToReferenceMap.Count == 0)
			{
				context.ReportError("Localized resource contains empty language-to-reference map.");
				return null;
			}
			return new Dictionary<MetricDescription, object> { { LanguageToReferenceMap, languageToReferenceMap } };
		}
	}
}
