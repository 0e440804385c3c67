using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using NUnit.Framework;
using Tests.Resource;

namespace Tests.ResourceServer
{
	[TestFixture, Timeout(300000)]
	public class ResourceServerTests
	{
		/// <summary>
		/// Runs the resource server on a copy of the example project with its ports moved to port
		/// and port + 1, hands the steps the project and its -ao ProjectPath option, then ends it.
		/// </summary>
		static void RunServerOnExampleCopy(int port, Action<string, string, Process> steps)
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", port.ToString()).Replace("15124", (port + 1).ToString()));
			string projectOption = "-ao ProjectPath \"" + project + "\" ";
			var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption)
			{
				UseShellExecute = false,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
			};
			using (Process server = Process.Start(info))
			{
				try
				{
					WaitForPort(port);
					steps(project, projectOption, server);
				}
				finally
				{
					ResourceProgramRunner.EndServer(server, project);
					Directory.Delete(project, true);
				}
			}
		}

		/// <summary>
		/// The resource server, started on a copy of the example project (its own ports), builds a
		/// derived resource through its build rule and cspersistentpacker, answers where it lies,
		/// and fails a derived resource whose source does not exist.
		/// </summary>
		[Test]
		public void BuildsDerivedResourcesThroughThePersistentPacker()
		{
			RunServerOnExampleCopy(15173, (project, projectOption, server) =>
			{
				string output;
				string id = "[assembly:/texts/greetings.textlist].pc_textlist";
				Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource " + id, out output), output);

				Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath " + id, out output), output);
				string folder = Path.Combine(project, "Runtime", "Head");
				string path = Array.Find(output.Split('\n'), line => line.StartsWith(folder));
				Assert.IsNotNull(path, output);
				// A packer may name the resource in another case (226's pc_sweetText): the same file.
				Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath [assembly:/texts/greetings.textlist].PC_TextList", out output), output);
				StringAssert.Contains(path, output);
				string packed = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path.Trim()));
				StringAssert.Contains("Hello", packed);
				StringAssert.Contains("Good bye", packed);

				Assert.AreNotEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource [assembly:/texts/missing.textlist].pc_textlist", out output), output);
			});
		}

		/// <summary>
		/// The resource server stays up while clients connect and leave, ten at a time (under Mono
		/// 141's Connection crashed the server, SIGSEGV in Thread.Join, after a few hundred), and
		/// then still answers.
		/// </summary>
		[Test]
		public void ServerOutlivesClientsThatConnectAndLeave()
		{
			RunServerOnExampleCopy(15177, (project, projectOption, server) =>
			{
				int left = 1500;
				var clients = Enumerable.Range(0, 10).Select(i => new Thread(() =>
				{
					while (Interlocked.Decrement(ref left) >= 0 && !server.HasExited)
					{
						try { new TcpClient("127.0.0.1", 15177).Close(); }
						catch (SocketException) { }
						Thread.Sleep(10);
					}
				})).ToList();
				clients.ForEach(client => client.Start());
				clients.ForEach(client => client.Join());
				Thread.Sleep(1000);
				Assert.IsFalse(server.HasExited, "the server ended");
				string output;
				Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath assembly:/texts/greetings.textlist", out output), output);
			});
		}

		/// <summary>
		/// A resource built by one server is uploaded to the resource cache server (on this machine,
		/// its shares a folder named in resource-config.ini), and a second server on a fresh copy of
		/// the project downloads it instead of packing it.
		/// </summary>
		[Test]
		public void SecondServerDownloadsTheResourceTheFirstUploaded()
		{
			string shares = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(shares);
			var cache = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("ResourceCacheServer.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = shares });
			var histories = new string[2];
			try
			{
				Assert.AreEqual("ResourceCacheServer running...", cache.StandardOutput.ReadLine());
				for (int i = 0; i < 2; i++)
				{
					string project = ResourceProgramRunner.CopyExampleProject();
					string config = Path.Combine(project, "resource-config.ini");
					File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15177\nenableCacheUpload=1").Replace("15124", "15178")
						+ "\n[resource-cache]\nserver=127.0.0.1\nshares=" + shares + "\n");
					string projectOption = "-ao ProjectPath \"" + project + "\" ";
					using (Process server = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption) { UseShellExecute = false, WorkingDirectory = TestContext.CurrentContext.TestDirectory }))
					{
						try
						{
							WaitForPort(15177);
							Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource [assembly:/texts/greetings.textlist].pc_textlist", out histories[i]), histories[i]);
							for (int wait = 0; i == 0 && wait < 100 && Directory.GetFiles(Path.Combine(shares, "ResourceCacheServerData")).Length == 0; wait++)
								Thread.Sleep(100);
						}
						finally
						{
							ResourceProgramRunner.EndServer(server, project);
							Directory.Delete(project, true);
						}
					}
				}
				StringAssert.DoesNotContain("Downloaded", histories[0]);
				StringAssert.Contains("Downloaded", histories[1]);
			}
			finally
			{
				cache.Kill();
				cache.WaitForExit(5000);
				Directory.Delete(shares, true);
			}
		}

		/// <summary>
		/// On a project of its own (sources that bin/'s project lacks; a path relative to where it
		/// starts), the server builds a text list through cspersistentpacker and a resource list
		/// through csrunpacker, keeps the
		/// scanner's database in that project, and rebuilds after a source edit without ending.
		/// </summary>
		[Test]
		public void BuildsItsOwnProjectThroughBothPackersAndRebuildsAfterAnEdit()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15175").Replace("15124", "15176"));
			string source = Path.Combine(project, "assembly", "texts", "mine.textlist");
			File.WriteAllText(source, "<TextList>\n  <Entry name=\"A\">First</Entry>\n</TextList>\n");
			File.WriteAllText(Path.Combine(project, "assembly", "lists", "mine.resourcelist"), "[assembly:/texts/mine.textlist].pc_textlist\n");
			// A rule whose packer program does not exist fails its build and leaves the server running.
			string rules = Path.Combine(project, "buildrules.xml");
			File.WriteAllText(rules, File.ReadAllText(rules).Replace("<PersistentPacker name=", "<BuildObject type=\"Tool.Build.DerivedResourceIDBuildRule\" name=\"Missing\"><TargetExtension>pc_missing</TargetExtension><SourceExtension>textlist</SourceExtension><CommandLine>nosuchpacker.exe</CommandLine></BuildObject>\n  <PersistentPacker name="));
			string projectOption = "-ao ProjectPath \"" + project + "\" ";
			// Started beside the project, which it is given relative to there.
			var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 -ao ProjectPath " + Path.GetFileName(project))
			{
				UseShellExecute = false,
				WorkingDirectory = Path.GetDirectoryName(project),
			};
			using (Process server = Process.Start(info))
			{
				try
				{
					WaitForPort(15175);
					string output;
					string textList = "[assembly:/texts/mine.textlist].pc_textlist";
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource [assembly:/lists/mine.resourcelist].pc_resourcelist", out output), output);
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource " + textList, out output), output);
					Assert.IsTrue(File.Exists(Path.Combine(project, "g2metadata2.sdf")), "the scanner's database is not in the project");
					Assert.AreNotEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource [assembly:/texts/mine.textlist].pc_missing", out output), output);
					Assert.IsFalse(server.HasExited, "the server ended on a packer it could not start");

					File.WriteAllText(source, "<TextList>\n  <Entry name=\"A\">Second</Entry>\n</TextList>\n");
					Thread.Sleep(5000);
					Assert.IsFalse(server.HasExited, "the server ended after a source edit");
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource " + textList, out output), output);
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath " + textList, out output), output);
					string path = Array.Find(output.Split('\n'), line => line.StartsWith(Path.Combine(project, "Runtime", "Head")));
					StringAssert.Contains("Second", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path.Trim())));
					Assert.IsFalse(server.HasExited);
				}
				finally
				{
					ResourceProgramRunner.EndServer(server, project);
					Directory.Delete(project, true);
				}
			}
		}

		/// <summary>
		/// Closing the server's window (its close box) ends the server, and with it the scanner,
		/// which runs until its connection drops.
		/// </summary>
		[Test]
		public void ClosingItsWindowEndsTheServerAndItsScanner()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15171").Replace("15124", "15172"));
			using (Process server = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao ProjectPath \"" + project + "\"") { UseShellExecute = false }))
			{
				try
				{
					for (int attempt = 0; attempt < 240 && !CloseWindow("Resource Server"); attempt++)
						Thread.Sleep(250);
					Assert.IsTrue(server.WaitForExit(30000), "the server runs on after its window closed");
					Assert.AreEqual(0, server.ExitCode);
					for (int attempt = 0; attempt < 240 && ResourceProgramRunner.Started(project).Any(); attempt++)
						Thread.Sleep(250);
					CollectionAssert.IsEmpty(ResourceProgramRunner.Started(project), "the scanner runs on");
				}
				finally
				{
					ResourceProgramRunner.EndServer(server, project);
					Directory.Delete(project, true);
				}
			}
		}

		/// <summary>
		/// Closing the window while the server still loads a large runtime-ID map (it loads in the
		/// background) ends the server normally once the map is read.
		/// </summary>
		[Test]
		public void ClosingItsWindowWhileItLoadsTheRuntimeIDMapEndsTheServer()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15181").Replace("15124", "15182"));
			Directory.CreateDirectory(Path.Combine(project, "Runtime"));
			using (var map = new StreamWriter(new System.IO.Compression.GZipStream(File.Create(Path.Combine(project, "Runtime", "runtimeresourceids.gz")), System.IO.Compression.CompressionMode.Compress)))
				for (int i = 0; i < 1000000; i++)
					map.WriteLine("|{0:X16}| assembly:/map/{0}.entity", i);
			using (Process server = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao ProjectPath \"" + project + "\"") { UseShellExecute = false }))
			{
				try
				{
					for (int attempt = 0; attempt < 240 && !CloseWindow("Resource Server"); attempt++)
						Thread.Sleep(250);
					Assert.IsTrue(server.WaitForExit(120000), "the server runs on after its window closed");
					Assert.AreEqual(0, server.ExitCode);
				}
				finally
				{
					ResourceProgramRunner.EndServer(server, project);
					Directory.Delete(project, true);
				}
			}
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, IntPtr[] clientMessage);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
		delegate int XErrorHandler(IntPtr display, IntPtr error);
		[DllImport("libX11.so.6")] static extern IntPtr XSetErrorHandler(XErrorHandler handler);
		[DllImport("libX11.so.6")] static extern IntPtr XSetErrorHandler(IntPtr handler);
		// A window that goes away between XQueryTree and the calls on it raises BadWindow, on which
		// libX11's default handler would end the whole test run: ignored while the windows are looked at.
		static readonly XErrorHandler IgnoreError = (display, error) => 0;

		/// <summary>
		/// Asks the top-level window of the display whose title starts with the text to close, as a
		/// window manager's close box does (WM_DELETE_WINDOW); false when there is none.
		/// </summary>
		static bool CloseWindow(string title)
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero), root, parent, children, name;
			int count;
			bool found = false;
			IntPtr previous = XSetErrorHandler(IgnoreError);
			XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
			for (int i = 0; i < count; i++)
			{
				IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
				if (XFetchName(display, window, out name) == 0 || !Marshal.PtrToStringAnsi(name).StartsWith(title))
					continue;
				// An XClientMessageEvent: type, serial, send_event, display, window, message_type, format, data.
				var message = new IntPtr[24];
				message[0] = (IntPtr)33;
				message[3] = display;
				message[4] = window;
				message[5] = XInternAtom(display, "WM_PROTOCOLS", false);
				message[6] = (IntPtr)32;
				message[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
				found = XSendEvent(display, window, false, IntPtr.Zero, message) != 0;
			}
			XCloseDisplay(display);
			XSetErrorHandler(previous);
			return found;
		}

		static void WaitForPort(int port)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				try
				{
					using (var client = new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Assert.Fail("the resource server did not listen on port {0}", port);
		}
	}
}
