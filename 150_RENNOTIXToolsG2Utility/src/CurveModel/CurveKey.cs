/*
 * Holds one key of a Curve: its position, its continuity kind, and an evaluator instance that owns
 * the control points and computes values up to the next key. Setters do not store edits on their
 * own. Position writes go through the curve's MoveKey, while continuity, evaluator-type and
 * control-point edits notify the curve through OnKeyChanged with the key's index. ToString and
 * TryParseV01 share a semicolon-separated layout. TryParseOldFormat reads an older four-token
 * layout whose evaluator type the caller supplies.
 */
using System;
using System.Text;
using System.Globalization;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class CurveKey : ICurveKey
	{
		/// <summary>
		/// Internal so the curve can write it directly; nothing in this class assigns it after
		/// construction.
		/// </summary>
		internal CurvePosition mPosition;

		public CurvePosition Position
		{
			get { return mPosition; }
			// The stored position changes only if the curve's MoveKey writes mPosition back.
			set { mCurve.MoveKey( Index, value ); } 
		}

		/// <summary>
		/// Shifts each control point in the array the evaluator returns, through a PointD copy
		/// written back; the curve is not notified.
		/// </summary>
		internal void OffsetControlPoints( PointD delta )
		{
			CurvePosition[] arr = mEvaluator.ControlPoints;
			for ( int i = 0; i != arr.Length; ++i )
			{
				PointD pd = arr[i];
				pd.Offset( delta );
				arr[i] = pd;
			}
		}

		public double Time
		{
			get { return mPosition.Time; }
			// Keeps the value and routes through Position, so the move still goes through MoveKey.
			set { Position = new CurvePosition( value, mPosition.Value ); }
		}
		
		public double Value
		{
			get { return mPosition.Value; }
			set { Position = new CurvePosition( mPosition.Time, value ); }
		}

		public void MoveBy( double dtime, double dvalue )
		{
			// A relative move made as one MoveKey call rather than separate Time and Value writes.
			Position = new CurvePosition( mPosition.Time + dtime, mPosition.Value + dvalue );
		}

		private Curve mCurve;
		private CurveContinuityKind mContinuity;
		private ICurveEvaluator mEvaluator;

		public CurveKey( Curve curve, CurvePosition position, CurveContinuityKind continuity, Type evaluatorType )
		{
			mCurve              = curve;
			mPosition           = position;
			mContinuity         = continuity;
			// Must run after mPosition is set, because Initialize receives this key and the spline
			// evaluator places its first control points around key.Position.
			mEvaluator          = CreateEvaluator( evaluatorType );
		}

		public CurveContinuityKind Continuity
		{
			get { return mContinuity; }
			set
			{
				// Assigning the current value does nothing and sends no notification.
				if ( value != mContinuity )
				{
					CurveContinuityKind oldValue = mContinuity;
					mContinuity  = value;
					// The evaluator is told first, so it can adjust its control points (the spline
					// re-mirrors them when continuity rises) before the curve reacts.
					mEvaluator.NotifyKeyContinuityChanged( oldValue, mContinuity );
					mCurve.OnKeyChanged( Index, false );
				}
			}
		}

		public Type EvaluatorType
		{
			get { return mEvaluator.GetType(); }
			set
			{
				if ( value != mEvaluator.GetType() )
				{
					// A fresh instance starts with its own initial control points, so the previous
					// points are discarded.
					mEvaluator = CreateEvaluator( value );
					mCurve.OnKeyChanged( Index, true );
				}
			}
		}


		public ICurveEvaluator Evaluator
		{ 
			get { return mEvaluator; } 
		}

		public Curve Curve
		{
			get { return mCurve; }
		}

		public int Index
		{
			// Looked up in the curve on every access, not cached; IsFirst and IsLast do the same.
			get { return mCurve.IndexOf( this ); }
		}
		
		public bool IsFirst 
		{
			get { return mCurve.IndexOf( this ) == 0; }
		}
		
		public bool IsLast
		{
			get { return mCurve.IndexOf( this ) == mCurve.Count - 1; }
		}

		public CurvePosition[] ControlPoints
		{
			get { return mEvaluator.ControlPoints; }
			set
			{
				CurvePosition[] existingCP = mEvaluator.ControlPoints;
				// Copies element by element into the evaluator's own array only when the lengths
				// match. Null or a length mismatch is ignored with no notification. For a linear
				// key, only an empty array is accepted.
				if ( value != null && value.Length == existingCP.Length )
				{
					for ( int i = 0; i != value.Length; ++i )
					{
						existingCP[i] = value[i];
					}
					mCurve.OnKeyChanged( Index, true );
				}
			}
		}

		public CurvePosition MoveControlPoint( int index, CurvePosition newPos )
		{
			mEvaluator.MoveControlPoint( index, newPos );
			mCurve.OnKeyChanged( Index, false );

			// Read back after the evaluator has handled the move. A linear evaluator throws here
			// before the curve is notified.
			return mEvaluator.ControlPoints[index];
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Layout is position;continuity;evaluatorId;count followed by ;cp for each control
			// point. TryParseV01 reads this same layout. The position and control points use the
			// invariant culture.
			sb.AppendFormat( CultureInfo.InvariantCulture, "{0};", mPosition );
			sb.AppendFormat( "{0};", mContinuity );
			sb.AppendFormat( "{0};", Curve.GetEvaluatorId( mEvaluator.GetType() ) );
			CurvePosition[] cpArr = mEvaluator.ControlPoints;
			// The count lets the parser check that exactly that many point tokens follow.
			sb.AppendFormat( "{0}", cpArr.Length );
			for ( int i = 0; i != cpArr.Length; ++i )
			{
				sb.AppendFormat( CultureInfo.InvariantCulture, ";{0}", cpArr[i] );
			}
			return sb.ToString();
		}

		public override bool Equals(object obj)
		{
			CurveKey key = obj as CurveKey;
			if ( key == null )
			{
				return false;
			}

			// The owning curve is not compared; the evaluator type must match before ParamEquals
			// is asked.
			if ( key.mPosition != mPosition || key.mContinuity != mContinuity || key.mEvaluator.GetType() != mEvaluator.GetType() )
			{
				return false;
			}

			return mEvaluator.ParamEquals( key.mEvaluator );
		}

		public override int GetHashCode()
		{
			Hasher h = new Hasher();
			h.Append( mPosition );
			h.Append( mContinuity );
			h.AppendObject( mEvaluator.GetType() );
			// Control points are hashed because ParamEquals for splines compares them.
			h.Append( mEvaluator.ControlPoints );
			return h.Value;
		}

		internal void Update( CurveKey nextkey )
		{
			// The evaluator caches segment data from this key and the next one, and Evaluate reads
			// only that cache, so Update has to follow any edit.
			mEvaluator.Update( nextkey );
		}

		internal double Evaluate( double time )
		{
			return mEvaluator.Evaluate( time );
		}

		internal static bool TryParseV01( Curve curve, string s, out CurveKey key )
		{
			key = null;

			string[] tokens = s.Split( new[]{';'} );
			if ( tokens.Length < 4 )
				return false;

			CurvePosition position;
			if ( !CurvePosition.TryParse( tokens[0], out position ) )
				return false;

			CurveContinuityKind continuity;
			if ( !EnumUtil.TryParse( tokens[1], out continuity ) )
				return false;

			Type evaluatorType = Curve.GetEvaluatorTypeFromString( tokens[2] );
			if ( evaluatorType == null )
				return false;

			int cpCount;
			if ( !int.TryParse( tokens[3], out cpCount ) )
				return false;
			// Example: a count of 2 needs exactly 6 tokens; a negative count, extra tokens or
			// missing tokens reject the string.
			if ( cpCount < 0 || tokens.Length != 4 + cpCount )
				return false;
			CurvePosition[] cps = new CurvePosition[cpCount];
			for ( int i = 0; i != cpCount; ++i )
			{
				CurvePosition p;
				if ( !CurvePosition.TryParse( tokens[4 + i], out p ) )
					return false;
				cps[i] = p;
			}

			key = new CurveKey( curve, position, continuity, evaluatorType );
			// The setter copies only when cpCount equals the new evaluator's own count; otherwise
			// the evaluator's initial points stay.
			key.ControlPoints = cps;
			return true;
		}

		internal static bool TryParseOldFormat( Curve curve, string s, Type evaluatorType, out CurveKey value )
		{
			value = null;

			string[] tokens = s.Split( new[]{';'} );
			// The old layout is continuity;position;cp0;cp1, with the continuity first and no
			// evaluator ID.
			if ( tokens.Length != 4 )
				return false;
			CurveContinuityKind continuity;
			if ( !EnumUtil.TryParse( tokens[0], out continuity ) )
				return false;

			CurvePosition position;
			if ( !CurvePosition.TryParse( tokens[1], out position ) )
				return false;

			CurveKey key = new CurveKey( curve, position, continuity, evaluatorType );
			// Point tokens are parsed only for evaluators with exactly two control points; for
			// other evaluators tokens 2 and 3 are not read.
			if ( key.ControlPoints.Length == 2 )
			{
				CurvePosition controlPoint0;
				if ( !CurvePosition.TryParse( tokens[2], out controlPoint0 ) )
					return false;
				// Writes into the evaluator's array directly, so no curve notification is sent.
				key.ControlPoints[0] = controlPoint0;
				
				CurvePosition controlPoint1;
				if ( !CurvePosition.TryParse( tokens[3], out controlPoint1 ) )
					return false;
				key.ControlPoints[1] = controlPoint1;
			}

			value = key;

			return true;
		}

		private ICurveEvaluator CreateEvaluator( Type type )
		{
			// The cast throws for a type that does not implement ICurveEvaluator; Initialize binds
			// the new evaluator to this key.
			ICurveEvaluator evaluator = (ICurveEvaluator)ReflectionUtils.CreateInstance( type );
			evaluator.Initialize( this );
			return evaluator;
		}
	}
}
