using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	public static class MultiMapUtil
	{
		/// <summary>
		/// A dictionary holding, for each key, the value added last.
		/// </summary>
		public static Dictionary<K, V> KeepLastOccurence<K, V>(MultiMap<K, V> multiMap)
		{
			var result = new Dictionary<K, V>();
			foreach (KeyValuePair<K, List<V>> group in multiMap.Groups)
			{
				result[group.Key] = group.Value[group.Value.Count - 1];
			}
			return result;
		}
	}
}
