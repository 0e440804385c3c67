/*
 * Scans a directory tree once and answers file-existence and lookup-by-filename queries from
 * in-memory collections. The first query triggers the scan through the NeedsRefresh flag, and
 * later queries reuse it until Refresh is called directly, so files added or removed after a scan
 * go unseen.
 */
using System.Collections.Generic;
using System.IO;

namespace G2RalbetroDataExporterAPI
{
    public class FilenameCache
    {
        readonly string RootDirectory;
        readonly string FilenamePattern;
        HashSet<string> AllPaths; // all absolute paths found
        /// <summary>
        /// Keys are bare file names, so "a.wav" found in two subfolders maps to both full paths.
        /// </summary>
        Dictionary<string, List<string>> FilenameToFullPathsList; // maps from its filename to absolute paths that end with that filename
        bool NeedsRefresh = true;

        public FilenameCache(string rootDirectory, string filenamePattern = "*.*")
        {
            RootDirectory = rootDirectory;
            FilenamePattern = filenamePattern;
        }

        public void RefreshIfNecessary()
        {
            if (NeedsRefresh)
                Refresh();
        }

        public void Refresh()
        {
            FilenameToFullPathsList = new Dictionary<string, List<string>>();
            AllPaths = new HashSet<string>();

            var files = Directory.EnumerateFiles(RootDirectory, FilenamePattern, SearchOption.AllDirectories);
            foreach (var path in files)
            {
                AllPaths.Add(path);
                var filename = Path.GetFileName(path);
                if (!FilenameToFullPathsList.ContainsKey(filename))
                    FilenameToFullPathsList[filename] = new List<string>();
                FilenameToFullPathsList[filename].Add(path);
            }

            NeedsRefresh = false;
        }

        public bool FileExists(string absolutePath)
        {
            RefreshIfNecessary();
            // Exact string match against paths as enumerated under RootDirectory, so another
            // spelling of the same path misses.
            bool result = AllPaths.Contains(absolutePath);
            return result;
        }

        public IEnumerable<string> GetFullPathsForFilename(string filename)
        {
            RefreshIfNecessary();
            // Strips any directory part, so "sub/x.wav" is looked up as "x.wav".
            filename = Path.GetFileName(filename);
            if (FilenameToFullPathsList.ContainsKey(filename))
                return FilenameToFullPathsList[filename];
            // An unknown name yields an empty list, never null.
            return new List<string>(); //empty result
        }
    }
}
