/*
 * Checks that DynamicDependencyUtility accepts an ID added twice, with either flag, yet lists it
 * once. It also checks that a bracketed ID with nothing after it is refused and that the kept IDs
 * come back sorted.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;

namespace Tests.PackersUtility
{
	[TestFixture]
	public class DynamicDependencyUtilityTests
	{
		[Test]
		public void KeepsValidDependenciesOnceInIDOrder()
		{
			var dependencies = new DynamicDependencyUtility();
			Assert.IsTrue(dependencies.AddDynamicDependency(new ResourceID("assembly:/b/two.textlist"), true));
			Assert.IsTrue(dependencies.AddDynamicDependency(new ResourceID("assembly:/a/one.textlist"), false));
			Assert.IsTrue(dependencies.AddDynamicDependency(new ResourceID("assembly:/b/two.textlist"), false));
			// Nothing follows the closing bracket, so this is not a valid ID and the call returns
			// false.
			Assert.IsFalse(dependencies.AddDynamicDependency(new ResourceID("[assembly:/foo.bar]"), true));

			CollectionAssert.AreEqual(new[] { "assembly:/a/one.textlist", "assembly:/b/two.textlist" },
				dependencies.GetDynamicDependencies().Select(id => id.ToString()).ToArray());
		}
	}
}
