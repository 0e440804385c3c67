/*
 * Holds the pin signal log's user-editable options; the service reads the display name,
 * description and category attributes through reflection and passes the object to the options
 * registry.
 */
namespace RENNOTIX.Apps.Editor.View.PinSignalLogging
{
	using System.ComponentModel;

	using RENNOTIX.Tools.ActionSystem;

	public sealed class PinSignalLoggingUserOptions
	{
		/// <summary>
		/// Default cap; the setter accepts any value without checks.
		/// </summary>
		int maxLogCount = 300000;
		readonly SimpleCondition filterByContext = new SimpleCondition(null);

		[DisplayName("Show context only")]
		[Description("Show only pin signals to and from the context entity and its descendants.")]
		[Category("Pin signal logging")]
		public SimpleCondition FilterByContext { get { return filterByContext; } }

		[DisplayName("Maximum number of signals to log")]
		[Category("Pin signal logging")]
		[Description("If more than this amount of signals is received, the oldest signals will be discarded.")]
		public int MaxLogCount { get { return maxLogCount; } set { maxLogCount = value; } }
	}
}
