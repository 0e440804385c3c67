/*
 * Checks how the global resource list and the game modules are read from ini and moduleinfo files
 * served by the loopback server. Resource types are rewritten for the requested platform, and
 * modules that fail to load are still listed in order.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.GlobalResources;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ResourceLoading.GlobalResources
{
	/// <summary>
	/// The resource server is the loopback one of Tests.ResourceLoading. A packer application
	/// asks the server for source resources too, so the test files come from it.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class GlobalResourcesTests
	{
		/// <summary>
		/// Each test runs with an application whose third flag is set. TearDown recreates it with
		/// the flag cleared so later fixtures do not inherit it.
		/// </summary>
		[SetUp]
		public void BecomePacker()
		{
			new G2Application(new string[0], "Tests", true, true, false);
		}

		[TearDown]
		public void StopBeingPacker()
		{
			new G2Application(new string[0], "Tests", false, true, false);
		}

		[Test]
		public void GetGlobalResources_IsARootModuleReferencingTheIniBundlesForThePlatform()
		{
			LoopbackResourceServer.Add("assembly:/Common/globalresources.ini".AsResourceID(),
				"[contents]\nResources = [assembly:/textures/common.texturelist].pc_texturelist , [assembly:/sounds/common.soundbank].pc_soundbank\n");

			// The ini lists pc resource types. Asking for ps4 is expected to turn pc_texturelist
			// into ps4_texturelist and pc_soundbank into ps4_soundbank.
			var node = GlobalResourcesUtil.GetGlobalResources("ps4").Single();

			Assert.IsTrue(node.Success && node.IsRoot && node.IsModule);
			CollectionAssert.AreEqual(new[] { "[assembly:/textures/common.texturelist].ps4_texturelist".AsResourceID(), "[assembly:/sounds/common.soundbank].ps4_soundbank".AsResourceID() },
				node.References.Select(r => r.ID));
			Assert.IsTrue(node.References.All(r => r.IsInstallTime && r.StreamingPolicy == StreamingPolicy.NonStreamable));
		}

		[Test]
		public void GetGameModules_ListsEachModuleWithItsResourcesOfThePlatform()
		{
			// The list names two modules resolved under modules:/, and only game.moduleinfo gets
			// content, so gone.moduleinfo is expected as a failed second entry.
			LoopbackResourceServer.Add("modules:/moduleinfolist.ini".AsResourceID(), "[game]\nmodules = game.moduleinfo, gone.moduleinfo\n");
			LoopbackResourceServer.Add("modules:/game.moduleinfo".AsResourceID(),
				"<moduleinfo name=\"game\"><runtimeresourcedeclarations>"
				+ "<resource name=\"hud\" id=\"[assembly:/ui/hud.swf].swfmovie\" />"
				+ "<resource name=\"pcfont\" id=\"[assembly:/ui/font.ttf].pc_font\" />"
				+ "<resource name=\"ps4font\" id=\"[assembly:/ui/font.ttf].ps4_font\" />"
				+ "</runtimeresourcedeclarations></moduleinfo>");

			var modules = ModulesUtil.GetGameModules("pc").ToList();

			Assert.AreEqual("modules:/game.moduleinfo".AsResourceID(), modules[0].ID);
			Assert.IsTrue(modules[0].Success);
			// For pc, the untyped swfmovie becomes pc_swfmovie, the pc font is kept and the ps4
			// font is dropped.
			CollectionAssert.AreEqual(new[] { "[assembly:/ui/hud.swf].pc_swfmovie".AsResourceID(), "[assembly:/ui/font.ttf].pc_font".AsResourceID() },
				modules[0].References.Select(r => r.ID));
			Assert.AreEqual("modules:/gone.moduleinfo".AsResourceID(), modules[1].ID);
			Assert.IsFalse(modules[1].Success);
		}

		[Test]
		public void GetGameModules_MarksAModuleWithBrokenMarkupFailedAndListsTheNext()
		{
			LoopbackResourceServer.Add("modules:/moduleinfolist.ini".AsResourceID(), "[game]\nmodules = broken.moduleinfo, game.moduleinfo\n");
			// This markup leaves its elements unclosed, and the module fails without stopping the
			// module after it from loading.
			LoopbackResourceServer.Add("modules:/broken.moduleinfo".AsResourceID(), "<moduleinfo name=\"broken\"><runtimeresourcedeclarations>");
			LoopbackResourceServer.Add("modules:/game.moduleinfo".AsResourceID(),
				"<moduleinfo name=\"game\"><runtimeresourcedeclarations><resource name=\"hud\" id=\"[assembly:/ui/hud.swf].swfmovie\" /></runtimeresourcedeclarations></moduleinfo>");

			var modules = ModulesUtil.GetGameModules("pc").ToList();

			Assert.IsFalse(modules[0].Success);
			Assert.IsTrue(modules[1].Success);
		}
	}
}
