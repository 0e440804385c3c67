/*
 * Makes a dictionary readable and writable by XmlSerializer. Each pair is an item element holding
 * a key and a value element, each done by a serializer for its type. ReadXml adds into the wrapped
 * dictionary, keeping what it already holds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Lets XmlSerializer write a dictionary: each pair becomes an &lt;item&gt; holding a
	/// &lt;key&gt; and a &lt;value&gt;, each serialized as its type.
	/// </summary>
	public class DictionarySerializationWrapper<K, V> : IXmlSerializable
	{
		private readonly Dictionary<K, V> dictionary;

		public DictionarySerializationWrapper() : this(new Dictionary<K, V>())
		{
		}

		/// <summary>
		/// Wraps the given dictionary itself (not a copy).
		/// </summary>
		public DictionarySerializationWrapper(Dictionary<K, V> dictionary)
		{
			this.dictionary = dictionary ?? new Dictionary<K, V>();
		}

		public Dictionary<K, V> Dictionary
		{
			get { return dictionary; }
		}

		public bool TryGetValue(K key, out V value)
		{
			return dictionary.TryGetValue(key, out value);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			var keySerializer = new XmlSerializer(typeof(K));
			var valueSerializer = new XmlSerializer(typeof(V));
			// An empty element such as <root/> has no end tag, so the check must come before
			// ReadStartElement, and reading ends there.
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (empty)
				return;
			reader.MoveToContent();
			// Reading stops at the first node that is not an item element; the wrapper's end tag
			// is then expected.
			while (reader.NodeType == XmlNodeType.Element && reader.LocalName == "item")
			{
				reader.ReadStartElement("item");
				reader.ReadStartElement("key");
				var key = (K)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("value");
				var value = (V)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadEndElement();
				// The indexer is used, so a repeated key keeps the last value instead of throwing.
				dictionary[key] = value;
				// Skips whitespace between items so the loop test sees the next element.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			// Only the content is written; the caller writes the wrapper element itself.
			var keySerializer = new XmlSerializer(typeof(K));
			var valueSerializer = new XmlSerializer(typeof(V));
			foreach (KeyValuePair<K, V> pair in dictionary)
			{
				writer.WriteStartElement("item");
				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, pair.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("value");
				valueSerializer.Serialize(writer, pair.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}
}
