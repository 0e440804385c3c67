/*
 * Starts cspersistentpacker as a persistent packer from an XML definition and drives it through
 * PackResourceAsync. Pack turns the asynchronous call into a blocking one by waiting up to 60
 * seconds on an event that the completion callback sets. The first test packs a text list into a
 * project target, then into a derived target whose path comes from a CreateResource function
 * registered only for that call, and then asks for a packer class that does not exist. The second
 * runs the executable directly with a bad port and a bad mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using Tests.Resource;

namespace Tests.CsPersistentPacker
{
	/// <summary>
	/// The resource server's side (138 PersistentPacker) starts cspersistentpacker and sends it
	/// "PackResource" calls. The packer process finds the build folder as its project, whose assembly protocol names the
	/// example project.
	/// </summary>
	[TestFixture, Timeout(120000)]
	public class CsPersistentPackerTests
	{
		const string TextListPacker = "TextListPacker.dll,TextListPacker.TextListPacker";

		/// <summary>
		/// The callback stores its results in locals before setting the event, so once WaitOne
		/// returns, the flag and both texts are readable here; the pid callback is ignored.
		/// </summary>
		static bool Pack(PersistentPacker packer, string component, string source, string target, out string output, out string error)
		{
			bool success = false;
			string o = null, e = null;
			var done = new ManualResetEvent(false);
			packer.PackResourceAsync(component, new ResourceID(source), new ResourceID(target), new Dictionary<string, string> { { "t", "pc" } },
				pid => { }, (s, so, se) => { success = s; o = so; e = se; done.Set(); });
			Assert.IsTrue(done.WaitOne(60000), "no answer from cspersistentpacker");
			output = o;
			error = e;
			return success;
		}

		[Test]
		public void PacksThroughTheRemoteCallAndReportsUnknownPackers()
		{
			// The main dispatcher is process-wide, so it is set only when nothing has set one yet.
			if (RemoteCallManager.GetMainDispatcher() == null)
				RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			var doc = new XmlDocument();
			doc.LoadXml("<PersistentPacker name='Test010' isReentrant='false'><Exe>cspersistentpacker.exe</Exe></PersistentPacker>");
			var packer = new PersistentPacker();
			packer.Read(doc.DocumentElement);
			// A fresh relative folder name for each run; the project:/ target lands under it in
			// the bin folder, as the read of the packed file shows.
			string folder = "test-010-" + Guid.NewGuid().ToString("N");
			try
			{
				string output, error;
				Assert.IsTrue(Pack(packer, TextListPacker, "assembly:/texts/greetings.textlist",
					"project:/" + folder + "/greetings.pc_textlist", out output, out error), error);
				byte[] packed = File.ReadAllBytes(ResourceProgramRunner.BinPath(Path.Combine(folder, "greetings.pc_textlist")));
				StringAssert.StartsWith("ILET", System.Text.Encoding.ASCII.GetString(packed));

				// A derived target is created through the resource server, over the packer's own
				// connection; the packer writes beside the path the server names.
				string derivedPath = ResourceProgramRunner.BinPath(Path.Combine(folder, "derived.pc_textlist"));
				// CreateResource answers every ID with derivedPath, and the packer writes its
				// result to that path plus .packer_output, which the check after the finally looks
				// for.
				RemoteCallManager.Instance.RegisterFunction("CreateResource", new GenericDelegates.Func<string, ResourceID>(id => derivedPath), "PersistenPacker_Test010", RemoteCallManager.CallThreadPolicy.AnyThread);
				try
				{
					Assert.IsTrue(Pack(packer, TextListPacker, "assembly:/texts/greetings.textlist", "[assembly:/texts/greetings.textlist].pc_textlist", out output, out error), error);
				}
				finally
				{
					RemoteCallManager.Instance.UnregisterFunction("CreateResource", "PersistenPacker_Test010");
				}
				Assert.IsTrue(File.Exists(derivedPath + ".packer_output"));

				Assert.IsFalse(Pack(packer, "TextListPacker.dll,TextListPacker.NoSuchPacker", "project:/a.x", "project:/b.y", out output, out error));
				StringAssert.Contains("Unable to create packer component : TextListPacker.dll,TextListPacker.NoSuchPacker", error);
			}
			finally
			{
				// Disconnect ends the link to the packer process; the scratch folder is removed
				// only if it exists.
				packer.Disconnect();
				if (Directory.Exists(ResourceProgramRunner.BinPath(folder)))
					Directory.Delete(ResourceProgramRunner.BinPath(folder), true);
			}
		}

		[Test]
		public void RefusesABadPortOrMode()
		{
			string output;
			// Both bad invocations exit with -1 and explain the problem in the output.
			Assert.AreEqual(-1, ResourceProgramRunner.Run("cspersistentpacker.exe", "-ao CON_PORT none Reentrant", out output), output);
			StringAssert.Contains("A CON_PORT command-line argument was missing", output);
			Assert.AreEqual(-1, ResourceProgramRunner.Run("cspersistentpacker.exe", "-ao CON_PORT 1 Sometimes", out output), output);
			StringAssert.Contains("\"Reentrant\" or \"NonReentrant\" must be specified", output);
		}
	}
}
