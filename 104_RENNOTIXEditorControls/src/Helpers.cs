/*
 * Small shared helpers: a cached lookup of the per-user application data folder, guard methods
 * that return their argument or throw ArgumentNullException, and a routine that hides redundant
 * separators in a context menu.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RENNOTIX.Editor.Controls
{
    public static class Helpers
    {
        private static string m_userDataDirectory;

        public static string GetUserDataDirectory()
        {
            // The folder path is cached only once a lookup returns a non-empty result. An empty
            // result is looked up again on the next call.
            if (string.IsNullOrEmpty(m_userDataDirectory))
            {
                m_userDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            return m_userDataDirectory;
        }

        public static string GetFileNameInUserDataDirectory(string fileName)
        {
            return Path.Combine(GetUserDataDirectory(), fileName);
        }

        #region Empty or null checking stuff

        /// <summary>
        /// Returns its argument unchanged, so a check and an assignment fit in one expression. For
        /// a non-nullable value type T the comparison with null is always false, so it never
        /// throws.
        /// </summary>
        public static T AssignAndThrowIfNull<T>(T thingy)
        {
            if (thingy == null)
            {
                throw new ArgumentNullException();
            }

            return thingy;
        }

        public static T AssignAndThrowIfNull<T>(T thingy, string argumentName)
        {
            if (thingy == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return thingy;
        }

        public static T AssignAndThrowIfNull<T>(T thingy, string argumentName, string message)
        {
            if (thingy == null)
            {
                throw new ArgumentNullException(argumentName, message);
            }

            return thingy;
        }

        /// <summary>
        /// Both null and zero-length strings raise ArgumentNullException here, not
        /// ArgumentException.
        /// </summary>
        public static string AssignAndThrowIfEmpty(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException();
            }

            return s;
        }

        public static string AssignAndThrowIfEmpty(string s, string argumentName)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(argumentName);
            }

            return s;
        }

        public static string AssignAndThrowIfEmpty(string s, string argumentName, string message)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(argumentName, message);
            }

            return s;
        }

        #endregion

        /// <summary>
        /// A separator stays available only if an available non-separator item came since the start
        /// or since the previous separator, so leading and doubled separators disappear. Example
        /// with every item available: A, sep1, sep2, B, sep3 ends up showing A, sep1, B.
        /// </summary>
        public static void UpdateSeparatorVisibility(ContextMenuStrip contextMenuStrip)
        {
            bool itemFound = false;
            ToolStripItem separator = null;

            foreach (ToolStripItem tsi in contextMenuStrip.Items)
            {
                if (tsi is ToolStripSeparator)
                {
                    tsi.Available = itemFound;
                    itemFound = false;

                    if (tsi.Available)
                    {
                        separator = tsi;
                    }
                }
                else if (tsi.Available)
                {
                    itemFound = true;
                }
            }

            // The last shown separator would dangle at the bottom if no available item follows it,
            // so it is hidden after the loop.
            if (separator != null && !itemFound)
            {
                separator.Available = false;
            }
        }
    }
}
