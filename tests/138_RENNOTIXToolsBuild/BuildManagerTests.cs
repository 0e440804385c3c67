/*
 * Loads one build-rule XML into the process-wide build manager. It checks rule lookup by target,
 * the packer command line, static dependencies, running a derived rule's shell command, and a
 * persistent packer query. The two platforms supply the variables from which the texture rule
 * expands into one rule per platform. The echo rule's command sleeps and then prints its source
 * and parameters. One entry has an unknown type. The one-time setup writes the XML to a temp file,
 * loads it and deletes the file, so every test runs against the same loaded rules.
 */
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.G2Utility;

namespace Tests.Build
{
	// BuildManager is a process-wide singleton that takes one set of rules, so one fixture loads it.
	[TestFixture, Timeout(60000)]
	public class BuildManagerTests
	{
		/// <summary>
		/// $(TexExt) and $(Packer) come from each Platform element, giving Texture_pc_tex and
		/// Texture_ps4_tex. Loading still returns true with the NoSuchRule entry present.
		/// </summary>
		const string Rules = @"<BuildRuleRepository>
  <Platform name='pc'><TexExt>pc_tex</TexExt><Packer>TexturePacker</Packer></Platform>
  <Platform name='ps4'><TexExt>ps4_tex</TexExt><Packer>TexturePacker</Packer></Platform>
  <BuildObject type='Tool.Build.ComponentPackerBuildRule' name='Texture_$(TexExt)' platforms='pc,ps4'>
    <TargetExtension>$(TexExt)</TargetExtension>
    <SourceExtension>texture, tga</SourceExtension>
    <PackerComponent>$(Packer)</PackerComponent>
    <Ini>packer.ini</Ini>
    <Options>-quality:high</Options>
    <Dependencies><Palette>assembly:/palettes/default.palette</Palette></Dependencies>
  </BuildObject>
  <BuildObject type='Tool.Build.DerivedResourceIDBuildRule' name='Echo'>
    <TargetExtension>echo</TargetExtension>
    <SourceExtension>txt</SourceExtension>
    <CommandLine>/bin/sh -c ""sleep 0.5; echo 'built $(Source)$(Parameters)'""</CommandLine>
  </BuildObject>
  <BuildObject type='Tool.Build.NoSuchRule' name='Ignored' />
</BuildRuleRepository>";

		[OneTimeSetUp]
		public void LoadRules()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, Rules);
			Assert.IsTrue(BuildManager.Instance.LoadBuildRules(file));
			// The rules stay loaded in memory after the file is deleted.
			File.Delete(file);
		}

		[Test]
		public void RulesArePickedByTargetExtensionAndSource()
		{
			var pc = new ResourceID("[assembly:/textures/wall.tga](AsColorMap).pc_tex");
			BuildRuleBase rule = BuildManager.Instance.GetBuildRuleFromTarget(pc);
			Assert.AreEqual("Texture_pc_tex", rule.Name);
			// The command line is runpacker with @ini, then the options, then the quoted packer,
			// target and source. The source keeps no (AsColorMap) part.
			Assert.AreEqual("runpacker.exe @packer.ini -quality:high \"TexturePacker\" \"" + pc + "\" \"assembly:/textures/wall.tga\"", rule.GetBuildCommandLine(pc));
			// The dependencies are the source, the version file, the rule's own resource and the
			// palette from its Dependencies element.
			CollectionAssert.AreEquivalent(new[] { "assembly:/textures/wall.tga", "applications:/ResourceSystem.version", rule.ResourceID.ToString(), "assembly:/palettes/default.palette" },
				rule.GetStaticDependencies(pc).Select(id => id.ToString()));

			Assert.AreEqual("Texture_ps4_tex", BuildManager.Instance.GetBuildRuleFromTarget(new ResourceID("[assembly:/textures/wall.texture].ps4_tex")).Name);
			// png is not among the source extensions, and no rule targets xbox_tex, so both
			// lookups give null.
			Assert.IsNull(BuildManager.Instance.GetBuildRuleFromTarget(new ResourceID("[assembly:/textures/wall.png].pc_tex")));
			Assert.IsNull(BuildManager.Instance.GetBuildRuleFromTarget(new ResourceID("[assembly:/textures/wall.tga].xbox_tex")));
			// Exactly one texture rule per listed platform.
			Assert.AreEqual(2, BuildManager.Instance.BuildRules.Count(r => r.Name.StartsWith("Texture_")));
		}

		[Test]
		public void DerivedRuleRunsItsCommandLine()
		{
			var target = new ResourceID("[assembly:/notes/a.txt](x,y).echo");
			bool? succeeded = null;
			string output = null;
			var done = new ManualResetEvent(false);
			// The first callback ignores the process id. The second stores the outcome and output,
			// then sets the event the test waits on.
			BuildManager.Instance.GetBuildRuleFromTarget(target).AsyncUpdateTarget(target, pid => { }, (ok, stdout, stderr) => { succeeded = ok; output = stdout + stderr; done.Set(); });
			Assert.IsTrue(done.WaitOne(20000), "no completion");
			Assert.IsTrue(succeeded.Value, output);
			// $(Source) expands to assembly:/notes/a.txt and $(Parameters) to (x,y); Trim drops
			// echo's trailing newline.
			Assert.AreEqual("built assembly:/notes/a.txt(x,y)", output.Trim());
		}

		[Test]
		public void UnknownPidIsNoNonReentrantPackerWhileAPackerIsNotStarted()
		{
			var doc = new System.Xml.XmlDocument();
			doc.LoadXml("<PersistentPacker name='Test138Idle' isReentrant='true'><Exe>cspersistentpacker.exe</Exe></PersistentPacker>");
			var packer = new PersistentPacker();
			packer.Read(doc.DocumentElement);
			PersistentPackerManager.Instance.AddPacker(packer);
			// The current process's id belongs to no started packer, so the query is false.
			Assert.IsFalse(BuildManager.Instance.IsNonReentrantPersistentPacker(System.Diagnostics.Process.GetCurrentProcess().Id));
		}
	}
}
