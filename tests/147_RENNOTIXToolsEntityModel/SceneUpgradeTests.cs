/*
 * Feeds a scene saved at file format version 99, with nested CompositeEntity elements and
 * name-prefixed GUID IDs, through the upgrade chain and the entity model's reader and writer. One
 * test inspects the upgraded XML directly; the others read the scene into a SceneReadingContext.
 * Those check the resulting tree, a write-and-reread, cloning, refusal of too new a version, and
 * the text form of EntityReference.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityModel
{
	[TestFixture]
	public class SceneUpgradeTests
	{
		/// <summary>
		/// The Scene composite has an empty ID and Room is a $Brick. Door is exposed from Room, and
		/// Door's only pin connection leads back to Room, so the upgrade must rewrite every kind of
		/// ID reference.
		/// </summary>
		internal const string Version99Scene =
@"<?xml version=""1.0""?>
<EntityGraphData xmlns=""http://entityscene.example/EntitySceneVersion123.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd"">
  <Version>99</Version>
  <Content>
    <CompositeEntity Name=""Scene"" Type=""$Scene"" ID="""">
      <CompositeEntity Name=""Room"" Type=""$Brick"" ID=""Room : bce66e1f-3667-4b9e-be1a-cd7ff7677188"">
        <ExposedEntity Name=""Door"" DisplayName=""Door"" UpheldContract="""" HelpText="""">Door : 0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9/</ExposedEntity>
        <Entity Name=""Door"" Type=""[modules:/runtime.entity.moduleinfo?ZEntity.class].entitytype"" ID=""Door : 0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9"">
          <Property Name=""m_bOpen"" Type=""System.Boolean"">True</Property>
          <PinConnection FromEntity=""Door : 0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9"" ToEntity=""Room : bce66e1f-3667-4b9e-be1a-cd7ff7677188"" FromPin=""Opened"" ToPin=""OnDoor"" />
        </Entity>
      </CompositeEntity>
    </CompositeEntity>
  </Content>
</EntityGraphData>";

		/// <summary>
		/// These are the Room and Door GUIDs from the XML in the form the upgraded file and
		/// EntityID use: without the name prefix and without hyphens.
		/// </summary>
		const string RoomID = "bce66e1f36674b9ebe1acd7ff7677188";
		const string DoorID = "0a1b2c3d4e5f60718293a4b5c6d7e8f9";

		[Test]
		public void AVersion99SceneClimbsTheWholeChain()
		{
			var doc = new XmlDocument();
			doc.LoadXml(Version99Scene);
			SceneVersionManager.Upgrade(doc);

			var nsm = new XmlNamespaceManager(doc.NameTable);
			// XPath cannot match unprefixed names in a default namespace, so the root element's
			// namespace URI is bound to the prefix g2.
			nsm.AddNamespace("g2", doc.DocumentElement.NamespaceURI);
			Assert.AreEqual(FileFormatVersion.version.ToString(), doc.SelectSingleNode("//g2:Version", nsm).InnerText);
			// The nested tree is flattened: all three entities sit directly under Content, and
			// each child names its parent in a Parent attribute. The scene's empty ID becomes
			// SCENE.
			Assert.IsNull(doc.SelectSingleNode("//g2:CompositeEntity", nsm));
			var entities = doc.SelectNodes("/g2:EntityGraphData/g2:Content/g2:Entity", nsm).Cast<XmlElement>().ToDictionary(e => e.GetAttribute("Name"));
			Assert.AreEqual(3, entities.Count);
			Assert.AreEqual("SCENE", entities["Scene"].GetAttribute("ID"));
			Assert.AreEqual("SCENE", entities["Room"].GetAttribute("Parent"));
			Assert.AreEqual(RoomID, entities["Room"].GetAttribute("ID"));
			// The $Brick shorthand becomes a full resource ID with the class name in lower case.
			Assert.AreEqual("[modules:/runtime.entity.moduleinfo?zbrickentity.class].entitytype", entities["Room"].GetAttribute("Type"));
			Assert.AreEqual(RoomID, entities["Door"].GetAttribute("Parent"));
			Assert.AreEqual(DoorID + "/", entities["Room"].SelectSingleNode("g2:ExposedEntity", nsm).InnerText);
			Assert.AreEqual(RoomID, ((XmlElement)entities["Door"].SelectSingleNode("g2:PinConnection", nsm)).GetAttribute("ToEntity"));
		}

		[Test]
		public void ReadingAnOldSceneUpgradesItIntoTheEntityTree()
		{
			var context = new SceneReadingContext();
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Version99Scene)))
				EntityModelSerialization.ReadFromStream(stream, context);

			EntityData room = context.SceneRoot.Children.Single();
			EntityData door = room.Children.Single();
			Assert.AreEqual("Room", room.Name);
			Assert.AreEqual(true, door.GetPropertyValue("m_bOpen"));
			EntityReference exposed = room.GetExposedEntity("Door");
			Assert.AreEqual(new EntityID(DoorID), exposed.entityID);
			Assert.AreEqual(new EntityReference(new EntityID(DoorID)), exposed);
		}

		[Test]
		public void WhatTheWriterWritesReadsBack()
		{
			var context = new SceneReadingContext();
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Version99Scene)))
				EntityModelSerialization.ReadFromStream(stream, context);
			// The graph position the editor keeps on each entity it places.
			context.SceneRoot.Children.Single().Children.Single().SetExtraData("GraphLocalPosition", new PointD(-144.5, 68.25));
			var writer = new EntityDataXMLWriter();
			// Every entity under the root is written recursively, and reading the saved bytes back
			// must keep the IDs, the pin connection and the PointD extra data.
			writer.WriteEntities(context.SceneRoot.AllEntitiesRecursive);
			var written = new MemoryStream();
			writer.Save(written);

			var again = new SceneReadingContext();
			EntityModelSerialization.ReadFromStream(new MemoryStream(written.ToArray()), again);
			EntityData door = again.SceneRoot.Children.Single().Children.Single();
			Assert.AreEqual(new EntityID(DoorID), door.ID);
			Assert.AreEqual(new EntityID(RoomID), door.PinConnections.Single().ToEntity);
			object position;
			Assert.IsTrue(door.TryGetExtraData("GraphLocalPosition", out position));
			Assert.AreEqual(new PointD(-144.5, 68.25), position);
		}

		[Test]
		public void AClonedSceneFindsItsOwnEntities()
		{
			var context = new SceneReadingContext();
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Version99Scene)))
				EntityModelSerialization.ReadFromStream(stream, context);

			EntitySceneData clone = context.SceneRoot.Clone();

			// The clone answers lookups from its own tree: the scene ID finds the clone itself,
			// and Door's ID finds the clone's Door rather than the original's.
			Assert.AreSame(clone, clone.FindEntity(EntityID.SCENE_ENTITY_ID));
			Assert.AreSame(clone.Children.Single().Children.Single(), clone.FindEntity(new EntityID(DoorID)));
		}

		[Test]
		public void AFileNewerThanTheChainIsRefused()
		{
			var context = new SceneReadingContext();
			// FileFormatVersion.version + 1 is one past the newest version the chain knows, so
			// reading throws SerializationException instead of upgrading.
			string newer = Version99Scene.Replace("<Version>99</Version>", "<Version>" + (FileFormatVersion.version + 1) + "</Version>");
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(newer)))
				Assert.Throws<SerializationException>(() => EntityModelSerialization.ReadFromStream(stream, context));
		}

		[Test]
		public void EntityReferenceTextFormRoundTrips()
		{
			var converter = TypeConverters.GetTypeConverter(typeof(EntityReference));
			// The text form is the entity ID, a slash, then the exposed entity name, and the
			// converter splits it and joins it back unchanged.
			var reference = (EntityReference)converter.ConvertFromInvariantString(RoomID + "/Door");
			Assert.AreEqual(new EntityID(RoomID), reference.entityID);
			Assert.AreEqual("Door", reference.exposedEntity);
			Assert.AreEqual(RoomID + "/Door", converter.ConvertToInvariantString(reference));

			// An empty string converts to EntityReference.Null, and that reference's ToER64 form
			// carries INVALID_RUNTIME_ID.
			var empty = (EntityReference)converter.ConvertFromInvariantString("");
			Assert.IsTrue(empty.IsNull);
			Assert.AreEqual(EntityReference.Null, empty);
			Assert.AreEqual(EntityID.INVALID_RUNTIME_ID, empty.ToER64().entityID);
		}
	}
}
