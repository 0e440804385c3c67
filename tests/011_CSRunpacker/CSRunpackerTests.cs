/*
 * Runs csrunpacker.exe as a child process in three cases. The first packs a text list from a
 * copied example project. The second gives too few arguments and then an unknown packer class. The
 * third uses a packer that throws on the main thread and again on a pool thread during exit.
 * FailingWhileExitingPacker is named by assembly and full type name, the same component form the
 * text list packer uses, and only the exit code is checked in that case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using Tests.Resource;

namespace Tests.CSRunpacker
{
	[TestFixture, Timeout(120000)]
	public class CSRunpackerTests
	{
		const string TextListPacker = "TextListPacker.dll,TextListPacker.TextListPacker";

		[Test]
		public void PacksATextListOfTheExampleProject()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			try
			{
				string output;
				int exitCode = ResourceProgramRunner.Run("csrunpacker.exe", "-ao ProjectPath \"" + project + "\" " + TextListPacker
					+ " assembly:/out/greetings.pc_textlist assembly:/texts/greetings.textlist -t:pc", out output);
				Assert.AreEqual(0, exitCode, output);

				byte[] packed = File.ReadAllBytes(Path.Combine(project, "assembly", "out", "greetings.pc_textlist"));
				Assert.AreEqual("ILET", Encoding.ASCII.GetString(packed, 0, 4));
				// The whole file is decoded so the zero-terminated strings show up with their
				// terminators; the first four bytes alone hold the tag.
				string text = Encoding.UTF8.GetString(packed);
				StringAssert.Contains("Hello\0", text);
				StringAssert.Contains("Good bye\0", text);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		[Test]
		public void WrongArgumentsAndUnknownPackersFail()
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("csrunpacker.exe", TextListPacker + " assembly:/out/a.pc_textlist", out output));
			StringAssert.Contains("Invalid command line arguments.", output);

			Assert.AreEqual(1, ResourceProgramRunner.Run("csrunpacker.exe", "TextListPacker.dll,TextListPacker.NoSuchPacker assembly:/a.x assembly:/b.y", out output));
			StringAssert.Contains("Packer not found: TextListPacker.dll,TextListPacker.NoSuchPacker", output);
		}

		[Test]
		public void APackerThatFailsEndsWithOneWhenAnotherThreadFailsDuringTheExit()
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("csrunpacker.exe", "Tests.dll," + typeof(FailingWhileExitingPacker).FullName + " assembly:/a.x assembly:/b.y", out output), output);
		}
	}

	/// <summary>
	/// Fails on csrunpacker's main thread; as the program exits, a pool thread fails too (as the
	/// resource database's connect does when the program ends while it runs).
	/// </summary>
	public class FailingWhileExitingPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			var exiting = new ManualResetEvent(false);
			// The ProcessExit handler releases the pool thread and then holds the exit for a
			// second, which gives that thread time to throw while the process is ending.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => { exiting.Set(); Thread.Sleep(1000); };
			ThreadPool.QueueUserWorkItem(_ => { exiting.WaitOne(); throw new InvalidOperationException("Failed while the program exits"); });
			throw new InvalidOperationException("The packer failed");
		}
	}
}
