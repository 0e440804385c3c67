/*
 * Holds an integer range as an immutable value type whose equality and hash compare its two
 * bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A half-open range of integers [Start, End): Start is in it, End is not. Enumerating it gives
	/// Start, Start + 1, ..., End - 1.
	/// </summary>
	public struct Interval : IEnumerable<int>, IEquatable<Interval>
	{
		/// <summary>
		/// Other empty intervals, such as [5, 3), report IsEmpty but are not equal to Empty.
		/// </summary>
		public static readonly Interval Empty = new Interval(0, 0);

		private readonly int start;
		private readonly int end;

		/// <summary>
		/// No bound is checked, so an End below Start gives an interval that enumerates nothing.
		/// </summary>
		public Interval(int start, int end)
		{
			this.start = start;
			this.end = end;
		}

		public int Start
		{
			get { return start; }
		}

		public int End
		{
			get { return end; }
		}

		public bool IsEmpty
		{
			get { return end <= start; }
		}

		public IEnumerator<int> GetEnumerator()
		{
			for (int i = start; i < end; i++)
				yield return i;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Equals(Interval other)
		{
			return start == other.start && end == other.end;
		}

		public override bool Equals(object obj)
		{
			return obj is Interval && Equals((Interval)obj);
		}

		public override int GetHashCode()
		{
			// For example, [1, 3) hashes to 1 ^ (3 << 16) = 196609.
			return start ^ (end << 16);
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1})", start, end);
		}
	}
}
