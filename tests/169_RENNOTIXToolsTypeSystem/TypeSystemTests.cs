using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.TypeSystem
{
	[TestFixture]
	public class TypeSystemTests
	{
		internal static EntityType MakeType()
		{
			var type = new EntityType("ZDoorEntity");
			type.AttributeOverrides.Add("+HIDDEN", "");
			type.SupportedTypes.Add("IDoor");
			type.PropertyInfos.Add(new PropertyInfo("m_fSpeed", new ResourceID("[modules:/base.moduleinfo?float32.class].pc_typeinfo"),
				new Dictionary<string, string> { { "HELPTEXT", "Opening speed" } }));
			type.InputPinInfos.Add(new PinInfo("Open", "Open", new ResourceID(), "Opens the door"));
			type.ExposedEntityInfos.Add(new ExposedEntityInfo("Handle", "Handle", "IHandle", "The handle"));
			return type;
		}

		// The description of enum EColor { Red = 0, Green = 5 } as a type resource holds it.
		internal static string EnumXml()
		{
			var text = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(object),
					new EnumType("EColor", new List<string> { "Red", "Green" }, new List<uint> { 0, 5 }, new List<string> { "Red", "Green" }, false), "root", writer);
			}
			return text.ToString();
		}

		[Test]
		public void EntityTypeSurvivesBinaryRoundTrip()
		{
			var stream = new MemoryStream();
			EntityType.Serialize(stream, MakeType());
			stream.Position = 0;
			EntityType read = EntityType.Deserialize(stream);

			Assert.AreEqual("ZDoorEntity", read.TypeName);
			Assert.IsTrue(read.IsHidden);
			CollectionAssert.AreEqual(new[] { "IDoor" }, read.SupportedTypes);
			Assert.AreEqual("Opening speed", read.GetPropertyInfo("m_fSpeed").GetAttribute("HELPTEXT"));
			Assert.IsTrue(read.HasInputPinInfo("Open"));
			Assert.IsFalse(read.HasOutputPinInfo("Open"));
			Assert.AreEqual("IHandle", read.GetExposedEntityInfo("Handle").UpheldContract);
			Assert.IsNull(EntityType.Deserialize(null));
		}

		[Test]
		public void LookupsByNameFailCleanly()
		{
			EntityType type = MakeType();
			PinInfo pin;
			Assert.IsFalse(type.TryGetOutputPinInfo("Open", out pin));
			Assert.Throws<KeyNotFoundException>(() => type.GetPropertyInfo("m_nMissing"));
		}

		[Test]
		public void EnumAttributeOverridesThePropertyType()
		{
			var stream = new MemoryStream();
			var enumID = "[modules:/base.moduleinfo?EColor.class].pc_typeinfo";
			PropertyInfo.Serialize(stream, new PropertyInfo("m_eColor", new ResourceID("[modules:/base.moduleinfo?int32.class].pc_typeinfo"),
				new Dictionary<string, string> { { "ENUM", enumID } }));
			stream.Position = 0;
			Assert.AreEqual(new ResourceID(enumID), PropertyInfo.Deserialize(stream).DataTypeID);
		}

		[Test]
		public void EnumTypeLoadsFromItsXmlDescription()
		{
			var loaded = DynamicType.LoadTypeInfo(new MemoryStream(Encoding.UTF8.GetBytes(EnumXml()))) as EnumType;

			Assert.IsNotNull(loaded);
			Assert.AreEqual("EColor", loaded.Name);
			CollectionAssert.AreEqual(new uint[] { 0, 5 }, loaded.ItemValues);
			CollectionAssert.AreEqual(new[] { "Red", "Green" }, loaded.ItemNames);
		}

		[Test]
		public void ConstraintTextKeepsTheLastValueOfAKey()
		{
			var property = new PropertyInfo("m_n", new ResourceID(), new Dictionary<string, string> { { "CONSTRAINT", "CppInterface(IA) CppInterface( IB )" } });
			Assert.AreEqual("IB", property.ParsedConstraintText["CppInterface"]);
		}
	}
}

namespace Tests.ResourceLoading.TypeSystem
{
	// Type infos load through the resource database (LoopbackResourceServer).
	[TestFixture, Timeout(60000)]
	public class TypeInfoLoadingTests
	{
		[Test]
		public void AnUnreadableTypeInfoIsLeftOutWithAWarning()
		{
			// A type info file that is not a packed entity type: its first string length reads as negative.
			LoopbackResourceServer.Add(new ResourceID("[assembly:/templates/door.template].pc_entitytypeinfo"), "\u00ff\u00ff\u00ff\u00ff");
			var context = new StringErrorContext();

			Dictionary<ResourceID, EntityType> types = PackerUtility.LoadEntityTypes(new[] { new ResourceID("[assembly:/templates/door.template].pc_entitytype") }, context);

			Assert.AreEqual(0, types.Count);
			StringAssert.Contains("Unable to load entity type", context.Text);
		}
	}
}
