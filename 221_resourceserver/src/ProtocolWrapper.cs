using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	/// <summary>
	/// Maps resource IDs onto files: a source ID onto the folder of its protocol, a derived ID onto
	/// the derived data folder (ProjectPath/Runtime/&lt;DerivedResourceDirectoryPrefix&gt;); and creates,
	/// deletes and describes the files behind them.
	/// </summary>
	internal sealed class ProtocolWrapper
	{
		private readonly Dictionary<string, ProtocolHandler> protocols = new Dictionary<string, ProtocolHandler>(StringComparer.OrdinalIgnoreCase);

		public void AddProtocol(string protocolName, string basePath, bool enableMonitoring)
		{
			lock (protocols)
				protocols[protocolName] = new ProtocolHandler(protocolName, basePath, false);
		}

		public string GetBuildInfoCachePath()
		{
			return Path.Combine(G2Application.Instance.GetOption("application", "PROJECT_PATH"), "Runtime",
				G2Application.Instance.GetOption("application", "DerivedResourceDirectoryPrefix"));
		}

		/// <summary>
		/// The file of the resource; null when the ID names no known protocol.
		/// </summary>
		public string ConvertResourceIDToFilePath(ResourceID id)
		{
			if (id.IsEmpty)
				return null;
			if (id.IsDerived)
			{
				// One file per derived ID, named by the hash of its lower-case URI and its
				// lower-case extension, whatever case the ID is given in.
				byte[] hash;
				using (var md5 = System.Security.Cryptography.MD5.Create())
					hash = md5.ComputeHash(Encoding.UTF8.GetBytes(id.LowerCaseURI));
				var name = new StringBuilder();
				foreach (byte b in hash)
					name.Append(b.ToString("x2"));
				return Path.Combine(GetBuildInfoCachePath(), name + "." + id.Extension.ToLowerInvariant());
			}
			ProtocolHandler handler;
			lock (protocols)
				if (!protocols.TryGetValue(id.ProtocolName, out handler))
					return null;
			return handler.GetFilePath(id);
		}

		/// <summary>
		/// As ConvertResourceIDToFilePath, making sure the folder of the file exists.
		/// </summary>
		public string CreateFilePathFromResourceID(ResourceID id)
		{
			string path = ConvertResourceIDToFilePath(id);
			if (!string.IsNullOrEmpty(path))
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		/// <summary>
		/// The path the caller writes the resource to, with its folder made; "" on failure.
		/// </summary>
		public string CreateResource(ResourceID id)
		{
			try
			{
				return CreateFilePathFromResourceID(id) ?? "";
			}
			catch (IOException)
			{
				return "";
			}
			catch (UnauthorizedAccessException)
			{
				return "";
			}
		}

		public bool DeleteResource(ResourceID id)
		{
			string path = ConvertResourceIDToFilePath(id);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;
			return SilentlyDelete(new FileInfo(path));
		}

		public bool CreateDirectory(ResourceID id)
		{
			string path = ConvertResourceIDToFilePath(id);
			if (string.IsNullOrEmpty(path))
				return false;
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		public ResourceInfo GetResourceInfo(ResourceID id)
		{
			string path = ConvertResourceIDToFilePath(id);
			var info = new ResourceInfo();
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				var file = new FileInfo(path);
				info.Exists = true;
				info.IsReadOnly = file.IsReadOnly;
				info.LastModificationTime = file.LastWriteTime;
			}
			return info;
		}

		/// <summary>
		/// Deletes the file; false instead of an exception when it cannot.
		/// </summary>
		public static bool SilentlyDelete(FileInfo file)
		{
			try
			{
				file.Delete();
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
	}
}
