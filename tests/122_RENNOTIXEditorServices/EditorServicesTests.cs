/*
 * Tests settings lookup and viewport presets. A stub settings service parses each XML source again
 * on every enumeration and yields the nodes matching the path, source by source in order.
 * GetValueOrDefault takes the attribute from the first node that has it, across sources, and falls
 * back to the default. The viewport tests check preset sizes and that the user presets are not
 * fixed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorServices
{
	[TestFixture]
	public class EditorServicesTests
	{
		// Settings sources in the order the service yields them, each an XML document.
		sealed class Settings : IEditorSettingsService
		{
			sealed class Occurence : IXmlNodeListOccurence
			{
				public IErrorMessageOrigin Origin { get; set; }
				public XmlNodeList Nodes { get; set; }
			}

			readonly string[] sources;
			public Settings(params string[] sources) { this.sources = sources; }

			public IEnumerable<IXmlNodeListOccurence> GetEditorSettingsNodes(string path)
			{
				foreach (string source in sources)
				{
					var document = new XmlDocument();
					document.LoadXml(source);
					// Origin is left unset, and only Nodes is filled.
					yield return new Occurence { Nodes = document.SelectNodes(path) };
				}
			}
		}

		[Test]
		public void SettingsValue_ComesFromTheFirstNodeCarryingTheAttributeElseTheDefault()
		{
			var settings = new Settings(
				"<Settings><Engine/><Engine Port='4000'/></Settings>",
				"<Settings><Engine Port='5000' Host='local'/></Settings>");
			// The first Engine node has no Port, so the second node of the first source gives
			// 4000, ahead of 5000 in the second source. Host appears only in the second source.
			Assert.AreEqual("4000", settings.GetValueOrDefault("/Settings/Engine", "Port", "1"));
			Assert.AreEqual("local", settings.GetValueOrDefault("/Settings/Engine", "Host", "h"));
			Assert.AreEqual("1", settings.GetValueOrDefault("/Settings/Engine", "Timeout", "1"));
			Assert.AreEqual("1", settings.GetValueOrDefault("/Settings/Missing", "Port", "1"));
		}

		[Test]
		public void ViewportPresets_HaveFixedSizesExceptTheResizableUserWindows()
		{
			Assert.AreEqual(new Size(720, 576), ViewportSize.PAL.GetFixedSize());
			Assert.AreEqual(new Size(1920, 818), ViewportSize.Cinemascope_2_35.GetFixedSize());
			Assert.AreEqual(new Size(3840, 2160), ViewportSize.HD4K.GetFixedSize());
			Assert.IsTrue(ViewportSize.XGA.IsFixed());
			Assert.IsFalse(ViewportSize.User.IsFixed());
			// A resizable preset gives null rather than a size.
			Assert.IsNull(ViewportSize.User_16_9.TryGetFixedSize());
		}
	}
}
