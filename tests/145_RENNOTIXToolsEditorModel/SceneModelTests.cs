/*
 * Builds scenes of lamps from a hand-made ZLamp entity type and checks the scene model: hierarchy
 * events, lookup, pin connections and their validation, contract support, and the DGML that the
 * entity visualizer source writes. AddLamp and CreateLampType are internal so the issue and
 * document fixtures can build the same lamps.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Debugger;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.EditorModel
{
	[TestFixture]
	public class SceneModelTests
	{
		/// <summary>
		/// Every lamp is created under this one resource ID, while CreateLampType supplies a fresh
		/// EntityType object on each call.
		/// </summary>
		static readonly ResourceID LampType = new ResourceID("[modules:/test.moduleinfo?ZLamp.class].entitytype");

		/// <summary>
		/// The pins are chosen for the validation test: the outputs are Level (float32) and Done
		/// (void), and the inputs are TurnOn (variant) and SetLevel (int32). SupportedTypes
		/// includes ZSpatialEntity, which the contract test relies on.
		/// </summary>
		internal static EntityType CreateLampType()
		{
			var type = new EntityType("ZLamp");
			type.SupportedTypes.Add("ZLamp");
			type.SupportedTypes.Add("ZSpatialEntity");
			type.InputPinInfos.Add(new PinInfo("TurnOn", "TurnOn", TypeInfoManager.variantTypeID, "", false));
			type.InputPinInfos.Add(new PinInfo("SetLevel", "SetLevel", TypeInfoManager.int32TypeID, "", false));
			type.OutputPinInfos.Add(new PinInfo("Level", "Level", TypeInfoManager.float32TypeID, "", false));
			type.OutputPinInfos.Add(new PinInfo("Done", "Done", TypeInfoManager.voidTypeID, "", false));
			return type;
		}

		/// <summary>
		/// The parent may be a scene or any other entity. The lamp is attached at once, so the
		/// scene's HierarchyChanged event fires inside this call.
		/// </summary>
		internal static Entity AddLamp(Entity parent, string name)
		{
			Entity lamp = Entity.CreateEntity(LampType, CreateLampType(), name);
			parent.AddChild(lamp);
			return lamp;
		}

		[Test]
		public void AddedEntitiesRaiseHierarchyChangedAndAreFoundByIdNameAndReference()
		{
			Scene scene = Scene.CreateScene();
			var changes = new List<EntitySceneData.HierarchyChangeType>();
			scene.HierarchyChanged += (type, oldParent, newParent, entities) => changes.Add(type);

			Entity lamp = AddLamp(scene, "Lamp");

			CollectionAssert.AreEqual(new[] { EntitySceneData.HierarchyChangeType.Add }, changes);
			Assert.AreSame(scene, lamp.Parent);
			Assert.AreSame(lamp, scene.FindEntity(lamp.ID));
			Assert.AreSame(lamp, scene.FindEntity(new EntityReference(lamp.ID)));
			Assert.AreSame(lamp, scene.FindEntityByName("Lamp"));
			Assert.IsNull(scene.FindEntityByName("Candle"));
		}

		[Test]
		public void RemovingMarksEntitiesModifiedButDetachingDoesNot()
		{
			Scene scene = Scene.CreateScene();
			Entity removed = AddLamp(scene, "Removed");
			Entity detached = AddLamp(scene, "Detached");
			var modified = new List<Entity>();
			var changes = new List<EntitySceneData.HierarchyChangeType>();
			scene.EntitiesModified += entities => modified.AddRange(entities);
			scene.HierarchyChanged += (type, oldParent, newParent, entities) => changes.Add(type);

			// Both calls raise a Remove change, but only RemoveChild reports the entity through
			// EntitiesModified.
			scene.RemoveChild(removed);
			scene.DetachChild(detached);

			CollectionAssert.AreEqual(new[] { EntitySceneData.HierarchyChangeType.Remove, EntitySceneData.HierarchyChangeType.Remove }, changes);
			CollectionAssert.AreEqual(new[] { removed }, modified);
			Assert.IsFalse(scene.Children.Any());
		}

		[Test]
		public void AddedPinConnectionsReachTheSceneAsProxies()
		{
			Scene scene = Scene.CreateScene();
			Entity a = AddLamp(scene, "A");
			Entity b = AddLamp(scene, "B");
			var added = new List<PinConnection>();
			scene.PinConnectionsAdded += (context, connections) => added.AddRange(connections);

			var connection = new PinConnection(a.ID, "Level", b.ID, "TurnOn");
			scene.AddPinConnections(new[] { connection });

			CollectionAssert.AreEqual(new[] { connection }, added);
			CollectionAssert.Contains(scene.PinConnections.ToList(), connection);
		}

		[Test]
		public void PinsOfDifferentTypesConnectOnlyIntoAVariantAndNeverFromVoid()
		{
			Scene scene = Scene.CreateScene();
			Entity a = AddLamp(scene, "A");
			Entity b = AddLamp(scene, "B");
			bool placeholder;

			// Traced against CreateLampType: float32 into a variant input passes. Float32 into
			// int32 fails, because only a variant input accepts a different type. A void output
			// fails even into a variant, and an unknown pin name fails.
			Assert.IsTrue(Validator.ValidatePinConnection(new PinConnection(a.ID, "Level", b.ID, "TurnOn"), scene, out placeholder));
			Assert.IsFalse(placeholder);
			Assert.IsFalse(Validator.ValidatePinConnection(new PinConnection(a.ID, "Level", b.ID, "SetLevel"), scene, out placeholder));
			Assert.IsFalse(Validator.ValidatePinConnection(new PinConnection(a.ID, "Done", b.ID, "TurnOn"), scene, out placeholder));
			Assert.IsFalse(Validator.ValidatePinConnection(new PinConnection(a.ID, "Missing", b.ID, "TurnOn"), scene, out placeholder));
		}

		[Test]
		public void ContractsAreUpheldThroughTheSupportedInterface()
		{
			EntityType lamp = CreateLampType();

			// Spatial is matched through ZSpatialEntity in SupportedTypes, and Sound has no
			// matching entry.
			Assert.IsTrue(Validator.EntityTypeSupportsContract(lamp, "Spatial"));
			Assert.IsTrue(Validator.EntityTypeSupportsContract(lamp, "Entity"));
			Assert.IsFalse(Validator.EntityTypeSupportsContract(lamp, "Sound"));
		}

		[Test]
		public void TheVisualizerSourceWritesTheEntityTreeAsDgml()
		{
			Scene scene = Scene.CreateScene();
			Entity lamp = AddLamp(scene, "Lamp");
			var stream = new MemoryStream();

			new EntityVisualizerObjectSource().GetData(scene, stream);

			// The stream is decoded as UTF-8 before the lamp's name, its ID and a Link element are
			// looked for.
			string dgml = System.Text.Encoding.UTF8.GetString(stream.ToArray());
			StringAssert.Contains("Lamp", dgml);
			StringAssert.Contains(lamp.ID.ToString(), dgml);
			StringAssert.Contains("<Link", dgml);
		}
	}
}
