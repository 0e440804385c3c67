/*
 * Checks that SingleRecordViewModel's indexer parses text by the property's type, writes to the
 * record and not its template, and keeps the old value when parsing fails.
 */
using System;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.RepositoryDetailView;
using RENNOTIX.Tools.Repository.Core;

namespace Tests.RepositoryDetailView
{
	[TestFixture]
	public class SingleRecordViewModelTests
	{
		[Test]
		public void Indexer_ParsesTextByPropertyTypeAndKeepsValueOnBadInput()
		{
			var template = new MasterRecord { Name_ = "Weapon" };
			template.AddProperties(new[]
			{
				DataBackedProperty.Create("Damage", 10),
				DataBackedProperty.Create("Label", "Knife"),
				DataBackedProperty.Create("Owner", Guid.Empty),
			});
			var record = new Record(template, "Rusty knife");
			var row = new SingleRecordViewModel(record);

			// The int 10 reads back as 10m, so this numeric property is held as a decimal.
			Assert.AreEqual(10m, ((IProperty)row["Damage"]).Value);
			// An unknown name gives the PROPERTY_NOT_FOUND marker instead of throwing.
			Assert.AreEqual(SingleRecordViewModel.PROPERTY_NOT_FOUND, row["Missing"]);

			row["Damage"] = "12";
			// "12a" does not parse, so Damage stays at 12.
			row["Damage"] = "12a";
			row["Label"] = "Axe";
			var owner = Guid.NewGuid();
			row["Owner"] = "not a guid";
			Assert.AreEqual(Guid.Empty, ((IProperty)row["Owner"]).Value);
			row["Owner"] = owner.ToString();

			Assert.AreEqual(12m, record.AccessProperty("Damage").Payload.Value);
			Assert.AreEqual("Axe", record.AccessProperty("Label").Payload.Value);
			Assert.AreEqual(owner, record.AccessProperty("Owner").Payload.Value);
			// The template still holds 10m, so writes go to the record alone.
			Assert.AreEqual(10m, template.AccessProperty("Damage").Payload.Value);
		}
	}
}
