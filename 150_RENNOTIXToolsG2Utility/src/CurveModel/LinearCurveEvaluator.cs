/*
 * Straight-line evaluator with no control points: Update caches the time span to the next key and
 * the value change, and Evaluate interpolates from them.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class LinearCurveEvaluator : ICurveEvaluator
	{
		public LinearCurveEvaluator()
		{
		}

		private CurveKey key;
		private double deltaT;
		private double[] data;

		public void Initialize( CurveKey key )
		{
			this.key = key;
			// Same eight-slot layout as the spline's; only slots 0, 1, 6 and 7 are set here, and
			// GenerateSerializationData returns this array.
			data = new double[8];
		}

		private static readonly CurvePosition[] controlPoints = new CurvePosition[0];
		public  CurvePosition[]                 ControlPoints {get { return controlPoints; } }

		public void Update( CurveKey nextKey )
		{
			// The span is zero for the last key or when the next key is not later, and Evaluate
			// then holds the key's value.
			deltaT = nextKey == null || nextKey.Time <= key.Time ? 0 : nextKey.Time - key.Time;
			data[0] = key.Time;
			data[1] = key.Value;
			data[2] = 0;
			data[3] = 0;
			data[4] = 0;
			data[5] = 0;
			data[6] = 0;
			data[7] = key.Value;
			if ( deltaT > 0 )
			{
				data[6] = nextKey.Value - key.Value;
			}
		}

		public void NotifyKeyContinuityChanged( CurveContinuityKind oldValue, CurveContinuityKind newValue )
		{
		}

		public void MoveControlPoint( int index, CurvePosition newPos )
		{
			throw new InvalidOperationException( "Linear keys have no control points" );
		}

		public double Evaluate( double time )
		{
			if (deltaT <= 0)
			{
				return key.Value;
			}
			// Example: key (2, 10), next (4, 14): deltaT 2, data[6] 4; time 3 gives t 0.5 and
			// 4·0.5+10 = 12.
			double t = (time - key.Time) / deltaT;
			return data[6]*t + data[7];
		}

		public List<double[]> GenerateSerializationData()
		{
			return new List<double[]>{data};
		}

		public bool ParamEquals( ICurveEvaluator other )
		{
			// Linear evaluators carry no parameters, so any two of them are equal.
			return other is LinearCurveEvaluator;
		}
	}
}
