/*
 * Keeps file paths most recent first, capped at maxCount, and tracks whether the list differs from
 * what was last loaded or saved. Add moves or inserts a path at the front, treating paths that
 * differ only in case as duplicates. Save writes the list under an HKEY_CURRENT_USER subkey as
 * values named by position and does nothing when unchanged. Load reads the list back, and
 * CopyToMenu rebuilds a menu from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RENNOTIX.Editor.Controls
{
    public class RecentFilesCollection
    {
        /// <summary>
        /// The ampersand before the number makes it the menu mnemonic. The other spec ignores
        /// argument 0 and shows only the path.
        /// </summary>
        private const string SHORTCUT_FORMAT_SPEC = @"&{0} {1}";
        private const string NON_SHORTCUT_FORMAT_SPEC = @"{1}";

        private readonly int maxCount;

        private readonly List<String> files = new List<String>();

        private bool isChanged;

        public RecentFilesCollection(int maxCount)
        {
            this.maxCount = maxCount;
        }

        #region Properties

        public IEnumerable<String> Files
        {
            get
            {
                return files;
            }
        }

        public int Count
        {
            get
            {
                return files.Count;
            }
        }

        public bool IsChanged
        {
            get
            {
                return isChanged;
            }
        }

        #endregion

        #region Operations

        public void Add(String fileName)
        {
            // Paths are matched case-insensitively, and a path already at the front leaves the
            // list and IsChanged untouched. Example with maxCount 3 and [a, b, c]: Add("B") gives
            // [B, a, c], keeping the new casing. Add("d") gives [d, a, b, c], which is trimmed to
            // [d, a, b].
            int index = files.FindIndex(path => path.ToLowerInvariant() == fileName.ToLowerInvariant());
            if (index == 0)
            {
                return;
            }

            if (index > 0)
            {
                files.RemoveAt(index);
            }

            files.Insert(0, fileName);

            if (files.Count > maxCount)
            {
                files.RemoveRange(maxCount, files.Count - maxCount);
            }

            isChanged = true;
        }

        public void Remove(String fileName)
        {
            // Unlike Add, removal uses exact, case-sensitive string equality. IsChanged is raised
            // only when something was actually removed.
            bool removed = files.Remove(fileName);

            isChanged |= removed;
        }

        public void Clear()
        {
            if (files.Count > 0)
            {
                isChanged = true;
            }

            files.Clear();
        }

        #endregion

        #region Persistence

        public void Save(string projectKey)
        {
            if (!isChanged)
            {
                return;
            }

            using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(projectKey))
            {
                // Values are named "0", "1", … by position, so the front entry is always "0".
                for (int i = 0; i < files.Count && i < maxCount; i++)
                {
                    subKey.SetValue(string.Format(@"{0}", i), files[i]);
                }

                // remove any entries that we don't need now
                for (int i = files.Count; i < maxCount; i++)
                {
                    // Names from the current count up to maxCount are deleted, with no failure
                    // when a name is absent, so a shorter list leaves no stale entries from an
                    // earlier save.
                    subKey.DeleteValue(string.Format(@"{0}", i), false);
                }
            }

            isChanged = false;
        }

        public void Load(String projectKey)
        {
            files.Clear();

            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(projectKey))
            {
                if (subKey != null)
                {
                    int count = 0;
                    // The counter advances for every value read, duplicates included, so skipped
                    // duplicates can leave fewer than maxCount paths loaded.
                    foreach (string valueName in subKey.GetValueNames())
                    {
                        string fileName = subKey.GetValue(valueName).ToString();
                        if (files.FindIndex(path => path.ToLowerInvariant() == fileName.ToLowerInvariant()) == -1)
                        {
                            files.Add(fileName);
                        }

                        if (++count >= maxCount)
                        {
                            break;
                        }
                    }
                }
            }

            isChanged = false;
        }

        #endregion

        public void CopyToMenu(ToolStripMenuItem destination, EventHandler handler)
        {
            destination.DropDownItems.Clear();

            int shortcut = 1;
            foreach (string file in files)
            {
                // Example: the third path p appears as "&3 p", while the tenth and later paths
                // show the path alone.
                string text = string.Format(shortcut < 10 ? SHORTCUT_FORMAT_SPEC : NON_SHORTCUT_FORMAT_SPEC, shortcut, file);

                ToolStripMenuItem menuItem    = new ToolStripMenuItem();
                menuItem.Name                 = file; // needed to keep track of the file in the cross threading context
                menuItem.Text                 = text;
                menuItem.Click               += handler;
                destination.DropDownItems.Add(menuItem);

                shortcut++;
            }
        }
    }
}
