/*
 * Project writes a module description into a resource server, and the packers are run against it.
 * One test deserializes the EntityType packed for ZDoorEntity. Another packs ZMarkerEntity with
 * CppEntityTypePacker and inspects its bytes. The third checks the exit code and message when a
 * class or a property type is unknown. Each test disposes its server through using.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.Packers
{
	/// <summary>
	/// Each test may run for 120000 ms, two minutes, before NUnit stops it.
	/// </summary>
	[TestFixture, Timeout(120000)]
	public class CppEntityTypeInfoPackerTests
	{
		/// <summary>
		/// A packer is named by its assembly file and type name, separated by a comma.
		/// </summary>
		const string Packer = "RENNOTIX.Tools.EntityTemplate.dll,RENNOTIX.Tools.EntityTemplate.CppEntityTypeInfoPacker";
		const string Module = "assembly:/modules/game.moduleinfo";

		static ResourceServerStandIn Project()
		{
			var server = new ResourceServerStandIn();
			// The module defines bool and ZEntity, which has one INIT property. ZDoorEntity
			// derives from ZEntity and adds an INIT property, a property without INIT and an Open
			// input pin. ZMarkerEntity is empty. ZBrokenEntity has an INIT property of the
			// undeclared type SVector3.
			server.Write("assembly/modules/game.moduleinfo",
				"<moduleinfo name=\"game\"><classes>" +
				"<class name=\"bool\"><baseclasses /><properties /><inputpins /><outputpins /></class>" +
				"<class name=\"ZEntity\" entity=\"ZEntity\"><baseclasses /><properties>" +
				"<property Name=\"m_bEnabled\" Type=\"bool\"><attributes><attribute Name=\"INIT\" Value=\"\" /></attributes></property>" +
				"</properties><inputpins /><outputpins /></class>" +
				"<class name=\"ZDoorEntity\" entity=\"ZDoorEntity\"><baseclasses><baseclass type=\"ZEntity\" /></baseclasses><properties>" +
				"<property Name=\"m_bOpen\" Type=\"bool\"><attributes><attribute Name=\"INIT\" Value=\"\" /><attribute Name=\"DISPLAYNAME\" Value=\"Open\" /></attributes></property>" +
				"<property Name=\"m_nRuntimeOnly\" Type=\"int32\"><attributes /></property>" +
				"</properties><inputpins><pin name=\"Open\" type=\"bool\" /></inputpins><outputpins /></class>" +
				"<class name=\"ZMarkerEntity\" entity=\"ZMarkerEntity\"><baseclasses /><properties /><inputpins /><outputpins /></class>" +
				"<class name=\"ZBrokenEntity\" entity=\"ZBrokenEntity\"><baseclasses /><properties>" +
				"<property Name=\"m_vSize\" Type=\"SVector3\"><attributes><attribute Name=\"INIT\" Value=\"\" /></attributes></property>" +
				"</properties><inputpins /><outputpins /></class>" +
				"</classes></moduleinfo>");
			return server;
		}

		static string Target(string type)
		{
			// For ZDoorEntity this gives
			// "[assembly:/modules/game.moduleinfo?ZDoorEntity.class].pc_entitytypeinfo".
			return "[" + Module + "?" + type + ".class].pc_entitytypeinfo";
		}

		[Test]
		public void PacksTheInitPropertiesAndPinsOfAClassAndItsBases()
		{
			using (var server = Project())
			{
				string output;
				Assert.AreEqual(0, server.Pack(Packer, Target("ZDoorEntity"), Module + "?ZDoorEntity.class", "", out output), output);

				EntityType type;
				using (var stream = new MemoryStream(server.PackedDerived(Target("ZDoorEntity"))))
					type = EntityType.Deserialize(stream);
				Assert.AreEqual("ZDoorEntity", type.TypeName);
				CollectionAssert.AreEquivalent(new[] { "ZDoorEntity", "ZEntity" }, type.SupportedTypes);
				// m_nRuntimeOnly lacks the INIT attribute and is left out, while m_bEnabled comes
				// from the base class ZEntity.
				CollectionAssert.AreEquivalent(new[] { "m_bOpen", "m_bEnabled" }, type.PropertyInfos.Select(p => p.Name).ToArray());
				// A property's data type resolves to the pc_typeinfo of the class with that name
				// in the same module.
				Assert.AreEqual("[" + Module + "?bool.class].pc_typeinfo", type.GetPropertyInfo("m_bOpen").DataTypeID.ToString());
				Assert.AreEqual("Open", type.InputPinInfos.Single().Name);
				StringAssert.EndsWith(".pc_entitytype", type.RuntimeType.ToString());
				CollectionAssert.Contains(server.Dependencies, Module);
			}
		}

		[Test]
		public void CppEntityTypePackerWritesAnEntityReferencingItsBlueprint()
		{
			using (var server = Project())
			{
				const string CppPacker = "RENNOTIX.Tools.EntityTemplate.dll,RENNOTIX.Tools.EntityTemplate.CppEntityTypePacker";
				string entity = "[" + Module + "?ZMarkerEntity.class].pc_entitytype";
				string output;
				Assert.AreEqual(0, server.Pack(CppPacker, entity, Module + "?ZMarkerEntity.class", "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(entity);
				string text = Encoding.ASCII.GetString(packed);
				Assert.AreEqual("TPPC", text.Substring(0, 4)); // "CPPT", written as a little-endian int
				// The blueprint is the header's only reference, so the entity points at index 0.
				StringAssert.Contains("[" + Module + "?zmarkerentity.class].pc_entityblueprint", text);
				int data = text.IndexOf("BIN1") + 16;
				Assert.AreEqual(0, BitConverter.ToInt32(packed, data));
				CollectionAssert.Contains(server.Dependencies, Module);
			}
		}

		[Test]
		public void FailsOnUnknownClassesAndPropertyTypes()
		{
			using (var server = Project())
			{
				string output;
				// A missing class and a known class with an unknown property type both end with
				// exit code 1, each with its own message in the output.
				Assert.AreEqual(1, server.Pack(Packer, Target("ZMissingEntity"), Module + "?ZMissingEntity.class", "", out output));
				StringAssert.Contains("Unable to find type info for type", output);
				Assert.AreEqual(1, server.Pack(Packer, Target("ZBrokenEntity"), Module + "?ZBrokenEntity.class", "", out output));
				StringAssert.Contains("has invalid type 'SVector3'", output);
			}
		}
	}
}
