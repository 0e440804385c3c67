using System;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Supplies the filter a drill-down tree applies to its nodes and tells when it changed.
	/// </summary>
	internal interface IFilterProvider<T>
	{
		event Action FilterChanged;

		Func<T, bool> Filter { get; }
	}
}
