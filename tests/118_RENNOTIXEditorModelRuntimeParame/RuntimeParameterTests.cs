/*
 * Checks that a runtime parameter name splits at its first underscore into category and short
 * name, with Uncategorized when there is no underscore. Float parameters report float as their
 * value type and unknown ones report object.
 */
using NUnit.Framework;
using RENNOTIX.Editor.Model.RuntimeParameters;

namespace Tests.RuntimeParameters
{
	[TestFixture]
	public class RuntimeParameterTests
	{
		[Test]
		public void NameSplitsIntoCategoryAndShortName()
		{
			var fog = new RuntimeParameter("Render_Fog_Density", RuntimeParameterType.ECLASS_FLOAT, 0.5f, "");
			Assert.AreEqual("Render", fog.Category);
			Assert.AreEqual("Fog_Density", fog.ShortName);
			Assert.AreEqual(typeof(float), fog.GetValueType());
			Assert.IsFalse(fog.DiffersFromInitial);

			var plain = new RuntimeParameter("Speed", RuntimeParameterType.ECLASS_UNKNOWN, "N/A", "");
			Assert.AreEqual("Uncategorized", plain.Category);
			Assert.AreEqual("Speed", plain.ShortName);
			Assert.AreEqual(typeof(object), plain.GetValueType());
		}
	}
}
