using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class DictionaryUtil
	{
		/// <summary>
		/// The value for the key, or default(V) when the key is absent.
		/// </summary>
		public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dictionary, K key)
		{
			V value;
			return dictionary.TryGetValue(key, out value) ? value : default(V);
		}

		/// <summary>
		/// The value for the key; a new V is added first when the key is absent.
		/// </summary>
		public static V GetValueOrAddNew<K, V>(IDictionary<K, V> dictionary, K key) where V : new()
		{
			V value;
			if (!dictionary.TryGetValue(key, out value))
				dictionary.Add(key, value = new V());
			return value;
		}

		/// <summary>
		/// The value for the key; when absent it is made by the factory and added. The dictionary
		/// is locked meanwhile, so a cache may be shared by threads.
		/// </summary>
		public static V GetValue<K, V>(this IDictionary<K, V> dictionary, K key, Func<V> factory)
		{
			lock (dictionary)
			{
				V value;
				if (!dictionary.TryGetValue(key, out value))
					dictionary.Add(key, value = factory());
				return value;
			}
		}

		/// <summary>
		/// True when both hold the same keys with values equal under the comparer, in any order.
		/// </summary>
		public static bool IsPermutationOf<K, V>(IDictionary<K, V> a, IDictionary<K, V> b, IEqualityComparer<V> comparer)
		{
			if (a.Count != b.Count)
				return false;
			foreach (KeyValuePair<K, V> pair in a)
			{
				V other;
				if (!b.TryGetValue(pair.Key, out other) || !comparer.Equals(pair.Value, other))
					return false;
			}
			return true;
		}

		public static void RemoveRange<K, V>(this IDictionary<K, V> dictionary, IEnumerable<K> keys)
		{
			foreach (K key in keys)
				dictionary.Remove(key);
		}

		/// <summary>
		/// The entries as &lt;rootName&gt;&lt;entry key=".." value=".." /&gt;...&lt;/rootName&gt;, the form
		/// LoadFromXml reads (user settings keep string maps this way).
		/// </summary>
		public static string ToXmlString(this IDictionary<string, string> dictionary, string rootName)
		{
			var root = new XElement(rootName);
			foreach (KeyValuePair<string, string> pair in dictionary)
				root.Add(new XElement("entry", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value ?? "")));
			return root.ToString();
		}

		/// <summary>
		/// Adds (or replaces) the entries written by ToXmlString under the given root element.
		/// </summary>
		public static void LoadFromXml(this IDictionary<string, string> dictionary, string xml, string rootName)
		{
			XElement root = XElement.Parse(xml);
			if (root.Name.LocalName != rootName)
				throw new FormatException(string.Format("Expected root element '{0}', found '{1}'", rootName, root.Name.LocalName));
			foreach (XElement entry in root.Elements("entry"))
				dictionary[(string)entry.Attribute("key")] = (string)entry.Attribute("value");
		}
	}
}
