/*
 * Exercises BehaviorTreePacker through a ResourceServerStandIn. Each test writes a tree source,
 * plus the resources and type descriptions that source needs, into the server's project. It then
 * runs the packer either as a program or by packer class name with a target, source and platform,
 * and reads the packed result back. Entity types are read with EntityType.Deserialize and resource
 * files through ResourceHeader. The compiled-tree container is read by loading the packer assembly
 * and deserializing its own container type with BinarySerializer. Module names are taken from text
 * inside the packer executable, so written types land where the packer looks them up.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.Packers
{
	/// <summary>
	/// Every test runs a pack, and the 120000 ms limit stops a hung run from blocking the suite.
	/// </summary>
	[TestFixture, Timeout(120000)]
	public class BehaviorTreePackerTests
	{
		/// <summary>
		/// A resource file is a header carrying the type tag, the "pc" argument and DataSize,
		/// followed by exactly DataSize raw payload bytes.
		/// </summary>
		static void WriteResource(string path, byte[] data, string type)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = File.Create(path))
			{
				var header = new ResourceHeader(type, "pc");
				header.DataSize = data.Length;
				header.WriteToStream(stream, true);
				stream.Write(data, 0, data.Length);
			}
		}

		[Test]
		public void TheProgramAddsReferencePropertiesAndConditionPinsToTheTreeEntityType()
		{
			using (var server = new ResourceServerStandIn())
			{
				// An empty base entity type, serialized under the project's packed folder, for the
				// program to extend.
				string baseType = Path.Combine(server.Project, "packed", "zbehaviortreeentity.pc_entitytypeinfo");
				Directory.CreateDirectory(Path.GetDirectoryName(baseType));
				using (var stream = File.Create(baseType))
					EntityType.Serialize(stream, new EntityType("ZBehaviorTreeEntity"));
				// The base type's ID as the program names it (its module is the game's own).
				string exe = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe")));
				// Mapping that exact ID to the file makes the server return this base type when
				// the program asks for it.
				server.Files[Regex.Match(exe, @"\[modules:/\w+\.moduleinfo\?zbehaviortreeentity\.class\]\.pc_entitytypeinfo").Value] = baseType;
				// The source has one ?-condition, one $-variable used twice and one %-variable. So
				// the expected results are a single ref_Target, one list_Waypoints, and a true_
				// and a false_ pin for Alerted.
				server.Write("assembly/ai/guard.behaviortree", "[ ?Alerted ] Attack($Target)\nSELECT { Patrol(%Waypoints, $Target) }\n");

				const string target = "[assembly:/ai/guard.behaviortree].pc_entitytype";
				string output;
				Assert.AreEqual(0, server.Run("BehaviorTreePacker.exe", "assembly:/ai/guard.behaviortree " + target, out output), output);
				using (var stream = new MemoryStream(server.PackedDerived(target)))
				{
					EntityType type = EntityType.Deserialize(stream);
					// AreEquivalent ignores order; Target appears twice in the source but must
					// give one property.
					CollectionAssert.AreEquivalent(new[] { "ref_Target", "list_Waypoints" }, type.PropertyInfos.Select(p => p.Name).ToArray());
					CollectionAssert.AreEquivalent(new[] { "true_Alerted", "false_Alerted" }, type.InputPinInfos.Select(p => p.Name).ToArray());
				}
			}
		}

		[Test]
		public void TheProgramReportsABaseTypeItCannotLoad()
		{
			using (var server = new ResourceServerStandIn())
			{
				// No base type is mapped in this test, so the program must exit 1 and report that
				// it cannot load the entity type.
				server.Write("assembly/ai/guard.behaviortree", "Attack($Target)\n");
				string output;
				Assert.AreEqual(1, server.Run("BehaviorTreePacker.exe", "assembly:/ai/guard.behaviortree [assembly:/ai/guard.behaviortree].pc_entitytype", out output), output);
				StringAssert.Contains("Unable to load entity type", output);
			}
		}

		[Test]
		public void InlinesIncludedPackedTreesIntoAnAibtResource()
		{
			using (var server = new ResourceServerStandIn())
			{
				// An included tree that is already packed: an AIBT resource whose payload is the
				// text Idle().
				string included = Path.Combine(server.Project, "packed", "common.pc_aibt");
				WriteResource(included, Encoding.ASCII.GetBytes("Idle()"), "AIBT");
				server.Files["[assembly:/ai/common.behaviortree].pc_aibt"] = included;
				// The INCLUDE line is indented and has trailing text. The expected output shows
				// the whole line replaced by the included payload, with neither indent nor
				// trailing text.
				server.Write("assembly/ai/guard.behaviortree", "SELECT {\n  INCLUDE(\"assembly:/ai/common.behaviortree\") trailing\n}");

				string output;
				// Pack takes the assembly and packer class, the target, the source and the
				// platform flag, in that order.
				Assert.AreEqual(0, server.Pack("BehaviorTreePacker.exe,BehaviorTreePacker.BehaviorTreePacker", "assembly:/out/guard.pc_aibt", "assembly:/ai/guard.behaviortree", "-t:pc", out output), output);
				using (var stream = new MemoryStream(server.Packed("assembly/out/guard.pc_aibt")))
				{
					// The header is read off first, so the rest of the stream is the tree text
					// alone.
					var header = new ResourceHeader(stream, true);
					Assert.AreEqual("AIBT", header.Type);
					Assert.AreEqual("SELECT {\nIdle()\n}\n", new StreamReader(stream).ReadToEnd());
				}
				// Inlining the include must still record it as a dependency of the pack.
				CollectionAssert.Contains(server.Dependencies, "[assembly:/ai/common.behaviortree].pc_aibt");
			}
		}

		// Writes a type description where the packer looks up the module's type of that name.
		static void WriteType(ResourceServerStandIn server, string module, DynamicType type)
		{
			string path = Path.Combine(server.Project, "types", type.Name + ".xml");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (XmlWriter writer = XmlWriter.Create(path))
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(object), type, "root", writer);
			// The key is the typeinfo ID for this type name in the given module, so the packer
			// finds the written XML through this mapping.
			server.Files["[modules:/" + module + "?" + type.Name + ".class].pc_typeinfo"] = path;
		}

		static StructureType Struct(string module, string name, params string[] goalMembers)
		{
			// Every member is typed as the module's EAIGoal. Struct(module, "SBehavior_Attack",
			// "m_eFirst", "m_eThen") therefore has two EAIGoal properties, and a struct with no
			// names has none.
			var members = goalMembers.ToDictionary(m => m, m => new PropertyInfo(m, new ResourceID("[modules:/" + module + "?EAIGoal.class].pc_typeinfo"), new Dictionary<string, string>()));
			return new StructureType(name, members, "");
		}

		static EnumType Enum(string name, params string[] items)
		{
			// Items get values 0, 1, 2 in list order, and the names are passed again as the third
			// list; Idle, Hunt gives 0 and 1.
			return new EnumType(name, items.ToList(), items.Select((x, i) => (uint)i).ToList(), items.ToList(), true);
		}

		// The behaviour and condition types a tree names, in the module the parser reads them from.
		static void WriteTreeTypes(ResourceServerStandIn server)
		{
			// Group 1 captures the module name between modules:/ and the ? in the resource ID
			// found in the executable.
			string module = Regex.Match(Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe"))), @"\[modules:/(\w+\.moduleinfo)\?zbehaviortreeentity\.class\]").Groups[1].Value;
			// Each behaviour name used in a tree has a BT_ item and an SBehavior_ struct, and each
			// condition name has a CT_ item and an SCondition_ struct. Attack takes two goals and
			// IsArmed takes one.
			WriteType(server, module, Enum("EAIGoal", "Idle", "Hunt"));
			WriteType(server, module, Enum("ECompiledBehaviorType", "BT_Idle", "BT_Attack"));
			WriteType(server, module, Enum("ECompiledConditionType", "CT_IsAlert", "CT_IsArmed"));
			WriteType(server, module, Enum("EDynamicVariableType", "DV_Leader"));
			WriteType(server, module, Struct(module, "SBehavior_Idle"));
			WriteType(server, module, Struct(module, "SBehavior_Attack", "m_eFirst", "m_eThen"));
			WriteType(server, module, Struct(module, "SCondition_IsAlert"));
			WriteType(server, module, Struct(module, "SCondition_IsArmed", "m_eGoal"));
		}

		[Test]
		public void PacksTheCompiledTreeAndItsConditionMapIntoAnAibxResource()
		{
			using (var server = new ResourceServerStandIn())
			{
				WriteTreeTypes(server);
				server.Write("assembly/ai/guard.behaviortree", "[ NOT IsAlert(), @Enemy = IsArmed(EAIGoal.Hunt) ] Attack(EAIGoal.Hunt, EAIGoal.Idle), Idle()\nSELECT {\n  [ IsAlert() ] Idle()\n}\n");

				const string target = "[assembly:/ai/guard.behaviortree].pc_aibx";
				string output;
				Assert.AreEqual(0, server.Pack("BehaviorTreePacker.exe,BehaviorTreePacker.BehaviorTreeAndMapPacker", target, "assembly:/ai/guard.behaviortree", "-t:pc", out output), output);
				// The container type belongs to the packer, so the test loads that assembly and
				// looks the type up by name.
				var packer = System.Reflection.Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe"));
				var serializer = new BinarySerializer();
				serializer.RegisterCustomSerializer(new ListToArrayCustomSerializer());
				object container = serializer.Deserialize(packer.GetType("BehaviorTreePacker.SerializedBehaviorTreeContainer"), server.PackedDerived(target));
				object map = container.GetType().GetField("Map").GetValue(container);
				// The compiled tree bytes are not inspected further; only that they are non-empty
				// is checked.
				CollectionAssert.IsNotEmpty((byte[])container.GetType().GetField("SerializedBehaviorTree").GetValue(container));
				// The map lists the single source file the tree came from.
				CollectionAssert.AreEqual(new[] { "assembly:/ai/guard.behaviortree" }, ((IEnumerable)map.GetType().GetField("SourceFiles").GetValue(map)).Cast<object>().Select(x => x.ToString()).ToArray());
				// Each condition is mapped to its name's line, column and length.
				CollectionAssert.AreEquivalent(new[] { "1:6:7", "1:26:7", "3:4:7" }, ((IEnumerable)map.GetType().GetField("Entries").GetValue(map)).Cast<object>()
					.Select(e => string.Join(":", new[] { "Line", "CharOffset", "Length" }.Select(f => e.GetType().GetField(f).GetValue(e)))).ToArray());
			}
		}

		[Test]
		public void ANumberArgumentPacksIntoAFloat32MemberAlsoUnderACommaDecimalLocale()
		{
			// LC_ALL is saved here and restored in finally, so setting a comma-decimal locale does
			// not carry over to later tests.
			string oldLocale = System.Environment.GetEnvironmentVariable("LC_ALL");
			System.Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
			try
			{
				using (var server = new ResourceServerStandIn())
				{
					WriteTreeTypes(server);
					string module = Regex.Match(Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe"))), @"\[modules:/(\w+\.moduleinfo)\?zbehaviortreeentity\.class\]").Groups[1].Value;
					// Adds a builtin float32 and rewrites ECompiledBehaviorType with BT_Wait as a
					// third item. The rewrite overwrites the earlier description, because it lands
					// on the same types/<name>.xml path.
					WriteType(server, module, new BuiltinType("float32", "float32"));
					WriteType(server, module, Enum("ECompiledBehaviorType", "BT_Idle", "BT_Attack", "BT_Wait"));
					var time = new PropertyInfo("m_fTime", new ResourceID("[modules:/" + module + "?float32.class].pc_typeinfo"), new Dictionary<string, string>());
					WriteType(server, module, new StructureType("SBehavior_Wait", new Dictionary<string, PropertyInfo> { { "m_fTime", time } }, ""));
					// Wait takes one argument, which fills the float32 member m_fTime.
					server.Write("assembly/ai/guard.behaviortree", "Wait(2.5)\n");

					const string target = "[assembly:/ai/guard.behaviortree].pc_aibx";
					string output;
					Assert.AreEqual(0, server.Pack("BehaviorTreePacker.exe,BehaviorTreePacker.BehaviorTreeAndMapPacker", target, "assembly:/ai/guard.behaviortree", "-t:pc", out output), output);
					var packer = System.Reflection.Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe"));
					var serializer = new BinarySerializer();
					serializer.RegisterCustomSerializer(new ListToArrayCustomSerializer());
					object container = serializer.Deserialize(packer.GetType("BehaviorTreePacker.SerializedBehaviorTreeContainer"), server.PackedDerived(target));
					// Both byte arrays become hyphen-separated hex strings, so Contains finds the
					// four bytes of 2.5f anywhere in the serialized tree.
					string tree = System.BitConverter.ToString((byte[])container.GetType().GetField("SerializedBehaviorTree").GetValue(container));
					StringAssert.Contains(System.BitConverter.ToString(System.BitConverter.GetBytes(2.5f)), tree);
				}
			}
			finally
			{
				System.Environment.SetEnvironmentVariable("LC_ALL", oldLocale);
			}
		}

		[Test]
		public void ABehaviourTheModuleLacksFailsTheAibxPackAndIsNamed()
		{
			using (var server = new ResourceServerStandIn())
			{
				WriteTreeTypes(server);
				// Flee has no SBehavior_ struct among the written types, so the pack must exit 1
				// and name the missing struct.
				server.Write("assembly/ai/guard.behaviortree", "Idle(), Flee()\n");

				string output;
				Assert.AreEqual(1, server.Pack("BehaviorTreePacker.exe,BehaviorTreePacker.BehaviorTreeAndMapPacker", "[assembly:/ai/guard.behaviortree].pc_aibx", "assembly:/ai/guard.behaviortree", "-t:pc", out output), output);
				StringAssert.Contains("'SBehavior_Flee' is not defined", output);
			}
		}
	}
}
