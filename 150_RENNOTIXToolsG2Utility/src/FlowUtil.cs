/*
 * Runs an action again after listed exception types, pausing one second between tries, until it
 * succeeds or the tries run out.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public static class FlowUtil
    {
        public static bool RepeatedTry(Action action, int maxRepeatCount, IEnumerable<Type> catchExceptions)
        {
            for (int retryCount = 0; retryCount < maxRepeatCount; ++retryCount)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception e)
                {
                    // The last try rethrows anything, even a listed type; with maxRepeatCount 3,
                    // tries 0 and 1 may retry and try 2 rethrows.
                    if (retryCount == maxRepeatCount - 1)
                    {
                        throw;
                    }

                    Type type = e.GetType();

                    if (!catchExceptions.Any(t => t.IsAssignableFrom(type)))
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                }
            }

            // Only reached when maxRepeatCount is zero or less.
            return false;
        }
    }
}
