using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.ResourceLoading
{
	// The resource database of this process talks to the port of the build folder's
	// resource-config.ini; for the tests below this namespace, this answers its LoadResource and
	// LoadMonitoredResource and ConvertResourceIDToFilePath calls on 127.0.0.1 from files the tests add.
	[SetUpFixture]
	public class LoopbackResourceServer
	{
		static readonly Dictionary<ResourceID, string> files = new Dictionary<ResourceID, string>();
		static string dir;
		ConnectionListener listener;

		static RemoteCallManager Manager { get { return Singleton<RemoteCallManager>.Instance; } }

		public static void Add(ResourceID id, string text)
		{
			lock (files)
			{
				// A name of its own each time: an id added again must not take another id's file.
				string path = Path.Combine(dir, System.Guid.NewGuid().ToString("N") + ".xml");
				File.WriteAllText(path, text);
				files[id] = path;
			}
		}

		static string PathOf(ResourceID id)
		{
			lock (files)
				return files.ContainsKey(id) ? files[id] : "[invalid-path]";
		}

		[OneTimeSetUp]
		public void Start()
		{
			dir = Path.Combine(Path.GetTempPath(), "LoopbackResourceServer");
			Directory.CreateDirectory(dir);
			int port = new IniFile(Path.Combine(ProjectPath.Path, "resource-config.ini")).GetValueInt("resource-server", "localPort") ?? 15123;

			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			Manager.RegisterFunction("LoadResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID>(
				(id, priority, ancestor) => new LoadResourceResult(PathOf(id), "", "")), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Manager.RegisterFunction("LoadMonitoredResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID, int>(
				(id, priority, ancestor, monitorID) => new LoadResourceResult(PathOf(id), "", "")), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Manager.RegisterFunction("ConvertResourceIDToFilePath", new GenericDelegates.Func<string, ResourceID>(PathOf), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			// A resource server that a program under an earlier test spawned (SpawnIfNeeded, the
			// build folder's project) may still hold the port: end it first (this build folder's only).
			string server = ProjectPath.GetExecutableFilePath("resourceserver.exe");
			using (var pkill = System.Diagnostics.Process.Start("pkill", "-f \"" + server + "\""))
				pkill.WaitForExit();
			listener = new ConnectionListener();
			string error = null;
			bool started = false;
			for (int attempt = 0; attempt < 40 && !started; attempt++)
			{
				started = listener.Start(port, out error);
				if (!started)
					System.Threading.Thread.Sleep(500);
			}
			Assert.IsTrue(started, error);
			ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
		}

		[OneTimeTearDown]
		public void Stop()
		{
			listener.Stop();
			Manager.UnregisterFunction("LoadResource", "");
			Manager.UnregisterFunction("LoadMonitoredResource", "");
			Manager.UnregisterFunction("ConvertResourceIDToFilePath", "");
			Directory.Delete(dir, true);
		}
	}
}
