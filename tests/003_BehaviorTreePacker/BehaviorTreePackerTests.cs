using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NUnit.Framework;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class BehaviorTreePackerTests
	{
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
				string baseType = Path.Combine(server.Project, "packed", "zbehaviortreeentity.pc_entitytypeinfo");
				Directory.CreateDirectory(Path.GetDirectoryName(baseType));
				using (var stream = File.Create(baseType))
					EntityType.Serialize(stream, new EntityType("ZBehaviorTreeEntity"));
				// The base type's ID as the program names it (its module is the game's own).
				string exe = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(TestContext.CurrentContext.TestDirectory, "BehaviorTreePacker.exe")));
				server.Files[Regex.Match(exe, @"\[modules:/\w+\.moduleinfo\?zbehaviortreeentity\.class\]\.pc_entitytypeinfo").Value] = baseType;
				server.Write("assembly/ai/guard.behaviortree", "[ ?Alerted ] Attack($Target)\nSELECT { Patrol(%Waypoints, $Target) }\n");

				const string target = "[assembly:/ai/guard.behaviortree].pc_entitytype";
				string output;
				Assert.AreEqual(0, server.Run("BehaviorTreePacker.exe", "assembly:/ai/guard.behaviortree " + target, out output), output);
				using (var stream = new MemoryStream(server.PackedDerived(target)))
				{
					EntityType type = EntityType.Deserialize(stream);
					CollectionAssert.AreEquivalent(new[] { "ref_Target", "list_Waypoints" }, type.PropertyInfos.Select(p => p.Name).ToArray());
					CollectionAssert.AreEquivalent(new[] { "true_Alerted", "false_Alerted" }, type.InputPinInfos.Select(p => p.Name).ToArray());
				}
			}
		}

		[Test]
		public void InlinesIncludedPackedTreesIntoAnAibtResource()
		{
			using (var server = new ResourceServerStandIn())
			{
				string included = Path.Combine(server.Project, "packed", "common.pc_aibt");
				WriteResource(included, Encoding.ASCII.GetBytes("Idle()"), "AIBT");
				server.Files["[assembly:/ai/common.behaviortree].pc_aibt"] = included;
				server.Write("assembly/ai/guard.behaviortree", "SELECT {\n  INCLUDE(\"assembly:/ai/common.behaviortree\") trailing\n}");

				string output;
				Assert.AreEqual(0, server.Pack("BehaviorTreePacker.exe,BehaviorTreePacker.BehaviorTreePacker", "assembly:/out/guard.pc_aibt", "assembly:/ai/guard.behaviortree", "-t:pc", out output), output);
				using (var stream = new MemoryStream(server.Packed("assembly/out/guard.pc_aibt")))
				{
					var header = new ResourceHeader(stream, true);
					Assert.AreEqual("AIBT", header.Type);
					Assert.AreEqual("SELECT {\nIdle()\n}\n", new StreamReader(stream).ReadToEnd());
				}
				CollectionAssert.Contains(server.Dependencies, "[assembly:/ai/common.behaviortree].pc_aibt");
			}
		}
	}
}
