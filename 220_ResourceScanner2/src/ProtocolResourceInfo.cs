using System;

using RENNOTIX.Tools.G2Utility;

namespace ResourceScanner2
{
	/// <summary>
	/// A simple protocol-specific version of the ResourceInfo class.
	/// </summary>
	internal class ProtocolResourceInfo
	{
		/// <summary>
		/// The parent ID of the resource.
		/// </summary>
		public ResourceID parentId;

		/// <summary>
		/// Whether this resource is a directory.
		/// </summary>
		public bool isDirectory;

		/// <summary>
		/// The last resource access/modification time.
		/// </summary>
		public DateTime lastWriteTime;
	}
}
