/*
 * Contract for reading type-specific metrics from a resource stream positioned after its header;
 * returns a description-to-value map, or null on failure.
 */
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public interface IMetricHelper
	{
		Dictionary<MetricDescription, object> LoadMetrics(Stream stream, ResourceHeader header, bool littleEndian, 
			IErrorContext context);
	}
}
