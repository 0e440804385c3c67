/*
 * A point on a curve that converts freely to and from PointD. Its comma-separated text written by
 * ToString parses back through TryParse to equal doubles. Equality compares both doubles exactly.
 */
using System;
using System.Globalization;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// A point on a curve: a time and a value. Its text form is "time,value" in invariant
	/// culture, with round-trip precision.
	/// </summary>
	[Serializable]
	public struct CurvePosition : IEquatable<CurvePosition>
	{
		public CurvePosition(double time, double value) : this()
		{
			Time = time;
			Value = value;
		}

		public double Time { get; set; }

		public double Value { get; set; }

		public static implicit operator PointD(CurvePosition position)
		{
			return new PointD(position.Time, position.Value);
		}

		public static implicit operator CurvePosition(PointD point)
		{
			return new CurvePosition(point.X, point.Y);
		}

		public static bool TryParse(string s, out CurvePosition position)
		{
			position = default(CurvePosition);
			if (s == null)
				return false;
			// Exactly two comma-separated parts are required, so a value written with a comma as
			// decimal mark, such as "1,5,2", fails.
			string[] parts = s.Split(',');
			double time, value;
			if (parts.Length != 2
				|| !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out time)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return false;
			position = new CurvePosition(time, value);
			return true;
		}

		public override string ToString()
		{
			// The "R" format keeps enough digits that TryParse gives back the very same doubles.
			return Time.ToString("R", CultureInfo.InvariantCulture) + "," + Value.ToString("R", CultureInfo.InvariantCulture);
		}

		public bool Equals(CurvePosition other)
		{
			// double.Equals treats NaN as equal to NaN, unlike ==, so a NaN position equals
			// itself.
			return Time.Equals(other.Time) && Value.Equals(other.Value);
		}

		public override bool Equals(object obj)
		{
			return obj is CurvePosition && Equals((CurvePosition)obj);
		}

		public override int GetHashCode()
		{
			// Multiplying one hash by 397 keeps (1,2) and (2,1) from simply XORing to the same
			// hash.
			return Time.GetHashCode() ^ (Value.GetHashCode() * 397);
		}

		public static bool operator ==(CurvePosition a, CurvePosition b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(CurvePosition a, CurvePosition b)
		{
			return !a.Equals(b);
		}
	}
}
