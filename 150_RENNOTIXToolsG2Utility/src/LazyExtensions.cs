using System;
using System.Threading.Tasks;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Helper methods for using Lazy&lt;T&gt; and related Threading.Tasks.
	/// </summary>
	public static class LazyExtensions
	{
		/// <summary>
		/// Evaluate the Lazy&lt;&gt; in the current thread.  If if it returns something that needs to be manipulated
		/// from the main thread, you probably should use GetValueAsync() instead.
		/// </summary>
		/// <typeparam name="T">Type</typeparam>
		/// <param name="lazy">Lazy to evaluate</param>
		/// <returns>The input lazy</returns>
		public static Lazy<T> Force<T>(this Lazy<T> lazy)
		{
			var v = lazy.Value;
			return lazy;
		}

		/// <summary>
		/// Returns a task that evaluates Lazy&lt;&gt;.Value when task scheduler wants to.  If that is undesirable
		/// for your situation, you can call Force() instead to force it to evaluate in the current thread for
		/// you.
		/// </summary>
		/// <typeparam name="T">Type</typeparam>
		/// <param name="lazy">Lazy to evaluate</param>
		/// <returns></returns>
		public static Task<T> GetValueAsync<T>(this Lazy<T> lazy)
		{
			// Runs on the default task scheduler, so the value is built on a pool thread and the
			// task completes with whatever exception the factory throws.
			return Task.Factory.StartNew(() => lazy.Value);
		}

		/// <summary>
		/// Create a lazy loader out of a simple value
		/// </summary>
		/// <typeparam name="T">Value type</typeparam>		
		/// <param name="value">Value to load</param>
		/// <returns>Lazy loading value</returns>
		public static Lazy<T> Create<T>(T value)
		{
			// The value is already known, so it is forced at once and the lazy never runs later;
			// false means no thread-safety mode is needed.
			return (new Lazy<T>(() => value, false)).Force();
		}
	}
}
