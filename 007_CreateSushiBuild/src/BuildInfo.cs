/*
 * Holds a folder name and an ordered list of source-pattern-to-destination mappings. Single and
 * batch additions both append to the same list, which callers read through the FileMappings
 * property.
 */
using System.Collections.Generic;

namespace CreateSushiBuild
{
    class BuildInfo
    {
        private readonly string folderName;
        private readonly List<FileMapping> fileMappings = new List<FileMapping>();

        public BuildInfo(string folderName)
        {
            this.folderName = folderName;
        }

        public void AddFileMappings(IEnumerable<FileMapping> newFileMappings)
        {
            fileMappings.AddRange(newFileMappings);
        }

        public void AddFileMapping(FileMapping newFileMapping)
        {
          AddFileMappings(new[] {newFileMapping});
        }

        public string FolderName
        {
            get { return folderName; }
        }

        public IEnumerable<FileMapping> FileMappings
        {
            get { return fileMappings; }
        }
    }
}
