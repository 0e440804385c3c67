using System;

namespace RENNOTIX.Tools.G2Utility
{
	public static class TypeUtil
	{
		/// <summary>
		/// Whether the generic type definition, closed with this type's generic arguments, can be
		/// assigned to this type, e.g. IList&lt;int&gt; from List&lt;&gt; (List&lt;int&gt;).
		/// </summary>
		public static bool IsGenericAssignableFrom(this Type type, Type genericTypeDefinition)
		{
			if (!type.IsGenericType)
				return false;

			Type[] arguments = type.GetGenericArguments();
			if (genericTypeDefinition.GetGenericArguments().Length != arguments.Length)
				return false;

			return type.IsAssignableFrom(genericTypeDefinition.MakeGenericType(arguments));
		}

		/// <summary>
		/// Reads the name of a value of this enum type, compared as given; false when no name matches.
		/// </summary>
		public static bool TryParse(this Type enumType, string text, ref object value, StringComparison comparison)
		{
			foreach (string name in Enum.GetNames(enumType))
			{
				if (string.Equals(name, text, comparison))
				{
					value = Enum.Parse(enumType, name);
					return true;
				}
			}

			return false;
		}
	}
}
