/*
 * Converts a SerializedValue using a DynamicType looked up in a caller-supplied map, then
 * delegates to SerializedValueConverter. A value missing from the map raises a
 * SerializationException.
 */
using RENNOTIX.Tools.Exchange;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RENNOTIX.Tools.TypeSystem {
	public class SerializedValueConverterWithTypeOverride {
		/// <summary>
		/// Held by reference rather than copied, so entries the caller adds later are visible.
		/// Lookups use the SerializedValue equality of the map's comparer.
		/// </summary>
		private readonly Dictionary<SerializedValue, DynamicType> serializedValuesMap;

		public SerializedValueConverterWithTypeOverride(Dictionary<SerializedValue, DynamicType> serializedValuesMap) {
			this.serializedValuesMap = serializedValuesMap;
		}

		public object ConvertToConcreteType(SerializedValue serializedValue, PropertyInfoHelper propertyInfoHelper) {
			if (!serializedValuesMap.ContainsKey(serializedValue)) {
				throw new SerializationException(String.Format("not enough information to convert [{0}] into a concrete type!", serializedValue));
			}

			var dynType = serializedValuesMap[serializedValue];
			return SerializedValueConverter.ConvertToConcreteType(serializedValue, dynType, propertyInfoHelper);
		}
	}
}
