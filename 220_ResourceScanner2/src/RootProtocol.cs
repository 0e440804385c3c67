/*
 * Defines the callback that reports a change to a resource, flagging whether it is a directory.
 */
using RENNOTIX.Tools.G2Utility;

namespace ResourceScanner2
{
	public delegate void ProtocolHandlerCallback(FileSystemChangeType change, ResourceID id, bool isDirectory);
}
