/*
 * These tests run CreateResourcePackages.exe against a fresh copy of the example project. The
 * project's config points the resource server port at a free loopback port held by this process's
 * ConnectionListener. The program's resource requests arrive as LoadResource and GetResourceMD5s
 * remote calls, answered by handlers each test registers over files it packs itself. SetUp writes
 * the config, sets a thread-pool main dispatcher and starts the listener. TearDown stops it,
 * unregisters both functions so the next test can register them again, and deletes the copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using Tests.Resource;

namespace Tests.CreateResourcePackages
{
	/// <summary>
	/// CreateResourcePackages run as a program. The program's resource database connects to the
	/// resource server's port of the project; a listener of this process takes that connection.
	/// </summary>
	[TestFixture]
	public class CreateResourcePackagesTests
	{
		/// <summary>
		/// Path of this test's project copy, created in SetUp and deleted in TearDown.
		/// </summary>
		private string project;
		/// <summary>
		/// Takes the program's connection on the port written into the config.
		/// </summary>
		private ConnectionListener listener;

		[SetUp]
		public void SetUp()
		{
			project = ResourceProgramRunner.CopyExampleProject();
			// Binding port 0 lets the system choose a free port, which is read back and released
			// so the listener can start on it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// Replaces the whole config: the server's local port, plus one assembly protocol
			// rooted at the project's assembly folder, scanned and monitored.
			File.WriteAllText(Path.Combine(project, "resource-config.ini"), "[resource-server]\nlocalPort=" + port + "\n\n[resource-protocols]\nassembly=project:/assembly, scan, monitor\n");
			// Incoming remote calls, including the registered handlers below, run on the thread
			// pool.
			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			listener = new ConnectionListener();
			string error;
			Assert.IsTrue(listener.Start(port, out error), error);
		}

		[TearDown]
		public void TearDown()
		{
			listener.Stop();
			Singleton<RemoteCallManager>.Instance.UnregisterFunction("LoadResource", "");
			Singleton<RemoteCallManager>.Instance.UnregisterFunction("GetResourceMD5s", "");
			Directory.Delete(project, true);
		}

		[Test]
		public void RefusesBadArgumentsAndDefinitions()
		{
			string dest = Path.Combine(project, "out");
			string prefix = "-ao ProjectPath \"" + project + "\" /destpath=\"" + dest + "\" /platform=pc ";
			string root = "[assembly:/lists/example.resourcelist].pc_resourcelist";
			string log;

			// Without /destpath the run exits with 1 before reading the definition.
			Assert.AreEqual(1, Run(project, "/platform=pc", "[chunk]\n" + root, out log), log);
			Assert.That(log, Does.Contain("DestPath is missing."));

			// A definition with no [patchlevel=...] line.
			Assert.AreEqual(1, Run(project, prefix, "[chunk]\n" + root + "\n", out log), log);
			Assert.That(log, Does.Contain("Patch level was not defined"));

			Assert.AreEqual(1, Run(project, prefix, "[patchlevel=-1]\n[chunk]\n" + root + "\n[dlc patch=0]\n" + root + "\n[chunk]\n" + root + "\n", out log), log);
			Assert.That(log, Does.Contain("All [chunk] definitions must precede the first [dlc] definition. Encountered at line 5"));

			Assert.AreEqual(1, Run(project, prefix, "[patchlevel=-1]\n" + root + "\n", out log), log);
			// The root id is the second line, index 1, with no [chunk] above it.
			Assert.That(log, Does.Contain("A [chunk] definition must precede the first root resource at line 1"));

			Assert.AreEqual(1, Run(project, prefix, "# comment\n[patchlevel=1001]\n[chunk]\n" + root + "\n", out log), log);
			Assert.That(log, Does.Contain("Invalid patchlevel '1001' on line 1"));

			// Patch level 0 needs /patchbase, which this prefix lacks.
			Assert.AreEqual(1, Run(project, prefix, "[patchlevel=0]\n[chunk]\n" + root + "\n#end\nnot an id\n", out log), log);
			Assert.That(log, Does.Contain("patch level != -1 and no patch base given"));
			// None of the failing runs created the destination folder.
			Assert.IsFalse(Directory.Exists(dest));
		}

		/// <summary>
		/// A full build of one chunk, then a patch build against it: this process answers the
		/// resource server's LoadResource and GetResourceMD5s with packed files it wrote.
		/// </summary>
		[Test]
		public void BuildsPackagesAndPatchOfChangedResources()
		{
			string root = "[assembly:/lists/example.resourcelist].pc_resourcelist";
			string child = "[assembly:/texts/greetings.textlist].pc_textlist";
			var files = new Dictionary<ResourceID, string>();
			var md5s = new Dictionary<ResourceID, MD5>();
			// The child is packed first because the root's header references it; the root holds 2
			// data bytes and the child 3.
			Pack(files, md5s, child, "TELI", new byte[] { 1, 2, 3 }, null);
			Pack(files, md5s, root, "RESL", new byte[] { 4, 5 }, child);
			// Ids without a packed file get "[invalid-path]"; GetResourceMD5s looks ids up
			// directly and throws for an unknown one.
			Singleton<RemoteCallManager>.Instance.RegisterFunction("LoadResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID>((id, priority, ancestor) =>
				new LoadResourceResult { filePath = files.ContainsKey(id) ? files[id] : "[invalid-path]" }), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceMD5s", new GenericDelegates.Func<List<MD5>, List<ResourceID>>(ids =>
				ids.Select(id => md5s[id]).ToList()), "", RemoteCallManager.CallThreadPolicy.ThreadPool);

			string full = Path.Combine(project, "full");
			string log;
			// A full build uses level -1 and no patch base.
			Assert.AreEqual(0, Run(project, "-ao ProjectPath \"" + project + "\" /destpath=\"" + full + "\" /platform=pc ", "[patchlevel=-1]\n[chunk]\n" + root + "\n", out log), log);
			Assert.That(File.ReadAllText(Path.Combine(full, "graph.xml")), Does.Contain(child));
			// One line for each resource: the root and its referenced child.
			Assert.AreEqual(2, File.ReadAllLines(Path.Combine(full, "chunk0.md5")).Length, log);
			long size = new FileInfo(Path.Combine(full, "chunk0.rpkg")).Length;
			// The data alone is 3 + 2 = 5 bytes, so the package must hold more than that.
			Assert.Greater(size, 5);
			Assert.IsTrue(File.Exists(Path.Combine(full, "packagedefinition.txt")));

			// The child's new 4 bytes go to a new file, "TELI4.packed", with a new MD5, while the
			// root stays as it was.
			Pack(files, md5s, child, "TELI", new byte[] { 9, 9, 9, 9 }, null);
			string patch = Path.Combine(project, "patch");
			Assert.AreEqual(0, Run(project, "-ao ProjectPath \"" + project + "\" /destpath=\"" + patch + "\" /platform=pc /patchbase=\"" + full + "\" ", "[patchlevel=0]\n[chunk]\n" + root + "\n", out log), log);
			// The chunk package keeps the base's size, and patch0.md5 lists only the changed
			// child.
			Assert.AreEqual(size, new FileInfo(Path.Combine(patch, "chunk0.rpkg")).Length);
			var patched = File.ReadAllLines(Path.Combine(patch, "patch0.md5"));
			Assert.AreEqual(1, patched.Length, log);
			Assert.That(patched[0], Does.StartWith(child));

			// Patch level 1 changes nothing, so it writes no patch1; level 2 builds on it.
			string patch1 = Path.Combine(project, "patch1");
			Assert.AreEqual(0, Run(project, "-ao ProjectPath \"" + project + "\" /destpath=\"" + patch1 + "\" /platform=pc /patchbase=\"" + patch + "\" ", "[patchlevel=1]\n[chunk]\n" + root + "\n", out log), log);
			Assert.IsFalse(File.Exists(Path.Combine(patch1, "patch1.rpkg")));
			// The child changes again (2 bytes, "TELI2.packed"), so level 2 has something to write
			// against the level 1 output.
			Pack(files, md5s, child, "TELI", new byte[] { 7, 7 }, null);
			string patch2 = Path.Combine(project, "patch2");
			Assert.AreEqual(0, Run(project, "-ao ProjectPath \"" + project + "\" /destpath=\"" + patch2 + "\" /platform=pc /patchbase=\"" + patch1 + "\" ", "[patchlevel=2]\n[chunk]\n" + root + "\n", out log), log);
			// Level 2 writes patch0.rpkg, and its patch2.md5 holds just the child.
			Assert.IsTrue(File.Exists(Path.Combine(patch2, "patch0.rpkg")));
			Assert.That(File.ReadAllLines(Path.Combine(patch2, "patch2.md5")).Single(), Does.StartWith(child));
		}

		/// <summary>
		/// The resource can no longer be loaded when its package is written: the run ends with an
		/// error instead of leaving the later disk writes waiting.
		/// </summary>
		[Test]
		public void EndsWhenAPackageWriteFails()
		{
			string root = "[assembly:/lists/example.resourcelist].pc_resourcelist";
			var files = new Dictionary<ResourceID, string>();
			var md5s = new Dictionary<ResourceID, MD5>();
			// Only the root is packed, and it references nothing.
			Pack(files, md5s, root, "RESL", new byte[] { 4, 5 }, null);
			int loads = 0;
			// The first load, counted atomically across thread-pool calls, gets the file; every
			// later load gets an invalid path, so reloading the resource to write its package
			// fails.
			Singleton<RemoteCallManager>.Instance.RegisterFunction("LoadResource", new GenericDelegates.Func<LoadResourceResult, ResourceID, int, ResourceID>((id, priority, ancestor) =>
				new LoadResourceResult { filePath = System.Threading.Interlocked.Increment(ref loads) == 1 ? files[id] : "[invalid-path]" }), "", RemoteCallManager.CallThreadPolicy.ThreadPool);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceMD5s", new GenericDelegates.Func<List<MD5>, List<ResourceID>>(ids =>
				ids.Select(id => md5s[id]).ToList()), "", RemoteCallManager.CallThreadPolicy.ThreadPool);

			string log;
			// Any non-zero exit passes; the run must end rather than hang.
			Assert.AreNotEqual(0, Run(project, "-ao ProjectPath \"" + project + "\" /destpath=\"" + Path.Combine(project, "full") + "\" /platform=pc ", "[patchlevel=-1]\n[chunk]\n" + root + "\n", out log), log);
		}

		/// <summary>
		/// Writes a header, then the data, to a file named by type and data length (e.g.
		/// "TELI3.packed"). It then records that path and the MD5 of the whole file under the id,
		/// replacing any earlier entry.
		/// </summary>
		private void Pack(Dictionary<ResourceID, string> files, Dictionary<ResourceID, MD5> md5s, string id, string type, byte[] data, string reference)
		{
			var header = new ResourceHeader(type, "pc") { DataSize = data.Length };
			// The reference is stored in the header, which is how the root's child reaches
			// graph.xml.
			if (reference != null)
				header.AddReferencedResource(new ResourceID(reference));
			string path = Path.Combine(project, type + data.Length + ".packed");
			using (var stream = File.Create(path))
			{
				header.WriteToStream(stream, true);
				stream.Write(data, 0, data.Length);
			}
			files[new ResourceID(id)] = path;
			md5s[new ResourceID(id)] = new MD5(File.ReadAllBytes(path));
		}

		private static int Run(string project, string arguments, string definition, out string log)
		{
			// Each run overwrites the same definition file.
			string definitionPath = Path.Combine(project, "package.definition");
			File.WriteAllText(definitionPath, definition);
			// A path starting with '/' reads as an option, so the definition is named relative to the working folder (bin/).
			string relative = new System.Uri(ResourceProgramRunner.BinPath("x")).MakeRelativeUri(new System.Uri(definitionPath)).ToString();
			// The URI is made relative from a file inside bin/, so the path is relative to that
			// folder; the program's exit code is returned and its output goes to log.
			return ResourceProgramRunner.Run("CreateResourcePackages.exe", arguments + " \"" + relative + "\"", out log);
		}
	}
}
