/*
 * Keeps a process-wide, per-type registry of weak references to instances of T, so callers can
 * list the ones still alive without keeping them from being collected. On the hundredth
 * registration since the last sweep, Register calls CleanUp first, which drops entries whose
 * targets were collected and resets the counter. The living-instance properties also sweep before
 * taking a snapshot array. Logging goes through Conditional methods, so those calls vanish unless
 * LOG_LIFECYCLE is defined.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
    public static class ClassTracker<T> where T : class
    {
        private static readonly object cleanUpMonitor = new object();
        private const int CLEANUP_THRESHOLD = 100;
        /// <summary>
        /// Counts registrations since the last successful CleanUp, which resets it to zero.
        /// </summary>
        private static int registrationCounter = 0;

        /// <summary>
        /// Used as a concurrent set: the byte value is ignored, and keys compare by WeakReference
        /// identity, so every Register call adds a new entry even for an instance already present.
        /// </summary>
        private static readonly ConcurrentDictionary<WeakReference<T>, byte> classInstances = new ConcurrentDictionary<WeakReference<T>, byte>();

        public static void Register(T instance)
        {
            int tally = Interlocked.Increment(ref registrationCounter);
            if (tally >= CLEANUP_THRESHOLD)
            {
                CleanUp();
            }

            var weakReference = new WeakReference<T>(instance);
            classInstances.TryAdd(weakReference, 0);
        }

        public static void Deregister(T instance)
        {
            // Linear scan comparing live targets by reference; entries whose targets were
            // collected yield null and never match, and only the first match is removed.
            var instanceToRemove = classInstances.Keys.FirstOrDefault(wi => InstanceFrom(wi) == instance);
            if (instanceToRemove != null)
            {
                byte unusedOut;
                classInstances.TryRemove(instanceToRemove, out unusedOut);
            }
        }

        public static IEnumerable<WeakReference<T>> LivingInstancesWeak
        {
            get
            {
                CleanUp();
                // The snapshot can still hold references whose targets are collected after the
                // sweep.
                return classInstances.Keys.ToArray();
            }
        }
        public static IEnumerable<T> LivingInstances
        {
            get
            {
                CleanUp();
                // Targets collected between the sweep and this read come back null and are
                // filtered out.
                return classInstances.Keys.Select(InstanceFrom).Where(i => i != null).ToArray();
            }
        }

        public static bool CleanUp()
        {
            // If another thread is already sweeping, this returns false at once instead of
            // waiting.
            if(!Monitor.TryEnter(cleanUpMonitor))
            {
                return false;
            }
            try
            {
                int count = 0;
                foreach (var weakInstance in classInstances)
                {
                    T classInstance = InstanceFrom(weakInstance.Key);
                    if (classInstance == null)
                    {
                        byte valueOut;
                        classInstances.TryRemove(weakInstance.Key, out valueOut);
                        count++;
                        Log("ClassTracker {0} - Cleaning Orphan, count={1}", typeof(T).Name, count);
                    }
                    else
                    {
                        Log(weakInstance.Key, "Tracking - {0}", classInstance);
                    }
                }

                // A failed TryEnter skips this reset, so the counter stays at or above the
                // threshold and the next Register tries the sweep again.
                Interlocked.Exchange(ref registrationCounter, 0);
                return true;
            }
            finally
            {
                Monitor.Exit(cleanUpMonitor);
            }
        }

        private static T InstanceFrom(WeakReference<T> weakReference)
        {
            T instanceOut = default(T);
            bool hasKey = weakReference.TryGetTarget(out instanceOut);
            Log(weakReference, "Extracted from WeakReference: {0}", instanceOut);
            return instanceOut;
        }

        // Logging
        [Conditional("LOG_LIFECYCLE")]
        private static void Log(WeakReference<T> weakReference, string format, params object[] args)
        {
            T instance;
            Log("ClassTracker - Weak Reference Active: {0} - ({1})", weakReference.TryGetTarget(out instance), String.Format(format, args));
        }

        [Conditional("LOG_LIFECYCLE")]
        private static void Log(string format, params object[] args)
        {
            // this is intended to be a simple logger, so anything we may care about should be coded here
            Debug.WriteLine(format, args);
        }
    }
}
