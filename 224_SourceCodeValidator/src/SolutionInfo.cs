using System;
using System.Collections.Generic;
using System.Linq;
using SourceCodeValidator.Data;

namespace SourceCodeValidator
{
    /// <summary>
    /// Registry of projects by name, created on demand while the solution is read.
    /// </summary>
    public class SolutionInfo
    {
        Dictionary<String, ProjectInfo> m_projects = new Dictionary<String, ProjectInfo>();

        public SolutionInfo()
        { 
        }

        // <summary>
        // Find a file anywhere in the solution including unmanaged files.
        // </summary>
        public ProjectFileInfo FindFile(String fullName)
        {
            lock (m_projects)
            {
                foreach (ProjectInfo proj in m_projects.Values)
                {
                    ProjectFileInfo file = proj.GetFile(fullName);
                    if (file != null)
                        return file;
                }
            }

            return null;
        }


        // <summary>
        // Find or create the Project Info for the module.
        // </summary>
        // <returns>The project info.</returns>
        public ProjectInfo GetProject(String uniqName)
        {
            lock (m_projects)
            {
                if (!m_projects.ContainsKey(uniqName))
                    m_projects[uniqName] = new ProjectInfo(uniqName);

                return m_projects[uniqName];
            }
        }

        // <summary>
        // Find the project Info for the module.
        // </summary>
        // <returns>The project info, or null.</returns>
        public ProjectInfo FindProject(String uniqName)
        {
            lock (m_projects)
            {
                if (!m_projects.ContainsKey(uniqName))
                    return null;

                return m_projects[uniqName];
            }
        }


        public ProjectInfo[] GetAllProjects()
        {
            lock (m_projects)
            {
                // A copy is returned, so callers can enumerate it while the registry keeps
                // changing.
                return m_projects.Values.ToArray();
            }
        }
    }
}
