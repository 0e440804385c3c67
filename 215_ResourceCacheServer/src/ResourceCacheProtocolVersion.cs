/*
 * The protocol version value and the key name paired with it.
 */
namespace ResourceCacheServer
{
	public class ResourceCacheProtocolVersion
	{
		public static readonly string VersionKey = "Version";
		public static readonly string Version = "3";
	}
}
