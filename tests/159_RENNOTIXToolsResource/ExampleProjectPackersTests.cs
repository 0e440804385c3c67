/*
 * Runs the packer programs against a resource server started on a copy of the example project and
 * checks the text each one writes. StartServer copies the project and moves the two ports in its
 * resource-config.ini, so the server does not meet one on the default ports. It then starts the
 * server under Mono and waits until the port takes connections. Pack runs a packer; Packed then
 * asks ResourceServerCLI for the target's file path and reads that file, falling back to the path
 * plus .packer_output when the plain path does not exist. StopServer ends the server and
 * everything it spawned for the copy, then deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;

namespace Tests.Resource
{
	/// <summary>
	/// The packers as a user runs them: the resource server on a copy of the example project (its
	/// own ports) builds the scene's expanded form, the entity and value type infos and the enum
	/// through the project's build rules, and each packer writes what the example scene holds.
	/// </summary>
	[TestFixture, Timeout(600000)]
	public class ExampleProjectPackersTests
	{
		/// <summary>
		/// Every packer test reads this scene; its targets are this ID in brackets followed by a
		/// platform extension.
		/// </summary>
		const string Scene = "assembly:/scenes/example.entity";
		string project;
		string projectOption;
		Process server;

		[OneTimeSetUp]
		public void StartServer()
		{
			project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			// 15183 is the port polled below to see when the server is ready.
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15183").Replace("15124", "15184"));
			// This option is passed to every program so that all of them use the copy rather than
			// the build folder's project.
			projectOption = "-ao ProjectPath \"" + project + "\" ";
			server = Process.Start(new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption)
			{
				UseShellExecute = false,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
			});
			// Polls for up to 60 seconds, waiting 250 ms after each refused connection; the Assert
			// fails the setup once the deadline has passed.
			DateTime end = DateTime.Now.AddSeconds(60);
			while (true)
			{
				try
				{
					// A connection that opens means the server is listening, and it is closed
					// again at once.
					using (new TcpClient("127.0.0.1", 15183))
						break;
				}
				catch (SocketException)
				{
					Assert.Less(DateTime.Now, end, "the resource server did not listen");
					Thread.Sleep(250);
				}
			}
		}

		[OneTimeTearDown]
		public void StopServer()
		{
			ResourceProgramRunner.EndServer(server, project);
			Directory.Delete(project, true);
		}

		/// <summary>Runs the packer program and gives the text of the target it wrote.</summary>
		string Pack(string exe, string arguments, string target)
		{
			string output;
			// Exit code 0 is required, with the program's output as the failure message.
			Assert.AreEqual(0, ResourceProgramRunner.Run(exe, projectOption + arguments, out output, 180000), output);
			return Packed(target);
		}

		string Packed(string target)
		{
			string output;
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath \"" + target + "\"", out output), output);
			// The CLI's output may hold other lines; the path is the first trimmed line that
			// starts with the project copy's folder.
			string path = output.Split('\n').Select(line => line.Trim()).First(line => line.StartsWith(project));
			// Binary targets are decoded as ASCII so the string asserts can find tags and
			// NUL-terminated names in them.
			return Encoding.ASCII.GetString(File.ReadAllBytes(File.Exists(path) ? path : path + ".packer_output"));
		}

		[Test]
		public void PathfindingInfoPackerWritesTheBoxesSeedsAndNavmeshOfTheScene()
		{
			string text = Pack("pathfindinginfopacker.exe", Scene + " \"[" + Scene + "].pc_pfinfo\"", "[" + Scene + "].pc_pfinfo");
			StringAssert.Contains("Resource, 1,0,0,0,1,0,0,0,1,0,0,0, assembly:/geo/wall.prim", text);
			StringAssert.Contains("Box, PFBT_EXCLUDE_MESH_COLLISION, 1,0,0,0,1,0,0,0,1,2,3,0, 4, 6, 2, eRM_None, true", text);
			StringAssert.Contains("Seed, 1, 1, 0", text);
			StringAssert.Contains("PFResource, assembly:/nav/example.navmesh", text);
		}

		[Test]
		public void ReasoningGridInfoPackerWritesTheRoomsAndGuides()
		{
			string text = Pack("reasoninggridinfopacker.exe", Scene + " \"[" + Scene + "].pc_rginfo\"", "[" + Scene + "].pc_rginfo");
			StringAssert.Contains("Room, 1,0,0,0,1,0,0,0,1,10,0,0, -5, -5, 0, 5, 5, 4", text);
			StringAssert.Contains("RoomExclude, 1,0,0,0,1,0,0,0,1,0,0,0, 0.5, 0.5, 2", text);
			StringAssert.Contains("GridGuide, 1,0,0,0,1,0,0,0,1,0,0,0, 5, 0, 2", text);
		}

		[Test]
		public void NavDataPackerWritesTheBoxesSeedsAndGeometry()
		{
			// csrunpacker loads the packer class named as assembly,type; here the target comes
			// before the source.
			string text = Pack("csrunpacker.exe", "NavDataPacker.dll,NavDataPacker.NavDataPacker \"[" + Scene + "].pc_navdata\" " + Scene + " -t:pc", "[" + Scene + "].pc_navdata");
			StringAssert.Contains("\"size\":{\"x\":4,\"y\":6,\"z\":2}", text);
			StringAssert.Contains("\"seedpoints\":[{", text);
			// The JSON writer escapes slashes, so the path appears as assembly:\/geo\/wall.prim.
			StringAssert.Contains("assembly:\\/geo\\/wall.prim", text);
		}

		[Test]
		public void CrowdGridInfoPackerWritesTheCrowdAndNavmesh()
		{
			string text = Pack("CrowdGridInfoPacker.exe", Scene + " \"[" + Scene + "].pc_crowdinfo\"", "[" + Scene + "].pc_crowdinfo");
			StringAssert.StartsWith("BIN1", text);
			StringAssert.Contains("[assembly:/nav/example.navmesh].pc_navmesh", text);
			StringAssert.Contains("Plaza", text);
		}

		[Test]
		public void TriggerSwitchInfoPackerAddsAPinPerLineToTheSwitchType()
		{
			const string source = "assembly:/logic/lights.triggerswitch";
			string text = Pack("TriggerSwitchInfoPacker.exe", source + " \"[" + source + "].pc_entitytypeinfo\"", "[" + source + "].pc_entitytypeinfo");
			StringAssert.Contains("ZTriggerSwitchEntity", text);
			StringAssert.Contains("Triggers when the index 2 is sent to the input pin", text);
		}

		/// <summary>
		/// The type-info rule's packer, alone in its process (147 not loaded), packs ZEntityRef as the
		/// builtin type of 147's EntityReference, not as a structure (into a target of its own, which
		/// the server's builds for the scene leave alone).
		/// </summary>
		[Test]
		public void TypeInfoPackerPacksZEntityRefAsEntityReference()
		{
			const string target = "assembly:/out/zentityref.pc_typeinfo";
			// The source is a single class inside a module, addressed as module?Name.class.
			string text = Pack("csrunpacker.exe", "GameTypeInfoPacker.dll,GameTypeInfoPacker.TypeInfoPacker " + target + " modules:/runtime.entity.moduleinfo?ZEntityRef.class -t:pc", target);
			StringAssert.Contains("<typeName>ZEntityRef</typeName>", text);
		}

		[Test]
		public void TheServerBuildsTheEnumAndTheEntityResourceWithItsBlueprint()
		{
			string output;
			const string enumID = "[modules:/hitman5.moduleinfo?EExampleColor.class].pc_enum";
			// LoadResource makes the running server build the enum before its file is read.
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource \"" + enumID + "\"", out output, 180000), output);
			string text = Packed(enumID);
			StringAssert.StartsWith("MUNE", text);
			// Names are stored with a trailing NUL, which is part of each search.
			StringAssert.Contains("EExampleColor\0", text);
			StringAssert.Contains("Green\0", text);

			const string resourceID = "[modules:/runtime.render.moduleinfo?ZLightEntity.class].pc_entityresource";
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource \"" + resourceID + "\"", out output, 180000), output);
			// The entity resource refers to its blueprint by the lowercased class ID.
			StringAssert.Contains("[modules:/runtime.render.moduleinfo?zlightentity.class].pc_entityblueprint", Packed(resourceID));
		}

		/// <summary>ZActor's m_aTargets default, an empty List of EntityReference, is a ZVariant named TArray&lt;ZEntityRef&gt;,
		/// and m_aColors, a generated list of the enum, one named TArray&lt;EExampleColor&gt;.</summary>
		[Test]
		public void TheServerPacksTheEntityTypeOfZActorWithItsTargetList()
		{
			string output;
			const string typeID = "[modules:/hitman5.moduleinfo?ZActor.class].pc_entitytype";
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource \"" + typeID + "\"", out output, 180000), output);
			string text = Packed(typeID);
			StringAssert.Contains("TArray<ZEntityRef>\0", text);
			StringAssert.Contains("TArray<EExampleColor>\0", text);
			// List`1 is the .NET name of the generic list type; the packed type must carry the
			// template name instead.
			StringAssert.DoesNotContain("List`1", text);
		}

		[Test]
		public void TheRunningServerRebuildsTheEnumWhenAnItemIsAddedToTheModuleInfo()
		{
			string output;
			const string enumID = "[modules:/hitman5.moduleinfo?EExampleColor.class].pc_enum";
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource \"" + enumID + "\"", out output, 180000), output);
			// Yellow must be absent before the edit, so that finding it afterwards shows the enum
			// was rebuilt.
			StringAssert.DoesNotContain("Yellow\0", Packed(enumID));

			string moduleInfo = Path.Combine(project, "modules", "hitman5.moduleinfo");
			// Adds Yellow after Blue in the copy's moduleinfo, which the running server builds the
			// enum from.
			File.WriteAllText(moduleInfo, File.ReadAllText(moduleInfo).Replace("<item name=\"Blue\" value=\"2\" />", "<item name=\"Blue\" value=\"2\" /><item name=\"Yellow\" value=\"3\" />"));
			// Gives the server time to notice the change before the enum is requested again.
			Thread.Sleep(3000);
			Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource \"" + enumID + "\"", out output, 180000), output);
			StringAssert.Contains("Yellow\0", Packed(enumID));
		}
	}
}
