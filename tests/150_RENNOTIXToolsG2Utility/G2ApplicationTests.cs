/*
 * Tests how G2Application takes "-ao NAME VALUE" triples out of its argument list and stores them
 * in the "application" option section. Sections and names are looked up case-insensitively, and
 * each constructed application becomes G2Application.Instance.
 */
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class G2ApplicationTests
	{
		[Test]
		public void ApplicationOptions_AreTakenOutOfTheArguments()
		{
			// Both "-ao" and "-AO" are recognised, and the triples are removed wherever they
			// appear. The trailing "-ao x" has no value after its name, so it stays in Args.
			var app = new G2Application(new[] { "in.txt", "-ao", "CON_PORT", "16001", "-AO", "NonInteractiveMode", "1", "out.txt", "-ao", "x" }, "Code-Tools", false, true, false);

			Assert.AreEqual(new[] { "in.txt", "out.txt", "-ao", "x" }, app.Args);
			Assert.AreSame(app, G2Application.Instance);
			Assert.AreEqual("16001", app.GetApplicationOption("con_port"));
			Assert.AreEqual("16001", app.GetOption("application", "CON_PORT"));
			// The NonInteractiveMode triple with value "1" switches the property on.
			Assert.IsTrue(app.NonInteractiveMode);
		}

		[Test]
		public void MissingOptions_GiveNullEmptyOrTheDefault()
		{
			var app = new G2Application(new[] { "-ao", "flag", "yes", "-ao", "odd", "maybe" }, "Code-Tools", false, true, false);

			Assert.IsNull(app.GetApplicationOption("missing"));
			// A missing option reads as null through GetApplicationOption but as an empty string
			// through GetOption.
			Assert.AreEqual(string.Empty, app.GetOption("application", "missing"));
			Assert.IsTrue(app.GetApplicationOptionBool("flag", false));
			// "yes" reads as true against a false default. "maybe" is only required to give true
			// when the default is true.
			Assert.IsTrue(app.GetApplicationOptionBool("odd", true));
			Assert.IsFalse(app.GetApplicationOptionBool("missing", false));
			Assert.IsFalse(app.NonInteractiveMode);
		}

		[Test]
		public void SetOption_KeepsSectionsApart()
		{
			var app = new G2Application(new string[0], "Code-Tools", false, true, false);

			app.SetOption("application", "PROJECT_PATH", "/p");
			app.SetOption("other", "PROJECT_PATH", "/q");

			Assert.AreEqual("/p", app.GetApplicationOption("PROJECT_PATH"));
			// The same name set in the "other" section does not overwrite the application value,
			// and the lookup there also ignores case.
			Assert.AreEqual("/q", app.GetOption("other", "project_path"));
		}
	}
}
