using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Protocol;

namespace ResourceScanner2
{
	/// <summary>
	/// The protocols the scanner knows: each maps the resource IDs "name:/..." onto a folder.
	/// </summary>
	internal sealed class ProtocolManager : DisposableSingleton<ProtocolManager>
	{
		private readonly Dictionary<string, ProtocolHandler> protocols = new Dictionary<string, ProtocolHandler>(StringComparer.OrdinalIgnoreCase);

		public ProtocolHandler AddProtocol(string protocolName, string basePath, bool enableMonitoring)
		{
			ProtocolHandler handler = new ProtocolHandler(protocolName, basePath, enableMonitoring);
			lock(protocols)
			{
				ProtocolHandler previous;
				if(protocols.TryGetValue(protocolName, out previous))
					previous.Dispose();
				protocols[protocolName] = handler;
			}
			return handler;
		}

		public ProtocolHandler GetProtocol(ResourceID id)
		{
			lock(protocols)
			{
				ProtocolHandler handler;
				if(!protocols.TryGetValue(id.ProtocolName, out handler))
					throw new ArgumentException(string.Format("No protocol '{0}' for {1}", id.ProtocolName, id));
				return handler;
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock(protocols)
			{
				foreach(ProtocolHandler handler in protocols.Values)
					handler.Dispose();
				protocols.Clear();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// One protocol: converts between its resource IDs and the files under its base folder,
	/// lists folders and reports changes below them while monitoring is enabled.
	/// </summary>
	internal sealed class ProtocolHandler : IDisposable
	{
		private readonly string name;
		private readonly string basePath;
		private readonly bool enableMonitoring;
		private readonly List<G2FileSystemMonitor> monitors = new List<G2FileSystemMonitor>();

		public ProtocolHandler(string name, string basePath, bool enableMonitoring)
		{
			this.name = name;
			// The settings give Windows separators; the folders are named with this system's.
			this.basePath = basePath.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
			this.enableMonitoring = enableMonitoring;
		}

		public string GetFilePath(ResourceID id)
		{
			string path = id.ToString();
			int start = path.IndexOf(':') + 1;
			int end = path.IndexOf('?');
			path = path.Substring(start, (end == -1 ? path.Length : end) - start).TrimStart('/');
			return path.Length == 0 ? basePath : Path.Combine(basePath, path.Replace('/', Path.DirectorySeparatorChar));
		}

		public ResourceID GetResourceID(string filePath)
		{
			string relative = filePath.Substring(Math.Min(basePath.Length, filePath.Length)).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
			return new ResourceID(name + ":/" + relative);
		}

		public bool DirectoryExists(ResourceID id)
		{
			return Directory.Exists(GetFilePath(id));
		}

		/// <summary>
		/// Reports every file or folder added, changed or removed below the directory; nothing
		/// when the protocol is not monitored.
		/// </summary>
		public void AddProtocolResourceMonitor(ResourceID directory, ProtocolHandlerCallback callback)
		{
			string folder = GetFilePath(directory);
			if(!enableMonitoring || !Directory.Exists(folder))
				return;

			G2FileSystemMonitor monitor = new G2FileSystemMonitor(folder);
			// Both enums name Added, Modified and Removed in that order.
			monitor.FileSystemEvent += (change, isDirectory, fullPath) =>
				callback((RENNOTIX.Tools.G2Utility.FileSystemChangeType)(int)change, GetResourceID(fullPath), isDirectory);
			monitor.EnableRaisingEvents = true;
			lock(monitors)
				monitors.Add(monitor);
		}

		/// <summary>
		/// Adds the folder's entries (and with recursive those of every folder below) to children.
		/// </summary>
		public void GetChildren(ResourceID folderID, bool recursive, Dictionary<ResourceID, ProtocolResourceInfo> children)
		{
			string folder = GetFilePath(folderID);
			if(!Directory.Exists(folder))
				return;

			ResourceID parentId = GetResourceID(folder);
			foreach(FileSystemInfo entry in new DirectoryInfo(folder).EnumerateFileSystemInfos())
			{
				bool isDirectory = (entry.Attributes & FileAttributes.Directory) != 0;
				ResourceID id = GetResourceID(entry.FullName);
				children[id] = new ProtocolResourceInfo { parentId = parentId, isDirectory = isDirectory, lastWriteTime = entry.LastWriteTime };
				if(isDirectory && recursive)
					GetChildren(id, true, children);
			}
		}

		public void Dispose()
		{
			lock(monitors)
			{
				foreach(G2FileSystemMonitor monitor in monitors)
					monitor.Dispose();
				monitors.Clear();
			}
		}
	}
}
