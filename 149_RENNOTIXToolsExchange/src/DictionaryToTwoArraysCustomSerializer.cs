/*
 * Lets the serializer handle any Dictionary<,> by putting in its place an object that holds the
 * keys and values as two parallel lists. OnInit registers the open Dictionary type for overriding.
 * The override-type, inject and extract paths each get a per-type converter from cache, and the
 * inherited OverrideType, InjectAt and ExtractFrom then work on the two-list form.
 */
using RENNOTIX.Tools.G2Utility;
using System;

namespace RENNOTIX.Tools.Exchange
{
	public class DictionaryToTwoArraysCustomSerializer : ICustomSerializer
	{
		protected internal override void OnInit()
		{
			RegisterForTypeOverriding(new Type[] { typeof(System.Collections.Generic.Dictionary<,>) });
		}

		protected internal override Type CustomOverrideType(Type type)
		{
			// For Dictionary<string,int> the target is
			// SerializationFriendlyDictionary<string,int>, and that type is itself run through
			// OverrideType.
			Type converterType = GetConverter(type).GetTargetType();
			return OverrideType(converterType);
		}

		protected internal override int CustomInject(object reference, int offset, System.Reflection.FieldInfo fieldInfo)
		{
			Type type = reference.GetType();
			// The dictionary is converted to its two-list form, and that object is injected
			// instead; the returned int is whatever InjectAt gives.
			object converter = GetConverter(type).SerializationFriendlyDictionaryFromDictionary(reference);
			return InjectAt(converter, offset);
		}

		protected internal override object CustomExtractFrom(Type type, int offset)
		{
			ISerializationFriendlyDictionaryConverter converter = GetConverter(type);
			// Reads the two-list form stored at offset, then rebuilds a new Dictionary from it.
			object converterExtracted = ExtractFrom(converter.GetTargetType(), offset);
			return converter.DictionaryFromSerializationFriendlyDictionary(converterExtracted);
		}

		private ISerializationFriendlyDictionaryConverter GetConverter(Type type)
		{
			return DictionaryUtil.GetValue(cache, type, () => {
				// Closes the converter over the dictionary's two generic arguments, so type must
				// be a closed Dictionary<TKey,TValue>.
				return (ISerializationFriendlyDictionaryConverter) Activator.CreateInstance(typeof(SerializationFriendlyDictionaryConverter<,>).MakeGenericType(type.GetGenericArguments()[0], type.GetGenericArguments()[1]));
			});
		}

		[Serializable]
		private class SerializationFriendlyDictionary<TKey, TValue>
		{
			public System.Collections.Generic.List<TKey> keys = new System.Collections.Generic.List<TKey>();
			public System.Collections.Generic.List<TValue> values = new System.Collections.Generic.List<TValue>();

			public SerializationFriendlyDictionary(System.Collections.Generic.Dictionary<TKey, TValue> dictionary)
			{
				// A Dictionary's Keys and Values enumerate in matching order, so keys[i] pairs
				// with values[i].
				keys.AddRange(dictionary.Keys);
				values.AddRange(dictionary.Values);
			}
		}

		private class SerializationFriendlyDictionaryConverter<TKey, TValue> : ISerializationFriendlyDictionaryConverter
		{
			private Type type = typeof(SerializationFriendlyDictionary<TKey, TValue>);

			public object SerializationFriendlyDictionaryFromDictionary(object dictionary)
			{
				return new SerializationFriendlyDictionary<TKey, TValue>((System.Collections.Generic.Dictionary<TKey, TValue>) dictionary);
			}

			public object DictionaryFromSerializationFriendlyDictionary(object dictionary)
			{
				var result = new System.Collections.Generic.Dictionary<TKey, TValue>();
				var instance = (SerializationFriendlyDictionary<TKey, TValue>) dictionary;
				for (var i = 0; i < instance.keys.Count; i++)
				{
					// Needs both lists to be the same length; Add throws on a repeated key, and
					// the rebuilt dictionary uses the default key comparer.
					result.Add(instance.keys[i], instance.values[i]);
				}
				return result;
			}

			public Type GetTargetType()
			{
				return type;
			}
		}

		private interface ISerializationFriendlyDictionaryConverter
		{
			Type GetTargetType();
			object SerializationFriendlyDictionaryFromDictionary(object dictionary);
			object DictionaryFromSerializationFriendlyDictionary(object dictionary);
		}

		/// <summary>
		/// Converters keyed by closed dictionary type, reached through GetConverter.
		/// </summary>
		private System.Collections.Generic.Dictionary<Type, ISerializationFriendlyDictionaryConverter> cache = new System.Collections.Generic.Dictionary<Type, ISerializationFriendlyDictionaryConverter>();
	}
}
