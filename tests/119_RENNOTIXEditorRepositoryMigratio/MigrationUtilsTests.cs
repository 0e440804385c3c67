/*
 * Checks MigrationUtils comparisons on a record built from a master record template. Compare
 * matches only an equal value of a property that exists; here a decimal is compared with an int
 * property. CompareVector2Array matches only the same points in the same order, and fails for a
 * property of another type.
 */
using NUnit.Framework;
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace Tests.RepositoryMigration
{
	[TestFixture]
	public class MigrationUtilsTests
	{
		[Test]
		public void RecordComparesMatchOnlyEqualValuesOfTheRightPropertyInOrder()
		{
			var template = new MasterRecord { Name_ = "Item" };
			var points = new[] { new Vector2(1, 2), new Vector2(3, 4) };
			template.AddProperties(new[]
			{
				DataBackedProperty.Create("Damage", 10),
				DataBackedProperty.Create("Points", points),
			});
			var record = new Record(template, "knife");

			Assert.IsTrue(MigrationUtils.Compare(record, "Damage", 10m));
			Assert.IsFalse(MigrationUtils.Compare(record, "Damage", 11m));
			Assert.IsFalse(MigrationUtils.Compare(record, "Missing", 10m));
			Assert.IsTrue(MigrationUtils.CompareVector2Array(record, "Points", new[] { new Vector2(1, 2), new Vector2(3, 4) }));
			// The same two points in reverse order do not match.
			Assert.IsFalse(MigrationUtils.CompareVector2Array(record, "Points", new[] { new Vector2(3, 4), new Vector2(1, 2) }));
			Assert.IsFalse(MigrationUtils.CompareVector2Array(record, "Damage", points));
		}
	}
}
