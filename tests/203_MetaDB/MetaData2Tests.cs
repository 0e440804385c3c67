/*
 * Tests MetaData2, a resource database, in a throwaway project folder. SetUp makes a unique temp
 * folder, and TearDown deletes it. Each test passes its body to RunInProject, which runs it in a
 * new AppDomain that receives the folder path as domain data. Inside that domain, Open builds a
 * G2Application on that ProjectPath and creates or upgrades the database. Fill adds one directory
 * and one file holding an entity resource with a reference and a property, plus a sub-resource of
 * that file. The tests then query, delete, reopen and dump that data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetaDB;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.MetaDB
{
	/// <summary>
	/// MetaData2 on a database file in a fresh project folder. Each case runs in its own
	/// application domain, because the project path and the singleton are per process.
	/// </summary>
	[TestFixture]
	public class MetaData2Tests
	{
		/// <summary>
		/// The path reaches the child domain only as domain data. The delegates given to
		/// RunInProject capture nothing, so they can run there.
		/// </summary>
		string project;

		[SetUp]
		public void SetUp()
		{
			project = Path.Combine(Path.GetTempPath(), "metadb-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(project);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(project, true);
		}

		/// <summary>
		/// Unloading the domain in finally drops the static state the body built, even when the
		/// body throws. The next test therefore starts against its own folder.
		/// </summary>
		void RunInProject(CrossAppDomainDelegate body)
		{
			// ApplicationBase is the test directory, so the new domain loads the same assemblies
			// the tests use.
			var domain = AppDomain.CreateDomain("metadb", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.SetData("project", project);
				domain.DoCallBack(body);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static MetaData2 Open()
		{
			// The G2Application instance itself is discarded; its construction with "-ao
			// ProjectPath <folder>" is what matters.
			new G2Application(new[] { "-ao", "ProjectPath", (string)AppDomain.CurrentDomain.GetData("project") }, "Tests", false, false, false);
			var db = new MetaData2(false);
			db.CreateOrUpgradeDB();
			return db;
		}

		static void Fill(MetaData2 db)
		{
			var dir = new ResourceID("assembly:/a");
			db.CreateDirectory(dir, new ResourceID("assembly:/"));
			var file = new ResourceID("assembly:/a/x.entity");
			// The same fileId goes to both AddResource calls, tying the entity and its
			// sub-resource to one file row. Scanner version 3 and this UTC time come back from
			// GetResourcesFileChildren.
			var fileId = db.AddResourceFile(file, dir, 3, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
			db.AddResource(file, dir, fileId, "entity", new List<ResourceID> { new ResourceID("assembly:/a/y.texture") },
				new Dictionary<string, string> { { "Category", "Props" } });
			// The sub-resource's parent is the file rather than the directory, and it has no
			// references or properties.
			db.AddResource(new ResourceID("assembly:/a/x.entity?/part.sub"), file, fileId, "sub", null, null);
		}

		[Test]
		public void StoredResources_AreFoundByParentReferencesAndProperties()
		{
			RunInProject(() =>
			{
				using(var db = Open())
				{
					Assert.AreEqual(MetaData2.CreateMethod.Nothing, db.GetCreateMethod());
					Fill(db);

					var file = new ResourceID("assembly:/a/x.entity");
					CollectionAssert.AreEquivalent(new[] { file }, db.GetResourceChildren(new ResourceID("assembly:/a")).ToList());
					CollectionAssert.AreEquivalent(new[] { new ResourceID("assembly:/a/y.texture") }, db.GetReferencedResources(file).ToList());
					CollectionAssert.AreEquivalent(new[] { file }, db.GetReferencingResources(new ResourceID("assembly:/a/y.texture")).ToList());
					// The ID is upper case and the key lower case, so both lookups are shown to
					// ignore case.
					Assert.AreEqual("Props", db.GetResourceProperties(new ResourceID("ASSEMBLY:/A/X.ENTITY"))["category"]);
					// Only the file matches: the sub-resource's ID does not end in ".entity", even
					// though its type "sub" is in the type list.
					CollectionAssert.AreEquivalent(new[] { file }, db.FindResources("assembly:/a/%.entity", new ResourceID("assembly:/a"), new[] { "entity", "sub" }).ToList());
					CollectionAssert.AreEquivalent(new[] { new ResourceID("assembly:/a/x.entity?/part.sub") }, db.GetResourcesOfType("sub").ToList());

					var children = db.GetResourcesFileChildren(new ResourceID("assembly:/a")).ToList();
					Assert.AreEqual(1, children.Count);
					Assert.AreEqual(3, children[0].ScannerVersion);
					Assert.AreEqual(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), children[0].LastScanned);
				}
			});
		}

		[Test]
		public void ResourceMap_HoldsOnlyTheSubtreeOfTheRoot()
		{
			RunInProject(() =>
			{
				using(var db = Open())
				{
					Fill(db);
					var other = new ResourceID("assembly:/b/z.entity");
					// A file under assembly:/b gives GetResourceMap something outside the root to
					// leave out.
					db.AddResource(other, new ResourceID("assembly:/b"), db.AddResourceFile(other, new ResourceID("assembly:/b"), 1, DateTime.UtcNow), "entity", null, null);

					var map = db.GetResourceMap(new ResourceID("assembly:/a"), new[] { "entity" }).ToDictionary(kv => kv.Key, kv => kv.Value);

					Assert.IsTrue(map.ContainsKey(new ResourceID("assembly:/a/x.entity")));
					Assert.IsFalse(map.ContainsKey(other));
					Assert.IsFalse(map.ContainsKey(new ResourceID("assembly:/b")));
				}
			});
		}

		[Test]
		public void DeletingAFile_RemovesItsResourcesAndKeepsTheDirectory()
		{
			RunInProject(() =>
			{
				using(var db = Open())
				{
					Fill(db);
					var file = new ResourceID("assembly:/a/x.entity");

					// DeleteResourceFile returns every resource it removed, here the entity and
					// its sub-resource.
					CollectionAssert.AreEquivalent(new[] { file, new ResourceID("assembly:/a/x.entity?/part.sub") }, db.DeleteResourceFile(file).ToList());

					Assert.IsFalse(db.DoesResourceFileExist(file));
					Assert.IsTrue(db.DoesResourceFileExist(new ResourceID("assembly:/a")));
					Assert.IsEmpty(db.GetReferencedResources(file).ToList());
					Assert.IsEmpty(db.GetResourceProperties(file));
					// An unknown file yields an empty sequence rather than an exception.
					CollectionAssert.IsEmpty(db.DeleteResourceFile(new ResourceID("assembly:/never/there")).ToList());
				}
			});
		}

		[Test]
		public void AReopenedDatabase_KeepsItsRowsAndItsNumbering()
		{
			RunInProject(() =>
			{
				using(var db = Open())
					Fill(db);

				using(var db = Open())
				{
					Assert.IsTrue(db.DoesResourceExist(new ResourceID("assembly:/a/y.texture")));
					// GetResourcesWithID gives -1 for an ID with no row; assembly:/b is never
					// created by Fill.
					var ids = db.GetResourcesWithID(new[] { new ResourceID("assembly:/a"), new ResourceID("assembly:/b") });
					Assert.Greater(ids[new ResourceID("assembly:/a")], 0);
					Assert.AreEqual(-1, ids[new ResourceID("assembly:/b")]);
					var fileId = db.AddResourceFile(new ResourceID("assembly:/b/z.entity"), new ResourceID("assembly:/b"), 1, DateTime.UtcNow);
					// The new file's ID is larger than the stored directory's, so numbering
					// continues after reopening instead of starting over.
					Assert.Greater(fileId, ids[new ResourceID("assembly:/a")]);
				}

				var dump = new StringWriter();
				// DumpAsText is static and reads the file at DbPath after both instances have been
				// disposed.
				MetaData2.DumpAsText(MetaData2.DbPath, dump);
				StringAssert.Contains("\"assembly:/a/x.entity\"", dump.ToString());
			});
		}
	}
}
