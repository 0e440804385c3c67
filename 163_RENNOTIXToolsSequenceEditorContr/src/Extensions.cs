namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using TelmeVex;

    /// <summary>
    /// Small helpers the control's code calls as extension methods.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// True when the value lies in [min, max], both ends included.
        /// </summary>
        public static bool InRange(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The value clamped to [min, max].
        /// </summary>
        public static double ToRange(this double value, double min, double max)
        {
            return NxCommon.ToRange(value, min, max);
        }

        public static IEnumerable<object> Objects(this IEnumerable items)
        {
            return items.Cast<object>();
        }

        /// <summary>
        /// Groups the items by key, keeping their order within each group.
        /// </summary>
        public static Dictionary<TKey, List<T>> Categorize<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var map = new Dictionary<TKey, List<T>>();
            foreach (T item in items)
            {
                TKey key = keySelector(item);
                List<T> list;
                if (!map.TryGetValue(key, out list))
                {
                    list = new List<T>();
                    map.Add(key, list);
                }
                list.Add(item);
            }
            return map;
        }
    }
}
