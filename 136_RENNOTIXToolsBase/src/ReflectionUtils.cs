using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace RENNOTIX.Tools.Base
{
    /// <summary>
    /// Captures stack traces, serialized through a single process-wide mutex.
    /// </summary>
    public static class ReflectionUtils
    {
        public static StackTrace GetOtherThreadStackTrace(Thread otherThread)
        {
            // Returns null under a debugger instead of suspending the thread.
            if(Debugger.IsAttached)
                return null;

            var result = (StackTrace) null;
            using (new MutexLocker(_StackTraceMutex))
            {
                // Suspend and Resume are obsolete. The mutex keeps only one capture running at a
                // time, and Resume sits in the finally block so the thread is never left
                // suspended.
                otherThread.Suspend();
                try
                {
                    result = new StackTrace(otherThread, false);
                }
                catch(ThreadStateException tsx)
                {
                    // A thread that cannot be captured gives a null result instead of an
                    // exception.
                    UnreferencedParams(tsx);
                }
                finally
                {
                    otherThread.Resume();
                }
            }

            return result;
        }

        /// <summary>
        /// Used as a development aid to list known unused parameters.
        /// </summary>
        [DebuggerHidden]
        [Conditional("DEBUG")]
        private static void UnreferencedParams(params object[] arg)
        {
        }

        public static StackTrace GetStackTrace(int skipFrames, bool fNeedFileInfo)
        {
            using(new MutexLocker(_StackTraceMutex))
            {
                // Because of this extra call, skipFrames counts from GetStackTrace rather than
                // from the caller.
                return new StackTrace(skipFrames, fNeedFileInfo);
            }
        }

        public static StackTrace GetStackTrace(Exception exception, bool fNeedFileInfo)
        {
            using(new MutexLocker(_StackTraceMutex))
            {
                return new StackTrace(exception, fNeedFileInfo);
            }
        }

        public static StackTrace GetStackTrace(bool fNeedFileInfo)
        {
            return GetStackTrace(0, fNeedFileInfo);
        }

        /// <summary>
        /// A new instance made by the type's parameterless constructor, public or not.
        /// </summary>
        public static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// The text of the property's [Category], or null when it has none.
        /// </summary>
        public static string GetCategory(System.Reflection.PropertyInfo property)
        {
            var attribute = (System.ComponentModel.CategoryAttribute)Attribute.GetCustomAttribute(property, typeof(System.ComponentModel.CategoryAttribute));
            return attribute != null ? attribute.Category : null;
        }

        /// <summary>
        /// The text of the property's [Description], or null when it has none.
        /// </summary>
        public static string GetDescription(System.Reflection.PropertyInfo property)
        {
            var attribute = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(System.ComponentModel.DescriptionAttribute));
            return attribute != null ? attribute.Description : null;
        }

        /// <summary>
        /// The text of the property's [DisplayName], or its name when it has none.
        /// </summary>
        public static string GetDisplayName(System.Reflection.PropertyInfo property)
        {
            var attribute = (System.ComponentModel.DisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(System.ComponentModel.DisplayNameAttribute));
            return attribute != null ? attribute.DisplayName : property.Name;
        }

        private static Mutex _StackTraceMutex = new Mutex();
    }
}
