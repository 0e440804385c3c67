/*
 * Wraps a non-generic IComparer as an IComparer<T>, forwarding each pair unchanged; value-type
 * arguments get boxed.
 */
using System.Collections;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	public sealed class GenericComparerAdapter<T> : IComparer<T>
	{
		private readonly IComparer innerComparer;

		public GenericComparerAdapter(IComparer innerComparer)
		{
			this.innerComparer = innerComparer;
		}

		public int Compare(T x, T y)
		{
			return innerComparer.Compare(x, y);
		}
	}
}
