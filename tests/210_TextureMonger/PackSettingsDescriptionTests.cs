/*
 * Checks how PackSettingsDescription resolves texture pack settings across a platform hierarchy
 * and a parent settings file. CreateDescription builds the hierarchy all with children pc and ps4.
 * It writes a parent file giving all a 512x512 resolution and pc a dxt5 format. Each test works in
 * its own temporary folder, removed in TearDown.
 */
using System;
using System.IO;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Resource;
using TextureMonger;

namespace Tests.TextureMonger
{
	[TestFixture]
	public class PackSettingsDescriptionTests
	{
		string temp;

		[SetUp]
		public void SetUp()
		{
			// No resource server is started for the description's resource look-ups.
			ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
			// A GUID in the name keeps the folders of separate tests apart.
			temp = Path.Combine(Path.GetTempPath(), "packsettings-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(temp, true);
		}

		/// <summary>Platforms all > pc, ps4, and a parent file with defaults for all and pc.</summary>
		internal static PackSettingsDescription CreateDescription(string folder)
		{
			var doc = new XmlDocument();
			doc.LoadXml("<config><element platform=\"all\"><element platform=\"pc\"/><element platform=\"ps4\"/></element></config>");
			var hierarchy = new PackSettingsHierarchy();
			hierarchy.ReadHierarchy(doc.DocumentElement);
			string parent = Path.Combine(folder, "default.texture-pack-settings");
			File.WriteAllText(parent, "<packsettings name=\"default\"><platform target=\"all\"><resolution>512x512</resolution></platform><platform target=\"pc\"><format>dxt5</format></platform></packsettings>");
			return PackSettingsDescription.CreateWithParent(hierarchy, parent);
		}

		[Test]
		public void ValuesComeFromThePlatformItsParentsOrTheParentFile()
		{
			var description = CreateDescription(temp);
			// Set uses Resolution and the Get calls use resolution, so setting names must match
			// regardless of case.
			description.Set("ps4", "Resolution", "256x256");

			Assert.AreEqual("256x256", description.Get("ps4", "resolution"));
			// ps4's own value is not inherited, while GetDefault still gives the 512x512 it would
			// take from all in the parent file.
			Assert.IsFalse(description.IsInherited("ps4", "resolution"));
			Assert.AreEqual("512x512", description.GetDefault("ps4", "resolution"));
			Assert.AreEqual("512x512", description.Get("pc", "resolution"));
			// pc has no resolution of its own, so it takes all's value and reports it as
			// inherited.
			Assert.IsTrue(description.IsInherited("pc", "resolution"));
			Assert.AreEqual("dxt5", description.Get("pc", "format"));
			// A setting name the description does not know throws PackSettingsException.
			Assert.Throws<PackSettingsException>(() => description.Get("pc", "nosuchsetting"));
		}

		[Test]
		public void AParentFileWithoutNameFailsNamingTheFile()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<config><element platform=\"all\"/></config>");
			var hierarchy = new PackSettingsHierarchy();
			hierarchy.ReadHierarchy(doc.DocumentElement);
			string parent = Path.Combine(temp, "broken.texture-pack-settings");
			// The packsettings root has no name attribute.
			File.WriteAllText(parent, "<packsettings><platform target=\"all\"/></packsettings>");
			var e = Assert.Throws<PackSettingsException>(() => PackSettingsDescription.CreateWithParent(hierarchy, parent));
			// The message must contain the parent file's path.
			StringAssert.Contains(parent, e.Message);
		}
	}
}
