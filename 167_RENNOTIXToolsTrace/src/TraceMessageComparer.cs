using System.Collections;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Trace
{
    /// <summary>
    /// Provides a means for comparing trace messages based on several
    /// predefined criteria.
    /// </summary>
    public class TraceMessageComparer : IComparer<TraceMessage>
    {
        public enum Field
        {
            ProcessName,
            Channel,
            Body
        }

        private Field field;
        private bool descending;

        /// <summary>
        /// Creates a comparer.
        /// </summary>
        /// <param name="field">The field to compare.</param>
        /// <param name="descending">If true, sort in reverse order.</param>
        public TraceMessageComparer(Field field, bool descending)
        {
            this.field = field;
            this.descending = descending;
        }

        /// <summary>
        /// Sorts by one field, breaking ties by timestamp and then by ID. Descending swaps the
        /// arguments, so the tie-breaks reverse as well.
        /// </summary>
        public int Compare(TraceMessage x, TraceMessage y)
        {
            switch (field)
            {
                case Field.ProcessName:
                    if (!descending)
                        return CompareProcessNames(x, y);
                    return CompareProcessNames(y, x);

                case Field.Channel:
                    if (!descending)
                        return CompareChannels(x, y);
                    return CompareChannels(y, x);

                case Field.Body:
                    if (!descending)
                        return CompareBodies(x, y);
                    return CompareBodies(y, x);
            }

            // A Field value outside the enum makes every pair compare equal.
            return 0;
        }

        private int CompareProcessNames(TraceMessage x, TraceMessage y)
        {
            // string.CompareTo uses the current culture, and a null ProcessName on x throws.
            int result = x.ProcessName.CompareTo(y.ProcessName);
            if (result == 0)
                return CompareTimeOrder(x, y);

            return result;
        }

        private int CompareChannels(TraceMessage x, TraceMessage y)
        {
            int result = x.Channel.CompareTo(y.Channel);
            if (result == 0)
                return CompareTimeOrder(x, y);

            return result;
        }

        private int CompareBodies(TraceMessage x, TraceMessage y)
        {
            int result = x.Body.CompareTo(y.Body);
            if (result == 0)
                return CompareTimeOrder(x, y);

            return result;
        }

        /// <summary>
        /// Compares the time stamp and ensures order of arrival is preserved for
        /// messages with the same time stamp.
        /// </summary>
        private int CompareTimeOrder(TraceMessage x, TraceMessage y)
        {
            // Messages with equal timestamps keep their order only if IDs increase in arrival
            // order.
            if (x.TimeStamp == y.TimeStamp)
                return x.ID.CompareTo(y.ID);

            return x.TimeStamp.CompareTo(y.TimeStamp);
        }
    }
}
