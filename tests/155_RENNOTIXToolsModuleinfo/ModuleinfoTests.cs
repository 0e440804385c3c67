/*
 * Feeds moduleinfo XML, deserialized with XmlSerializer, into a TypeCollection subclass. The tests
 * check its lookups, the type-info resource IDs it derives from type names, how template names are
 * split, and that a name declared twice is rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;

namespace Tests.Moduleinfo
{
	[TestFixture]
	public class ModuleinfoTests
	{
		/// <summary>
		/// One module with an entity class, a template class, the int32 class its argument needs,
		/// and an enum; tests make variants of it by text replacement.
		/// </summary>
		const string Module = @"<moduleinfo name=""base""><classes>
  <class name=""ZDoorEntity"" entity=""true""><baseclasses><baseclass type=""ZEntity"" /></baseclasses>
    <properties><property Type=""float32"" Name=""m_fSpeed""><attributes><attribute Name=""HELPTEXT"" Value=""Speed"" /></attributes></property></properties>
    <inputpins><pin type=""void"" name=""Open"" /></inputpins></class>
  <class name=""TArray"" />
  <class name=""int32"" />
</classes><enums><enum name=""EColor""><items><item name=""Red"" value=""0"" /></items></enum></enums></moduleinfo>";

		/// <summary>
		/// Loads one module from a string under an ID the test chooses, without going through the
		/// resource database.
		/// </summary>
		class Collection : TypeCollection
		{
			public Collection(string xml, ResourceID id)
			{
				Add((ModuleInfo)new XmlSerializer(typeof(ModuleInfo)).Deserialize(new StringReader(xml)), id);
			}
		}

		static readonly ResourceID BaseID = new ResourceID("modules:/base.moduleinfo");

		[Test]
		public void ModuleInfoXmlGivesCaseInsensitiveLookups()
		{
			var types = new Collection(Module, BaseID);

			ClassInfo door = types.FindClassInfo("zdoorentity");
			Assert.AreEqual("ZEntity", door.baseClasses[0].type);
			Assert.AreEqual("Speed", door.properties[0].attributes[0].Value);
			Assert.AreEqual("Open", door.inputPins[0].name);
			Assert.IsInstanceOf<EnumInfo>(types["ECOLOR"]);
			// The indexer finds enums and classes alike, but FindClassInfo returns classes only.
			Assert.IsNull(types.FindClassInfo("EColor"));
			// A type is also found by the module ID with ?Name.class appended.
			Assert.AreSame(door, types[new ResourceID("modules:/base.moduleinfo?ZDoorEntity.class")]);
			Assert.AreEqual("base", types.FindModuleName(BaseID));
		}

		[Test]
		public void TypeNamesMapToTypeInfoResourceIDs()
		{
			var types = new Collection(Module, BaseID);

			// The type name is lowercased in the ID, which is wrapped in brackets and given the
			// pc_typeinfo extension.
			Assert.AreEqual(new ResourceID("[modules:/base.moduleinfo?zdoorentity.class].pc_typeinfo"), types.GetResourceID("ZDoorEntity"));
			Assert.IsTrue(types.ContainsType("TArray<int32>"));
			// A template instance nests its argument's type-info ID in parentheses: TArray<int32>
			// becomes the tarray<int32> class with int32's ID inside.
			Assert.AreEqual(new ResourceID("[modules:/base.moduleinfo?tarray<int32>.class]([modules:/base.moduleinfo?int32.class].pc_typeinfo).pc_typeinfo"),
				types.GetResourceID("TArray<int32>"));
			// FindResourceID returns null for a name no module declares.
			Assert.IsNull(types.FindResourceID("ZMissing"));
		}

		[Test]
		public void TemplateNamesSplitAtTopLevelCommas()
		{
			List<string> parameters;
			Assert.AreEqual("TMap", TypeCollection.DecomposeTypeName("TMap<int32, TArray<float32, x>>", out parameters));
			// The comma inside TArray<float32, x> is nested and so is kept; only top-level commas
			// split, and the space after a split comma is dropped.
			CollectionAssert.AreEqual(new[] { "int32", "TArray<float32, x>" }, parameters);
		}

		[Test]
		public void DuplicateTypesAcrossModulesAreRejected()
		{
			// Renaming int32 to EColor makes a class and an enum share a name, which throws
			// ApplicationException.
			Assert.Throws<ApplicationException>(() => new Collection(Module.Replace("\"int32\"", "\"EColor\""), BaseID));
		}
	}
}
