/*
 * Lists the three kinds of file system change: added, modified and removed.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility
{
	public enum FileSystemChangeType
	{
		Added, Modified, Removed,
	}
}
