/*
 * Three clipping choices, each named relative to the last message.
 */
namespace RENNOTIX.Tools.TraceViewer
{
	public enum ClipType
	{
		LastMessage,
		AfterLastMessage,
		NotLastMessage
	}
}
