/*
 * Maps a Type to its G2 type name, asking TypeManager first and, when it answers "unknown",
 * falling back to the type's G2TypeAttribute; lookups go through g2TypeNameCache per type.
 */
using RENNOTIX.Tools.G2Utility;
using System;

namespace RENNOTIX.Tools.Exchange
{
	internal class G2TypeNameCache
	{
		public string GetG2TypeName(Type type)
		{
			return DictionaryUtil.GetValue(g2TypeNameCache, type, () => {
				string result = null;
				result = TypeManager.Instance.GetTypeName(type);
				if (result == "unknown")
				{
					// Inherited attributes are not searched; with no attribute the name is null.
					var g2TypeAttributes = type.GetCustomAttributes(typeof(G2TypeAttribute), false);
					if (g2TypeAttributes.Length >= 1)
					{
						result = (g2TypeAttributes[0] as G2TypeAttribute).G2TypeName;
					}
					else
					{
						result = null;
					}
				}
				return result;
			});
		}

		private System.Collections.Generic.Dictionary<Type, string> g2TypeNameCache = new System.Collections.Generic.Dictionary<Type, string>();
	}
}
