using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class BindingListUtil
	{
		/// <summary>
		/// Replaces the whole content of the list with the items, raising a single Reset
		/// notification instead of one per removed and added item.
		/// </summary>
		public static void ReplaceBindingListContents<T>(this BindingList<T> list, IEnumerable<T> items)
		{
			List<T> newItems = items.ToList();
			bool raiseListChangedEvents = list.RaiseListChangedEvents;
			list.RaiseListChangedEvents = false;
			try
			{
				list.Clear();
				foreach (T item in newItems)
					list.Add(item);
			}
			finally
			{
				list.RaiseListChangedEvents = raiseListChangedEvents;
			}
			if (raiseListChangedEvents)
				list.ResetBindings();
		}
	}
}
