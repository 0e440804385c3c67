using System;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// A delegate for Runtime resource list item changed events.
	/// </summary>
	/// <param name="source">the editable item whose property has changed.</param>
	/// <param name="metrics">the list of metrics being updated</param>
	public delegate void RuntimeResourceListItemChangedHandler(IRuntimeResourceListItem source, Dictionary<MetricDescription, Object> metrics);
}
