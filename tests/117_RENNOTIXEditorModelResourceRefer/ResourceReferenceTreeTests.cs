/*
 * Builds a small meta-database in a fresh temporary project and checks the resource reference tree
 * in both directions. The work runs in BuildAndQuery inside a new application domain. The domain
 * gets the project path through SetData and reads it back with GetData. The domain is unloaded and
 * the folder deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aga.Controls.Tree;
using MetaDB;
using NUnit.Framework;
using RENNOTIX.Editor.Model.ResourceReferences;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ResourceReferences
{
	/// <summary>
	/// The reference tree over the meta-database of a fresh project, in its own application
	/// domain (the project path and the MetaData2 singleton are per process).
	/// </summary>
	[TestFixture]
	public class ResourceReferenceTreeTests
	{
		[Test]
		public void Tree_ListsReferencedAndReferencingResourcesFromTheMetaDatabase()
		{
			// A GUID without dashes gives each run its own folder name.
			var project = Path.Combine(Path.GetTempPath(), "refs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(project);
			var domain = AppDomain.CreateDomain("refs", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.SetData("project", project);
				domain.DoCallBack(BuildAndQuery);
			}
			finally
			{
				// Unload comes before the delete, and both are in finally, so the folder is
				// removed even when the callback throws.
				AppDomain.Unload(domain);
				Directory.Delete(project, true);
			}
		}

		static void BuildAndQuery()
		{
			// Runs inside the new domain, so the -ao ProjectPath argument comes from the value
			// stored with SetData. The application is created before MetaData2 is opened.
			new G2Application(new[] { "-ao", "ProjectPath", (string)AppDomain.CurrentDomain.GetData("project") }, "Tests", false, false, false);
			using (var db = new MetaData2(false))
			{
				db.CreateOrUpgradeDB();
				var dir = new ResourceID("assembly:/a");
				db.CreateDirectory(dir, new ResourceID("assembly:/"));
				var file = new ResourceID("assembly:/a/x.entity");
				var texture = new ResourceID("assembly:/a/y.texture");
				var fileId = db.AddResourceFile(file, dir, 3, DateTime.UtcNow);
				// x.entity references y.texture, and the texture added next references z.image,
				// giving a two-level chain.
				db.AddResource(file, dir, fileId, "entity", new List<ResourceID> { texture }, null);
				var image = new ResourceID("assembly:/a/z.image");
				db.AddResource(texture, dir, db.AddResourceFile(texture, dir, 3, DateTime.UtcNow), "texture", new List<ResourceID> { image }, null);

				var from = new ResourceReferenceTree(file, ReferenceDirection.From);
				// The From tree has a single root node for the file itself. Its children are the
				// resources the file references.
				var root = (ReferenceNode)from.GetChildren(TreePath.Empty).Cast<object>().Single();
				Assert.IsFalse(from.IsLeaf(TreePath.Empty));
				CollectionAssert.AreEqual(new[] { texture }, root.Children.Select(c => c.ID).ToList());
				var child = new TreePath(new object[] { root, root.Children[0] });
				Assert.IsFalse(from.IsLeaf(child), "a child with references of its own can be expanded");
				CollectionAssert.AreEqual(new[] { image }, from.GetChildren(child).Cast<ReferenceNode>().Select(c => c.ID).ToList());

				// The To direction lists resources that reference the given one, so the texture's
				// only child is the entity file.
				var to = new ResourceReferenceTree(texture, ReferenceDirection.To);
				var target = (ReferenceNode)to.GetChildren(TreePath.Empty).Cast<object>().Single();
				CollectionAssert.AreEqual(new[] { file }, target.Children.Select(c => c.ID).ToList());
			}
		}
	}
}
