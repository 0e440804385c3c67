using System.IO;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using Tests.Resource;

namespace Tests.CreateResourcePackages
{
	/// <summary>
	/// CreateResourcePackages run as a program on package definitions it must refuse. The program's
	/// resource database connects to the resource server's port of the project; a listener of this
	/// process takes that connection.
	/// </summary>
	[TestFixture]
	public class CreateResourcePackagesTests
	{
		[Test]
		public void RefusesBadArgumentsAndDefinitions()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			ConnectionListener listener = null;
			try
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				File.WriteAllText(Path.Combine(project, "resource-config.ini"), "[resource-server]\nlocalPort=" + port + "\n\n[resource-protocols]\nassembly=project:/assembly, scan, monitor\n");
				RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
				listener = new ConnectionListener();
				string error;
				Assert.IsTrue(listener.Start(port, out error), error);

				string dest = Path.Combine(project, "out");
				string prefix = "-ao ProjectPath \"" + project + "\" /destpath=\"" + dest + "\" /platform=pc ";
				string root = "[assembly:/lists/example.resourcelist].pc_resourcelist";
				string log;

				Assert.AreEqual(1, Run(project, "/platform=pc", "[chunk]\n" + root, out log), log);
				Assert.That(log, Does.Contain("DestPath is missing."));

				Assert.AreEqual(1, Run(project, prefix, "[chunk]\n" + root + "\n", out log), log);
				Assert.That(log, Does.Contain("Patch level was not defined"));

				Assert.AreEqual(1, Run(project, prefix, "[patchlevel=-1]\n[chunk]\n" + root + "\n[dlc patch=0]\n" + root + "\n[chunk]\n" + root + "\n", out log), log);
				Assert.That(log, Does.Contain("All [chunk] definitions must precede the first [dlc] definition. Encountered at line 5"));

				Assert.AreEqual(1, Run(project, prefix, "[patchlevel=-1]\n" + root + "\n", out log), log);
				Assert.That(log, Does.Contain("A [chunk] definition must precede the first root resource at line 1"));

				Assert.AreEqual(1, Run(project, prefix, "# comment\n[patchlevel=1001]\n[chunk]\n" + root + "\n", out log), log);
				Assert.That(log, Does.Contain("Invalid patchlevel '1001' on line 1"));

				Assert.AreEqual(1, Run(project, prefix, "[patchlevel=0]\n[chunk]\n" + root + "\n#end\nnot an id\n", out log), log);
				Assert.That(log, Does.Contain("patch level != -1 and no patch base given"));
				Assert.IsFalse(Directory.Exists(dest));
			}
			finally
			{
				if (listener != null)
					listener.Stop();
				Directory.Delete(project, true);
			}
		}

		private static int Run(string project, string arguments, string definition, out string log)
		{
			string definitionPath = Path.Combine(project, "package.definition");
			File.WriteAllText(definitionPath, definition);
			// A path starting with '/' reads as an option, so the definition is named relative to the working folder (bin/).
			string relative = new System.Uri(ResourceProgramRunner.BinPath("x")).MakeRelativeUri(new System.Uri(definitionPath)).ToString();
			return ResourceProgramRunner.Run("CreateResourcePackages.exe", arguments + " \"" + relative + "\"", out log);
		}
	}
}
