/*
 * The tests cover PassiveEngineInfo: its XML round trip, equality, hash code, labels and text
 * form. They also check PassiveEngineKey and PassiveEngineOrigin equality, and the counts kept by
 * AddToEntitySubsetBatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;

namespace Tests.EngineInterface
{
	[TestFixture]
	public class EngineInterfaceTests
	{
		[Test]
		public void APassiveEngineIsStoredAsXmlAndReadBackEqual()
		{
			// Every field is set, so equality after the round trip compares all of them.
			var info = new PassiveEngineInfo { id = "7", name = "Lab", targetType = TargetType.PS4, addr = "127.0.0.1", port = 4000, autoConnect = true, lastUsed = new DateTime(2020, 1, 2) };
			var serializer = new XmlSerializer(typeof(PassiveEngineInfo));
			var writer = new StringWriter();

			serializer.Serialize(writer, info);
			var read = (PassiveEngineInfo)serializer.Deserialize(new StringReader(writer.ToString()));

			// The id is written as a desc element. EnableVirtualMemory comes out true even though
			// the initializer never sets it.
			StringAssert.Contains("<desc>7</desc>", writer.ToString());
			StringAssert.Contains("EnableVirtualMemory=\"true\"", writer.ToString());
			// The copy read back is equal to the original and has the same hash code.
			Assert.AreEqual(info, read);
			Assert.AreEqual(info.GetHashCode(), read.GetHashCode());
			Assert.AreEqual("PS4 \"Lab\" (7) @ 127.0.0.1:4000", read.ToString());
		}

		[Test]
		public void LabelsAndOriginsFollowTheKey()
		{
			var key = new PassiveEngineKey(TargetType.XboxOne, "42");

			// With no target type the label is just the id, and the name is ignored.
			Assert.AreEqual("42", PassiveEngineInfo.GetLabel(new PassiveEngineKey(null, "42"), "Desk"));
			// With no name the label is "Unknown <type> (<id>)".
			Assert.AreEqual("Unknown XboxOne (42)", PassiveEngineInfo.GetLabel(key, null));
			Assert.AreEqual("XboxOne \"42\"", PassiveEngineInfo.GetLabel(key, "42"));
			// Origins compare by key only, so a different name does not matter.
			Assert.AreEqual(new PassiveEngineOrigin(key), new PassiveEngineOrigin(new PassiveEngineInfo { id = "42", targetType = TargetType.XboxOne, name = "Other" }));
			Assert.AreNotEqual(key, new PassiveEngineKey(TargetType.PS4, "42"));
			// A port of -1 leaves the port out, and the text ends with the bare address.
			Assert.AreEqual("host", new PassiveEngineInfo { id = "1", addr = "host", port = -1 }.ToString().Split(new[] { " @ " }, StringSplitOptions.None)[1]);
		}

		[Test]
		public void SubsetBatchesFlattenEntitiesAndCountThem()
		{
			var batch = new AddToEntitySubsetBatch(new List<ulong> { 1 });
			batch.AddToEntitySubset(new EntityID("a"), "Guards", new List<EntityID> { new EntityID("g1"), new EntityID("g2") });
			batch.AddToEntitySubset(new EntityID("a"), "Doors", new List<EntityID> { new EntityID("d1"), new EntityID("d2"), new EntityID("d3") });

			// BatchSize counts entities, 2 + 3 = 5. EntityCounts keeps one count per subset in the
			// order they were added.
			Assert.AreEqual(5, batch.BatchSize);
			CollectionAssert.AreEqual(new uint[] { 2, 3 }, batch.EntityCounts);
			// Clear empties both the counts and the subset names.
			batch.Clear();
			Assert.AreEqual(0, batch.BatchSize);
			Assert.IsEmpty(batch.SubsetNames);
		}
	}
}
