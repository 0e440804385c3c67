/*
 * Turns a separated string into a typed array or list, converting each piece with the element
 * type's TypeConverter in the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Tools.Base
{
	public static class ConverterHelper
	{
		/// <summary>
		/// Splits value at separator and converts each piece to the element type of listType
		/// (an array or a generic list).
		/// </summary>
		public static object StringToList(Type listType, string value, string separator)
		{
			// A list type that is neither an array nor generic falls back to string elements.
			Type elementType = listType.IsArray ? listType.GetElementType()
				: listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(string);
			// An empty value gives an empty collection rather than one empty piece; otherwise
			// empty pieces are kept, so "1,,2" yields three pieces.
			string[] pieces = value.Length == 0 ? new string[0] : value.Split(new[] { separator }, StringSplitOptions.None);

			IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
			TypeConverter converter = TypeDescriptor.GetConverter(elementType);
			foreach (string piece in pieces)
				items.Add(elementType == typeof(string) ? piece : converter.ConvertFromInvariantString(piece));

			if (listType.IsArray)
			{
				Array array = Array.CreateInstance(elementType, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			// An interface type gets the built List<T> back as it is; a concrete type that List<T>
			// does not fit is created and filled item by item.
			if (listType.IsInterface || listType.IsAssignableFrom(items.GetType()))
				return items;
			IList result = (IList)Activator.CreateInstance(listType);
			foreach (object item in items)
				result.Add(item);
			return result;
		}
	}
}
