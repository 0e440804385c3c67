/*
 * Checks the attribute-driven command-line parser. A Settings class whose properties carry
 * CommandLineSwitch or Option attributes is filled from argument arrays, errors are reported into
 * a StringErrorContext, and documentation text is built from the same attributes. A G2Application
 * created before each test supplies the application option that the Option property reads.
 */
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Base.CommandLineParser;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace Tests.CommandLineParser
{
    [TestFixture]
    public class ParserTests
    {
        public enum Mode
        {
            Slow,
            Fast
        }

        public class Settings
        {
            [CommandLineSwitch("out", Description = "The file written.", Required = true)]
            public string Output { get; set; }

            [CommandLineSwitch("count")]
            public int Count { get; set; }

            [CommandLineSwitch("verbose")]
            public bool Verbose { get; set; }

            [CommandLineSwitch("mode", Category = "Tuning")]
            public Mode Mode { get; set; }

            [CommandLineSwitch("tag", Split = StringSplitBehavior.CommaSeparated)]
            public List<string> Tags { get; set; }

            [Option("level")]
            public int Level { get; set; }
        }

        public struct Size
        {
            [CommandLineSwitch("width")]
            public int Width { get; set; }
        }

        [SetUp]
        public void Application()
        {
            // Settings.Level gets its 3 from the -ao level 3 given here, not from the arguments
            // handed to the parser.
            new G2Application(new[] { "-ao", "level", "3" }, "Tests", false, false, false);
        }

        [Test]
        public void Parse_FillsSwitchesInEveryFormAndApplicationOptionsAndKeepsTheRest()
        {
            List<string> items;
            // Covers a single dash with a separate value, a double dash with =, a slash in upper
            // case, and a slash with a colon and a lowercase enum name. The two tag forms add up
            // to x, y and z, and the plain words come back in items in their order.
            var settings = new Parser(new[] { "-out", "a.txt", "--count=3", "first", "/VERBOSE", "/mode:fast", "--tag", "x,y", "/tag=z", "last" })
                .Parse<Settings>(out items);

            Assert.AreEqual("a.txt", settings.Output);
            Assert.AreEqual(3, settings.Count);
            Assert.IsTrue(settings.Verbose);
            Assert.AreEqual(Mode.Fast, settings.Mode);
            Assert.AreEqual(new[] { "x", "y", "z" }, settings.Tags);
            Assert.AreEqual(3, settings.Level);
            Assert.AreEqual(new[] { "first", "last" }, items);
        }

        [Test]
        public void Parse_FillsAStruct()
        {
            // A value type is filled just as a class is.
            Assert.AreEqual(7, new Parser(new[] { "-width", "7" }).Parse<Size>().Width);
        }

        [TestCase(new[] { "-count", "1" }, "Error: Missing required switch 'out'")]
        [TestCase(new[] { "-out", "a", "-out", "b" }, "Error: Switch 'out' accepts only one value.")]
        [TestCase(new[] { "-out", "a", "-mode", "warp" }, "Error: 'warp' is not a valid value for 'mode'. Valid value: Slow, Fast")]
        [TestCase(new[] { "-out", "a", "stray" }, "No non-switch arguments expected.")]
        public void TryParse_ReportsWhatIsWrong(string[] args, string error)
        {
            var errors = new StringErrorContext();
            Settings settings;

            // TryParse returns false instead of throwing, and writes the message into errors.
            Assert.IsFalse(new Parser(args, false).TryParse(out settings, errors));
            StringAssert.Contains(error, errors.Text);
        }

        [Test]
        public void Documentation_ListsSwitchesWithDescriptionsCategoriesAndTheHelpPage()
        {
            // Carriage returns are stripped so that the expected texts, written with plain
            // newlines, match on any platform.
            string text = new Parser(new string[0]).GetDocumentation<Settings>("<file>...", new HelpTopic("Command Line#Switches")).Replace("\r", "");

            StringAssert.Contains("out = <text> (required):\n    The file written.", text);
            // The Option property is listed with an application prefix and its type's default 0,
            // even though the setup gave it 3.
            StringAssert.Contains("[application] level = <number> (default: 0)", text);
            StringAssert.Contains("Tuning:\nmode = Slow|Fast (default: Slow)", text);
            // The space in the help topic turns into an underscore in the link text.
            StringAssert.Contains("See also http://localhost/wiki/Command_Line#Switches.", text);
        }
    }
}
