/*
 * Tests the animation model and its packers. AnimationModelService serialises sets and metadata to
 * JSON through memory streams. Round-trip tests check that variations, the rig and inherited
 * entries survive, and model tests check case-insensitive name uniqueness and detaching a
 * definition. Packer tests write source files into a ResourceServerStandIn, run a packer class
 * named as assembly,type for a target resource id on pc, and then check the exit code and the
 * bytes of the derived file. Every test is capped at 120 seconds.
 */
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using Tests.Packers;

namespace Tests.Animation
{
	[TestFixture, Timeout(120000)]
	public class AnimationTests
	{
		/// <summary>
		/// Serialises into a memory stream and decodes it as UTF-8, giving the JSON text that Load
		/// reads back and that packer tests store on the server.
		/// </summary>
		static string Save(AnimationSet set)
		{
			var stream = new MemoryStream();
			new AnimationModelService().SerializeAnimationSet(set, stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static AnimationSet Load(string json)
		{
			return new AnimationModelService().DeserializeAnimationSet(new MemoryStream(Encoding.UTF8.GetBytes(json)));
		}

		/// <summary>
		/// Builds a set on hero.rig with definitions Idle and Walk, one animation each in Default,
		/// and a Tired child variation that overrides Walk.
		/// </summary>
		static AnimationSet MakeSet()
		{
			AnimationSet set = new AnimationModelService().CreateAnimationSet();
			set.Rig = new ResourceID("assembly:/rigs/hero.rig");
			var idle = set.AddDefinition("Idle");
			var walk = set.AddDefinition("Walk");
			set.DefaultVariation.AddEntry(idle).Animations.Add(new ResourceID("assembly:/anims/idle.fbx"));
			set.DefaultVariation.AddEntry(walk).Animations.Add(new ResourceID("assembly:/anims/walk.fbx"));
			var tired = set.DefaultVariation.AddChild("Tired");
			tired.AddEntry(walk).Animations.Add(new ResourceID("assembly:/anims/walk_tired.fbx"));
			tired.AddEntry(idle); // empty: not saved, so the loaded set inherits Idle
			return set;
		}

		[Test]
		public void AnAnimationSetSavedAndLoadedKeepsItsVariationsAndInheritance()
		{
			// The set is round-tripped through JSON, so every check below is on the loaded set,
			// not the built one.
			AnimationSet set = Load(Save(MakeSet()));

			CollectionAssert.AreEqual(new[] { "Default", "Tired" }, set.VariationNames.ToArray());
			Assert.AreEqual("assembly:/rigs/hero.rig", set.Rig.ToString());
			// The lower-case name still finds Tired, so variation lookup ignores case.
			var tired = set.FindVariation("tired");
			AnimationSetEntryDefinition idle = set.EntryDefinitions[0], walk = set.EntryDefinitions[1];
			Assert.AreEqual(1, tired.Entries.Count);
			Assert.AreEqual("assembly:/anims/walk_tired.fbx", tired.GetAnimationsWithInheritance(walk)[0].ToString());
			// Tired has no Idle entry after load, so the lookup falls back to Default's idle.fbx.
			Assert.AreEqual("assembly:/anims/idle.fbx", tired.GetAnimationsWithInheritance(idle)[0].ToString());
			// Run is added after load and no variation has an entry for it, so no bone mask is
			// found and the result is null.
			Assert.IsNull(tired.GetBoneMaskWithInheritance(set.AddDefinition("Run")));
		}

		[Test]
		public void NamesAreUniqueAndRemovingADefinitionDropsItsEntries()
		{
			AnimationSet set = MakeSet();
			// TIRED clashes with Tired under case-insensitive comparison; for the same reason,
			// renaming to default and adding walk throw ArgumentException.
			Assert.IsFalse(set.ValidateVariationName("TIRED"));
			Assert.Throws<System.ArgumentException>(() => set.FindVariation("Tired").Name = "default");
			Assert.Throws<System.ArgumentException>(() => set.AddDefinition("walk"));

			var walk = set.EntryDefinitions[1];
			// Detaching Walk removes the definition and its entries in Default and Tired, leaving
			// only Idle in each; Tired still has its empty Idle entry because this set was never
			// saved.
			walk.Detach();
			Assert.AreEqual(1, set.EntryDefinitions.Count);
			Assert.AreEqual(1, set.DefaultVariation.Entries.Count);
			Assert.AreEqual(1, set.FindVariation("Tired").Entries.Count);
		}

		[Test]
		public void AnimationMetadataKeepsItsReviewEntriesThroughSaveAndLoad()
		{
			var service = new AnimationModelService();
			// Minimal metadata JSON: no takes and one review entry tagged Sound.
			AnimationMetadata animation = service.DeserializeAnimation(new MemoryStream(Encoding.UTF8.GetBytes("{\"Takes\":[],\"ReviewStatusEntries\":[{\"Tag\":\"Sound\"}]}")));
			Assert.AreEqual("Sound", animation.ReviewStatusEntries.Single().Tag);

			var stream = new MemoryStream();
			service.SerializeAnimation(animation, stream);
			// The check expects the serialiser to write a space after the colon.
			StringAssert.Contains("\"Tag\": \"Sound\"", Encoding.UTF8.GetString(stream.ToArray()));
		}

		[Test]
		public void TheVariationPackerWritesOneEntryPerDefinitionForTheTargetRig()
		{
			using (var server = new ResourceServerStandIn())
			{
				server.Write("assembly/rigs/hero.rig", "rig");
				server.Write("assembly/anims/hero.animset", Save(MakeSet()));
				const string target = "[assembly:/anims/hero.animset?/tired.asva].pc_asva";
				string output;
				// Pack takes the packer, the target id, the source resource id and the platform
				// switch, and returns the exit code along with the console output.
				Assert.AreEqual(0, server.Pack("RENNOTIX.Animation.dll,RENNOTIX.Animation.Packers.AnimSetVariationPacker", target, "assembly:/anims/hero.animset?/tired.asva", "-t:pc", out output), output);

				string text = Encoding.ASCII.GetString(server.PackedDerived(target));
				Assert.AreEqual("AVSA", text.Substring(0, 4)); // "ASVA", written as a little-endian int
				// Each definition gets its animation bound to the rig: Walk from Tired's override,
				// Idle inherited from Default.
				StringAssert.Contains("[assembly:/anims/walk_tired.fbx](assembly:/rigs/hero.rig).pc_animation", text);
				StringAssert.Contains("[assembly:/anims/idle.fbx](assembly:/rigs/hero.rig).pc_animation", text);
			}
		}

		[Test]
		public void TheScanPackerListsOneVariationSubResourcePerVariation()
		{
			using (var server = new ResourceServerStandIn())
			{
				server.Write("assembly/anims/hero.animset", Save(MakeSet()));
				const string target = "[assembly:/anims/hero.animset].pc_scandata";
				string output;
				Assert.AreEqual(0, server.Pack("RENNOTIX.Animation.dll,RENNOTIX.Animation.Packers.AnimSetScanPacker", target, "assembly:/anims/hero.animset", "-t:pc", out output), output);

				var scan = RENNOTIX.Tools.Resource.ResourceScanData.Deserialize(new MemoryStream(server.PackedDerived(target)));
				// There is one .asva sub-resource per variation, named after the variation in
				// lower case and in variation order.
				CollectionAssert.AreEqual(new[] { "assembly:/anims/hero.animset?/default.asva", "assembly:/anims/hero.animset?/tired.asva" },
					scan.subResources.Select(s => s.id.ToString()).ToArray());
				Assert.AreEqual("assembly:/anims/hero.animset", scan.subResources[1].parent.ToString());
				Assert.AreEqual(2, scan.fileReferencedResources.Count);
			}
		}

		[Test]
		public void TheBoneMaskPackerWritesAWeightPerRigBoneAndFailsOnAnUnknownBone()
		{
			using (var server = new ResourceServerStandIn())
			{
				// Three joints form a chain root, spine, arm; root's parent is 4294967295,
				// uint.MaxValue, which matches no joint index.
				server.Write("assembly/rigs/hero.rig", "<Rig><Joint index=\"0\" name=\"root\" parent=\"4294967295\" visible=\"true\"/><Joint index=\"1\" name=\"spine\" parent=\"0\" visible=\"true\"/><Joint index=\"2\" name=\"arm\" parent=\"1\" visible=\"true\"/></Rig>");
				// The spine weight of 1.5 is above 1 to test clamping, and tail.bonemask names a
				// bone the rig lacks.
				server.Write("assembly/anims/upper.bonemask", "{\"BoneWeights\":{\"spine\":1.5}}");
				server.Write("assembly/anims/tail.bonemask", "{\"BoneWeights\":{\"tail\":1}}");
				const string packer = "RENNOTIX.Animation.dll,RENNOTIX.Animation.Packers.BoneMaskPacker";
				const string target = "[assembly:/anims/upper.bonemask](assembly:/rigs/hero.rig).pc_bonemask";
				string output;
				Assert.AreEqual(0, server.Pack(packer, target, "assembly:/anims/upper.bonemask", "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(target);
				Assert.AreEqual("KSMB", Encoding.ASCII.GetString(packed, 0, 4));
				// The expected weights are the raw bytes of three floats in joint order; root is 0
				// because the mask names only spine.
				var weights = new byte[12];
				System.Buffer.BlockCopy(new[] { 0f, 1f, 1f }, 0, weights, 0, 12); // arm takes the clamped weight of spine
				// Comparing hex strings finds the 12 bytes anywhere in the output, whatever the
				// header layout.
				StringAssert.Contains(System.BitConverter.ToString(weights), System.BitConverter.ToString(packed));

				// A bone missing from the rig makes packing fail with a non-zero code and a
				// not-found message.
				Assert.AreNotEqual(0, server.Pack(packer, "[assembly:/anims/tail.bonemask](assembly:/rigs/hero.rig).pc_bonemask", "assembly:/anims/tail.bonemask", "-t:pc", out output));
				StringAssert.Contains("not found in rig", output);
			}
		}

		[Test]
		public void TheBoneMaskPackerTakesRigJointsWithoutAVisibleAttribute()
		{
			using (var server = new ResourceServerStandIn())
			{
				// The same rig without visible attributes must pack to the same weights.
				server.Write("assembly/rigs/hero.rig", "<Rig><Joint index=\"0\" name=\"root\" parent=\"4294967295\"/><Joint index=\"1\" name=\"spine\" parent=\"0\"/><Joint index=\"2\" name=\"arm\" parent=\"1\"/></Rig>");
				server.Write("assembly/anims/upper.bonemask", "{\"BoneWeights\":{\"spine\":1}}");
				const string target = "[assembly:/anims/upper.bonemask](assembly:/rigs/hero.rig).pc_bonemask";
				string output;
				Assert.AreEqual(0, server.Pack("RENNOTIX.Animation.dll,RENNOTIX.Animation.Packers.BoneMaskPacker", target, "assembly:/anims/upper.bonemask", "-t:pc", out output), output);

				var weights = new byte[12];
				System.Buffer.BlockCopy(new[] { 0f, 1f, 1f }, 0, weights, 0, 12);
				StringAssert.Contains(System.BitConverter.ToString(weights), System.BitConverter.ToString(server.PackedDerived(target)));
			}
		}

		[Test]
		public void TheMetadataPackerWritesTheTakesEventsSortedByStart()
		{
			using (var server = new ResourceServerStandIn())
			{
				// the example project's configuration and animation, as shipped in bin/example-project
				string shipped = Tests.Resource.ResourceProgramRunner.BinPath("example-project/assembly/");
				// The event, track and take type configs go under _PRO/Animation, next to the
				// example animation whose walk take is packed.
				foreach (string config in new[] { "eventtypes", "tracktypes", "taketypes" })
					server.Write("assembly/_PRO/Animation/" + config + ".at2_config", File.ReadAllText(shipped + "_pro/Animation/" + config + ".at2_config"));
				server.Write("assembly/anims/hero.xmd", File.ReadAllText(shipped + "animations/example.xmd"));
				const string target = "[assembly:/anims/hero.xmd?/walk.atmd].pc_atmd";
				string output;
				Assert.AreEqual(0, server.Pack("RENNOTIX.Animation.dll,RENNOTIX.Animation.Packers.AMDPacker", target, "assembly:/anims/hero.xmd?/walk.atmd", "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(target);
				string hex = System.BitConverter.ToString(packed);
				Assert.AreEqual("DMTA", Encoding.ASCII.GetString(packed, 0, 4));
				StringAssert.Contains("footsteps", Encoding.ASCII.GetString(packed));
				int early = hex.IndexOf("05-00-00-00-00-00-80-3E"), late = hex.IndexOf("05-00-00-00-00-00-40-3F"); // event id 5 at 0.25 and at 0.75
				// Both events must be present, with the 0.25 one before the 0.75 one, which is
				// start-time order.
				Assert.IsTrue(early >= 0 && late > early, hex);
			}
		}
	}
}
