/*
 * A value struct of two settable parts. Equality and hashing use each type's default comparer, so
 * null parts compare equal to null, and Equals(object) also needs the same generic type.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Two values as one; equal when both parts are.
	/// </summary>
	[Serializable]
	public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
	{
		public Pair(TFirst first, TSecond second) : this()
		{
			First = first;
			Second = second;
		}

		public TFirst First { get; set; }

		public TSecond Second { get; set; }

		public bool Equals(Pair<TFirst, TSecond> other)
		{
			return EqualityComparer<TFirst>.Default.Equals(First, other.First) && EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
		}

		public override bool Equals(object obj)
		{
			return obj is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>)obj);
		}

		public override int GetHashCode()
		{
			// Multiplication binds tighter than ^, so this is (h1*397)^h2. This keeps (a,b) and
			// (b,a) from hashing alike; overflow wraps in the default unchecked context.
			return EqualityComparer<TFirst>.Default.GetHashCode(First) * 397 ^ EqualityComparer<TSecond>.Default.GetHashCode(Second);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", First, Second);
		}
	}
}
