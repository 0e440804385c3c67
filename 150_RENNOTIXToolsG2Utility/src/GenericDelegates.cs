/*
 * Declares delegate types for methods taking zero to five arguments: VoidFunc for those that
 * return nothing, Func for those that return a value.
 */
namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Delegate types by signature. A Func takes its result type first, then its argument types.
	/// </summary>
	public static class GenericDelegates
	{
		public delegate void VoidFunc();
		public delegate void VoidFunc<T1>(T1 arg1);
		public delegate void VoidFunc<T1, T2>(T1 arg1, T2 arg2);
		public delegate void VoidFunc<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
		public delegate void VoidFunc<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
		public delegate void VoidFunc<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

		/// <summary>
		/// Func&lt;R, T1&gt; has the same signature as System.Func&lt;T1, R&gt;, but they are
		/// separate delegate types, so neither converts implicitly to the other.
		/// </summary>
		public delegate R Func<R>();
		public delegate R Func<R, T1>(T1 arg1);
		public delegate R Func<R, T1, T2>(T1 arg1, T2 arg2);
		public delegate R Func<R, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
		public delegate R Func<R, T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
		public delegate R Func<R, T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
	}
}
