/*
 * Loads the validator's settings from an ini file into public fields that Parser and validation
 * read, and reports errors to the console. The solution path is resolved first, because every
 * configured directory is taken relative to the solution's folder. Error types come from the
 * CheckedErrors list; leaving checkedErrors null makes CheckForError accept every type. Dependency
 * keys ending in '*' are kept apart from exact project names. Error counts each report and prints
 * it as "file(line): error(Type) : message".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace SourceCodeValidator
{
    public class Context
    {
        /// <summary>
        /// Goes up by one for each call to Error, including the nonexistent-directory reports made
        /// while the constructor runs.
        /// </summary>
        public int errorCount;
        public IniFile iniFile;
        public FileInfo solutionFile;
        public String[] sourceFileExtensions;
        /// <summary>
        /// Quoted includes are searched for under these folders after the including file's own
        /// folder fails.
        /// </summary>
        public DirectoryInfo[] includePaths;
        /// <summary>
        /// A quoted include counts as resolved if the file exists under one of these folders, even
        /// when no project lists it.
        /// </summary>
        public DirectoryInfo[] externalIncludePaths;
        /// <summary>
        /// Lowercased absolute folders whose files are left out of validation and whose includes
        /// are accepted unresolved.
        /// </summary>
        public DirectoryInfo[] ignoredSourcePaths;
        /// <summary>
        /// Matched exactly and case-sensitively against project names from the solution.
        /// </summary>
        public HashSet<String> ignoredProjects;
        /// <summary>
        /// Maps a project name to the names it may depend on, filled from the ini file and then
        /// extended by Parser with references between projects that build.
        /// </summary>
        public Dictionary<String, HashSet<String>> legalProjectDependencies = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Only keys that end in '*' from the dependencies section land here; dependents of those
        /// keys are stored as written.
        /// </summary>
        public Dictionary<String, HashSet<String>> wildcardLegalProjectDependencies = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Null means every error type is checked; otherwise only the listed types are reported.
        /// </summary>
        public List<ErrorType> checkedErrors = new List<ErrorType>();

        public Context(FileInfo iniFileInfo)
        {
            // The ini file's own folder is also the base for a relative SolutionFile value.
            iniFile = new IniFile(iniFileInfo.FullName);

            // Read the file properties out of the ini file
            String solutionFileName = iniFile.GetValue("application", "SolutionFile");

            // Check if we've been given an absolute path for the solution file, otherwise
            // assume it's relative to the ini file.
            if (Path.IsPathRooted(solutionFileName))
                solutionFile = new FileInfo(solutionFileName);
            else
                solutionFile = new FileInfo(iniFileInfo.DirectoryName + "\\" + solutionFileName);

            // Read the checked errors
            String[] errorTypes = iniFile.GetSplitValue("application", "CheckedErrors");
            // Only a single entry "all" (any case) selects every type; "all" mixed with other
            // names goes through the name lookup like any other entry.
            if (errorTypes.Length == 1 && errorTypes[0].Equals("all", StringComparison.CurrentCultureIgnoreCase))
            {
                checkedErrors = null;
            }
            else
            {
                // Names that don't match are printed as a plain message, so they don't raise
                // errorCount and don't fail the run.
                foreach (String v in errorTypes)
                {
                    ErrorType errorType;

                    if (!GetErrorType(v, out errorType))
                        Console.WriteLine("Error type '" + v + "' not recognized!");
                    else
                        checkedErrors.Add(errorType);
                }
            }

            // The calls below need solutionFile, which is set above, because parseDirectories
            // builds paths from its folder.
            sourceFileExtensions = iniFile.GetSplitValue("application", "SourceFileExtensions");
            includePaths = parseDirectories(iniFile.GetSplitValue("application", "IncludeDirectories"));
            externalIncludePaths = parseDirectories(iniFile.GetSplitValue("application", "ExternalIncludeDirectories"));
            ignoredSourcePaths = parseDirectories(iniFile.GetSplitValue("application", "IgnoreDirectories"));
            // With the default string comparer, a project named "Core" is not skipped by an entry
            // "core".
            ignoredProjects = new HashSet<String>(iniFile.GetSplitValue("application", "IgnoreProjects"));

            // Read the project dependencies
            String[] keys = iniFile.GetKeys("dependencies").ToArray();

            // Each key is a project name whose value lists the projects it may depend on.
            foreach (String projectName in keys)
            {
                // Each project name can have multiple dependencies
                String[] value = iniFile.GetSplitValue("dependencies", projectName);
                foreach (String dependentName in value)
                {
                    // The wildcard is tested on the key only, so "Core*=Util" goes to the wildcard
                    // map while "App=Core*" stays an exact entry.
                    if (projectName.EndsWith("*"))
                    {
                        wildcardLegalProjectDependencies.GetValueOrAddNew(projectName).Add(dependentName);
                    }
                    else
                    {
                        legalProjectDependencies.GetValueOrAddNew(projectName).Add(dependentName);
                    }

                }
            }
        }

        /// <summary>
        /// Turns names relative to the solution folder into lowercased DirectoryInfo objects,
        /// keeping one entry per input in the same order. A folder that doesn't exist is reported
        /// but still returned. Example: solution C:\Src\Main.sln and entry "Lib" give c:\src\lib.
        /// </summary>
        private DirectoryInfo[] parseDirectories(String[] dirs)
        {
            DirectoryInfo[] dirInfos = new DirectoryInfo[dirs.Length];
            for(int i = 0; i < dirs.Length; i++)
            {
                // These are linked in to the current folder.
                String baseFolder = solutionFile.Directory.FullName + "\\" + dirs[i];
                // Lowercasing makes these prefixes match the lowercased file paths that Parser
                // compares against them case-sensitively.
                dirInfos[i] = new DirectoryInfo(baseFolder.ToLower());
                if (!dirInfos[i].Exists)
                {
                    Error(ErrorType.General, "ini", "Ini file contains nonexistent directory " + dirInfos[i].FullName + "!");
                }
             
            }
            return dirInfos;
        }

        /// <summary>
        /// Matches a name against the ErrorType enum names, ignoring case; on no match, sets type
        /// to General and returns false.
        /// </summary>
        static bool GetErrorType(String str, out ErrorType type)
        {
            String[] names = Enum.GetNames(typeof(ErrorType));
            Array values = Enum.GetValues(typeof(ErrorType));
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Equals(str, StringComparison.CurrentCultureIgnoreCase))
                {
                    type = (ErrorType) values.GetValue(i);
                    return true;
                }
            }

            // Not found
            type = ErrorType.General;
            return false;
        }

        /// <summary>
        /// Reporting sites call this first so that disabled error types are neither printed nor
        /// counted.
        /// </summary>
        public bool CheckForError(ErrorType errType)
        {
            return checkedErrors == null || checkedErrors.Contains(errType);
        }

        public void Message(String s)
        {
            Console.WriteLine(s);
        }

        public void Error(ErrorType errType, String file, String message)
        {
            Error(errType, file, 0, message);
        }

        public void Error(ErrorType errType, String file, int line, String message)
        {
            errorCount++;
            Console.WriteLine(file + "(" + line + "): error(" + errType + ") : " + message);
        }

    }
}
