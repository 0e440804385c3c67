/*
 * Builds a small repository of one master record and one record, writes it with Storage, and reads
 * it back. The tests check the JSON text, which properties count as defaults, how a duplicate
 * record is handled, and how failed reads are reported. Each test works in a fresh temporary
 * folder that TearDown deletes.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Repository.Core;

namespace Tests.RepositoryCore
{
	/// <summary>Repositories written with Storage and read back, as the repository tools do.</summary>
	[TestFixture]
	public class StorageTests
	{
		private string temp;

		[SetUp]
		public void SetUp()
		{
			// A GUID in the folder name keeps test runs from sharing a folder.
			temp = Path.Combine(Path.GetTempPath(), "repository-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(temp, true);
		}

		/// <summary>
		/// Weapon is the template with three default properties; the record overrides only Damage,
		/// so Label and Slots keep the template's values.
		/// </summary>
		internal static Repository CreateRepository(out Record record)
		{
			var repository = new Repository("Items", "test items");
			var template = new MasterRecord { Name_ = "Weapon", Version_ = new Version(1, 2, 0, 0) };
			template.AddProperties(new[]
			{
				DataBackedProperty.Create("Damage", 10),
				DataBackedProperty.Create("Label", "Knife"),
				DataBackedProperty.Create("Slots", new[] { "hand", "belt" }),
			});
			repository.Add(new[] { template });
			record = new Record(template, "Rusty knife", "melee");
			// Setting Damage on the record itself makes it the record's only non-default property.
			record.AccessProperty("Damage").Payload.Set(7);
			repository.Add(new[] { record });
			return repository;
		}

		[Test]
		public void WriteAndReadRepository()
		{
			Record record;
			var repository = CreateRepository(out record);
			string path = Path.Combine(temp, "ItemsRepo");

			Assert.IsTrue(Storage.WriteRepository(path, repository, Storage.SerializationSettings.STORAGE).HasSucceeded);
			string json = File.ReadAllText(path);
			// Damage is written as the decimal 7.0, and the record's hint is written as a string.
			Assert.That(json, Does.Contain("\"Damage\": 7.0").And.Not.Contain("Knife\",\n      \"Slots\": [\n        \"hand\"\n").And.Contain("\"Rusty knife\""));

			var read = Storage.ReadRepository(path);
			Assert.IsTrue(read.HasSucceeded, read.Information.ToString());
			var readRecord = read.Payload.FindRecord(record.ID_);
			Assert.AreEqual("Weapon", readRecord.MasterRecordType);
			Assert.That(readRecord.Tags_, Is.EquivalentTo(new[] { "melee" }));
			// Numbers read back as decimal, hence 7m.
			Assert.AreEqual(7m, readRecord.AccessProperty("Damage").Payload.ValueAsNumber().Payload);
			// Label was not set on the record, so it reads back as the template's default, Knife.
			Assert.IsTrue(readRecord.AccessProperty("Label").Payload.IsDefaultValue);
			Assert.AreEqual("Knife", readRecord.AccessProperty("Label").Payload.ValueAsString().Payload);
			// The master record lookup ignores case: weapon finds Weapon.
			Assert.AreEqual(new Version(1, 2, 0, 0), read.Payload.FindMasterRecord("weapon").Version_);
			Assert.That(readRecord.NonDefaultProperties.Select(p => p.Name), Is.EqualTo(new[] { "Damage" }));
		}

		[Test]
		public void ADuplicateWhoseTemplateIsMissingKeepsTheStoredRecordAndIsWrittenOnce()
		{
			Record record;
			var repository = CreateRepository(out record);
			// The duplicate has the stored record's ID but defers to a fresh GUID that no record
			// in the repository has.
			var duplicate = new Record(record.ID_) { DefersTo_ = Guid.NewGuid(), Hint_ = "Copied knife" };
			// Add hands back the records it did not take in, and the stored record stays in place.
			CollectionAssert.AreEqual(new[] { duplicate }, repository.Add(new[] { duplicate }));
			Assert.AreSame(record, repository.FindRecord(record.ID_));

			string path = Path.Combine(temp, "ItemsRepo");
			Assert.IsTrue(Storage.WriteRepository(path, repository, Storage.SerializationSettings.STORAGE).HasSucceeded);
			string json = File.ReadAllText(path);
			// The first and last occurrences are at the same index, so Copied knife is not written
			// twice.
			Assert.AreEqual(json.IndexOf("Copied knife"), json.LastIndexOf("Copied knife"));
			var read = Storage.ReadRepository(path);
			Assert.IsTrue(read.HasSucceeded, read.Information.ToString());
			// Reading back gives the original record's hint, not the duplicate's.
			Assert.AreEqual("Rusty knife", read.Payload.FindRecord(record.ID_).Hint_);
		}

		[Test]
		public void PackerSettingsInlineDefaultsAndMissingFilesFail()
		{
			Record record;
			var repository = CreateRepository(out record);
			var writer = new StringWriter();
			// The packer settings write compact JSON and also write default values such as Label
			// inline.
			Assert.IsTrue(Storage.WriteRecords(writer, repository.Records, Storage.SerializationSettings.PACKER).HasSucceeded);
			Assert.That(writer.ToString(), Does.Contain("\"Label\":\"Knife\"").And.Contain("\"Damage\":7.0"));

			// A missing file and a file holding only an Info block are both reported as failures
			// rather than thrown.
			Assert.IsTrue(Storage.ReadRepository(Path.Combine(temp, "MissingRepo")).HasFailed);
			File.WriteAllText(Path.Combine(temp, "BrokenRepo"), "{ \"Info\": { \"Name\": \"x\" } }");
			Assert.IsTrue(Storage.ReadRepository(Path.Combine(temp, "BrokenRepo")).HasFailed);
		}

		[Test]
		public void ClearedHintIsWrittenWithoutIt()
		{
			Record record;
			var repository = CreateRepository(out record);
			// Hint_ can be reached as a property too; after it is set to null, the written text no
			// longer holds the hint.
			Assert.IsTrue(record.AccessProperty("Hint_").Payload.Set((string)null).HasSucceeded);

			var writer = new StringWriter();
			Assert.IsTrue(Storage.WriteRepository(writer, repository, Storage.SerializationSettings.STORAGE).HasSucceeded);
			Assert.That(writer.ToString(), Does.Not.Contain("Rusty knife"));
		}
	}
}
