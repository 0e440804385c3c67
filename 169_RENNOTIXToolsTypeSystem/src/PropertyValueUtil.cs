using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TypeSystem
{
	/// <summary>
	/// Converts, compares and hashes property values, using dynamic type information where it is
	/// given.
	/// </summary>
	public static class PropertyValueUtil
	{
		/// Default property value equality comparer. This assumes the property values are deserialized
		/// before they are sent into PropertyValueEquals.
		public static readonly IEqualityComparer<object> DeserializedPropertyValueEqualityComparer = new PropertyValueEqualityComparer (null, null);
		
		/// Returns true if both data types have the same CLR type. If both types are SerializedValue types,
		/// we make sure the DynamicType instances are the same as well.
		public static bool IsSameType (ResourceID aDataTypeID, ResourceID bDataTypeID, DynamicType.TypeGetter getType)
		{
			// getType must resolve both ids. A null result throws on the CLRType access below.
			DynamicType a = getType (aDataTypeID);
			DynamicType b = getType (bDataTypeID);
			if (a.CLRType != b.CLRType)
			{
				return false;
			}

			// Structures, arrays and enums all share the SerializedValue CLR type, so the
			// DynamicType instances must match as well.
			if (a.CLRType == typeof (SerializedValue) && a != b)
			{
				return false;
			}
			return true;
		}

		/// Returns the type a deserialized value has. For a structure, the return value is a
		/// string->object dictionary, for an array it's a List of objects, for an enum a string,
		/// otherwise the CLR type of the data type.
		public static Type GetDeserializedType (ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			DynamicType type = getType (dataTypeID);
			if (type.CLRType != typeof (SerializedValue))
			{
				return type.CLRType;
			}
			// Only the three SerializedValue kinds below are supported. Anything else hits the
			// debug failure and returns null.
			if (type is VariableSizeArrayType)
			{
				return typeof (List<object>);
			}
			if (type is StructureType)
			{
				return typeof (Dictionary<string, object>);
			}
			if (type is EnumType)
			{
				return typeof (String);
			}
			G2Debug.Fail ("Unsupported DynamicType.");
			return null;
		}
		
		/// Deserialize a property value of the specified ResourceID datatype. This is 
		/// needed to be able to compare and modify the property values of structures,
		/// arrays and enums, which are stored as a SerializedValue.
		/// 
		/// This assumes you haven't gotten reference cycles, that causes infinite loops and stack overflows.
		public static object Deserialize (object value, ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			// Values that are not serialized are returned unchanged, so already-deserialized input
			// passes through.
			if (!(value is SerializedValue))
			{
				return value;
			}

			DynamicType dynamicType = getType (dataTypeID);
			if (dynamicType is VariableSizeArrayType)
			{
				var arrayType = (VariableSizeArrayType)dynamicType;
				ResourceID elementTypeID = arrayType.GetElementTypeID ();

				var list = arrayType.ToList ((SerializedValue)value, getType);
				// Elements are deserialized recursively with the element type, so nested arrays
				// become nested lists.
				return list.Select (item => Deserialize (item, elementTypeID, getType)).ToList ();
			}
			else if (dynamicType is StructureType)
			{
				var structureType = (StructureType)dynamicType;
				var map = structureType.ToDictionary ((SerializedValue)value, getType);
				// Each member is deserialized with its own member type, looked up by key.
				return map.ToDictionary (
					item => item.Key, 
					item => Deserialize (item.Value, structureType.GetMemberResourceID (item.Key), getType)
				);
			}
			else if (dynamicType is EnumType)
			{
				var enumType = (EnumType)dynamicType;
				return enumType.ToString ((SerializedValue)value);
			}
			else
			{
				G2Debug.Fail ("Unsupported DynamicType.");
				return null;
			}
		}

		/// Serializes a deserialized value back into a SerializedValue. It is the reverse version of Deserialize.
		public static object Serialize (object value, ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			if (value is SerializedValue)
			{
				return value;
			}

			DynamicType dynamicType = getType (dataTypeID);
			// Builtin values are stored as-is and need no conversion.
			if (dynamicType is BuiltinType)
			{
				return value;
			}

			if (dynamicType is VariableSizeArrayType)
			{
				var arrayType = (VariableSizeArrayType)dynamicType;
				ResourceID elementTypeID = arrayType.GetElementTypeID ();

				// value must be a List<object> here; any other type throws InvalidCastException.
				var list =  ((List<object>)value).Select (item => Serialize (item, elementTypeID, getType)).ToList ();
				return arrayType.FromList (list, getType);
			}
			else if (dynamicType is StructureType)
			{
				var structureType = (StructureType)dynamicType;
				var map = ((Dictionary<string, object>)value).ToDictionary (
					item => item.Key,
					item => Serialize (item.Value, structureType.GetMemberResourceID (item.Key), getType)
				);
				return structureType.FromDictionary (map, getType);
			}
			else if (dynamicType is EnumType)
			{
				var enumType = (EnumType)dynamicType;
				// value must be the enum name as a string, the form Deserialize produces.
				return enumType.FromString ((string)value);
			}
			else
			{
				G2Debug.Fail ("Unsupported DynamicType.");
				return null;
			}
		}

		/// <summary>
		/// Binds a data type and type getter so the general equality and hash functions can back an
		/// IEqualityComparer.
		/// </summary>
		private sealed class PropertyValueEqualityComparer : IEqualityComparer<object> {
			private readonly ResourceID dataTypeID;
			private readonly DynamicType.TypeGetter getType;
				
			public PropertyValueEqualityComparer (ResourceID dataTypeID, DynamicType.TypeGetter getType) {
				this.getType = getType;
				this.dataTypeID = dataTypeID;
			}

			bool IEqualityComparer<object>.Equals (object x, object y)
			{
				// Equals and GetHashCode use the same type information, so equal values hash
				// alike.
				return PropertyValueUtil.PropertyValueEquals (x, y, this.dataTypeID, this.getType);
			}

			public int GetHashCode (object obj)
			{
				return PropertyValueUtil.PropertyValueHashCode (obj, this.dataTypeID, this.getType);
			}
		}
		
		/// <summary>
		/// Pass a null data type for values that are already deserialized.
		/// </summary>
		public static IEqualityComparer<object> GetEqualityComparer (ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			return new PropertyValueEqualityComparer (dataTypeID, getType);
		}

		/// Compares two property values without any type information. SerializedValues are
		/// considered equal if and only if their type names and contents are equal.
		public static bool ApproximatePropertyValueEquals (object a, object b)
		{
			// With no type, SerializedValues are compared by type name and content only.
			return PropertyValueEquals (a, b, null, null);
		}
		
		public static bool PropertyValueEquals (object a, object b, ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			// Two nulls are equal, while null against a non-null value is unequal.
			if (a == null && b == null)
			{
				return true;
			}
			
			if (a == null || b == null)
			{
				return false;
			}
			
			// The equality operator on matrix doesn't deal with NaN correctly, so this is relevant.
			if (a is Matrix43 && b is Matrix43)
			{
				// Each axis is compared separately, so a NaN component equals a NaN in the same
				// position.
				var aMatrix = (Matrix43)a;
				var bMatrix = (Matrix43)b;
				return (
					EqualsOrBothNaN (aMatrix.Trans, bMatrix.Trans) &&
					EqualsOrBothNaN (aMatrix.XAxis, bMatrix.XAxis) &&
					EqualsOrBothNaN (aMatrix.YAxis, bMatrix.YAxis) &&
					EqualsOrBothNaN (aMatrix.ZAxis, bMatrix.ZAxis)
				);
			}

			object aDeserialized = a;
			object bDeserialized = b;
			
			// Try a deserializing comparison if the objects are serialized objects.
			if (a is SerializedValue && b is SerializedValue)
			{
				// With no data type, SerializedValues fall back to raw comparison, even if getType
				// is given.
				if (dataTypeID == null)
				{
					// Without a data type we can't deserialize, so compare type name and content.
					SerializedValue aValue = (SerializedValue)a;
					SerializedValue bValue = (SerializedValue)b;
					return aValue.TypeName == bValue.TypeName && aValue.Content == bValue.Content;
				}
				// Both sides are deserialized with the same type, so values of different types
				// should not be passed here.
				aDeserialized = Deserialize (a, dataTypeID, getType);
				bDeserialized = Deserialize (b, dataTypeID, getType);
			}

			// Compare lists element by element.
			var aNodeserialized = aDeserialized as IList;
			var bNodeserialized = bDeserialized as IList;
			if (aNodeserialized != null && bNodeserialized != null)
			{
				// Nested items are compared with no type. They were already deserialized
				// recursively above.
				return EnumerableUtil.SequenceEqual (aNodeserialized, bNodeserialized, DeserializedPropertyValueEqualityComparer);
			}

			var aDict = aDeserialized as IDictionary<string, object>;
			var bDict = bDeserialized as IDictionary<string, object>;
			if (aDict != null && bDict != null)
			{
				// Dictionaries compare regardless of key order.
				return DictionaryUtil.IsPermutationOf (aDict, bDict, PropertyValueUtil.DeserializedPropertyValueEqualityComparer);
			}
			
			return aDeserialized.Equals (bDeserialized);
		}

		/// Compares a = (x, y, z) with b = (x, y, z) without being fooled by
		/// the "NaN != NaN" special rule.
		private static bool EqualsOrBothNaN (Vector3 a, Vector3 b)
		{
			// Covers the three components x, y and z.
			for (var i = 0; i < 3; ++i)
			{
				if (!G2Math.EqualsOrBothNaN (a [i], b [i]))
				{
					return false;
				}
			}
			return true;
		}
		
		/// Computes a hash code for a property value, going through lists and dictionaries
		/// recursively. Serialized values are deserialized if a data type is given, otherwise
		/// their type name and content are hashed.
		public static int PropertyValueHashCode (object value, ResourceID dataTypeID, DynamicType.TypeGetter getType)
		{
			if (value == null)
			{
				return 0;
			}

			// Hash matrices component by component, treating NaNs as equal.
			if (value is Matrix43)
			{
				var matrix = (Matrix43)value;
				var hasher = new Hasher ();
				foreach (Vector3 vector in new[] { matrix.Trans, matrix.XAxis, matrix.YAxis, matrix.ZAxis })
				{
					for (int i = 0; i < vector.DimensionCount; i++)
					{
						var val = vector [i];
						// Every NaN hashes to 0, keeping hashes consistent with the NaN-aware
						// equality.
						hasher.Append (!float.IsNaN (val) ? val.GetHashCode () : 0);
					}
				}
				return hasher.Value;
			}
			
			// Serialized values are hashed directly if there is no data type, else deserialized first.
			object lookup = value;
			if (value is SerializedValue)
			{
				// This must mirror PropertyValueEquals, which also compares name and content when
				// there is no type.
				if (dataTypeID == null)
				{
					SerializedValue serialized = (SerializedValue)value;
					Hasher h = new Hasher ();
					h.Append (serialized.TypeName);
					h.Append (serialized.Content);
					return h.Value;
				}
				lookup = Deserialize (value, dataTypeID, getType);
			}
			
			var deserializedList = lookup as IList;
			if (deserializedList != null)
			{
				var hasher = new Hasher ();
				foreach (var item in deserializedList)
				{
					// Items were already deserialized, so no type is passed down.
					hasher.Append (PropertyValueHashCode (item, null, null));
				}
				return hasher.Value;
			}
			
			var deserializedDictionary = lookup as IDictionary<string, object>;
			if (deserializedDictionary != null)
			{
				// To make dictionaries order independent, we don't put them into a hasher:
				// We simply XOR it, since that operator is order independent.
				int result = 0;
				foreach (var item in deserializedDictionary)
				{
					result ^= item.Key.GetHashCode ();
					result ^= PropertyValueHashCode (item.Value, null, null);
				}
				return result;
			}

			// Fall back to regular default hashcodes.
			return value.GetHashCode ();
		}
	}
}
