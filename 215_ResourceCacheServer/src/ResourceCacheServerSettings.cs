/*
 * Fixed port number and relative folder names, hard-coded rather than read from configuration.
 */
namespace ResourceCacheServer
{
	public class ResourceCacheServerSettings
	{
		public static int RemoteCallPort { get { return 15305; } }

		public static string UploadFolder
		{
			get
			{
				return "ResourceCacheServerUpload";
			}
		}

		public static string DataFolder
		{
			get
			{
				return "ResourceCacheServerData";
			}
		}
	}
}
