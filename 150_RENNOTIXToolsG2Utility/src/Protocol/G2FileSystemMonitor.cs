/*
 * Watches a folder and all its subfolders through two FileSystemWatcher instances, one filtered to
 * file names, sizes, write and creation times and one to directory names. Their notifications are
 * funnelled into one event carrying the change kind, a directory flag and the full path. Renames
 * become a removal of the old path followed by an addition of the new one. Neither watcher raises
 * anything until EnableRaisingEvents is set to true, and Dispose releases both.
 */
using System;
using System.IO;

namespace RENNOTIX.Tools.G2Utility.Protocol
{
    /**
     * This class monitors a file system for changes.
     */
    public sealed class G2FileSystemMonitor : DisposableUtil.ManagedStrictDisposable
    {
        #region Construction

        public G2FileSystemMonitor(string rootFolder)
        {
            fileWatcher = new FileSystemWatcher(rootFolder)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName |
                               NotifyFilters.Size |
                               NotifyFilters.LastWrite |
                               NotifyFilters.CreationTime
            };

            // Directory paths are dropped here, so content changes inside a folder, which also
            // touch the folder itself, are not reported as a modified directory. A path already
            // deleted by the time this runs passes the check and is reported as a modified file.
            fileWatcher.Changed += (o, e) =>
            {
                if (!Directory.Exists(e.FullPath))
                    RaiseChanged(FileSystemChangeType.Modified, false, e.FullPath);
            };

            fileWatcher.Created += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Added, false, e.FullPath);
            };

            fileWatcher.Deleted += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Removed, false, e.FullPath);
            };

            // The old path comes first, then the new one, so a listener tracking paths removes the
            // old entry before adding the new one.
            fileWatcher.Renamed += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Removed, false, e.OldFullPath);
                RaiseChanged(FileSystemChangeType.Added, false, e.FullPath);
            };

            // This watcher has no Changed handler, so for directories only creation, deletion and
            // renames are reported, each with the directory flag set to true.
            directoryWatcher = new FileSystemWatcher(rootFolder)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.DirectoryName |
                                   NotifyFilters.CreationTime
                };

            directoryWatcher.Created += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Added, true, e.FullPath);
            };

            directoryWatcher.Deleted += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Removed, true, e.FullPath);
            };

            directoryWatcher.Renamed += (o, e) =>
            {
                RaiseChanged(FileSystemChangeType.Removed, true, e.OldFullPath);
                RaiseChanged(FileSystemChangeType.Added, true, e.FullPath);
            };
        }

        #endregion

        #region Events

        /**
         * Called when something has changed
         */
        public event Action<FileSystemChangeType, bool, string> FileSystemEvent;

        #endregion

        #region Interface

        public bool EnableRaisingEvents
        {
            set
            {
                fileWatcher.EnableRaisingEvents = value;
                directoryWatcher.EnableRaisingEvents = value;
            }
        }

        #endregion

        #region Event raising

        /// <summary>
        /// With no subscribers the notification is dropped; subscribers run on the thread the
        /// watcher raised its event on.
        /// </summary>
        private void RaiseChanged(FileSystemChangeType change, bool isDirectory, string fullPath)
        {
            if (FileSystemEvent != null)
                FileSystemEvent(change, isDirectory, fullPath);
        }


        #endregion

        #region DisposableUtil.ManagedStrictDisposable overrides

        protected override void DisposeManagedResources()
        {
            fileWatcher.Dispose();
            directoryWatcher.Dispose();
        }

        #endregion

        #region Member data

        private readonly FileSystemWatcher fileWatcher;
        private readonly FileSystemWatcher directoryWatcher;

        #endregion
    }
}
