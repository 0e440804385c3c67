using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class EnumUtil
	{
		public static IEnumerable<T> GetValues<T>() where T : struct
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}

		/// <summary>
		/// The number of members of the enum.
		/// </summary>
		public static int GetNumElements<T>() where T : struct
		{
			return Enum.GetValues(typeof(T)).Length;
		}

		/// <summary>
		/// The attribute of type T on the enum member, or null.
		/// </summary>
		public static T GetAttribute<T>(this Enum value) where T : Attribute
		{
			var field = value.GetType().GetField(value.ToString());
			return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
		}

		public static bool TryParse<T>(string text, out T value) where T : struct
		{
			return Enum.TryParse(text, out value);
		}
	}
}
