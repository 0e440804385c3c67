using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using G2Debug = RENNOTIX.Tools.Base.G2Debug;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// Represents a Curve composed of a sequence of <see cref="CurveKey"/>s.
	/// </summary>
	[Serializable, G2Type("ZCurve", CustomSerializerName = "RENNOTIX.Tools.Exchange.CurveSerializer"), TypeConverter(typeof(CurveConverter))]
	public class Curve : IEnumerable<CurveKey>, ICloneable, System.Xml.Serialization.IXmlSerializable
	{
		/// <summary>
		/// ToString always writes Version, and Version falls back to CRV02 when no version is set.
		/// A parsed curve keeps the version it was read with until SetLatestVersion is called.
		/// </summary>
		private const string CurrentVersion = CRV02Version;

		private const string CRV02Version = "CRV02";
		private const string CRV01Version = "CRV01";
		private const string Linear01CurveVersion = "linear01curve";
		private const string OldFormatVersion = "oldFormat";

		private string mName = string.Empty;
		private string version = string.Empty;
		private RangeD mTimeRange;
		private Color mEditColor = Color.Blue;
		private CurveContinuityKind mDefaultContinuity;
		private Type mDefaultEvaluatorType = typeof(LinearCurveEvaluator);
		private double? mTimeUnit = null;
		private double? mValueUnit = null;
		private double? mMinValue = null;
		private double? mMaxValue = null;
		private List<CurveKey> mKeys = new List<CurveKey>();

		/// <summary>
		/// A static counter of the next curve ID.
		/// </summary>
		private static int sNextCurveID = 1;
		/// <summary>
		/// Gets the ID number of this instance of the curve.
		/// </summary>
		public int ID
		{
			get { return mID; }
		}

		/// <summary>
		/// Raised whenever <see cref="Curve"/> keys are added, removed, or moved.
		/// </summary>
		public event EventHandler KeyChanged;

		/// <summary>
		/// IDs are handed out from a static counter at construction and are never reused within a
		/// process. Clone goes through Parse, so a clone gets a new ID. The increment is not
		/// thread-safe.
		/// </summary>
		private int mID = sNextCurveID++;
		#region Construction

		/// <summary>
		/// Instantiates <see cref="Curve"/> with default values.
		/// </summary>
		public Curve()
			: this(string.Empty)
		{
		}
		/// <summary>
		/// Instantiates <see cref="Curve"/> with the specified name.
		/// </summary>
		/// <param name="name">The name of this curve.</param>
		public Curve(string name)
			: this(name, new RangeD(0, 1))
		{
		}
		/// <summary>
		/// Instantiates <see cref="Curve"/> with the specified name and valid time range.
		/// </summary>
		/// <param name="name">The name of this curve.</param>
		/// <param name="timerange">The valid time range of this curve value.</param>
		public Curve(string name, RangeD timerange)
		{
			mName = name;
			mTimeRange = timerange;
		}
		/// <summary>
		/// Instantiates <see cref="Curve"/> with the specified name, start time and length.
		/// </summary>
		/// <param name="name">The name of this curve.</param>
		/// <param name="starttime">The start time of the valid time range.</param>
		/// <param name="length">The length of the valid time range.</param>
		public Curve(string name, double starttime, double length)
		{
			mName = name;
			mTimeRange = new RangeD(starttime, starttime + length);
		}

		#endregion

		/// <summary>
		/// Gets/sets the name of this curve.
		/// </summary>
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}
		/// <summary>
		/// Gets/sets the color to use when editing the curve. This value is not serialized in the string representation of this curve.
		/// </summary>
		public Color EditColor
		{
			get { return mEditColor; }
			set { mEditColor = value; }
		}
		/// <summary>
		/// Gets the number of keys in the curve.
		/// </summary>
		public int Count
		{
			get { return mKeys.Count; }
		}
		/// <summary>
		/// Gets whether the curve has no keys.
		/// </summary>
		public bool IsEmpty
		{
			get { return mKeys.Count == 0; }
		}
		/// <summary>
		/// Gets the key at the specified zero-based index number in this curve.
		/// </summary>
		public CurveKey this[int index]
		{
			get { return mKeys[index]; }
		}
		/// <summary>
		/// Gets the start time of the valid time range of this curve.
		/// </summary>
		public double StartTime
		{
			get { return mTimeRange.Min; }
		}
		/// <summary>
		/// Gets the end time of the valid time range of this curve.
		/// </summary>
		public double EndTime
		{
			get { return mTimeRange.Max; }
		}
		/// <summary>
		/// Gets the valid time range of this curve.
		/// </summary>
		public RangeD TimeRange
		{
			get { return mTimeRange; }
		}
		/// <summary>
		/// Gets the length of the valid time range of this curve.
		/// </summary>
		public double Length
		{
			get { return mTimeRange.Length; }
		}
		/// <summary>
		/// Sets the user suggested time unit and time-snap value. 
		/// Note that this flag is not serialized. If this flag is not set explicitly, time constraints are not based on serialized data either.
		/// Can only be set when the curve is empty
		/// </summary>
		public double? TimeUnit
		{
			get { return mTimeUnit; }
			set
			{
				G2Debug.Assert(mKeys.Count == 0);
				mTimeUnit = value;
			}
		}
		/// <summary>
		/// Sets the user suggested value unit and value-snap value. 
		/// Note that this flag is not serialized. If this flag is not set explicitly, value constraints are not based on serialized data either.
		/// Can only be set when the curve is empty
		/// </summary>
		public double? ValueUnit
		{
			get { return mValueUnit; }
			set
			{
				G2Debug.Assert(mKeys.Count == 0);
				mValueUnit = value;
			}
		}
		/// <summary>
		/// Gets the user suggest minimum value of the curve, beyond which the curve value is clipped. 
		/// </summary>
		public double? MinValue
		{
			get { return mMinValue; }
		}
		/// <summary>
		/// Gets the user suggest maximum value of the curve, beyond which the curve value is clipped. 
		/// </summary>
		public double? MaxValue
		{
			get { return mMaxValue; }
		}

		/// <summary>
		/// Sets the user suggest minimum and maximum value of the curve, beyond which the curve value will be clipped. This is user suggestion until <see cref="ChangeConstraints"/> is called.  
		/// </summary>
		public void SetValueRange(double? minvalue, double? maxvalue)
		{
			// this call does not affect existing curve keys, it will simply constrain the future edit.
			G2Debug.Assert(mKeys.Count == 0);
			if(minvalue.HasValue && maxvalue.HasValue)
				G2Debug.Assert(minvalue.Value < maxvalue.Value);
			mMinValue = minvalue;
			mMaxValue = maxvalue;
		}

		/// <summary>
		/// Scale (around position 0) and/or move curve keys.
		/// </summary>
		/// <param name="rescale"></param>
		/// <param name="moveDistance"></param>
		public void RescaleAndMoveKeys(double rescale, double moveDistance)
		{
			List<double> distances = new List<double>();
			foreach (CurveKey key in mKeys)
			{
				distances.Clear();
				for (int i = 0; i < key.ControlPoints.Length; i++)
				{
					// Each control point's offset from its key is recorded before the key moves,
					// so the control points can be rescaled around the key's new time. With a
					// rescale of 2, a point 0.1 after the key ends up 0.2 after it.
					distances.Add(key.ControlPoints[i].Time - key.Time); // start from the center
				}
				// The key position is read and written through mPosition rather than MoveKey. That
				// bypasses snapping and the neighbour limits, so the keys are re-sorted and their
				// links refreshed after the loop.
				PointD pt = (PointD)key.mPosition;
				pt.X = pt.X * rescale + moveDistance;
				// Only the key time is clamped to the time range. Control points are placed from
				// the clamped key time and may fall outside the range.
				pt.X = G2Math.Clamp(pt.X, mTimeRange.Min, mTimeRange.Max);
				key.mPosition = pt;
				for (int i = 0; i < key.ControlPoints.Length; i++)
				{
					double newtime = key.Time + distances[i] * rescale;
					key.ControlPoints[i].Time = newtime;
				}
			}
			mKeys.Sort(delegate(CurveKey k1, CurveKey k2)
			{
					return k1.mPosition.Time.CompareTo(k2.mPosition.Time);});
			OnKeyChanged(-1, true);
		}

		/// <summary>
		/// Change the time and value constraints. 
		/// </summary>
		/// <param name="minTime"> An parameter to specify the minimal value of key time. It must be smaller than the other specifed <c>maxTime</c>. </param>
		/// <param name="maxTime"> An parameter to specify the maximal value of key time. It must be larger than the other specifed <c>minTime</c>. </param>
		/// <param name="timeUnit"> An optional parameter. it is stored in the (<see cref="TimeUnit"/>) field. It is also used to let all the existing keys snap to multiple of <c>timeUnit</c>. The <c>timeUnit</c> value must be available when the curve has at least two keys. To disable this feature, set it to null.</param>
		/// <param name="minValue"> An optional parameter to specify the minimal value of key value. This value is clipped to be smaller than the specified <c>maxValue</c> or the <c>MaxValue</c> attribute. In addition, it is stored in the <see cref="MinValue"/> field.  To disable this constraint, set it to null. </param>
		/// <param name="maxValue"> An optional parameter to specify the maximal value of key value. This value is clipped to be larger than the specified <c>minValue</c> or the <c>MinValue</c> attribute. In addition, it is stored in the <see cref="MaxValue"/> field.  To disable this constraint, set it to null. </param>
		/// <param name="valueUnit"> An optional parameter. it is stored in the (<see cref="ValueUnit"/>) field. It is also used to let all the existing keys snap to multiple of <c>valueUnit</c>. The <c>valueUnit</c> value must be available when the curve has at least one key. To disable this feature, set it to null. </param>
		public void ChangeConstraints(double minTime, double maxTime, double? timeUnit, double? minValue, double? maxValue, double? valueUnit)
		{
			G2Debug.Assert(minTime < maxTime);
			if(timeUnit.HasValue)
				G2Debug.Assert(timeUnit.Value <= (maxTime - minTime) * 0.5);
			if(minValue.HasValue && maxValue.HasValue)
			{
				G2Debug.Assert(minValue.Value < maxValue.Value);
				if(valueUnit.HasValue)
					G2Debug.Assert(valueUnit.Value < (maxValue.Value - minValue.Value) * 0.5);
			}
			mTimeRange = new RangeD(minTime, maxTime);
			mMinValue = minValue;
			mMaxValue = maxValue;
			mTimeUnit = timeUnit;
			mValueUnit = valueUnit;
			if(mKeys.Count == 0)
				return;
			// then clip the keys
			for(int i=0;i<mKeys.Count;i++)
			{
				// Each key is snapped first and then clipped, so the range bounds win over the
				// unit. Control points are shifted by the same delta the key moved, which keeps
				// their shape relative to the key.
				PointD pos = (PointD)mKeys[i].mPosition;
				if(mTimeUnit.HasValue)
					pos.X = Unitize(pos.X, mTimeUnit.Value);
				if(pos.X < mTimeRange.Min)
					pos.X = mTimeRange.Min;
				else if(pos.X > mTimeRange.Max)
					pos.X = mTimeRange.Max;
				if(mValueUnit.HasValue)
					pos.Y = Unitize(pos.Y, mValueUnit.Value);
				pos.Y = ClipValue(pos.Y);
				PointD delta = pos - (PointD)mKeys[i].mPosition;
				if(!delta.IsEmpty)
				{
					mKeys[i].mPosition = pos;
					mKeys[i].OffsetControlPoints(delta);
				}
			}
			// The keys are re-sorted because snapping and clipping can make key times equal or
			// reorder them. The full refresh in OnKeyChanged needs the list sorted by time.
			mKeys.Sort(delegate(CurveKey k1, CurveKey k2)
			{
					return k1.mPosition.Time.CompareTo(k2.mPosition.Time);});
			OnKeyChanged(-1, true);
		}

		/// <summary>
		/// Gets/sets the default evaluator type for keys inserted to this curve.
		/// </summary>
		public Type DefaultEvaluatorType
		{
			get { return mDefaultEvaluatorType; }
			set
			{
				G2Debug.Assert(Singleton<CurveEvaluatorRegistry>.Instance.Contains(value));
				mDefaultEvaluatorType = value;
			}
		}
		/// <summary>
		/// Gets a valid time range that contains all of the key times.
		/// If the curve has no keys, returns null.
		/// </summary>
		public RangeD? GetKeyTimeRange()
		{
			if (mKeys.Count == 0)
				return null;
			// This relies on the keys being sorted by time.
			return new RangeD(mKeys[0].Time, mKeys[mKeys.Count - 1].Time);
		}
		/// <summary>
		/// Gets a valid value range that contains all of the key values.
		/// If the curve has no keys, returns null.
		/// </summary>
		public RangeD? GetKeyValueRange()
		{
			if (mKeys.Count == 0)
				return null;
			// The loop starts with both bounds at the first key's value. The else-if is enough
			// because a value cannot be both above max and below min.
			double min = mKeys[0].Value, max = min;
			for (int i = 1; i < mKeys.Count; i++)
			{
				double v = mKeys[i].Value;
				if (v > max)
					max = v;
				else if (v < min)
					min = v;
			}
			return new RangeD(min, max);
		}

		/// <summary>
		/// Gets a rectangle that contains all key and control points.
		/// If the curve has no keys, returns null.
		/// </summary>
		public RectangleD? GetPositionRange()
		{
			if (mKeys.Count == 0)
				return null;
			// Only key positions are united into the rectangle, so control points are not included
			// despite the summary.
			RectangleD rect = new RectangleD(mKeys[0].Time, mKeys[0].Value, 0, 0);
			for (int i = 1; i < mKeys.Count; i++)
			{
				rect.Unite(mKeys[i].Time, mKeys[i].Value);
			}
			return rect;
		}

		/// <summary>
		/// Evaluates the value of this curve at the specified time.
		/// </summary>
		public double EvaluateAt(double time)
		{
			// An empty curve evaluates to 0 at every time.
			if (mKeys.Count == 0)
				return 0;
			// handle cases where the time is outside the range defined by the keys.
			// NOTE: this differs from FindInsertIndex because when evaluating,
			// we don't want the curve to be evaluated using wrapping keys
			if (time < mKeys[0].Time)
				return mKeys[0].Value;

			int idx = FindInsertIndex(time) - 1;
			G2Debug.Assert(idx >= 0); // it muts be in the range 0..mKeys.Count-1
			return mKeys[idx].Evaluate(time);
		}
		/// <summary>
		/// Tests whether any key or control point of this curve contains the specified point.
		/// </summary>
		/// <returns>Information about the hit on the curve key or its control point.</returns>
		public CurveHit HitTest(PointD checkpoint, double tolerance, bool checkcontrolpoints)
		{
			// The test area is a square with side tolerance, centred on the point, and the nearest
			// candidate inside it wins. A control point replaces a key only when it is strictly
			// closer.
			RectangleD testrect = RectangleD.FromCS(checkpoint, new SizeD(tolerance, tolerance));
			double minDist = double.MaxValue;
			double dist = 0;
			PointD pt = PointD.Empty;
			CurveHit result = new CurveHit();

			for (int i = 0; i < mKeys.Count; ++i)
			{
				pt = (PointD)mKeys[i].Position;
				if (testrect.Contains(pt))
				{
					dist = PointD.Distance(pt, checkpoint);
					if (dist < minDist)
					{
						minDist = dist;
						result.HitPos = mKeys[i].Position;
						result.Key = mKeys[i];
						result.ControlPointIndex = -1;
					}
				}
				if (checkcontrolpoints)
				{
					for (int j = 0; j < mKeys[i].ControlPoints.Length; j++)
					{
						pt = (PointD)mKeys[i].ControlPoints[j];
						if (testrect.Contains(pt))
						{
							dist = PointD.Distance(pt, checkpoint);
							if (dist < minDist)
							{
								minDist = dist;
								result.HitPos = mKeys[i].ControlPoints[j];
								result.Key = mKeys[i];
								result.ControlPointIndex = j;
							}
						}
					}
				}
			}

			if (result.Key != null)
				return result;
			return null;
		}

		/// <summary>
		/// Tests whether any of the keys or control points fall within the specified rectangle and returns the list of them.
		/// </summary>
		public List<CurveHit> Select(RectangleD rect, bool checkcontrolpoints)
		{
			List<CurveHit> set = new List<CurveHit>();
			for (int i = 0; i < mKeys.Count; i++)
			{
				if (rect.Contains(mKeys[i].Position))
					set.Add(new CurveHit(mKeys[i]));
				if (checkcontrolpoints)
				{
					for (int j = 0; j < mKeys[i].ControlPoints.Length; j++)
					{
						if (rect.Contains(mKeys[i].ControlPoints[j]))
							set.Add(new CurveHit(mKeys[i], j));
					}
				}
			}
			return set;
		}

		/// <summary>
		/// Finds a curve key that is nearest to the specified time.
		/// </summary>
		/// <param name="time">The search time.</param>
		/// <returns>The index number of the key that is nearest to 'time' in this curve (not necessarily be smaller or bigger than it).</returns>
		public CurveKey FindNearestKey(double time)
		{
			if (mKeys.Count == 0)
				return null;

			// An early return for times before the first key, which the scan below would also
			// find.
			if (time < mKeys[0].Time)
				return mKeys[0];
			double mintval = Math.Abs(time - mKeys[0].Time);
			int minidx = 0;
			for (int i = 1; i < mKeys.Count; i++)
			{
				double tval = Math.Abs(time - mKeys[i].Time);
				if (tval < mintval)
				{
					mintval = tval;
					minidx = i;
				}
			}
			return mKeys[minidx];
		}

		/// <summary>
		/// Retrieves the index number where a curve key can be inserted as its time field is specified.
		/// </summary>
		/// <param name="time">The desired time of the key.</param>
		/// <returns>The index number to be inserted.</returns>
		public int FindInsertIndex(double time)
		{
			int idx = 0;
			for (; idx < mKeys.Count; idx++)
			{
				// The index comes after every key with an equal time, so a key added at an
				// existing time goes after the keys already there. The list is scanned linearly.
				if (time < mKeys[idx].Time)
					break;
			}
			return idx;
		}

		/// <summary>
		/// Sets/Gets the default continuity rule for keys inserted to this curve.
		/// </summary>
		public CurveContinuityKind DefaultContinuity
		{
			get { return mDefaultContinuity; }
			set { mDefaultContinuity = value; }
		}



		public string Version
		{
			get
			{
				if (!EnumerableUtil.IsNullOrEmpty(this.version))
				{
					return this.version;
				}

				return CRV02Version;
			}
			private set
			{
				this.version = value;
			}
		}

		public bool IsLatestVersion
		{
			get
			{
				return Version.Equals(CRV02Version);
			}
		}



		/// <summary>
		/// Clip the value to be bounded between <c>mMinValue</c> (if <c>mMinValue</c> is valid) and <c>mMaxValue</c> (if <c>mMaxValue</c> is valid)
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public double ClipValue(double v)
		{
			// Clipping is one-sided per call. SetValueRange and ChangeConstraints assert that the
			// min is below the max, which keeps the else branch consistent.
			if (mMinValue.HasValue && v < mMinValue.Value)
				v = mMinValue.Value;
			else if (mMaxValue.HasValue && v > mMaxValue.Value)
				v = mMaxValue.Value;
			return v;
		}

		/// <summary>
		/// Inserts a new key into this curve at the specified time. The value for the newly created key 
		/// is evaluated by the current curve configuration.
		/// </summary>
		/// <param name="time">The time of new key.</param>
		/// <returns>The index number of the new key.</returns>
		public int AddKey(double time)
		{
			if (mTimeUnit.HasValue)
				time = Unitize(time, mTimeUnit.Value);
			G2Debug.Assert(mTimeRange.Contains(time));
			// The value is evaluated before the key is inserted, so the new key lies on the
			// existing curve. The new key takes its continuity and evaluator from the key before
			// it, so the segment keeps its type.
			double evaluatedValue = EvaluateAt(time);
			int idx = FindInsertIndex(time);
			CurveContinuityKind continuity = mDefaultContinuity;
			Type evaluatorType = mDefaultEvaluatorType;
			if (idx > 0)
			{
				continuity = mKeys[idx - 1].Continuity;
				evaluatorType = mKeys[idx - 1].EvaluatorType;
			}
			CurveKey newkey = new CurveKey(this, new CurvePosition(time, evaluatedValue), continuity, evaluatorType);
			// A new spline key inside the curve, not at its start, has its control point fitted to
			// keep the old shape. Otherwise the key is simply inserted.
			if (idx > 0 && evaluatorType == typeof(SplineCurveEvaluator))
				AddNewSplineKey(idx, newkey);
			else
				mKeys.Insert(idx, newkey);
			OnKeyChanged(idx, true);
			return idx;
		}

		/// <summary>
		/// Inserts a new key into this curve at the specified time and value, with the evaluator type and continuity type specified.
		/// </summary>
		/// <param name="time">The time of key</param>
		/// <param name="value">The value of key</param>
		/// <returns>The index number of the new key</returns>
		public int AddKey(double time, double value)
		{
			return AddKey(time, value, mDefaultEvaluatorType, mDefaultContinuity);
		}
		/// <summary>
		/// Inserts a new key into this curve at the specified time and value, with the evaluator type and continuity type specified.
		/// </summary>
		/// <param name="time">The time of key</param>
		/// <param name="value">The value of key</param>
		/// <param name="evaluatorType">The evaluator type.</param>
		/// <param name="continuity">The continuity kind of the key.</param>
		/// <returns>The index number of the new key</returns>
		public int AddKey(double time, double value, Type evaluatorType, CurveContinuityKind continuity)
		{
			if (mTimeUnit.HasValue)
				time = Unitize(time, mTimeUnit.Value);
			if (mValueUnit.HasValue)
				value = Unitize(value, mValueUnit.Value);
			G2Debug.Assert(mTimeRange.Contains(time));
			value = ClipValue(value);
			int idx = FindInsertIndex(time);
			CurveKey newKey = new CurveKey(this, new CurvePosition(time, value), continuity, evaluatorType);
			mKeys.Insert(idx, newKey);
			OnKeyChanged(idx, true);

			return idx;
		}
		/// <summary>
		/// Replaces the content of the curve with the given sequence of keys.
		/// </summary>
		/// <param name="keys">The keys to copy into this curve.</param>
		public void SetKeys(IEnumerable<CurveKey> keys)
		{
			mKeys.Clear();
			foreach (CurveKey k in keys)
			{
				if (!mTimeRange.Contains(k.Time))
					continue;
				// A key whose value falls outside the min or max value is dropped rather than
				// clamped. So is a key whose time is outside the time range. The surviving keys
				// are still snapped by AddKey.
				if (ClipValue(k.Value) != k.Value)
					continue;
				int index = AddKey(k.Time, k.Value, k.EvaluatorType, k.Continuity);
				CurveKey keytoedit = mKeys[index];
				for (int i = 0; i < k.ControlPoints.Length; i++)
				{
					keytoedit.ControlPoints[i] = k.ControlPoints[i];
				}
			}
			OnKeyChanged(-1, true);
		}

		/// <summary>
		/// Inserts a new key into this curve with inheriting all the other properties from the specified <c>source</c> key.
		/// </summary>
		public int AddKey(CurveKey source)
		{
			int idx = AddKey(source.Time, source.Value, source.EvaluatorType, source.Continuity);
			CurveKey newkey = mKeys[idx];
			for (int i = 0; i < source.ControlPoints.Length; i++)
			{
				newkey.ControlPoints[i] = source.ControlPoints[i];
			}
			OnKeyChanged(idx, true);
			return idx;
		}

		/// <summary>
		/// Removes a key at the specified index.
		/// </summary>
		/// <param name="index">The index of the key to remove.</param>
		public void RemoveKeyAt(int index)
		{
			mKeys.RemoveAt(index);
			OnKeyChanged(-1, true);
		}
		/// <summary>
		/// Removes the specified key.
		/// </summary>
		/// <param name="key">The key to remove.</param>
		public void RemoveKey(CurveKey key)
		{
			G2Debug.Assert(key.Curve == this);
			mKeys.Remove(key);
			OnKeyChanged(-1, true);
		}

		/// <summary>
		/// Unitize the value by the specified unit. The result can be smaller or larger than <c>value</c>.
		/// </summary>
		private double Unitize(double value, double unit)
		{
			// IEEERemainder returns a remainder in the range -unit/2 to unit/2. A remainder
			// smaller than 0.1% of the unit is treated as 0, so a value already on the grid stays
			// where it is despite rounding error.
			double x = Math.IEEERemainder(value, unit); // in (-unit/2, unit/2)
			if (Math.Abs(x) < unit * 1.0E-3)
				x = 0;
			// Because the remainder is made non-negative, the result always rounds down to the
			// unit below. With a unit of 0.5, 1.3 becomes 1.0 and -1.3 becomes -1.5, while 1.0004
			// with a unit of 1 becomes 1.0.
			if (x < 0.0) // force it be non-negative [0, unit)
				x += unit;
			return value - x;
		}

		/// <summary>
		/// Moves the specified key to the desired position and returns the actual position on which it was located.
		/// <param name="index">The index of the curve key.</param>
		/// <param name="desiredposition">The desired position of the key.</param>
		/// </summary>
		/// <returns></returns>
		public CurvePosition MoveKey(int index, CurvePosition desiredposition)
		{
			G2Debug.Assert(index >= 0 && index < mKeys.Count);

			// A key may move only between its neighbours' times, so the order is kept. An equal
			// time is still allowed at the bounds. Snapping happens before the range clip, so a
			// clipped time may land off the grid.
			RangeD range = RangeD.Empty;
			if (index == 0)
			{
				range.Min = mTimeRange.Min;
				if (mKeys.Count > 1)
					range.Max = mKeys[1].Time;
				else
					range.Max = mTimeRange.Max;
			}
			else if (index == (mKeys.Count - 1))
			{
				range = new RangeD(mKeys[index - 1].Time, mTimeRange.Max);
			}
			else
			{
				range = new RangeD(mKeys[index - 1].Time, mKeys[index + 1].Time);
			}
			if (mTimeUnit.HasValue)
				desiredposition.Time = Unitize(desiredposition.Time, mTimeUnit.Value);
			if (mValueUnit.HasValue)
				desiredposition.Value = Unitize(desiredposition.Value, mValueUnit.Value);
			double t = range.Clip(desiredposition.Time);
			double v = ClipValue(desiredposition.Value);
			PointD delta = new PointD(t, v) - (PointD)mKeys[index].mPosition;
			mKeys[index].mPosition = new CurvePosition(t, v);
			mKeys[index].OffsetControlPoints(delta);
			// A soft change refreshes only the links of the moved key and the key before it.
			OnKeyChanged(index, false);
			return mKeys[index].mPosition;
		}

		/// <summary>
		/// Retrieves the index number of the key in this curve. If the key is not contained in the curve, returns -1.
		/// </summary>
		public int IndexOf(CurveKey key)
		{
			return mKeys.IndexOf(key);
		}
		/// <summary>
		/// Gets whether the specified key is in this curve.
		/// </summary>
		public bool Contains(CurveKey key)
		{
			return mKeys.Contains(key);
		}

		internal static string GetEvaluatorId(Type evaluatorType)
		{
			return Singleton<CurveEvaluatorRegistry>.Instance.GetSerializationID(evaluatorType);
		}
		internal static Type GetEvaluatorTypeFromString(string evalid)
		{
			return Singleton<CurveEvaluatorRegistry>.Instance.FindEvaluatorTypeFromSerializationID(evalid);
		}

		/// <summary>
		/// A missing value is written as an empty field, which TryParseNonNaNNullable reads back as
		/// null. "R" and the invariant culture make doubles round-trip exactly.
		/// </summary>
		private static void AppendFormatND(StringBuilder sb, double? value)
		{
			if (value.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0:R}|", value.Value);
			else
				sb.Append("|");
		}

		public void SetLatestVersion()
		{
			if (!IsLatestVersion)
			{
				Version = CRV02Version;
			}
		}

		#region Overrides

		/// <summary>
		/// Serializes the current state of the curve to a string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Field layout:
			// version|name|tmin|tmax|minV|maxV|timeUnit|valueUnit|evaluator|continuity|count|keys...|color|.
			// A name containing '|' would shift every later field.
			sb.AppendFormat("{0}|{1}|", Version, mName);
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0:R}|{1:R}|", mTimeRange.Min, mTimeRange.Max);
			AppendFormatND(sb, mMinValue);
			AppendFormatND(sb, mMaxValue);
			AppendFormatND(sb, mTimeUnit);
			AppendFormatND(sb, mValueUnit);
			sb.AppendFormat("{0}|", GetEvaluatorId(mDefaultEvaluatorType));
			sb.AppendFormat("{0}|", mDefaultContinuity);
			sb.AppendFormat("{0}", mKeys.Count);
			foreach (CurveKey k in mKeys)
				sb.AppendFormat("|{0}", k);
			sb.AppendFormat("|{0}|", ColorTranslator.ToHtml(this.EditColor));
			return sb.ToString();
		}

		/// <summary>
		/// Parses the given string and outputs its value as a <see cref="Curve"/> instance.
		/// </summary>
		public static Curve Parse(string s)
		{
			Curve value;
			G2Debug.Assert(TryParse(s, out value), "The string does not represent a curve.");
			return value;
		}

		/// <summary>
		/// Parses the given string and outputs its value as a <see cref="Curve"/> instance.
		/// </summary>
		public static bool TryParse(string s, out Curve value)
		{
			if (s.StartsWith(Linear01CurveVersion))
			{
				value = Linear01Curve(s);
				return true;
			}

			string[] items = s.Split('|');
			if (items[0] == CRV01Version || items[0] == CRV02Version)
				return TryParseCRVXX(items, out value);
			else
				return TryParseOldFormat(items, out value);
		}

		private static Curve Linear01Curve(string s)
		{
			// The format is "linear01curve:name". It gives a 0..1 linear ramp clipped to 0..1.
			var items = s.Split(':');
			// This initial curve, including its version, is always replaced below. So a linear01
			// curve ends up with the default CRV02 version.
			Curve curve = new Curve("Linear", 0.0, 1.0)
			{
				Version = Linear01CurveVersion
			};

			if (items.Length >= 2)
			{
				// gather variables for further processing
				var name = items[1];
				curve = new Curve(name, 0.0, 1.0);
			}
			else
			{
				curve = new Curve("Linear", 0.0, 1.0);
			}
			curve.SetValueRange(0.0, 1.0);
			curve.AddKey(0.0, 0.0);
			curve.AddKey(1.0, 1.0);
			curve.EditColor = Color.Purple;
			return curve;
		}

		private static bool TryParseOldFormat(string[] items, out Curve value)
		{
			value = null;
			if (items.Length <= 4)
				return false;
			string name = "OldCurve";
			string temp = items[0];
			int idx = temp.IndexOf('*');
			if (idx != -1)
				name = temp.Substring(0, idx);

			Curve curve = new Curve(name) { Version = OldFormatVersion };
			int count;
			if (!int.TryParse(items[4], out count))
				return false;
			// Old format: items[4] holds the key count and the keys follow it. The evaluator
			// letters are read from the fields after the key block, offset by one.
			if (5 + count > items.Length)
				return false;
			for (int i = 0; i < count; ++i)
			{
				string keydata = items[5 + i];
				Type evtype = typeof(LinearCurveEvaluator);
				if (items.Length > (5 + count + i + 1))
				{
					string eval = items[5 + count + i + 1];
					if (eval[0] == 'S')
						evtype = typeof(SplineCurveEvaluator);
					else if (eval[0] == 'L')
						evtype = typeof(LinearCurveEvaluator);
					else
						evtype = typeof(ConstantCurveEvaluator);
				}

				CurveKey k;
				if (!CurveKey.TryParseOldFormat(curve, keydata, evtype, out k))
					return false;
				curve.mKeys.Add(k);
			}
			curve.OnKeyChanged(-1, true);
			value = curve;
			return true;
		}

		private static bool TryParseNonNaNNullable(string s, out double? value)
		{
			value = null;
			if (s.Length == 0)
				return true;
			double t;
			if (!G2Math.TryParseNonNaN(s, out t))
				return false;
			value = t;
			return true;
		}

		private static bool TryParseCRVXX(string[] items, out Curve value)
		{
			value = null;
			double t1, t2;
			if (items.Length < 11)
				return false;
			if (!G2Math.TryParseNonNaN(items[2], out t1) || !G2Math.TryParseNonNaN(items[3], out t2))
				return false;
			Curve curve = new Curve(items[1], new RangeD(t1, t2))
			{
				Version = items[0]
			};
			int idx = 4;
			// These out arguments write directly into the new curve's fields. The min, max and
			// units bypass SetValueRange and the assertions on the properties.
			if (!TryParseNonNaNNullable(items[idx++], out curve.mMinValue))
				return false;
			if (!TryParseNonNaNNullable(items[idx++], out curve.mMaxValue))
				return false;
			if (!TryParseNonNaNNullable(items[idx++], out curve.mTimeUnit))
				return false;
			if (!TryParseNonNaNNullable(items[idx++], out curve.mValueUnit))
				return false;
			curve.mDefaultEvaluatorType = GetEvaluatorTypeFromString(items[idx++]);
			if (curve.mDefaultEvaluatorType == null)
				return false;
			if (!EnumUtil.TryParse(items[idx++], out curve.mDefaultContinuity))
				return false;

			int count;
			if (!int.TryParse(items[idx++], out count))
				return false;

			// Keys are appended in file order without sorting or constraint checks, so the stored
			// order is trusted.
			for (int i = 0; i < count; ++i)
			{
				CurveKey newkey;
				if (idx >= items.Length || !CurveKey.TryParseV01(curve, items[idx++], out newkey))
					return false;
				curve.mKeys.Add(newkey);
			}
			curve.OnKeyChanged(-1, true);

			// The edit color field is optional, so strings without it still parse.
			int colorTextIndex = idx++;
			if (colorTextIndex < items.Length)
				curve.EditColor = ColorTranslator.FromHtml(items[colorTextIndex]);
			value = curve;
			return true;
		}

		/// <summary>
		/// Compares two curve instances for equality. When this method returns true, two curves should produces exact same values.
		/// </summary>
		public override bool Equals(object obj)
		{
			var c = obj as Curve;
			if (c == null)
				return false;
			// The name and edit color are ignored, so curves that evaluate the same compare equal.
			// GetHashCode hashes the same fields.
			if (c.mTimeRange != mTimeRange)
				return false;
			if (c.mDefaultContinuity != mDefaultContinuity)
				return false;
			if (c.mDefaultEvaluatorType != mDefaultEvaluatorType)
				return false;
			if (c.mMinValue != mMinValue)
				return false;
			if (c.mMaxValue != mMaxValue)
				return false;
			if (c.mTimeUnit != mTimeUnit)
				return false;
			if (c.mValueUnit != mValueUnit)
				return false;
			if (c.mKeys.Count != mKeys.Count)
				return false;
			for (int i = 0; i < mKeys.Count; ++i)
			{
				if (!mKeys[i].Equals(c.mKeys[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Computes the hash code value for this <see cref="Curve"/> instance.
		/// </summary>
		public override int GetHashCode()
		{
			Hasher hasher = new Hasher();
			hasher.Append(mTimeRange);
			hasher.Append(mDefaultContinuity);
			hasher.Append(mDefaultEvaluatorType.FullName);
			hasher.Append(mMinValue);
			hasher.Append(mMaxValue);
			hasher.Append(mTimeUnit);
			hasher.Append(mValueUnit);
			hasher.AppendObjects(mKeys);
			return hasher.Value;
		}

		#endregion

		internal virtual void OnKeyChanged(int index, bool hardchange)
		{
			if (hardchange)
			{
				for (int i = 0; i < mKeys.Count; i++)
				{
					CurveKey next = (i + 1 < mKeys.Count) ? mKeys[i + 1] : null;
					mKeys[i].Update(next);
				}
			}
			else
			{
				// For index 0 only the moved key itself is refreshed. Update links a key to the
				// next key, or to null when it is the last.
				if (index > 0)
					mKeys[index - 1].Update(mKeys[index]);
				if (index + 1 < mKeys.Count)
					mKeys[index].Update(mKeys[index + 1]);
				else
					mKeys[index].Update(null);
			}
			var ev = KeyChanged;
			if (ev != null)
				ev(this, EventArgs.Empty);
		}

		#region Interface implementations

		IEnumerator<CurveKey> IEnumerable<CurveKey>.GetEnumerator()
		{
			return mKeys.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return mKeys.GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			Curve result;
			if (!TryParse(reader.ReadString(), out result))
				throw new FormatException("Unable to parse curve data.");
			// The parsed settings are copied first, so SetKeys filters the keys against the
			// parsed range, units and value limits.
			mName = result.mName;
			version = result.version;
			mTimeRange = result.mTimeRange;
			mMinValue = result.mMinValue;
			mMaxValue = result.mMaxValue;
			mTimeUnit = result.mTimeUnit;
			mValueUnit = result.mValueUnit;
			mDefaultEvaluatorType = result.mDefaultEvaluatorType;
			mDefaultContinuity = result.mDefaultContinuity;
			mEditColor = result.mEditColor;
			this.SetKeys(result);
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(ToString());
		}

		#endregion

		#region ICloneable Members

		public Curve Clone()
		{
			// Cloning goes through the text form, so only what ToString writes survives, plus a
			// new ID.
			return Curve.Parse(ToString());
		}

		object System.ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		#region Spline curve matching

		private void AddNewSplineKey(int idx, CurveKey newKey)
		{
			// get the distance x and y between key before the new key
			double xdist = (idx < mKeys.Count) ? mKeys[idx].Time - newKey.Time : 0;
			double ydist = (idx < mKeys.Count) ? Math.Abs(mKeys[idx].Value - newKey.Value) : 0;
			double xdist_prev = newKey.Time - mKeys[idx - 1].Time;
			// The goal samples are taken before the new key is inserted, so they record the
			// curve's old shape. The search then moves control point 1 of the new key until the
			// curve again passes close to those old values.
			Dictionary<double, double> goal = new Dictionary<double, double>();
			// Twenty sample times run from 90% of the way back to the previous key to 90% of the
			// way on to the next key. With a previous key at 0, the new key at 10 and the next key
			// at 20, the samples span 1 to 19.
			int gridcount = 20;
			double gridmin = newKey.Time + (-xdist_prev * 0.9);
			double gridmax = newKey.Time + (xdist * 0.9);
			for (int i = 0; i < gridcount; ++i)
			{
				var t = gridmin + (gridmax - gridmin) * i / (gridcount - 1);
				goal[t] = EvaluateAt(t);
			}
			mKeys.Insert(idx, newKey);
			// The step size is one thousandth of the straight-line distance to the next key. With
			// xdist 3 and ydist 4 that distance is 5, so each step is 0.005. When the new key is
			// last the step is 0, no move improves the score, and the search stops on its first
			// pass.
			double scaling = Math.Sqrt(G2Math.Sqr(xdist) + G2Math.Sqr(ydist)) / 1000;
			PointD[] offsets = new[]{
				new PointD(0, scaling),
				new PointD(scaling, 0),
				new PointD(0, -scaling),
				new PointD(-scaling, 0),
			};
			double tt = newKey.Time + xdist * 0.5;
			var tp = new CurvePosition(tt, EvaluateAt(tt));
			var continuity = newKey.Continuity;
			newKey.Continuity = CurveContinuityKind.C2;
			OnKeyChanged(idx, true);
			// MoveControlPoint runs only after OnKeyChanged has rebuilt the key links with the new
			// key inserted. Continuity is forced to C2 during the search and restored at the end,
			// so the search always fits under C2 whatever the inherited continuity is.
			newKey.MoveControlPoint(1, tp);
			double score = EvaluateMatch(goal);
			bool tryALot;
			// This is a coordinate descent. In each of the four directions the control point keeps
			// stepping while the squared error strictly drops, and a step that does not improve is
			// undone. The outer loop repeats while any direction improved, and it ends because the
			// score strictly decreases.
			do
			{
				const double maxOffsetRatio = 0.7;
				tryALot = false;
				foreach (var offset in offsets)
				{
					for (; ; )
					{
						var current = newKey.ControlPoints[1];
						// The control point's time is kept within 70% of the gap to each
						// neighbouring key, while its value is left unbounded.
						var t1 = G2Math.Clamp(current.Time + offset.X, newKey.Time - xdist_prev * maxOffsetRatio, newKey.Time + xdist * maxOffsetRatio);
						var v1 = current.Value + offset.Y;
						newKey.MoveControlPoint(1, new CurvePosition(t1, v1));
						double newScore = EvaluateMatch(goal);
						if (newScore >= score)
						{
							newKey.MoveControlPoint(1, current);
							break;
						}
						score = newScore;
						tryALot = true;
					}
				}
			} while (tryALot);
			newKey.Continuity = continuity;
		}

		private double EvaluateMatch(Dictionary<double, double> goal)
		{
			double r = 0;
			foreach (double t in goal.Keys)
			{
				double diff = Math.Abs(EvaluateAt(t) - goal[t]);
				r += diff * diff;
			}
			return r;
		}

		#endregion
	}
}
