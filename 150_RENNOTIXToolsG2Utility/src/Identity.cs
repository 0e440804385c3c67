/*
 * Wraps a reference so equality and hashing go by object identity, not the wrapped type's own
 * Equals.
 */
using System.Runtime.CompilerServices;

namespace RENNOTIX.Tools.G2Utility
{
	public struct Identity<T>
		where T : class
	{
		private readonly T contents;

		public Identity(T contents)
		{
			this.contents = contents;
		}

		public T Contents
		{
			get { return contents; }
		}

		public static implicit operator T(Identity<T> identity)
		{
			return identity.Contents;
		}

		public override bool Equals(object obj)
		{
			if (obj is Identity<T>)
			{
				return ReferenceEquals(contents, ((Identity<T>) obj).Contents);
			}

			return false;
		}

		public override int GetHashCode()
		{
			// RuntimeHelpers.GetHashCode ignores overrides, matching the ReferenceEquals test in
			// Equals; two wrappers of null are equal.
			return RuntimeHelpers.GetHashCode(contents);
		}

		public override string ToString()
		{
		    return contents != null ? contents.ToString() : string.Empty;
		}
	}
}
