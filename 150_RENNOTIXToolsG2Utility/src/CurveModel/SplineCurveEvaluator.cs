/*
 * Evaluator with two control points around the key: index 0 on the incoming side and index 1 on
 * the outgoing side. Update turns this key's outgoing point and the next key's incoming point into
 * slopes, then stores the coefficients of a polynomial in normalized time t (0 at this key, 1 at
 * the next) in data. Evaluate sums that polynomial. MoveControlPoint links the pair by the key's
 * continuity: C1 mirrors the direction and keeps the other point's distance, while C2 mirrors
 * exactly.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class SplineCurveEvaluator : ICurveEvaluator
	{
		public SplineCurveEvaluator()
		{
		}

		private CurveKey key;
		private double deltaT;
		private double[] data;
		/// <summary>
		/// Absolute positions that start 0.05 time units either side of the key.
		/// </summary>
		private CurvePosition[] controlPoints;

		public void Initialize( CurveKey key )
		{
			this.key = key;
			data = new double[8];
			InitControlPoints();
		}

		public CurvePosition[] ControlPoints {get { return controlPoints; } }

		public void Update( CurveKey nextKey )
		{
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
				// cache start point, end point
				double v0 = key.Value;
				double v1 = nextKey.Value;
				double dt = deltaT;

				CurvePosition cp0    = controlPoints[1];
				// Offset from the key, with its value part scaled by the span dt.
				PointD        cp0Abs       = new PointD( cp0.Time - key.Time, (cp0.Value - key.Value) * dt );
				PointD        nextCP1; // control point 1 of next key

				if ( nextKey.EvaluatorType == typeof(SplineCurveEvaluator) )
				{
					nextCP1 = nextKey.ControlPoints[0];
				}
				else
				{
					// if the next key is not spline, just treat it as spline.
					nextCP1 = (PointD)nextKey.Position + new PointD( -0.05, -0.05 );
				}

				// When the next key is not a spline, this gives (-0.05, -0.05·dt), so m1 = dt.
				PointD nextCP1Abs      = new PointD( nextCP1.X - nextKey.Time, (nextCP1.Y - nextKey.Value) * dt );

				// The clamps keep each divisor at least 0.0001 away from zero on its own side, so
				// a point on or past the key gives a steep slope instead of a division by zero;
				// the default points give m0 = 0.
				double m0    = cp0Abs.Y / Math.Max( cp0Abs.X, 0.0001 );
				double m1    = nextCP1Abs.Y / Math.Min( nextCP1Abs.X, -0.0001 );

				double om0   = m0 - (v1 - v0);
				// Length enters as 2L−1, so an offset of length 0.5 cancels the correction; the
				// default length 0.05 gives a factor of −0.9.
				double on0   = (cp0Abs.Length * 2 - 1) * om0 * 10;
				double om1   = v1 - v0 - m1;
				double on1   = (nextCP1Abs.Length * 2 - 1) * om1 * 10;

				double oltd2        = on0 / 2;
				double ltd2         = oltd2 + m0 + v0 - v1;
				double ltd1         = on0 + m0 - m1;
				double lta1         = on0 - on1;

				double cSquare      = 3 * ltd1 - 6 * ltd2 - lta1 / 2;
				double cCube        = -2 * cSquare + 3 * ltd2 - ltd1;
				double cQuartic     = cSquare - 4 * ltd2 + ltd1;

				// In evaluation order these are the t^5, t^4 and t^3 coefficients; data[5] is the
				// t^2 term and data[6] the linear slope m0.
				data[2] = cSquare;
				data[3] = cCube;
				data[4] = cQuartic;
				data[5] = oltd2;
				data[6] = m0;
			}
		}

		public void NotifyKeyContinuityChanged( CurveContinuityKind oldValue, CurveContinuityKind newValue )
		{
			// Only a rise in continuity re-applies the outgoing point, so the incoming point is
			// re-linked under the stricter rule; lowering continuity leaves both points as they
			// are.
			if ( oldValue < newValue )
			{
				MoveControlPoint( 1, controlPoints[1] );
			}
		}

		public void MoveControlPoint( int index, CurvePosition newPos )
		{
			// 1 − index picks the partner point; continuity kinds other than C1 and C2 move only
			// the given point.
			int the_other_control_point = 1 - index;
			switch ( key.Continuity )
			{
				case CurveContinuityKind.C1:
				{
					PointD newOppositePoint = MirrorControlPointAroundPositionKeepDistance( controlPoints[the_other_control_point], newPos );
					controlPoints[the_other_control_point] = newOppositePoint;
					break;
				}
				case CurveContinuityKind.C2:
				{
					controlPoints[the_other_control_point] = MirrorControlPointAroundPosition( newPos );
					break;
				}
			}
			// Written after the partner, so the moved point keeps exactly newPos.
			controlPoints[index] = newPos;
		}

		public double Evaluate( double time )
		{
			if (deltaT == 0)
			{
				return key.Value;
			}
			// t2 is t itself and t6 is t^5, so this is a quintic; at t = 0 it yields data[7], the
			// key value.
			double t2   = (time - key.Time) / deltaT;
			double t3   = t2*t2;
			double t4   = t3*t2;
			double t5   = t4*t2;
			double t6   = t5*t2;
			return data[2]*t6 + data[3]*t5 + data[4]*t4 + data[5]*t3 + data[6]*t2 + data[7];
		}

		public List<double[]> GenerateSerializationData()
		{
			return new List<double[]>{data};
		}

		public bool ParamEquals( ICurveEvaluator other )
		{
			SplineCurveEvaluator e = other as SplineCurveEvaluator;
			// Only the control points are compared; CurveKey.Equals has already checked position,
			// continuity and type.
			return e != null && e.controlPoints[0] == controlPoints[0] && e.controlPoints[1] == controlPoints[1];
		}

		/// <summary>
		/// Reflects the point through the key: pos (1,1) and new (1.1,1.2) give (0.9,0.8).
		/// </summary>
		private PointD MirrorControlPointAroundPosition( PointD newOppositePoint )
		{
			PointD pos = key.Position;
			PointD v0  = newOppositePoint - pos;
			PointD v1  = -1 * v0;
			return pos + v1;
		}

		/// <summary>
		/// Points opposite the new point at the old point's distance. Example: pos (0,0), old
		/// (−0.05,0), new (0,0.1) gives l0/l1 = 0.25, scale 0.5, result (0,−0.05). A new point on
		/// the key collapses the partner onto the key.
		/// </summary>
		private PointD MirrorControlPointAroundPositionKeepDistance( PointD oldPoint, PointD newOppositePoint )
		{
			PointD pos = key.Position;
			PointD v1  = newOppositePoint - pos;
			double l1  = v1.LengthSqr;
            if ( l1 == 0 )
            {
                return pos;
            }
			PointD v0  = oldPoint - pos;
			double l0  = v0.LengthSqr;
			PointD v  = -1*v1*Math.Sqrt(l0/l1);
			return pos + v;
		}

		/// <summary>
		/// Reads key.Position, so it relies on the key's position being set before Initialize.
		/// </summary>
		private void InitControlPoints()
		{
			controlPoints = new CurvePosition[2];
			PointD offset = new PointD( 0.05, 0 );
			controlPoints[0] = key.Position - offset;
			controlPoints[1] = key.Position + offset;
		}
	}
}
