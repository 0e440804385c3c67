/*
 * Exercises the entity property wrapper manager and the XML serializer of the type-change
 * registry. Each wrapper test runs inside a command context created before it and destroyed after
 * it, so edits made through a wrapper become undoable commands. In each test the manager is frozen
 * and is disposed by its using block. One test registers a proxy engine service whose calls all
 * return nothing, then gives the manager a scene so it follows entities that are detached from it
 * and added back. The serializer tests round-trip a registry on its own and nested inside another
 * serialized class.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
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
			// The field is static, so the check keeps a single workspace for the process if this
			// setup runs again.
			if (workspace == null)
				workspace = new Workspace();
		}

		[SetUp]
		public void SetUp()
		{
			// Set and Undo need a current command context; TearDown destroys it so no undo history
			// carries over between tests.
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
				// The test expects exactly these five special rows for the two lamps;
				// AreEquivalent ignores their order.
				CollectionAssert.AreEquivalent(new[] { "(Name)", "(Type)", "(Aspects)", "(Attributes)", "(File)" }, manager.Wrappers.Select(w => w.Name));

				EntityPropertyWrapper name = manager[EntityNamePropertyWrapper.SpecialWrapperPropertyName];
				CollectionAssert.AreEquivalent(new[] { a, b }, name.TargetEntities);
				// One Set renames both targets, and a single Undo below restores each original
				// name, so the rename is one command over all targets.
				name.Set("Torch");
				Assert.AreEqual("Torch", a.Name);
				Assert.AreEqual("Torch", b.Name);

				CommandManager.Undo();
				Assert.AreEqual("A", a.Name);
				Assert.AreEqual("B", b.Name);
			}
		}

		/// <summary>
		/// An engine service that answers every call with nothing; the manager only hooks its
		/// play-mode event once it watches a scene.
		/// </summary>
		private sealed class SilentEngineService : RealProxy
		{
			public SilentEngineService() : base(typeof(IEngineService))
			{
			}

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				// A ReturnMessage with a null return value and no out arguments makes each
				// intercepted call complete without any engine behind it.
				return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
			}
		}

		[Test]
		public void TargetDetachedAndAddedBackReturnsToTheTargets()
		{
			var services = new ServiceManager();
			// The transparent proxy is the object that implements IEngineService; the RealProxy
			// instance only handles its calls.
			services.AddService(new PluginServiceDescriptor(ServiceIdentifier.Of<IEngineService>(), new SilentEngineService().GetTransparentProxy()));
			Scene scene = Scene.CreateScene();
			Entity a = SceneModelTests.AddLamp(scene, "A");
			Entity b = SceneModelTests.AddLamp(scene, "B");

			using (var manager = new EntityPropertyWrapperManager { Frozen = true, Scene = scene })
			{
				manager.TargetEntities = new[] { a, b };
				// Detaching a target removes it from TargetEntities, and adding it back restores
				// it, while the other target stays throughout.
				scene.DetachChild(a);
				CollectionAssert.AreEquivalent(new[] { b }, manager.TargetEntities);

				scene.AddChild(a);
				CollectionAssert.AreEquivalent(new[] { a, b }, manager.TargetEntities);
			}
		}

		/// <summary>
		/// Puts the registry inside another class so the serializer must read past its element;
		/// Next is written after it and shows whether the reader stopped in the right place.
		/// </summary>
		public class SettingsWithRegistry
		{
			public EntityTypeChangeManager.RegistrySerializer Registry;
			public string Next;
		}

		[Test]
		public void TypeChangeRegistryInsideOtherSettingsLeavesTheNextSettingReadable()
		{
			var from = new ResourceID("[assembly:/templates/a.template].entitytype");
			var data = new Dictionary<ResourceID, List<ResourceID>> { { from, new List<ResourceID> { new ResourceID("[assembly:/templates/b.template].entitytype") } } };
			var serializer = new XmlSerializer(typeof(SettingsWithRegistry));
			var writer = new StringWriter();
			serializer.Serialize(writer, new SettingsWithRegistry { Registry = new EntityTypeChangeManager.RegistrySerializer(data), Next = "kept" });

			var read = (SettingsWithRegistry)serializer.Deserialize(new StringReader(writer.ToString()));
			// If reading the registry left the reader inside or beyond its element, Next would not
			// come back as kept.
			CollectionAssert.AreEqual(data[from], read.Registry.Data[from]);
			Assert.AreEqual("kept", read.Next);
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
			// AreEqual compares in sequence, so both the key set and the order of the two target
			// types must survive the round trip.
			CollectionAssert.AreEqual(new[] { from }, read.Data.Keys);
			CollectionAssert.AreEqual(data[from], read.Data[from]);
		}
	}
}
