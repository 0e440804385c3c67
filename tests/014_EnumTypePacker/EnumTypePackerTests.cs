/*
 * Runs the enum packer twice, once as EnumTypePacker.exe and once loaded by csrunpacker.exe. It
 * works against a server this fixture imitates with two remote call functions and a connection
 * listener. LoadResource returns the typeinfo source for pc_typeinfo IDs and the string
 * [invalid-path] for anything else, while CreateResource always names the fixture's target. The
 * project folder's resource-config.ini points the child process at the listener's port, and the
 * test then reads back an ENUM header and its data.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.EnumTypePacker
{
	// The packer asks the resource server for its source and target files; this fixture answers
	// those two calls on 127.0.0.1, on a port named in a project folder of its own.
	[TestFixture, Timeout(120000)]
	public class EnumTypePackerTests
	{
		string project;
		string source;
		string target;
		ConnectionListener listener;

		static RemoteCallManager Manager { get { return Singleton<RemoteCallManager>.Instance; } }

		[OneTimeSetUp]
		public void Start()
		{
			// Binding to port 0 lets the system pick a free port; the probe closes at once, and
			// the listener starts on that number later.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			project = Path.Combine(Path.GetTempPath(), "EnumTypePackerTests");
			Directory.CreateDirectory(project);
			File.WriteAllText(Path.Combine(project, "project-settings.ini"), "[G2]\n");
			File.WriteAllText(Path.Combine(project, "resource-config.ini"), "[resource-server]\nlocalPort=" + port + "\n");
			source = Path.Combine(project, "ecolor.typeinfo");
			File.WriteAllText(source, Tests.TypeSystem.TypeSystemTests.EnumXml());
			target = Path.Combine(project, "out", "ecolor.enum");

			// Registrations go to the process-wide manager singleton with an empty owner, the same
			// key Stop uses to unregister them.
			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			Manager.RegisterFunction("LoadResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID>(
				(id, priority, ancestor) => new LoadResourceResult(id.Extension == "pc_typeinfo" ? source : "[invalid-path]", "", "")), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Manager.RegisterFunction("CreateResource", new GenericDelegates.Func<string, ResourceID>(id => target), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			listener = new ConnectionListener();
			string error;
			Assert.IsTrue(listener.Start(port, out error), error);
		}

		[OneTimeTearDown]
		public void Stop()
		{
			listener.Stop();
			Manager.UnregisterFunction("LoadResource", "");
			Manager.UnregisterFunction("CreateResource", "");
			Directory.Delete(project, true);
		}

		int Run(string exe, params string[] args)
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, exe) + "\" -ao ProjectPath \"" + project + "\" " + string.Join(" ", args))
			{
				UseShellExecute = false,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (Process process = Process.Start(info))
			{
				// Both streams are read and discarded; only the exit code is used.
				process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				Assert.IsTrue(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		[TestCase("EnumTypePacker.exe")]
		[TestCase("csrunpacker.exe", "EnumTypePacker.exe,EnumTypePacker.EnumTypePacker", "-t:pc")]
		public void PacksTheEnumIntoAnEnumResource(string exe, params string[] packer)
		{
			if (File.Exists(target)) File.Delete(target);
			if (File.Exists(target + ".packer_output")) File.Delete(target + ".packer_output");
			var args = new System.Collections.Generic.List<string>(packer);
			// For csrunpacker, the target and source IDs go after the component name with -t:pc
			// kept last, giving component, target, source, -t:pc; EnumTypePacker.exe gets the two
			// IDs as its only arguments.
			args.InsertRange(packer.Length > 0 ? 1 : 0, new[] { "\"[assembly:/ecolor.enum].pc_enum\"", "\"[assembly:/ecolor.enum].pc_typeinfo\"" });
			Assert.AreEqual(0, Run(exe, args.ToArray()));

			// A packer thread writes beside the path the server gives, for the server to move in.
			using (Stream stream = File.OpenRead(File.Exists(target) ? target : target + ".packer_output"))
			{
				var header = new ResourceHeader(stream, true);
				Assert.AreEqual("ENUM", header.Type);
				// DataSize must equal the bytes left after the header, so nothing follows the enum
				// data.
				Assert.AreEqual(stream.Length - stream.Position, header.DataSize);
				var data = new byte[header.DataSize];
				stream.Read(data, 0, data.Length);
				string text = Encoding.ASCII.GetString(data);
				StringAssert.Contains("EColor\0", text);
				StringAssert.Contains("Green\0", text);
			}
		}
	}
}
