/*
 * Runs TextListSubstituter's entry point in this process on templates with {loc:language,name}
 * placeholders and a folder of textlist files. SetUp writes English and German menu lists to a new
 * folder for each test, and TearDown removes it. RunMain loads the executable by path, calls its
 * Main with the given switches and returns its exit code.
 */
using System.IO;
using System.Text;
using NUnit.Framework;

namespace Tests.TextListSubstituter
{
	[TestFixture]
	public class TextListSubstituterTests
	{
		string dir;

		[SetUp]
		public void SetUp()
		{
			dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "lists"));
			// The English list has Start and Quit, the German one only Start, so Quit has to fall
			// back for de.
			File.WriteAllText(Path.Combine(dir, "lists", "menu_en.textlist"),
				"<TextList><Entry name=\"Start\">Press start to continue</Entry><Entry name=\"Quit\">Quit &amp; leave</Entry></TextList>");
			File.WriteAllText(Path.Combine(dir, "lists", "menu_de.textlist"),
				"<TextList><Entry name=\"Start\">Start drücken</Entry></TextList>");
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(dir, true);
		}

		static int RunMain(params string[] args)
		{
			var assembly = System.Reflection.Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "TextListSubstituter.exe"));
			// The cast assumes Main takes a string array and returns int.
			return (int)assembly.EntryPoint.Invoke(null, new object[] { args });
		}

		[Test]
		public void Main_FillsPlaceholdersFromTextListsInAFolder()
		{
			string template = Path.Combine(dir, "game.template");
			string output = Path.Combine(dir, "game.out");
			// Four cases: a name found in de, a name found only in en, a name in no list, and a
			// language with no list.
			File.WriteAllText(template, "a={loc:de,Start}\nb={loc:de,Quit}\nc={loc:en,Missing}\nd={loc:xx,Start}\n", Encoding.UTF8);

			int exit = RunMain("/templatefile=" + template, "/outputfile=" + output, "/encoding=utf8", Path.Combine(dir, "lists"));

			Assert.AreEqual(0, exit);
			string[] lines = File.ReadAllLines(output, Encoding.UTF8);
			Assert.AreEqual("a=Start drücken", lines[0]);
			// The missing German entry is taken from English, wrapped as "(de)…...", and its text
			// stays escaped as &amp;.
			Assert.AreEqual("b=(de)Quit &amp; leave...", lines[1]);
			// An unknown name gives the escaped placeholder text.
			Assert.AreEqual("c=&lt;String Placeholder&gt;", lines[2]);
			// An unknown language gives the same placeholder.
			Assert.AreEqual("d=&lt;String Placeholder&gt;", lines[3]);
		}

		[Test]
		public void Main_ReadsEveryEntryOfATextListWithComments()
		{
			// XML comments between entries must not stop the reading; both entries are expected.
			File.WriteAllText(Path.Combine(dir, "lists", "menu_fr.textlist"),
				"<TextList><!-- menu --><Entry name=\"Start\">Appuyez</Entry><!-- end of menu --><Entry name=\"Quit\">Quitter</Entry></TextList>");
			string template = Path.Combine(dir, "game.template");
			string output = Path.Combine(dir, "game.out");
			File.WriteAllText(template, "a={loc:fr,Start}\nb={loc:fr,Quit}\n", Encoding.UTF8);

			int exit = RunMain("/templatefile=" + template, "/outputfile=" + output, "/encoding=utf8", Path.Combine(dir, "lists"));

			Assert.AreEqual(0, exit);
			CollectionAssert.AreEqual(new[] { "a=Appuyez", "b=Quitter" }, File.ReadAllLines(output, Encoding.UTF8));
		}

		[Test]
		public void Main_RejectsMissingSwitchesAndUnknownEncoding()
		{
			// A missing /templatefile, an unsupported encoding name and a list folder that does
			// not exist each give exit code 1.
			Assert.AreEqual(1, RunMain("/outputfile=x", "/encoding=utf8"));
			Assert.AreEqual(1, RunMain("/templatefile=x", "/outputfile=y", "/encoding=latin1"));
			Assert.AreEqual(1, RunMain("/templatefile=x", "/outputfile=y", "/encoding=utf8", Path.Combine(dir, "missing")));
		}
	}
}
