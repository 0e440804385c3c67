using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;


namespace RENNOTIX.Tools.G2Utility {
	public static class SerializationUtil {

		// Gets a value from a serialized stream. This method matches the field name, then casts the value type to
		// the field type correctly
		public static T GetValue<T>(this SerializationInfo info, string name) {
			return (T)info.GetValue(name, typeof(T));
		}

		// Try to gets a value from the serialized stream. This method matches the value type to the field type specified.
		// If the value exists, it is streamed in with that type and casted correctly.
		// Otherwise, no value is cast, and false is returned.
		public static bool TryGetValue<T>(this SerializationInfo info, string name, ref T value) {

			object objValue;

			// On a miss, value keeps whatever the caller passed in.
			if (TryGetValue(info, name, typeof(T), out objValue)) {
				value = (T)objValue;
				return true;
			}

			return false;
		}

		// Try to gets a value from the serialized stream. This method matches the value type to the field type specified.
		// If the value exists, it is streamed in with that type and casted correctly.
		// Otherwise, no value is cast, and false is returned.
		public static bool TryGetValue(this SerializationInfo info, string name, Type type, out object value) {

			// Scans the entries first so that a missing name returns false instead of throwing.
			// Names are compared case-sensitively.
			var infoEnumerator = info.GetEnumerator();

			while (infoEnumerator.MoveNext()) {

				if (infoEnumerator.Current.Name == name) {
					value = info.GetValue(name, type);
					return true;
				}

			}

			value = null;
			return false;
		}

		// Splits a collection of instances into a collection of property arrays.  This improves instantiation performance and can particularly help with compression.
		public static IDictionary<string, IList> SplitFields<T>(ICollection<T> elements) {

			// For three elements with fields int a and string b, this returns {"a": int[3], "b":
			// string[3]}. Keys are sorted by name, and array slots follow the collection's
			// enumeration order.
			List<FieldInfo> serializedFields = new List<FieldInfo>(GetSerializedFields(typeof(T)));

			IDictionary<string, IList> properties = new SortedList<string, IList>();

			foreach (FieldInfo field in serializedFields) {
				IList propertyArray = Array.CreateInstance(field.FieldType, elements.Count);

				properties.Add(field.Name, propertyArray);
			}

			int elementIndex = 0;

			foreach (T element in elements) {

				foreach (FieldInfo field in serializedFields) {
					properties[field.Name][elementIndex] = field.GetValue(element);
				}

				++elementIndex;
			}

			return properties;
		}

		public static IEnumerable<FieldInfo> GetSerializedFields(Type type) {

			// GetFields does not return private fields declared on base classes, so those are
			// never split or serialized here.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {

				if (field.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length == 0)
					yield return field;

			}

		}

	} // class SerializationUtil

} // namespace RENNOTIX.Tools.G2Utility
