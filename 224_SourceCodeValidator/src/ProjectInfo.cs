/*
 * Holds one project's files, keyed by lowercased full path, and the set of other projects that its
 * files include from. Parser adds files and references; lookups by path and the listing of
 * includes read them. Access to the file map is serialized with a lock on that map.
 */
using System;
using System.Collections.Generic;
using SourceCodeValidator.Data;

namespace SourceCodeValidator
{
    public class ProjectInfo
    {
        public String name;
        /// <summary>
        /// Filled by ReadSourceFile whenever a file in this project includes a file that belongs to
        /// another project.
        /// </summary>
        public HashSet<ProjectInfo> referencedProjects = new HashSet<ProjectInfo>();
        /// <summary>
        /// Keys are ProjectFileInfo.FullName, which is lowercase, so lookups need paths in that
        /// form, as SanitizePath gives.
        /// </summary>
        Dictionary<String, ProjectFileInfo> files = new Dictionary<string, ProjectFileInfo>();

        public ProjectInfo(String inName)
        {
            name = inName;
        }

        /// <summary>
        /// Returns null when the exact path is not in this project.
        /// </summary>
        public ProjectFileInfo GetFile(String fullName)
        {
            lock (files)
            {
                if (files.ContainsKey(fullName))
                    return files[fullName];
            }

            return null;
        }

        public IEnumerable<ProjectFileInfo> GetAllFiles()
        {

            lock (files)
            {
                return files.Values;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a path that is already present, so each path can be added only
        /// once per project.
        /// </summary>
        public void AddFile(ProjectFileInfo projectFile)
        {
            lock (files)
            {
                files.Add(projectFile.FullName, projectFile);
            }
        }

        /// <summary>
        /// Returns (including file, included file) pairs for every recorded include in this project
        /// whose target belongs to the given project. Project identity is compared by reference, so
        /// only the same ProjectInfo instance matches.
        /// </summary>
        public List<KeyValuePair<ProjectFileInfo, ProjectFileInfo>> GetAllIncludes(ProjectInfo fromProject)
        {
            lock (files)
            {
                List<KeyValuePair<ProjectFileInfo, ProjectFileInfo>> includes = new List<KeyValuePair<ProjectFileInfo, ProjectFileInfo>>();
                foreach (ProjectFileInfo fromFile in files.Values)
                {
                    foreach (KeyValuePair<ProjectFileInfo, int> include in fromFile.Includes)
                    {
                        if (include.Key.Project == fromProject)
                            includes.Add(new KeyValuePair<ProjectFileInfo, ProjectFileInfo>(fromFile, include.Key));
                    }
                }

                return includes;
            }
        }
    }
}
