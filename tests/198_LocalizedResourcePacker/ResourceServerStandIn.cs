/*
 * The constructor copies the example project and binds a loopback socket on a port the OS picks.
 * It rewrites localPort in the copy's resource-config.ini to that port, registers the five remote
 * functions under a site name unique to this instance, and starts a background thread that accepts
 * connections. Pack and Run launch programs on the copy, and Packed and PackedDerived read what
 * they wrote. Dispose unregisters the functions, closes the socket, which ends the accept loop,
 * and deletes the copy, so instances belong in a using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using Tests.Resource;

namespace Tests.Packers
{
	/// <summary>
	/// Stands in for the resource server (part 221) while csrunpacker packs: it listens on the
	/// port of a copy of the example project and answers the packer's LoadResource and
	/// ConvertResourceIDToFilePath calls with the files of that copy, or the files named in
	/// <see cref="Files"/> (derived resources the server would have packed).
	/// </summary>
	internal sealed class ResourceServerStandIn : IDisposable
	{
		public readonly string Project;
		public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
		/// <summary>The dynamic dependencies the packer registered.</summary>
		public readonly List<string> Dependencies = new List<string>();
		/// <summary>
		/// Dispose unregisters each of these names, so the list must match the RegisterFunction
		/// calls.
		/// </summary>
		static readonly string[] functions = { "LoadResource", "ConvertResourceIDToFilePath", "RegisterDynamicDependencies", "RegisterDynamicDependencyFiles", "CreateResource" };
		/// <summary>
		/// A fresh GUID keeps each instance's registrations under its own site name.
		/// </summary>
		readonly string siteName = "ResourceServerStandIn_" + Guid.NewGuid().ToString("N");
		readonly Socket socket;

		public ResourceServerStandIn()
		{
			// The main dispatcher is set only if none exists yet in the process.
			if (RemoteCallManager.GetMainDispatcher() == null)
				RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			Project = ResourceProgramRunner.CopyExampleProject();
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Port 0 asks the OS for a free port, which LocalEndPoint then reports.
			socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			socket.Listen(4);
			int port = ((IPEndPoint)socket.LocalEndPoint).Port;
			string config = Path.Combine(Project, "resource-config.ini");
			// Replace only matches the exact text "localPort=15123"; if it differs, the file is
			// left as it was.
			File.WriteAllText(config, File.ReadAllText(config).Replace("localPort=15123", "localPort=" + port));
			// Priority and ancestor are ignored; an ID that doesn't resolve yields
			// "[invalid-path]".
			RemoteCallManager.Instance.RegisterFunction("LoadResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID>(
				(id, priority, ancestor) => new LoadResourceResult(PathOf(id) ?? "[invalid-path]", "", "")), siteName, RemoteCallManager.CallThreadPolicy.AnyThread);
			RemoteCallManager.Instance.RegisterFunction("ConvertResourceIDToFilePath", new GenericDelegates.Func<string, ResourceID>(
				id => PathOf(id) ?? ""), siteName, RemoteCallManager.CallThreadPolicy.AnyThread);
			// Calls may arrive on any thread, so additions to Dependencies take its lock.
			RemoteCallManager.Instance.RegisterFunction("RegisterDynamicDependencies", new GenericDelegates.Func<bool, ResourceID, List<ResourceID>>(
				(ancestor, ids) => { lock (Dependencies) Dependencies.AddRange(ids.ConvertAll(id => id.ToString())); return true; }), siteName, RemoteCallManager.CallThreadPolicy.AnyThread);
			RemoteCallManager.Instance.RegisterFunction("RegisterDynamicDependencyFiles", new GenericDelegates.Func<bool, ResourceID, List<string>>(
				(ancestor, files) => { lock (Dependencies) Dependencies.AddRange(files); return true; }), siteName, RemoteCallManager.CallThreadPolicy.AnyThread);
			// The returned path is the one PackedDerived reads back: derived/ plus the escaped ID.
			RemoteCallManager.Instance.RegisterFunction("CreateResource", new GenericDelegates.Func<string, ResourceID>(
				id => Path.Combine(Project, "derived", Uri.EscapeDataString(id.ToString()))), siteName, RemoteCallManager.CallThreadPolicy.AnyThread);
			var server = new ServerConnection(socket);
			// Accept throws once Dispose closes the socket, which ends the loop; IsBackground
			// keeps the thread from holding the process open.
			new Thread(() =>
			{
				try
				{
					while (true)
						RemoteCallManager.Instance.RegisterIncomingRemoteSite(server.Accept(), siteName);
				}
				catch (Exception)
				{
					// The socket was closed.
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Creates any missing folders and returns the full path, which Project() stores in Files.
		/// </summary>
		public string Write(string relativePath, string text)
		{
			string path = Path.Combine(Project, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Files is checked first by the ID text. Otherwise an "assembly:/" or "modules:/" ID maps
		/// to that folder in the copy, and any other ID gives null. For example,
		/// "assembly:/loc/hello.localized" becomes Project/assembly/loc/hello.localized. A
		/// bracketed ID such as "[assembly:/…].pc_textlist" matches neither prefix, so only Files
		/// can resolve it.
		/// </summary>
		string PathOf(ResourceID id)
		{
			string path;
			if (Files.TryGetValue(id.ToString(), out path))
				return path;
			string text = id.ToString();
			if (text.StartsWith("assembly:/"))
				path = Path.Combine(Project, "assembly", text.Substring("assembly:/".Length));
			else if (text.StartsWith("modules:/"))
				path = Path.Combine(Project, "modules", text.Substring("modules:/".Length));
			else
				return null;
			// A path whose file doesn't exist also gives null.
			return File.Exists(path) ? path : null;
		}

		/// <summary>Runs csrunpacker on the project: component, target, source, options.</summary>
		public int Pack(string component, string target, string source, string options, out string output)
		{
			// The parts are joined with single spaces; empty options leave a trailing space.
			return Run("csrunpacker.exe", component + " " + target + " " + source + " " + options, out output);
		}

		/// <summary>Runs a program of bin/ on the project.</summary>
		public int Run(string exeName, string arguments, out string output)
		{
			// The project path is quoted, so a path containing spaces stays one argument.
			return ResourceProgramRunner.Run(exeName, "-ao ProjectPath \"" + Project + "\" " + arguments, out output);
		}

		/// <summary>What the packer wrote for a derived target (with ".packer_output" when written on a packer thread).</summary>
		public byte[] PackedDerived(string id)
		{
			string path = Path.Combine(Project, "derived", Uri.EscapeDataString(id));
			// The plain path is tried first, then the same path with ".packer_output".
			return File.ReadAllBytes(File.Exists(path) ? path : path + ".packer_output");
		}

		public byte[] Packed(string relativePath)
		{
			return File.ReadAllBytes(Path.Combine(Project, relativePath));
		}

		public void Dispose()
		{
			foreach (string function in functions)
				RemoteCallManager.Instance.UnregisterFunction(function, siteName);
			socket.Close();
			Directory.Delete(Project, true);
		}
	}
}
