/*
 * Two-value choice between Pinned and Transient message persistence.
 */
namespace RENNOTIX.Tools.TraceViewer
{
	public enum MessagePersistence
	{
		Pinned,
		Transient
	}
}
