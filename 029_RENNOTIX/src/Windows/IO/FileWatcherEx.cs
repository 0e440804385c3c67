/*
 * Watches one file for creation, rename, change or deletion and collapses each burst of events
 * into a single FileChanged call on the thread that built the watcher. The first raw event sets a
 * queued flag, waits 500 ms, then posts the handlers to the captured dispatcher. While Ignore is
 * true, and for 200 ms after it is cleared, events are dropped.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.IO;

namespace RENNOTIX.Windows.IO
{
    public class FileWatcherEx : IDisposable
    {
        private FileChangedHandler _fileChanged;
        private string _path;
        private bool _ignore;
        private DateTime _ignoreEndTime = new DateTime(0);
        private bool _signalQueued;
        private Dispatcher _dispatcher;
        private FileSystemWatcher _watcher;

        public FileWatcherEx(string path)
        {
            _path = path;

            // Captured here so handlers later run on the creating thread, not on the watcher's
            // thread pool thread.
            _dispatcher = Dispatcher.CurrentDispatcher;

            _watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path));
            _watcher.IncludeSubdirectories = false;
            _watcher.NotifyFilter = NotifyFilters.FileName
                                   | NotifyFilters.DirectoryName
                                   | NotifyFilters.Attributes
                                   | NotifyFilters.Size
                                   | NotifyFilters.LastWrite
                                   | NotifyFilters.CreationTime;
            _watcher.Created += OnFileEvent;
            _watcher.Renamed += OnFileEvent;
            _watcher.Changed += OnFileEvent;
            _watcher.Deleted += OnFileEvent;
            _watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            _watcher.Dispose();
        }

        public event FileChangedHandler FileChanged { add { _fileChanged += value; } remove { _fileChanged -= value; } }

        public string Path { get { return _path; } }

        /// <summary>
        /// Clearing Ignore stamps the time, so OnFileEvent keeps dropping events for 200 ms more
        /// and catches late notifications.
        /// </summary>
        public bool Ignore { get { return _ignore; } set { if (_ignore && value == false) { _ignoreEndTime = DateTime.Now; } _ignore = value; } }

        private async void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            if (_ignore || (DateTime.Now - _ignoreEndTime).TotalMilliseconds < 200)
                return;

            lock (this)
            {
                // Events arriving during the 500 ms wait return here; the one pending signal
                // stands for them.
                if (_signalQueued)
                    return;

                _signalQueued = true;
            }

            await Task.Delay(500);

            var handler = _fileChanged;
            if (handler != null)
                _dispatcher.BeginInvoke(new Action(() => { handler(this); }));

            // Reset only after the handlers are posted, so the next event opens a fresh 500 ms
            // window.
            _signalQueued = false;
        }
    }
}
