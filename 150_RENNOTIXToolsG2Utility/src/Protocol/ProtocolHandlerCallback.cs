/*
 * Declares change kinds and a callback for resource changes that flags directories.
 */
namespace RENNOTIX.Tools.G2Utility.Protocol
{
	public enum FileSystemChangeType
	{
		Added,
		Modified,
		Removed
	}
	public delegate void ProtocolHandlerCallback( FileSystemChangeType change, ResourceID id, bool isDirectory );
}
