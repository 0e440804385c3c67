using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SoundModel;

namespace Tests.ResourceLoading.SoundModel
{
	// Masters and definitions load through the resource database (LoopbackResourceServer).
	[TestFixture, Timeout(60000)]
	public class SoundModelTests
	{
		const string Module = @"<moduleinfo name=""audio""><enums>
  <enum name=""ZVehicleSoundDefs.EDefinition""><items><item name=""Horn"" value=""0"" /><item name=""Engine"" value=""1"" /></items></enum>
  <enum name=""EGear""><items><item name=""First"" value=""0"" /></items></enum>
</enums></moduleinfo>";
		static readonly ResourceID ModuleID = new ResourceID("[assembly:/sound/audio.moduleinfo].pc_test");
		static readonly ResourceID BankID = new ResourceID("assembly:/sound/horn.bank");

		[OneTimeSetUp]
		public void Start()
		{
			LoopbackResourceServer.Add(ModuleID, Module);
		}

		ResourceID AddDefinitions(string name, object definitions)
		{
			var id = new ResourceID("[assembly:/sound/" + name + ".sounddefs].pc_test");
			var text = new System.Text.StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				G2XmlSerializer.DefaultInstance.SerializeWithName(definitions.GetType(), definitions, "root", writer);
			LoopbackResourceServer.Add(id, text.ToString());
			return id;
		}

		[Test]
		public void DefinitionsAreReconciledWithTheirMaster()
		{
			List<SoundDefinitionsMaster> masters = SoundDefinitionsMaster.LoadMasters(ModuleID).ToList();
			Assert.AreEqual(1, masters.Count);
			CollectionAssert.AreEqual(new[] { "Horn", "Engine" }, masters[0].Items.Select(item => item.name));

			var bank = new SoundDefinitionEntry("HORN");
			bank.SetRalbetroBankID(BankID);
			ResourceID id = AddDefinitions("vehicle", new SoundDefinitions { MasterName = masters[0].Name, Entries = new List<SoundDefinitionEntry> { bank, new SoundDefinitionEntry("Gone") } });
			var keys = new HashSet<string>();
			SoundDefinitions definitions = SoundDefinitions.LoadDefinitions(id, masters, keys);

			CollectionAssert.AreEqual(new[] { "Horn", "Engine" }, definitions.Entries.Select(entry => entry.Key));
			Assert.AreEqual(BankID, definitions.Entries[0].RalbetroBankID);
			CollectionAssert.AreEquivalent(new[] { "HORN", "Gone" }, keys);
		}

		[Test]
		public void OldFormatFindsItsMasterByResourceID()
		{
			List<SoundDefinitionsMaster> masters = SoundDefinitionsMaster.LoadMasters(ModuleID).ToList();
			ResourceID id = AddDefinitions("old", new SoundDefinitionsOld { MasterID = new ResourceID("assembly:/sound/" + masters[0].Name + ".master"), Entries = new List<SoundDefinitionEntry>() });

			Assert.AreEqual(masters[0].Name, SoundDefinitions.LoadDefinitions(id, masters).MasterName);
			Assert.Throws<SoundDefinitions.InvalidMasterNameException>(() => SoundDefinitions.ReconcileEntriesWithMasterKeys(
				new SoundDefinitions { MasterName = "Nothing", Entries = new List<SoundDefinitionEntry>() }, masters));
		}

		[Test]
		public void MissingFilesFail()
		{
			Assert.Throws<System.ArgumentException>(() => SoundDefinitionsMaster.LoadMasters(new ResourceID("[assembly:/sound/none.moduleinfo].pc_test")));
			Assert.Throws<InvalidDataException>(() => SoundDefinitions.LoadDefinitions(new ResourceID("[assembly:/sound/none.sounddefs].pc_test"), new List<SoundDefinitionsMaster>()));
		}
	}
}
