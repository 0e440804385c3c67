using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A read-only view of a dictionary; changes to the wrapped dictionary show through.
	/// </summary>
	[Serializable]
	public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
	{
		public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{
		}
	}
}
