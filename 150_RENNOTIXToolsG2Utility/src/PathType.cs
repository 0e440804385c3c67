/*
 * Classifies a path as invalid, access-denied, a file or a directory.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility
{
	public enum PathType {INVALID_PATH, ACCESS_DENIED, FILE, DIRECTORY}
}
