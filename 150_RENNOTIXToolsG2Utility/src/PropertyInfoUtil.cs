using System.ComponentModel;
using System.Reflection;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Questions asked of a property when its owner's properties are listed for display or editing.
	/// </summary>
	public static class PropertyInfoUtil
	{
		/// <summary>
		/// An indexer, which cannot be read without index arguments.
		/// </summary>
		public static bool IsIndexed(this PropertyInfo property)
		{
			return property.GetIndexParameters().Length > 0;
		}

		/// <summary>
		/// False only when the property carries [Browsable(false)].
		/// </summary>
		public static bool IsBrowsable(this PropertyInfo property)
		{
			object[] attributes = property.GetCustomAttributes(typeof(BrowsableAttribute), true);
			return attributes.Length == 0 || ((BrowsableAttribute)attributes[0]).Browsable;
		}
	}
}
