/*
 * Runs SugarRefinery.exe under mono on an HTML script and reads back the conversation files it
 * writes beside it. Run starts the process with redirected input and output, feeds one key for the
 * prompt the program waits on at the end, then reads all output and waits up to 60 s for exit. The
 * test checks that a Nomenclature paragraph becomes a folder with a .sweetDialog file, that a
 * paragraph with a stray dialog line is reported and gets no folder, and that no arguments give
 * the usage text and exit 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace Tests.Sweet
{
	[TestFixture, Timeout(120000)]
	public class SugarRefineryTests
	{
		static int Run(string arguments, out string output)
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "SugarRefinery.exe") + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardInput = true,
			};
			using (var process = Process.Start(info))
			{
				try
				{
					process.StandardInput.Write("x"); // the key it waits for at the end
					process.StandardInput.Close();
				}
				catch (IOException)
				{
					// the usage run ends without waiting for a key, and may be gone already
				}
				// Output is read to its end before WaitForExit, so a full output pipe cannot stall
				// the child while the test waits.
				output = process.StandardOutput.ReadToEnd();
				Assert.IsTrue(process.WaitForExit(60000), output);
				return process.ExitCode;
			}
		}

		[Test]
		public void ConvertsEachNomenclatureParagraphToAConversationAndDropsOnesWithErrors()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sugarrefinery_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string html = Path.Combine(dir, "script.htm");
				// IntroScene has a description, BOB with an emotion, a dialog line split over two
				// source lines with &nbsp;, a recorded dialog line, then ANNA's line; Broken has a
				// dialog line with no character before it.
				File.WriteAllText(html, "<html><body><p class=MsoNormal>Front matter</p>\n" +
					"<p class=Nomenclature>Intro/Scene</p><p class=Description>Bob enters.</p><p class=Character>BOB</p>\n" +
					"<p class=Emotion>(tired)</p><p class=Dialog>Hello&nbsp;there,\nfriend.</p><p class=DialogRecorded>How are you?</p>\n" +
					"<p class=Character>ANNA</p><p class=Dialog>Fine.</p><p class=MsoNormal>&nbsp;</p>\n" +
					"<p class=Nomenclature>Broken</p><p class=Dialog>Stray line</p><p class=MsoNormal>&nbsp;</p></body></html>");
				string output;
				Assert.AreEqual(0, Run("\"" + html + "\"", out output), output);
				StringAssert.Contains("** Error: Stray dialog line", output);
				StringAssert.Contains("Created 2 conversations", output);
				Assert.IsFalse(Directory.Exists(Path.Combine(dir, "Broken")));

				var issues = new ErrorList();
				ConversationModel conversation;
				// The folder and file name drop the slash from 'Intro/Scene'.
				using (var stream = File.OpenRead(Path.Combine(dir, "IntroScene", "IntroScene.sweetDialog")))
					conversation = ConversationModelFactory.LoadFromStream(stream, "IntroScene.sweetDialog", issues);
				Assert.IsFalse(issues.Any(), issues.AllIssues());
				Assert.AreEqual(2, conversation.DialogItemCount);
				Assert.AreEqual("Bob enters.", conversation[0].Action);
				Assert.AreEqual("BOB", conversation[0].CharacterName);
				Assert.AreEqual("(tired)", conversation[0].Parenthetical);
				// BOB's two dialog paragraphs join with a newline, while &nbsp; and the source
				// line break each become a space; the DialogRecorded paragraph sets IsRecorded to
				// 'true'.
				Assert.AreEqual("Hello there, friend.\nHow are you?", conversation[0].ObtainTranslation("xx"));
				Assert.AreEqual("true", conversation[0].ObtainCustomColumnValue("IsRecorded"));
				Assert.AreEqual("Fine.", conversation[1].ObtainTranslation("xx"));

				// Empty arguments give the usage text and exit code 1.
				Assert.AreEqual(1, Run("", out output));
				StringAssert.Contains("Usage: SugarRefinery <filename>", output);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
