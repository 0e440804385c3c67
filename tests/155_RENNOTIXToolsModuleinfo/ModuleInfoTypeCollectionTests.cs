/*
 * Builds ModuleInfoTypeCollection from moduleinfo XML that LoopbackResourceServer serves for each
 * test's resource IDs. The tests check which modules' types the collection takes in, and that a
 * failed parse is not kept once the file is complete.
 */
using System;
using System.IO;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.Resource;

namespace Tests.ResourceLoading.Moduleinfo
{
	// The module files are found through the resource database (LoopbackResourceServer).
	[TestFixture, Timeout(60000)]
	public class ModuleInfoTypeCollectionTests
	{
		[Test]
		public void LoadsAModuleWithItsDirectDependencies()
		{
			// Each test uses IDs of its own, because the loopback server's table of files is
			// static and shared by every test under the namespace.
			var game = new ResourceID("[assembly:/modules/game.moduleinfo].pc_test");
			var engine = new ResourceID("[assembly:/modules/engine.moduleinfo].pc_test");
			var core = new ResourceID("[assembly:/modules/core.moduleinfo].pc_test");
			LoopbackResourceServer.Add(game, "<moduleinfo name=\"game\"><dependencies><module id=\"" + engine + "\" /></dependencies><classes><class name=\"ZDoorEntity\" /></classes></moduleinfo>");
			LoopbackResourceServer.Add(engine, "<moduleinfo name=\"engine\"><dependencies><module id=\"" + core + "\" /></dependencies><enums><enum name=\"EColor\" /></enums></moduleinfo>");
			LoopbackResourceServer.Add(core, "<moduleinfo name=\"core\"><classes><class name=\"ZCore\" /></classes></moduleinfo>");

			var types = new ModuleInfoTypeCollection(game);

			// Lookups ignore case, since the class was declared as ZDoorEntity.
			Assert.IsNotNull(types.FindClassInfo("ZDOORENTITY"));
			Assert.IsTrue(types.ContainsType("ecolor"));
			Assert.AreEqual("engine", types.FindModuleName(engine));
			// core is a dependency of engine, not of game, so only the direct dependencies' types
			// are loaded.
			Assert.IsFalse(types.ContainsType("ZCore"));
		}

		[Test]
		public void AModuleThatFailedToParseIsParsedAgainWhenItsWriterFinishesWithinTheSameTimestamp()
		{
			var module = new ResourceID("[assembly:/modules/unfinished.moduleinfo].pc_test");
			// The text is cut off inside a tag, so parsing it throws.
			LoopbackResourceServer.Add(module, "<moduleinfo name=\"unfinished\"><classes><class name=\"ZHalf");
			// The database resolves the ID to the file Add wrote, so the test can rewrite that
			// file in place.
			string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(module);
			DateTime written = File.GetLastWriteTime(path);
			Assert.Throws<InvalidOperationException>(() => new ModuleInfoTypeCollection(module));

			File.WriteAllText(path, "<moduleinfo name=\"unfinished\"><classes><class name=\"ZHalf\" /></classes></moduleinfo>");
			// Restoring the old write time makes the file look unchanged; the second construction
			// must still read the new content rather than reuse the failed result.
			File.SetLastWriteTime(path, written);
			Assert.IsTrue(new ModuleInfoTypeCollection(module).ContainsType("ZHalf"));
		}
	}
}
