/*
 * Extensions on IDataObject that request data by type T and cast the result to T.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	public static class DataObjectExtender
	{
		public static T GetData<T>(this IDataObject data)
		{
			return (T)data.GetData(typeof(T));
		}
		public static void GetData<T>(this IDataObject data, out T value)
		{
			value = (T)data.GetData(typeof(T));
		}
	}
}
