/*
 * Checks how the shared ResourceHelperManager picks a helper for a resource ID. It chooses by the
 * source's extension, falls back to a plain ResourceHelper for an extension without a helper of
 * its own, and lets the chosen helper name the PC resource derived from a source.
 */
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;

namespace Tests.Misc
{
	[TestFixture]
	public class ResourceHelperManagerTests
	{
		[Test]
		public void OneHelperASourceResourceChosenByItsExtension()
		{
			ResourceHelperManager manager = ResourceHelperManager.Instance;
			var take = new ResourceID("assembly:/anims/walk.xmdtake");

			Assert.IsInstanceOf<AnimationResourceHelper>(manager.GetResourceInfo(take));
			Assert.IsInstanceOf<WavResourceHelper>(manager.GetResourceInfo(new ResourceID("assembly:/sound/line.wav")));
			Assert.IsInstanceOf<RalbetroEventResourceHelper>(manager.GetResourceInfo(new ResourceID("assembly:/sound/line.wwiseevent")));
			// AreEqual on GetType demands exactly the base class, which an IsInstanceOf check
			// would not.
			Assert.AreEqual(typeof(ResourceHelper), manager.GetResourceInfo(new ResourceID("assembly:/textures/wall.texture")).GetType());
			// A derived resource shares the helper of its source.
			Assert.AreSame(manager.GetResourceInfo(take), manager.GetResourceInfo(new ResourceID("[assembly:/anims/walk.xmdtake](CutSequence).pc_animation")));
		}

		[Test]
		public void DerivedPCResourcesAreNamedByTheHelpersExtension()
		{
			ResourceHelperManager manager = ResourceHelperManager.Instance;

			Assert.AreEqual(new ResourceID("[assembly:/anims/run.xmdtake](CutSequence).pc_animation"),
				manager.GetResourceInfo(new ResourceID("assembly:/anims/run.xmdtake")).GetDerivedPCResourceID("CutSequence"));
			// With an empty derivation name the parentheses are left out: the ID is the bracketed
			// source followed by the helper's extension.
			Assert.AreEqual(new ResourceID("[assembly:/sound/event.wwiseevent].pc_wwisebank"),
				manager.GetResourceInfo(new ResourceID("assembly:/sound/event.wwiseevent")).GetDerivedPCResourceID(""));
		}
	}
}
