/*
 * Checks how budgets are loaded and looked up, and how the StorageSize type reads and prints
 * sizes. CONFIG is parsed from a string into a BudgetConfiguration. A Budget built from it for no
 * resource gives the global amounts. One built for a resource under an override root gives the
 * override's amounts where the override names them and the global ones everywhere else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace Tests.Budgets
{
	[TestFixture]
	public class BudgetsTests
	{
		private const string CONFIG =
			"<Settings><Budget>" +
			"<Platform Name='PC'><Pool Name='System'><Owner Name='Core' Amount='12 MB' /><Owner Name='LevelDesign' Amount='1.5 MB' /></Pool>" +
			"<Pool Name='GPU'><Owner Name='Core' Amount='64k' /></Pool></Platform>" +
			"<Platform Name='PS4'><Pool Name='System'><Owner Name='Core' Amount='20 MB' /></Pool></Platform>" +
			"<Override Root='assembly:/Scenes/Level1'><Platform Name='PC'><Pool Name='System'><Owner Name='Core' Amount='3 MB' /></Pool></Platform></Override>" +
			"</Budget></Settings>";

		private static BudgetConfiguration Load(string xml, List<ErrorMessage> errors)
		{
			// Parses the XML from memory; problems are added to errors rather than thrown.
			return BudgetConfiguration.Load(errors, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
		}

		[Test]
		public void BudgetReadsAmountsPerPlatformPoolAndOwnerWithOverrides()
		{
			var errors = new List<ErrorMessage>();
			var config = Load(CONFIG, errors);
			Assert.That(errors, Is.Empty);

			// A null resource means no override applies.
			var global = new Budget(config, null);
			Assert.AreEqual(12L << 20, global.GetAmount(TargetPlatformID.PC, PoolID.System, RuntimeResourceOwnerID.Core).Bytes);
			Assert.AreEqual(64L << 10, global.GetAmount(TargetPlatformID.PC, PoolID.GPU, RuntimeResourceOwnerID.Core).Bytes);
			Assert.AreEqual(20L << 20, global.GetAmount(TargetPlatformID.PS4, PoolID.System, RuntimeResourceOwnerID.Core).Bytes);
			Assert.AreEqual(0, global.GetAmount(TargetPlatformID.PC, PoolID.System, RuntimeResourceOwnerID.Writing).Bytes);
			// No owner: the sum over all owners of the pool.
			Assert.AreEqual((12L << 20) + (3L << 19), global.GetAmount(TargetPlatformID.PC, PoolID.System, null).Bytes);

			var scene = new Budget(config, new ResourceID("assembly:/Scenes/Level1/level1.entity"));
			// The Level1 override replaces Core in the PC System pool with 3 MB. LevelDesign,
			// which the override does not name, keeps its global 1.5 MB, and PS4 keeps 20 MB.
			Assert.AreEqual(3L << 20, scene.GetAmount(TargetPlatformID.PC, PoolID.System, RuntimeResourceOwnerID.Core).Bytes);
			Assert.AreEqual(3L << 19, scene.GetAmount(TargetPlatformID.PC, PoolID.System, RuntimeResourceOwnerID.LevelDesign).Bytes);
			Assert.AreEqual(20L << 20, scene.GetAmount(TargetPlatformID.PS4, PoolID.System, RuntimeResourceOwnerID.Core).Bytes);
		}

		[Test]
		public void OverrideDoesNotApplyToASiblingWhoseNameItPrefixes()
		{
			var config = Load(CONFIG, new List<ErrorMessage>());
			// The root is matched as a folder, so Level10, though its path starts with the Level1
			// text, gets the global 12 MB.
			var sibling = new Budget(config, new ResourceID("assembly:/Scenes/Level10/level10.entity"));
			Assert.AreEqual(12L << 20, sibling.GetAmount(TargetPlatformID.PC, PoolID.System, RuntimeResourceOwnerID.Core).Bytes);
		}

		[Test]
		public void MissingOrBrokenBudgetGivesWarningAndEmptyConfiguration()
		{
			var errors = new List<ErrorMessage>();
			var config = Load("<Settings />", errors);
			Assert.AreEqual(1, errors.Count);
			Assert.AreEqual(Severity.Warning, errors[0].Severity);
			Assert.That(config.Platforms, Is.Empty);

			errors.Clear();
			// An unknown platform name gives two errors, and no platform is kept.
			config = Load("<Settings><Budget><Platform Name='NoSuchPlatform' /></Budget></Settings>", errors);
			Assert.AreEqual(2, errors.Count, string.Join("; ", errors.Select(e => e.Description)));
			Assert.That(config.Platforms, Is.Empty);
		}

		[Test]
		public void StorageSizeParsesAndPrintsBinaryUnits()
		{
			Assert.AreEqual(12, StorageSize.Parse("12").Bytes);
			Assert.AreEqual(3 * 1024, StorageSize.Parse("3k").Bytes);
			// Units are binary: 1.5 × 2^20 = 1,572,864 = 3L << 19.
			Assert.AreEqual(3L << 19, StorageSize.Parse("1.5 MB").Bytes);
			Assert.AreEqual(-(2L << 30), StorageSize.Parse("-2GB").Bytes);
			Assert.AreEqual(1L << 50, StorageSize.Parse("1 PB").Bytes);
			// 1536 = 1.5 × 1024, printed with two decimals; sizes below 1024 print in bytes.
			Assert.AreEqual("1.50 KB", new StorageSize(1536).ToString());
			Assert.AreEqual("100 B", new StorageSize(100).ToString());

			StorageSize size;
			Assert.IsFalse(StorageSize.TryParse("twelve", out size));
			// A fraction without a unit is a format error, though a whole number on its own is
			// read as bytes.
			Assert.Throws<FormatException>(() => StorageSize.Parse("1.5"));
		}

		[Test]
		public void StorageSizePrintsNegativeSizes()
		{
			Assert.AreEqual("-1.50 KB", new StorageSize(-1536).ToString());
		}
	}
}
