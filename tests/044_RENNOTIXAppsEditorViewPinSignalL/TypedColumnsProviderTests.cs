/*
 * Checks that TypedColumnsProvider turns PinSignalItem's browsable properties into column titles
 * (their display names), column names and per-item text, and how ReplaceEntityPaths affects
 * equality.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.PinSignalLogging;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace Tests.PinSignalLogging
{
	[TestFixture]
	public class TypedColumnsProviderTests
	{
		[Test]
		public void PinSignalItem_ShowsBrowsablePropertiesUnderTheirDisplayNames()
		{
			var provider = new TypedColumnsProvider<PinSignalItem>();
			var connection = new PinConnection(new EntityID("a"), "OnDone", new EntityID("b"), "Start");
			var item = new PinSignalItem(7, "Scene\\Door", "Lamp", connection, null);

			CollectionAssert.AreEqual(new[] { "Index", "Source", "Output", "Destination", "Input", "Argument" }, provider.GetColumnTitles().ToArray());
			CollectionAssert.AreEqual(new[] { "EventIndex", "SrcEntityName", "OutputPinName", "DstEntityName", "InputPinName", "SignalArgument" }, provider.GetColumnNames().ToArray());
			// Source shows only the last segment of "Scene\\Door", and the null argument gives an
			// empty string.
			CollectionAssert.AreEqual(new[] { "7", "Door", "OnDone", "Lamp", "Start", "" }, provider.GetColumns(item).ToArray());
			// Passing the item's own source and destination gives an equal item; a different
			// destination path gives an unequal one.
			Assert.AreEqual(item, item.ReplaceEntityPaths("Scene\\Door", "Lamp"));
			Assert.AreNotEqual(item, item.ReplaceEntityPaths("Scene\\Door", "Scene\\Lamp"));
		}
	}
}
