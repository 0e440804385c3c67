/*
 * Runs ResourceScanner2.exe under mono the way the resource server launches it, with this test
 * listening on a loopback port in the server's place. The first test binds a free port, passes it
 * as CON_PORT, accepts the scanner's connection and registers it for remote calls. It then polls
 * GetResourceChildren until the texts folder has been filed, and expects the scanner to end with
 * exit code 0 once the connection drops. The second test checks the exit code and message when
 * CON_PORT is not a port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using Tests.Resource;

namespace Tests.ResourceScanner
{
	/// <summary>
	/// ResourceScanner2.exe started as the resource server starts it, with this test in the
	/// server's place on a loopback port.
	/// </summary>
	[TestFixture, Timeout(240000)]
	public class ResourceScanner2Tests
	{
		[Test]
		public void Main_FilesTheProjectInTheMetaDatabaseAndAnswersTheServer()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			var listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Port 0 lets the system pick a free port, which is read back two lines below and
			// handed to the scanner.
			listenSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			listenSocket.Listen(1);
			int port = ((IPEndPoint)listenSocket.LocalEndPoint).Port;

			// The build-rules path is wrapped in escaped quotes inside the outer quotes, so the
			// quotes themselves reach the scanner as part of the argument.
			var info = new ProcessStartInfo("mono", string.Format("\"{0}\" -ao NonInteractiveMode 1 -ao ProjectPath \"{1}\" -ao CON_PORT {2} -ao BUILD_RULES \"\\\"{3}\\\"\"",
				ResourceProgramRunner.BinPath("ResourceScanner2.exe"), project, port, Path.Combine(project, "buildrules.xml")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
			};
			// Mono's MONO_IOMAP=all makes file lookups ignore case and accept backslash
			// separators.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using(var process = Process.Start(info))
			{
				// Empty handlers plus the asynchronous reads below drain both redirected pipes, so
				// the child never blocks on a full pipe.
				process.OutputDataReceived += (s, e) => { };
				process.ErrorDataReceived += (s, e) => { };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				try
				{
					RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
					// Accept blocks until the scanner connects.
					Connection scanner = new ServerConnection(listenSocket).Accept();
					// The name registered here is the site the Call invocations below go through.
					Singleton<RemoteCallManager>.Instance.RegisterIncomingRemoteSite(scanner, "ResourceScanner");

					// The scanner starts scanning 30 s after it starts.
					var texts = new ResourceID("assembly:/texts");
					List<ResourceID> children = null;
					// Polls once a second for at most 120 tries and stops as soon as the list is
					// non-empty; if the folder never appears, children stays null or empty and the
					// assertion below fails.
					for(int i = 0; i < 120 && (children == null || children.Count == 0); i++)
					{
						Thread.Sleep(1000);
						children = (List<ResourceID>)Singleton<RemoteCallManager>.Instance.Call(scanner, "GetResourceChildren", texts);
					}
					// Equivalence ignores order, but the folder must hold exactly this one child.
					CollectionAssert.AreEquivalent(new[] { new ResourceID("assembly:/texts/greetings.textlist") }, children);
					CollectionAssert.Contains((List<ResourceID>)Singleton<RemoteCallManager>.Instance.Call(scanner, "GetResourceChildren", new ResourceID("assembly:/")), texts);
					Assert.IsTrue(File.Exists(Path.Combine(project, "g2metadata2.sdf")));

					// Dropping the connection is the only signal given for the scanner to end.
					scanner.Disconnect();
					Assert.IsTrue(process.WaitForExit(60000), "the scanner goes on after the server left");
					Assert.AreEqual(0, process.ExitCode);
				}
				finally
				{
					// Kills a scanner still running, for example after a failed assertion, and
					// closes the listener in every case.
					if(!process.HasExited)
						process.Kill();
					listenSocket.Close();
				}
			}
		}

		[Test]
		public void Main_WithoutAServerPortRefusesToStart()
		{
			string output;
			// "none" is not a port number, so the scanner must refuse to start with -1 and name
			// the missing argument.
			Assert.AreEqual(-1, ResourceProgramRunner.Run("ResourceScanner2.exe", "-ao CON_PORT none -ao BUILD_RULES rules.xml", out output));
			StringAssert.Contains("CON_PORT command-line argument was missing", output);
		}
	}
}
