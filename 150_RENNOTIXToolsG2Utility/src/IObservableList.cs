using System.Collections.Generic;
using System.Collections.Specialized;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A list that reports its changes.
	/// </summary>
	public interface IObservableList<T> : IList<T>, INotifyCollectionChanged
	{
		/// <summary>
		/// Replaces the whole contents, raising a single Reset.
		/// </summary>
		void Replace(IEnumerable<T> collection);

		void AddRange(IEnumerable<T> collection);
	}
}
