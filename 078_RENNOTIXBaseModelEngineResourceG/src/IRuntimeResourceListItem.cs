using System;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The runtime resource list item interface.
	/// </summary>
	public interface IRuntimeResourceListItem : IDisposable, IConvertible
	{
		/// <summary>
		/// The node ID getter.
		/// </summary>
		ResourceID ID { get; }

		/// <summary>
		/// The changed event.
		/// </summary>
		event RuntimeResourceListItemChangedHandler RuntimeResourceListItemChanged;

		/// <summary>
		/// Gets the initial metrics
		/// </summary>
		/// <returns>the initial metrics.</returns>
		Dictionary<MetricDescription, Object> GetInitialMetrics();
	}
}
