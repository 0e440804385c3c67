/*
 * Checks that the clamped decimal keeps its value within its limits, whether it is set directly or
 * through a 0-to-1 fraction of the range.
 */
using NUnit.Framework;
using RENNOTIX.Editor.VertexPaintingServices;

namespace Tests.VertexPainting
{
	[TestFixture]
	public class ClampeDecimalTests
	{
		[Test]
		public void Values_AreClampedToTheLimits()
		{
			// The initial 25 is clamped to the upper limit 20 at construction.
			var value = new ClampeDecimal(25, 10, 20);
			Assert.AreEqual(20m, value.ClampedValue);
			value.ClampedValue = 5;
			Assert.AreEqual(10m, value.ClampedValue);
			value.ClampedValue = 12.5m;
			Assert.AreEqual(12.5m, value.ClampedValue);
		}

		[Test]
		public void Fraction_MapsTheRangeAndIsClamped()
		{
			var value = new ClampeDecimal(15, 10, 20);
			Assert.AreEqual(0.5m, value.Fraction);
			value.Fraction = 1.5m;
			Assert.AreEqual(20m, value.ClampedValue);
			// 0.25 of the range 10..20 is 10 + 0.25 × 10 = 12.5.
			value.Fraction = 0.25m;
			Assert.AreEqual(12.5m, value.ClampedValue);
			// The zero-width range 3..3 gives a fraction of 0.
			Assert.AreEqual(0m, new ClampeDecimal(3, 3, 3).Fraction);
		}
	}
}
