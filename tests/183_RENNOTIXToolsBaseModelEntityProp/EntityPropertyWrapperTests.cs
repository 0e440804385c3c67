using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using Tests.EditorModel;

namespace Tests.EntityPropertyGrid
{
	[TestFixture]
	public class EntityPropertyWrapperTests
	{
		// The editor creates its workspace once; the manager listens to it.
		static Workspace workspace;

		[OneTimeSetUp]
		public void CreateWorkspace()
		{
			if (workspace == null)
				workspace = new Workspace();
		}

		[SetUp]
		public void SetUp()
		{
			CommandManager.SetCommandContext(new CommandContext());
		}

		[TearDown]
		public void TearDown()
		{
			CommandManager.DestroyCommandContext();
		}

		[Test]
		public void SelectionGetsTheSpecialRowsAndOneSetIsOneUndoStepOverAllTargets()
		{
			Scene scene = Scene.CreateScene();
			Entity a = SceneModelTests.AddLamp(scene, "A");
			// Under different parents the new name needs no numbering.
			Entity b = SceneModelTests.AddLamp(a, "B");

			using (var manager = new EntityPropertyWrapperManager { Frozen = true })
			{
				manager.TargetEntities = new[] { a, b };
				CollectionAssert.AreEquivalent(new[] { "(Name)", "(Type)", "(Aspects)", "(Attributes)", "(File)" }, manager.Wrappers.Select(w => w.Name));

				EntityPropertyWrapper name = manager[EntityNamePropertyWrapper.SpecialWrapperPropertyName];
				CollectionAssert.AreEquivalent(new[] { a, b }, name.TargetEntities);
				name.Set("Torch");
				Assert.AreEqual("Torch", a.Name);
				Assert.AreEqual("Torch", b.Name);

				CommandManager.Undo();
				Assert.AreEqual("A", a.Name);
				Assert.AreEqual("B", b.Name);
			}
		}

		[Test]
		public void TypeChangeRegistryRoundTripsThroughXml()
		{
			var from = new ResourceID("[assembly:/templates/a.template].entitytype");
			var data = new Dictionary<ResourceID, List<ResourceID>>
			{
				{ from, new List<ResourceID> { new ResourceID("[assembly:/templates/b.template].entitytype"), new ResourceID("[assembly:/templates/c.template].entitytype") } },
			};
			var serializer = new XmlSerializer(typeof(EntityTypeChangeManager.RegistrySerializer));
			var writer = new StringWriter();
			serializer.Serialize(writer, new EntityTypeChangeManager.RegistrySerializer(data));

			var read = (EntityTypeChangeManager.RegistrySerializer)serializer.Deserialize(new StringReader(writer.ToString()));
			CollectionAssert.AreEqual(new[] { from }, read.Data.Keys);
			CollectionAssert.AreEqual(data[from], read.Data[from]);
		}
	}
}
