/*
 * Choices of which messages to load; TraceViewerSettings defaults to SinceTraceSinkStart.
 */
namespace RENNOTIX.Tools.TraceViewer
{
	public enum LoadConditionType
	{
		Nothing,
		LastNMessages,
		LastNSeconds,
		All,
		SinceTraceSinkStart
	}
}
