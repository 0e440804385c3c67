/*
 * Checks how SnapshotSelectionConverter.CreateCustomSelection sorts a list of paths into a
 * selection type and a ValidationResult. The possible results are memory tracker snapshots, a
 * build of one scene across platforms, resource graph documents, or an invalid mix. The first test
 * also converts a selection back to text.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.ResourceProfiler;

namespace Tests.ResourceProfiler
{
	[TestFixture]
	public class SnapshotSelectionConverterTests
	{
		[Test]
		public void MemoryTrackerCapturesKeepTheExtraStateMarkerBothWays()
		{
			ValidationResult result;
			// A leading "*" marks that not all states are present; it is kept out of Paths.
			var selection = (MemoryTrackerSnapshotSelection)SnapshotSelectionConverter.CreateCustomSelection(new[] { "*", "a.mtsnapshot", "b.mtsnapshot.gz" }, out result);
			Assert.IsTrue(result.IsValid);
			Assert.IsFalse(selection.AllStatesPresent);
			CollectionAssert.AreEqual(new[] { "a.mtsnapshot", "b.mtsnapshot.gz" }, selection.Paths.ToArray());
			// ConvertBack puts the "*" back in front and joins the parts with ";".
			Assert.AreEqual("*;a.mtsnapshot;b.mtsnapshot.gz", new SnapshotSelectionConverter().ConvertBack(selection, typeof(string), null, CultureInfo.InvariantCulture));
		}

		[Test]
		public void BuildSnapshotsOfOneScenePerPlatformMakeOneBuild()
		{
			ValidationResult result;
			// The file names give scene, platform and time. The parent folder, 0412, becomes the
			// build's Label.
			string pc = Path.Combine("robot", "0412", "Town_pc-2013-04-12 01.02.03.info");
			string ps4 = Path.Combine("robot", "0412", "Town_ps4-2013-04-12 01.05.00.info.gz");
			var build = (BuildInfo)SnapshotSelectionConverter.CreateCustomSelection(new[] { pc, ps4 }, out result);
			Assert.IsTrue(result.IsValid);
			Assert.AreEqual("Town", build.SceneName);
			Assert.AreEqual("0412", build.Label);
			// Each platform keeps its own snapshot.
			CollectionAssert.AreEquivalent(new[] { pc, ps4 }, build.Paths.ToArray());
		}

		[Test]
		public void OtherSelectionsAreDocumentsOrInvalid()
		{
			ValidationResult result;
			// Extensions match regardless of case and with or without .gz, as "other.INFO.gz"
			// shows.
			Assert.IsInstanceOf<ResourceGraphDocumentSnapshotSelection>(SnapshotSelectionConverter.CreateCustomSelection(new[] { "graph.info", "other.INFO.gz" }, out result));
			Assert.IsTrue(result.IsValid);

			// Two snapshots of one platform are no build, but still a list of documents.
			Assert.IsInstanceOf<ResourceGraphDocumentSnapshotSelection>(SnapshotSelectionConverter.CreateCustomSelection(new[] { "Town_pc-2013-04-12 01.02.03.info", "Town_pc-2013-04-13 01.02.03.info" }, out result));
			Assert.IsTrue(result.IsValid);

			// A document mixed with a memory tracker snapshot gives an invalid selection that
			// still carries every path.
			var invalid = SnapshotSelectionConverter.CreateCustomSelection(new[] { "graph.info", "a.mtsnapshot" }, out result);
			Assert.IsInstanceOf<InvalidSnapshotSelection>(invalid);
			CollectionAssert.AreEqual(new[] { "graph.info", "a.mtsnapshot" }, invalid.Paths.ToArray());
			Assert.IsFalse(result.IsValid);

			// A path with neither known extension is invalid, and the error text says so.
			Assert.IsInstanceOf<InvalidSnapshotSelection>(SnapshotSelectionConverter.CreateCustomSelection(new[] { "notes.txt" }, out result));
			StringAssert.Contains("is not a valid snapshot path", (string)result.ErrorContent);
		}
	}
}
