/*
 * Checks the trigger switch packers against a temporary project that holds a serialized entity
 * type info for ZTriggerSwitchEntity and a line-based switch source file. The info packer runs
 * both as its own executable and through csrunpacker, and must add one output pin for each
 * non-blank source line. The type packer must write a TEMP resource that references only the
 * switch class's type and the asset's own blueprint.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class TriggerSwitchInfoPackerTests
	{
		/// <summary>
		/// Derived resource ids for the switch class are built by wrapping this id in brackets and
		/// appending an extension, as the tests below do.
		/// </summary>
		const string SwitchClass = "modules:/runtime.testlogic.moduleinfo?ZTriggerSwitchEntity.class";

		static ResourceServerStandIn Project()
		{
			var server = new ResourceServerStandIn();
			string typeInfo = Path.Combine(server.Project, "switch.entitytypeinfo");
			using (var stream = File.Create(typeInfo))
				EntityType.Serialize(stream, new EntityType("ZTriggerSwitchEntity"));
			// Registers the serialized info under the switch class's derived pc_entitytypeinfo id,
			// so the packer can load it as the base type.
			server.Files["[" + SwitchClass + "].pc_entitytypeinfo"] = typeInfo;
			// Four lines: "Red", an empty line, a whitespace-only line and "  Green ". Only two
			// pins are expected, so blank lines are skipped and names are trimmed.
			server.Write("assembly/logic/lights.triggerswitch", "Red\n\n   \n  Green \n");
			return server;
		}

		[TestCase("TriggerSwitchInfoPacker.exe")]
		[TestCase("csrunpacker.exe", "TriggerSwitchInfoPacker.exe,TriggerSwitchInfoPacker.TriggerSwitchInfoPacker")]
		public void AddsAnOutputPinPerNonEmptyLine(string exe, params string[] packer)
		{
			using (var server = Project())
			{
				const string source = "assembly:/logic/lights.triggerswitch";
				const string target = "[assembly:/logic/lights.triggerswitch].pc_entitytypeinfo";
				string output;
				// The direct run gets `source "target"`, while csrunpacker gets `packerClass
				// "target" source`, so the argument order differs between the two cases.
				string args = packer.Length > 0 ? packer[0] + " \"" + target + "\" " + source : source + " \"" + target + "\"";
				Assert.AreEqual(0, server.Run(exe, args, out output), output);

				EntityType type;
				using (var stream = new MemoryStream(server.PackedDerived(target)))
					type = EntityType.Deserialize(stream);
				Assert.AreEqual("ZTriggerSwitchEntity", type.TypeName);
				// The runtime type and blueprint point at the switch class's resources, not at the
				// source asset.
				Assert.AreEqual(new ResourceID("[" + SwitchClass + "].entitytype"), type.RuntimeType);
				Assert.AreEqual(new ResourceID("[" + SwitchClass + "].entityblueprint"), type.RuntimeBlueprint);
				// Pins are numbered by their position among the kept lines, so "Green" is "Value
				// 1" even though it is on the fourth line.
				CollectionAssert.AreEqual(new[] { "Value 0", "Value 1" }, type.OutputPinInfos.Select(pin => pin.Name).ToArray());
				CollectionAssert.AreEqual(new[] { "Red", "Green" }, type.OutputPinInfos.Select(pin => pin.DisplayName).ToArray());
				Assert.AreEqual("Triggers when the index 1 is sent to the input pin", type.OutputPinInfos[1].HelpText);
			}
		}

		[Test]
		public void TypePackerWritesASceneWithTheSwitchAsItsOnlyTemplate()
		{
			using (var server = Project())
			{
				const string target = "[assembly:/logic/lights.triggerswitch].pc_entitytype";
				string output;
				Assert.AreEqual(0, server.Pack("TriggerSwitchInfoPacker.exe,TriggerSwitchInfoPacker.TriggerSwitchTypePacker", "\"" + target + "\"", "assembly:/logic/lights.triggerswitch", "-t:pc", out output), output);
				using (var stream = new MemoryStream(server.PackedDerived(target)))
				{
					var header = new ResourceHeader(stream, true);
					Assert.AreEqual("TEMP", header.Type);
					CollectionAssert.AreEqual(new[] { new ResourceID("[" + SwitchClass + "].pc_entitytype"), new ResourceID("[assembly:/logic/lights.triggerswitch].pc_entityblueprint") },
						header.GetReferencedResources());
					// Every byte after the header belongs to its declared payload, so nothing
					// extra is written.
					Assert.AreEqual(stream.Length - stream.Position, header.DataSize);
				}
			}
		}
	}
}
