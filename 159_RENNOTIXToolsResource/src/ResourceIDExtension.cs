using System.Linq;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	/// <summary> Useful extensions to the ResourceID class </summary>
	public static class ResourceIDExtension
	{
		/// <summary>
		/// Get file path from resource database
		/// </summary>
		/// <param name="id">A ResourceID</param>
		/// <returns>Returns file path if it has a match in the database; otherwise empty string</returns>
		public static string GetFilePathFromResourceDatabase(this ResourceID id)
		{
			// Null or empty ids skip the database lookup entirely and yield an empty string
			// instead of a path.
			if (!id.IsNullOrEmpty())
			{ 
				return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(id);
			}

			return string.Empty;
		}
	}
}
