/*
 * Tests Matrix43, which holds X, Y and Z axis vectors plus a translation. The tests orthonormalize
 * a skewed basis and align Z with a Y hint, both when the hint is usable and when it is opposite.
 * They also check that ToEulerFormat leaves a scaled matrix unchanged and that the text form
 * parses under a culture with a comma decimal separator.
 */
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class Matrix43Tests
	{
		/// <summary>
		/// Each component is compared within 1e-5, because normalizing and crossing float vectors
		/// leaves rounding error.
		/// </summary>
		static void AssertAxis(Vector3 axis, float x, float y, float z, string name)
		{
			Assert.That(axis.x, Is.EqualTo(x).Within(1e-5), name + ".x");
			Assert.That(axis.y, Is.EqualTo(y).Within(1e-5), name + ".y");
			Assert.That(axis.z, Is.EqualTo(z).Within(1e-5), name + ".z");
		}

		[Test]
		public void OrthonormalizingASkewedMatrixGivesUnitAxesAtRightAngles()
		{
			// X (2,0,0) is rescaled to (1,0,0), Y (1,1,0) loses its part along X to become
			// (0,1,0), and Z is scaled from length 3 to 1. The translation (5,6,7) must pass
			// through unchanged.
			var skewed = new Matrix43(new Vector3(2, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 0, 3), new Vector3(5, 6, 7));

			Matrix43 m = skewed.Orthonormalized;

			AssertAxis(m.XAxis, 1, 0, 0, "XAxis");
			AssertAxis(m.YAxis, 0, 1, 0, "YAxis");
			AssertAxis(m.ZAxis, 0, 0, 1, "ZAxis");
			AssertAxis(m.Trans, 5, 6, 7, "Trans");
		}

		[Test]
		public void AligningZWithAYHintAtAnAngleToItGivesUnitAxes()
		{
			Matrix43 m = Matrix43.Identity;

			// The hint (0,1,1) is not at right angles to Z. Only its part orthogonal to Z,
			// (0,1,0), can remain, which gives the identity basis.
			m.AlignZ(new Vector3(0, 0, 2), new Vector3(0, 1, 1));

			AssertAxis(m.XAxis, 1, 0, 0, "XAxis");
			AssertAxis(m.YAxis, 0, 1, 0, "YAxis");
			AssertAxis(m.ZAxis, 0, 0, 1, "ZAxis");
		}

		[Test]
		public void AligningZWithAYHintOppositeToItKeepsUnitAxes()
		{
			// a turned matrix whose Y axis also points against the new Z, so the fallback takes X
			var m = new Matrix43(new Vector3(1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0), Vector3.Zero);

			// The expected basis is the identity turned 90 degrees about Z. It stays right-handed,
			// since (0,-1,0) crossed with (1,0,0) gives (0,0,1).
			m.AlignZ(new Vector3(0, 0, 1), new Vector3(0, 0, -1));

			AssertAxis(m.XAxis, 0, -1, 0, "XAxis");
			AssertAxis(m.YAxis, 1, 0, 0, "YAxis");
			AssertAxis(m.ZAxis, 0, 0, 1, "ZAxis");
		}

		[Test]
		public void ReadingTheEulerAnglesOfAScaledMatrixLeavesItUnchanged()
		{
			// turned 90 degrees about X and scaled by 2, so the Y axis's z component is 2
			var m = new Matrix43(new Vector3(2, 0, 0), new Vector3(0, 0, 2), new Vector3(0, -2, 0), Vector3.Zero);

			m.ToEulerFormat();

			AssertAxis(m.YAxis, 0, 0, 2, "YAxis");
		}

		[Test]
		public void AMatrixWrittenAsTextReadsBackUnderACommaDecimalCulture()
		{
			var m = new Matrix43(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(0.5f, -2.25f, 1000));
			string text = m.ToString();
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			// The text is written before the switch. Under de-DE, both the type converter and
			// TryParse must still read 0.5 and -2.25 with their decimal points.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var read = (Matrix43)TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertFromInvariantString(text);
				AssertAxis(read.Trans, 0.5f, -2.25f, 1000, "converter Trans");
				Matrix43 tried;
				Assert.IsTrue(Matrix43.TryParse(text, out tried), text);
				AssertAxis(tried.Trans, 0.5f, -2.25f, 1000, "TryParse Trans");
			}
			finally
			{
				// The culture is restored in finally so that de-DE cannot leak into later tests on
				// this thread.
				Thread.CurrentThread.CurrentCulture = before;
			}
		}
	}
}
