using System.Collections.Generic;

namespace TelmeVex
{
	/// <summary>
	/// A list that reports its changes; between Lock and Unlock the changes are reported once.
	/// </summary>
	public interface INxCollection<T> : IList<T>
		where T : class
	{
		event NxCollectionEventHandler<T> Changed;

		void Lock();
		void Unlock();
		bool IsLocked { get; }
	}
}
