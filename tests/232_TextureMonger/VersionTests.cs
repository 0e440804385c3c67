/*
 * Checks the consistency rules and XML output of TextureMonger's Version, and the channel string
 * of ChannelSelectControl. SetUp sets the resource database's global connect behaviour and makes a
 * temporary folder. The description built by PackSettingsDescriptionTests.CreateDescription uses
 * that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Resource;
using TextureMonger;
using Tests.TextureMonger;

namespace Tests.TextureMongerForms
{
	[TestFixture]
	public class VersionTests
	{
		string temp;

		[SetUp]
		public void SetUp()
		{
			// This is a static setting, so it is set again before every test.
			ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
			temp = Path.Combine(Path.GetTempPath(), "textureversion-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(temp, true);
		}

		[Test]
		public void ACubeMapNeedsThreeByFourSlicesAndSquareResolutions()
		{
			var version = new global::TextureMonger.Version("cube");
			var errors = new List<string>();
			// A new version with no layers fails with exactly one error.
			Assert.IsFalse(version.IsConsistent(errors));
			Assert.AreEqual(new[] { "No groups assigned." }, errors);

			// The indexer maps a layer to its channel string; this adds one section_begin layer.
			version[new Layer(1, "Sky", "section_begin")] = "rgb";
			version.Description = PackSettingsDescriptionTests.CreateDescription(temp);
			version.InterpretAs = global::TextureMonger.Version.InterpretMode.Cube;
			errors.Clear();
			Assert.IsFalse(version.IsConsistent(errors));
			StringAssert.StartsWith("Cube map slices are wrong.", errors[0]);

			// The slice grid is 3 rows by 4 columns.
			version.RowSlices = 3;
			version.ColumnSlices = 4;
			// Assigning 5000 leaves the previous value of 4.
			version.ColumnSlices = 5000;
			Assert.AreEqual(4, version.ColumnSlices);
			errors.Clear();
			Assert.IsTrue(version.IsConsistent(errors), string.Join("\n", errors));

			// The list is still empty after the passing check, so the resolution message lands at
			// index 0.
			version.Description.Set("pc", "resolution", "512x256");
			Assert.IsFalse(version.IsConsistent(errors));
			Assert.AreEqual("Resolution must be square, but is '512x256' for platform 'pc'.", errors[0]);
		}

		[Test]
		public void WriteKeepsSectionLayersAndDropsRepeatedChannels()
		{
			var version = new global::TextureMonger.Version("v");
			version[new Layer(1, "Base", "section_begin")] = "rgb";
			version[new Layer(2, "Base copy", "section_begin")] = "rgb";
			version[new Layer(3, "Mask", "section_begin")] = "a";
			version[new Layer(4, "Detail", "layer")] = "r";
			var text = new StringWriter();
			using (var writer = XmlWriter.Create(text))
				version.Write(writer);
			// Four layers go in and two come out: Base copy repeats rgb, and Detail is a plain
			// layer, so only Base and Mask are written.
			Assert.AreEqual(2, Regex.Matches(text.ToString(), "<Layer ").Count);
			StringAssert.Contains("name=\"Base\"", text.ToString());
			StringAssert.Contains("channels=\"a\"", text.ToString());
		}

		[Test]
		public void TheChannelControlFollowsItsBoxes()
		{
			using (var control = new ChannelSelectControl())
			{
				int changes = 0;
				control.CheckedChanged += (s, e) => changes++;
				control.RedChecked = true;
				control.BlueChecked = true;
				control.AlphaChecked = true;
				Assert.AreEqual("rba", control.ChannelString);
				// Each of the three checks raised CheckedChanged once.
				Assert.AreEqual(3, changes);

				using (var other = new ChannelSelectControl())
				{
					var otherRed = new ColorCheckbox { Name = "redCheckBox" };
					// Disabling a checkbox named redCheckBox clears red in this control, which
					// leaves "ba".
					control.DisableOtherCheckbox(otherRed);
				}
				Assert.AreEqual("ba", control.ChannelString);
			}
		}
	}
}
