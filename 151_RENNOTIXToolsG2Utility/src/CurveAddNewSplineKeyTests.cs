/*
 * Checks that inserting a key into a parsed curve keeps the curve's shape. Each combination of a
 * serialized curve and an insertion time (10 × 5 = 50 runs) is parsed, sampled at 100 evenly
 * spaced times, given a new key by AddKey, and then tested twice. For insertions strictly inside
 * the range, every control point of the new key must lie at least 0.01 from the key in the
 * time-value plane. The mean squared difference between the old samples and the new curve at the
 * same times must stay at or below 0.006.
 */
using System;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility.CurveModel;


namespace RENNOTIX.Tools.G2Utility {
	/// <summary>
	/// These tests focus purely on the correction of neighboring points when inserting new ones.
	/// </summary>
	[TestFixture]
	public static class CurveAddNewSplineKeyTests {
			
		[Test, Combinatorial]
		public static void InsertPointInMiddle(
			[Values(
				 "CRV01|Horizontal line|0|1|||||S|C2|2|0,0;C2;S;2;-0.05,0;0.05,0|1,0;C2;S;2;0.95,0;1.05,0",
				 "CRV01|Upwards diagonal|0|1|||||S|C2|2|0,0;C2;S;2;-0.05,0;0.05,0|1,1;C2;S;2;0.95,1;1.05,1",
				 "CRV01|Downwards diagonal|0|1|||||S|C2|2|0,1;C2;S;2;-0.05,1;0.05,1|1,0;C2;S;2;0.95,0;1.05,0",
				 "CRV01|U-curve|0|1|||||S|C2|2|0,1;C2;S;2;-0.32499999999999996,0.98959390862944163;0.32499999999999996,1.0104060913705584|1,1;C2;S;2;0.95000000000000018,0.815482233502538;1.0499999999999998,1.184517766497462",
				 "CRV01|U-curve 2|0|1|||||S|C2|2|0,1;C2;S;2;-0.135,1.2819796954314722;0.135,0.71802030456852783|1,1;C2;S;2;0.915,0.76065989847715731;1.085,1.2393401015228427",
				 "CRV01|U-curve 3|0|1|||||S|C2|2|0,1;C2;S;2;-0.135,1.2819796954314722;0.135,0.71802030456852783|1,1;C2;S;2;0.54,1.0043147208121828;1.46,0.99568527918781724",
				 "CRV01|S-curve|0|1|||||S|C2|2|0,1;C2;S;2;-0.43500000000000005,1.5073604060913708;0.43500000000000005,0.49263959390862921|1,1;C2;S;2;0.495,1.6256345177664975;1.505,0.37436548223350252",
				 "CRV01|Zig-zag|0|1|||||S|C2|5|0,1;C2;S;2;-0.12,0.5875634517766497;0.12,1.4124365482233503|0.20000038146972654,1.150507614213198;C2;S;2;0.15499999999999992,0.73629441624365488;0.24500076293945317,1.5647208121827412|0.41500038146972651,1.016497461928934;C2;S;2;0.38500076293945296,0.77893401015228414;0.44500000000000006,1.2540609137055838|0.62000038146972658,0.96776649746192889;C2;S;2;0.59,0.73020304568527883;0.65000076293945319,1.2053299492385792|1,1;C2;S;2;0.935,0.58401015228426378;1.065,1.4159898477157362",
				 "CRV01|C1 Zig-zag|0|1|||||S|C2|3|0,1;C1;S;2;-0.1441152113337387,0.38805901380369323;0.099999999999999978,1.4246192893401015|0.76500032424926756,1.1139593908629442;C1;S;2;0.66499999999999981,0.99822335025380715;0.84112971673745862,1.2020682497762365|1,1.016497461928934;C1;S;2;0.39,0.74238578680203038;1.0644979441978577,1.0454804775458459",
				 "CRV01|C0 Zig-zag|0|1|||||S|C2|3|0,1;C0;S;2;-0.1441152113337387,0.38805901380369323;0.11499999999999999,0.77284263959390853|0.72500032424926752,1.0835025380710661;C0;S;2;0.565,0.82766497461928945;0.76500000000000012,1.5525380710659902|1,1.016497461928934;C0;S;2;0.95500000000000007,1.601269035532995;1.0644979441978577,1.0454804775458459"
				 )]
			string serializedCurve,
			[Values(0,
				 0.1,
				 0.5,
				 0.7,
				 1)]
			double insertionPoint) {

			Curve curve;
			var success = Curve.TryParse(serializedCurve, out curve);
			Assert.IsTrue(success);

			// Sampling happens before AddKey, so the later comparison measures only the change
			// caused by the insertion.
			double[] originalValues = SampleCurve(curve, 100);
			// AddKey returns the index of the new key, which the indexer then uses to read that
			// key back.
			int insertedKeyIndex = curve.AddKey(insertionPoint);
			CurveKey insertedKey = curve[insertedKeyIndex];
			
			for (int i = 0; i < insertedKey.ControlPoints.Length; i++) {
				var p = insertedKey.ControlPoints[i];
				
				// Euclidean distance between a control point and its key, using time and value as
				// the two axes.
				var pythagoreanTheorem = Math.Sqrt(G2Math.Sqr((p.Time - insertedKey.Time)) + G2Math.Sqr((p.Value - insertedKey.Value)));
				// At times 0 and 1 the distance is computed but not checked.
				if (insertionPoint > 0 && insertionPoint < 1) {
					Assert.GreaterOrEqual(pythagoreanTheorem, 0.01);
				}
			}

			var errorAmount = GetAverageSquaredDifference(curve, originalValues);
			Assert.LessOrEqual(errorAmount, 0.006);
		}

		private static double[] SampleCurve(Curve curve, int sampleCount) {

			var values = new double[sampleCount];
			for (int i = 0; i < sampleCount; i++) {
				// Dividing by sampleCount - 1 places the first sample at time 0 and the last at
				// exactly 1; with 100 samples the step is 1/99 ≈ 0.0101.
				var time = i / (double)(sampleCount - 1);
				values[i] = curve.EvaluateAt(time);
			}
			return values;
		}

		private static double GetAverageSquaredDifference(Curve curve, double[] originalValues) {
			
			int sampleCount = originalValues.Length;
			var totalSquaredDifference = 0.0;
			for (int i = 0; i < sampleCount; i++) {
				var time = i / (double)(sampleCount - 1);
				// Uses the same time formula as SampleCurve, so index i compares values at the
				// same time before and after the insertion.
				totalSquaredDifference+= G2Math.Sqr(originalValues[i] - curve.EvaluateAt(time));
			}

			// Dividing the summed squares by the sample count gives the mean squared error that is
			// compared with 0.006.
			return totalSquaredDifference / originalValues.Length;
		}
	}
}
