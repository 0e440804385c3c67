/*
 * Signature of a callback that receives the FileWatcherEx watcher whose file changed.
 */
namespace RENNOTIX.Windows.IO
{
    public delegate void FileChangedHandler(FileWatcherEx watcher);
}
