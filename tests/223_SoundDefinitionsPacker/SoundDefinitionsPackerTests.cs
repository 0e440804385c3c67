using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SoundModel;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class SoundDefinitionsPackerTests
	{
		const string Packer = "SoundDefinitionsPacker.exe,SoundDefinitionsPacker.SoundDefinitionsPacker";
		const string Module = "assembly:/sound/audio.moduleinfo";

		/// <summary>
		/// keysAndBanks holds pairs: even slots are entry keys, odd slots a bank ID, or null for an
		/// entry with no bank. A null parent leaves ParentID null.
		/// </summary>
		static void WriteDefinitions(ResourceServerStandIn server, string name, string master, string parent, params string[] keysAndBanks)
		{
			var definitions = new SoundDefinitions { MasterName = master, ParentID = parent == null ? null : new ResourceID(parent), Entries = new List<SoundDefinitionEntry>() };
			for (int i = 0; i < keysAndBanks.Length; i += 2)
			{
				var entry = new SoundDefinitionEntry(keysAndBanks[i]);
				if (keysAndBanks[i + 1] != null)
					entry.SetRalbetroBankID(new ResourceID(keysAndBanks[i + 1]));
				definitions.Entries.Add(entry);
			}
			var text = new StringBuilder();
			// With the XML declaration omitted, the written text starts directly with the root
			// element.
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(SoundDefinitions), definitions, "root", writer);
			server.Write("assembly/sound/" + name + ".sounddefs", text.ToString());
		}

		static ResourceServerStandIn Project()
		{
			var server = new ResourceServerStandIn();
			server.Write("assembly/sound/audio.moduleinfo", "<moduleinfo name=\"audio\"><enums><enum name=\"ZVehicleSoundDefs.EDefinition\"><items>" +
				"<item name=\"Horn\" value=\"0\" /><item name=\"Engine\" value=\"1\" /><item name=\"Brake\" value=\"2\" /></items></enum></enums></moduleinfo>");
			// The parent maps Horn to old_horn.bnk and Engine to engine.bnk; Brake has no bank in
			// either file.
			WriteDefinitions(server, "vehicle", "VehicleSoundDef", null, "Horn", "assembly:/sound/old_horn.bnk", "Engine", "assembly:/sound/engine.bnk");
			// car overrides Horn and adds Gone, a key the module's enum does not list.
			WriteDefinitions(server, "car", "VehicleSoundDef", "assembly:/sound/vehicle.sounddefs", "Horn", "assembly:/sound/horn.bnk", "Gone", "assembly:/sound/gone.bnk");
			return server;
		}

		[Test]
		public void PacksTheBankOfEachEntryTakingEmptyOnesFromTheParent()
		{
			using (var server = Project())
			{
				string output;
				// -m names the module info that the definitions' keys are matched against.
				Assert.AreEqual(0, server.Pack(Packer, "assembly:/out/car.pc_sdefs", "assembly:/sound/car.sounddefs", "-t:pc -m:" + Module, out output), output);

				using (var stream = new MemoryStream(server.Packed("assembly/out/car.pc_sdefs")))
				{
					var header = new ResourceHeader(stream, true);
					Assert.AreEqual("SDEF", header.Type);
					// Horn comes from car's own bank and Engine from the parent, so old_horn.bnk
					// is not referenced. Each bank becomes its pc_wwisebank derived ID.
					Assert.AreEqual(new[] { "[assembly:/sound/horn.bnk].pc_wwisebank", "[assembly:/sound/engine.bnk].pc_wwisebank" },
						header.GetReferencedResources().Select(id => id.ToString()).ToArray());
					var data = new byte[header.DataSize];
					// A count plus three entries of two Int32 each gives 1 + 3 × 2 = 7 values × 4
					// bytes = 28 bytes.
					Assert.AreEqual(28, stream.Read(data, 0, data.Length));
					// count, then (entry index, bank reference index) in master order: Horn, Engine, Brake (no bank).
					CollectionAssert.AreEqual(new[] { 3, 0, 0, 1, 1, 2, -1 }, Enumerable.Range(0, 7).Select(i => BitConverter.ToInt32(data, i * 4)));
				}
				// Gone is in car but not in the enum, so it is ignored; Brake is in the enum but
				// has no bank anywhere, so it is missing.
				StringAssert.IsMatch(@"\*\* Ignored keys:\s+Gone", output);
				StringAssert.IsMatch(@"\*\* Missing keys:\s+Brake", output);
				// A superset check: both the module and the parent file must be recorded as
				// dependencies, and others may also be present.
				CollectionAssert.IsSupersetOf(server.Dependencies, new[] { Module, "assembly:/sound/vehicle.sounddefs" });
			}
		}

		[Test]
		public void FailsWithoutAMainModuleOrWithAnUnknownMaster()
		{
			using (var server = Project())
			{
				string output;
				// The same pack that succeeds with -m fails with exit code 1 when -m is left out.
				Assert.AreEqual(1, server.Pack(Packer, "assembly:/out/car.pc_sdefs", "assembly:/sound/car.sounddefs", "-t:pc", out output));
				StringAssert.Contains("Missing required -m parameter", output);

				// The boat file names a master that the module cannot resolve.
				WriteDefinitions(server, "boat", "BoatSoundDefs", null, "Horn", "assembly:/sound/horn.bnk");
				Assert.AreEqual(1, server.Pack(Packer, "assembly:/out/boat.pc_sdefs", "assembly:/sound/boat.sounddefs", "-t:pc -m:" + Module, out output));
				StringAssert.Contains("referenced an invalid SoundDefinitionsMaster: Unable to find a SoundDefinitionsMaster named BoatSoundDefs", output);
				// A failed pack must leave no output file behind.
				Assert.IsFalse(File.Exists(Path.Combine(server.Project, "assembly", "out", "boat.pc_sdefs")));
			}
		}
	}
}
