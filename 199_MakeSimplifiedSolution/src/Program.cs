/*
 * Reads a solution, keeps the named projects plus every project they depend on directly or
 * indirectly, removes all other projects, calls RemoveEmptyFolders and writes the result to a
 * second path. Main collects the keep set through GetProjectDependenciesRecursively, takes its
 * complement as the removal set, and reports any ApplicationException as exit code 1.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.ToolsBase.VSUtils;

namespace MakeSimplifiedSolution
{
    class Program
    {
        /// <summary>
        /// Walks dependency GUIDs depth-first into the shared set; the Contains check stops cycles,
        /// so A→B→A adds B, then A, then ends. The starting project is added only if some path
        /// loops back to it.
        /// </summary>
        static void GetProjectDependenciesRecursively(Solution solution, Project project, HashSet<Project> dependencies)
        {
            foreach (string projectGuid in project.Dependencies)
            {
                Project dependency = solution.GetProjectByGuid(projectGuid);
                // An unresolved GUID aborts the whole run, since Main catches this exception and
                // returns 1.
                if (dependency == null)
                {
                    throw new ApplicationException(
                        string.Format("Unable to find dependency in solution: {0}",
                        projectGuid)
                    );
                }

                if (!dependencies.Contains(dependency))
                {
                    dependencies.Add(dependency);
                    
                    // Recursion!
                    GetProjectDependenciesRecursively(solution, dependency, dependencies);
                }
            }
        }

        static void PrintUsage()
        {
            Console.Error.WriteLine("Usage: MakeSimplifiedSolution <input-solution> <output-solution> (project-to-keep)+");
        }

        static int Main(string[] argv)
        {
            // Needs an input path, an output path and at least one project name.
            if (argv.Length < 3)
            {
                Console.Error.WriteLine("Not enough arguments");
                PrintUsage();
                return 1;
            }

            // Relative paths resolve against the current directory.
            string inputSolutionPath = Path.GetFullPath(argv[0]);
            string outputSolutionPath = Path.GetFullPath(argv[1]);
            IEnumerable<string> projectNamesToKeep = argv.Skip(2);

            try
            {
                Solution solution = new Solution();
                solution.Read(inputSolutionPath);
                solution.ReadDependencies();

                HashSet<Project> projectsToKeepRecursive = new HashSet<Project>();

                foreach (string projectName in projectNamesToKeep)
                {
                    Project project = solution.GetProjectByName(projectName);
                    if (project == null)
                    {
                        throw new ApplicationException(
                            string.Format("Unable to find project: {0}", projectName));
                    }

                    GetProjectDependenciesRecursively(solution, project, projectsToKeepRecursive);
                    
                    // The named project may already be present when another kept project depends
                    // on it.
                    if (!projectsToKeepRecursive.Contains(project))
                    {
                        projectsToKeepRecursive.Add(project);
                    }
                }

                HashSet<Project> projectsToRemove = new HashSet<Project>();
                // Every project outside the keep set is removed.
                foreach (Project solutionProject in solution.Projects.Where(solutionProject => !projectsToKeepRecursive.Contains(solutionProject)))
                {
                    projectsToRemove.Add(solutionProject);
                }

                solution.RemoveProjects(projectsToRemove);
                solution.RemoveEmptyFolders();
                solution.Write(outputSolutionPath);
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is caught here; other exceptions propagate out of
                // Main.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            return 0;
        }
    }
}
