/*
 * Represents one header or source file by its lowercased full path, together with the project that
 * owns it and the includes found in it. Equality, hashing and ordering all use that path, so the
 * same file path listed under two projects compares equal; Parser relies on this when it looks for
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCodeValidator.Data
{
    // <summary>
    // Information about a header or source file belonging to a project.
    // </summary>
    public class ProjectFileInfo : IComparable, IEquatable<ProjectFileInfo>
    {
        /// <summary>
        /// Null for the ProjectFileInfo that Parser builds only to check the solution path.
        /// </summary>
        public ProjectInfo Project;
        /// <summary>
        /// Each entry pairs a resolved included file with the line number of its #include;
        /// ReadSourceFile fills it.
        /// </summary>
        public List<KeyValuePair<ProjectFileInfo, int>> Includes = new List<KeyValuePair<ProjectFileInfo, int>>();
        private FileInfo MyFileInfo;

        public ProjectFileInfo(ProjectInfo proj, String fullName)
        {
            // Lowercasing here keeps FullName in the same form as the paths that Parser's
            // SanitizePath produces, so lookups by path match.
            MyFileInfo = new FileInfo(fullName.ToLower());
            Project = proj;
        }

        public bool Exists
        {
            get { return MyFileInfo.Exists; }
        }

        public DirectoryInfo Directory
        {
            get { return MyFileInfo.Directory; }
        }


        public String FullName
        {
            get { return MyFileInfo.FullName; }
        }

        public override string ToString()
        {
            return FullName;
        }

        public bool Equals(ProjectFileInfo other)
        {
            // An ordinal compare is enough here because both paths were lowercased in the
            // constructor.
            return FullName.Equals(other.FullName);
        }

        public int CompareTo(object obj)
        {
            // Ignores case, although the stored names are already lowercase.
            return String.Compare(FullName, ((ProjectFileInfo)obj).FullName, true);
        }

        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }
    }
}
