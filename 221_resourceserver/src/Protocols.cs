using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using G2FileSystemMonitor = RENNOTIX.Tools.G2Utility.Protocol.G2FileSystemMonitor;
using RENNOTIX.Tools.Resource;

namespace resourceserver
{
	/// <summary>
	/// The protocols the server monitors: each maps the resource IDs "name:/..." onto a folder and
	/// reports changes below it.
	/// </summary>
	internal sealed class ProtocolManager : DisposableSingleton<ProtocolManager>
	{
		private readonly Dictionary<string, ProtocolHandler> protocols = new Dictionary<string, ProtocolHandler>(StringComparer.OrdinalIgnoreCase);

		public ProtocolHandler AddProtocol(string protocolName, string basePath, bool enableMonitoring)
		{
			ProtocolHandler handler = new ProtocolHandler(protocolName, basePath, enableMonitoring);
			lock (protocols)
			{
				ProtocolHandler previous;
				if (protocols.TryGetValue(protocolName, out previous))
					previous.Dispose();
				protocols[protocolName] = handler;
			}
			return handler;
		}

		/// <summary>
		/// The ID of a file under one of the protocols' folders: under desiredProtocol when given,
		/// else under the protocol with the longest matching folder, the file protocol (the file
		/// system's root) when no other holds it; null when none holds it.
		/// </summary>
		public ResourceID ConvertFilePathToResourceID(string filePath, string desiredProtocol)
		{
			string fullPath = Path.GetFullPath(filePath.Replace('\\', Path.DirectorySeparatorChar));
			ProtocolHandler best = null;
			lock (protocols)
			{
				foreach (ProtocolHandler handler in protocols.Values)
				{
					if (!string.IsNullOrEmpty(desiredProtocol) && !string.Equals(handler.Name, desiredProtocol, StringComparison.OrdinalIgnoreCase))
						continue;
					if (fullPath.StartsWith(handler.BasePath, StringComparison.OrdinalIgnoreCase)
						&& (best == null || handler.BasePath.Length > best.BasePath.Length))
						best = handler;
				}
			}
			return best == null ? null : best.GetResourceID(fullPath);
		}

		protected override void Dispose(bool disposing)
		{
			lock (protocols)
			{
				foreach (ProtocolHandler handler in protocols.Values)
					handler.Dispose();
				protocols.Clear();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// One protocol: converts between its resource IDs and the files under its base folder and
	/// reports changes below it while monitoring is enabled.
	/// </summary>
	internal sealed class ProtocolHandler : IDisposable
	{
		public readonly string Name;
		public readonly string BasePath;
		private readonly bool enableMonitoring;
		private readonly List<G2FileSystemMonitor> monitors = new List<G2FileSystemMonitor>();

		public ProtocolHandler(string name, string basePath, bool enableMonitoring)
		{
			Name = name;
			// The settings give Windows separators; the folders are named with this system's.
			BasePath = basePath.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
			this.enableMonitoring = enableMonitoring;
		}

		public string GetFilePath(ResourceID id)
		{
			string path = id.ToString();
			int start = path.IndexOf(':') + 1;
			int end = path.IndexOf('?');
			path = path.Substring(start, (end == -1 ? path.Length : end) - start).TrimStart('/');
			// An empty base (the file protocol) names the file system's root.
			string root = BasePath.Length == 0 && Path.DirectorySeparatorChar == '/' ? "/" : BasePath;
			return path.Length == 0 ? root : FindExistingCasing(root, path.Split('/'));
		}

		/// <summary>
		/// Resource IDs ignore case: below the base folder each name takes the casing of an existing
		/// entry that matches it, if there is one.
		/// </summary>
		private static string FindExistingCasing(string folder, string[] names)
		{
			foreach (string name in names)
			{
				string next = Path.Combine(folder, name);
				if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(folder))
				{
					foreach (string entry in Directory.EnumerateFileSystemEntries(folder))
					{
						if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
						{
							next = entry;
							break;
						}
					}
				}
				folder = next;
			}
			return folder;
		}

		public ResourceID GetResourceID(string filePath)
		{
			string relative = filePath.Substring(Math.Min(BasePath.Length, filePath.Length)).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
			return new ResourceID(Name + ":/" + relative);
		}

		/// <summary>
		/// Reports every file or folder added, changed or removed below the directory.
		/// </summary>
		public void AddProtocolResourceMonitor(ResourceID directory, ProtocolHandlerCallback callback)
		{
			string folder = GetFilePath(directory);
			if (!enableMonitoring || !Directory.Exists(folder))
				return;

			G2FileSystemMonitor monitor = new G2FileSystemMonitor(folder);
			monitor.FileSystemEvent += (change, isDirectory, fullPath) =>
				callback((FileSystemChangeType)(int)change, GetResourceID(fullPath), isDirectory);
			monitor.EnableRaisingEvents = true;
			lock (monitors)
				monitors.Add(monitor);
		}

		public void Dispose()
		{
			lock (monitors)
			{
				foreach (G2FileSystemMonitor monitor in monitors)
					monitor.Dispose();
				monitors.Clear();
			}
		}
	}
}
