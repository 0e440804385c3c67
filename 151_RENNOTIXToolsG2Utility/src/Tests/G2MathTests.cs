/*
 * Tests G2Math.ApproximatelyEqual for float and double against an explicit tolerance. The expected
 * results treat differences within the tolerance as equal and larger ones as unequal, make -0
 * equal to 0, make matching infinities equal even with zero tolerance, and never treat NaN as
 * equal to anything. All finite values are near magnitude 1, so these cases do not tell an
 * absolute tolerance apart from a relative one.
 */
using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Tests {
	[TestFixture]
	public static class G2MathTests {
		[Test]
		public static void ApproximatelyEqualBasicFloat() {
			Assert.That(G2Math.ApproximatelyEqual(0f, 0f, 0.01f));
			Assert.That(G2Math.ApproximatelyEqual(1f, 2f, 0.01f), Is.False);
			// In float, 1.01f − 1f comes out just below 0.01f, so this pair is inside the
			// tolerance.
			Assert.That(G2Math.ApproximatelyEqual(1f, 1.01f, 0.01f));
			Assert.That(G2Math.ApproximatelyEqual(1f, 1.02f, 0.01f), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-0f, -0f, 0.01f));
			Assert.That(G2Math.ApproximatelyEqual(-1f, -2f, 0.01f), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-1f, -1.01f, 0.01f));
			Assert.That(G2Math.ApproximatelyEqual(-1f, -1.02f, 0.01f), Is.False);
			// Negative and positive zero differ only in sign, so they must compare equal.
			Assert.That(G2Math.ApproximatelyEqual(-0f, 0f, 0.01f));
			Assert.That(G2Math.ApproximatelyEqual(-1f, 2f, 0.01f), Is.False);
			// Opposite signs put these values about 2 apart, far outside the tolerance.
			Assert.That(G2Math.ApproximatelyEqual(-1f, 1.01f, 0.01f), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-1f, 1.02f, 0.01f), Is.False);
		}

		[Test]
		public static void ApproximatelyEqualBasicDouble() {
			Assert.That(G2Math.ApproximatelyEqual(0d, 0d, 0.02));
			Assert.That(G2Math.ApproximatelyEqual(1d, 2d, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(1d, 1.01, 0.02));
			// In double arithmetic 1.02 − 1 comes out slightly above 0.02, so this pair is
			// expected to be unequal even though the decimal difference matches the tolerance.
			Assert.That(G2Math.ApproximatelyEqual(1d, 1.02, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-0d, -0d, 0.02));
			Assert.That(G2Math.ApproximatelyEqual(-1d, -2d, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-1d, -1.01, 0.02));
			// The negative cases use -1.03, which is clearly outside 0.02 and avoids the rounding
			// edge seen at 1.02.
			Assert.That(G2Math.ApproximatelyEqual(-1d, -1.03, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-0d, 0d, 0.02));
			Assert.That(G2Math.ApproximatelyEqual(-1d, 2d, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-1d, 1.01, 0.02), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(-1d, 1.03, 0.02), Is.False);
		}

		[Test]
		public static void ApproximatelyEqualInfFloat() {
			// Subtracting two equal infinities gives NaN, so these expectations require matching
			// infinities to compare equal anyway, even with zero tolerance.
			Assert.That(G2Math.ApproximatelyEqual(float.PositiveInfinity, float.PositiveInfinity, 0f));
			Assert.That(G2Math.ApproximatelyEqual(float.PositiveInfinity, float.NegativeInfinity, 0f), Is.False);
		}

		[Test]
		public static void ApproximatelyEqualNaNfloat() {
			Assert.That(G2Math.ApproximatelyEqual(0f, float.NaN, 0f), Is.False);
			// NaN must not equal even itself, which matches IEEE comparison where NaN == NaN is
			// false.
			Assert.That(G2Math.ApproximatelyEqual(float.NaN, float.NaN, 0f), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(float.PositiveInfinity, float.NaN, 0f), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(float.NegativeInfinity, float.NaN, 0f), Is.False);
		}

		[Test]
		public static void ApproximatelyEqualInfDouble() {
			// These are the double versions of the float infinity cases: the same sign is equal
			// and opposite signs are not.
			Assert.That(G2Math.ApproximatelyEqual(double.PositiveInfinity, double.PositiveInfinity, 0d));
			Assert.That(G2Math.ApproximatelyEqual(double.PositiveInfinity, double.NegativeInfinity, 0d), Is.False);
		}

		[Test]
		public static void ApproximatelyEqualNaNDouble() {
			Assert.That(G2Math.ApproximatelyEqual(0d, double.NaN, 0d), Is.False);
			// As with float, a NaN on either side makes the result false, whatever the other
			// operand is.
			Assert.That(G2Math.ApproximatelyEqual(double.NaN, double.NaN, 0d), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(double.PositiveInfinity, double.NaN, 0d), Is.False);
			Assert.That(G2Math.ApproximatelyEqual(double.NegativeInfinity, double.NaN, 0d), Is.False);
		}
	}
}
