/*
 * Builds the solution model that validation works on. It opens the solution in a hidden Visual
 * Studio instance through EnvDTE and forces the Release|Win32 configuration. It then collects the
 * C++ projects that build in that configuration, adds their project references to the context's
 * legal dependencies and lists their source files. Next it checks that the modules named in the
 * ini file exist, restores the configuration and quits Visual Studio. Last, it reads every file's
 * #include lines, resolving each against files known to the solution. Problems set bValid to
 * false, which Program reads through IsValid after Parse has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SourceCodeValidator.Data;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace SourceCodeValidator
{
    class Parser
    {
        /// <summary>
        /// Kind GUID strings, compared exactly with the Kind values that EnvDTE reports.
        /// </summary>
        const String vsKindSolutionFolder = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
        const String vsKindCppProject = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        const String vsProjectItemKindPhysicalFile = "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";

        Context context;
        EnvDTE.DTE dte;

        /// <summary>
        /// Walks the project tree depth first. A C++ project is collected and its items are not
        /// searched. Any other kind, such as a solution folder, is searched for items that have a
        /// SubProject.
        /// </summary>
        public void GetProjects(EnvDTE.Project project, List<EnvDTE.Project> projects)
        {
            if (project.Kind.Equals(vsKindCppProject))
            {
                projects.Add(project);
            }
            else
            {
                if (project.ProjectItems != null)
                {
                    foreach (EnvDTE.ProjectItem item in project.ProjectItems)
                    {
                        if (item.SubProject != null)
                        {
                            GetProjects(item.SubProject, projects);
                        }
                    }
                }
            }
        }

        public List<EnvDTE.Project> GetProjects(EnvDTE.Solution solution)
        {
            List<EnvDTE.Project> projects = new List<EnvDTE.Project>();
            // Each top-level entry, folders included, is expanded by the recursive overload into
            // one flat list.
            foreach (EnvDTE.Project project in solution)
            {
                GetProjects(project, projects);
            }

            return projects;
        }

        // Regular expression that matches #include directives and extracts the filename including the terminating character
        private Regex includeRegex = new Regex("^\\s*#\\s*include\\s+([<\"])([ \\\\\\w._/]+)([>\"])");

        /// <summary>
        /// Filled by FindProjectFiles during Parse and handed to the validator through
        /// GetSolutionInfo.
        /// </summary>
        private SolutionInfo solutionInfo = new SolutionInfo();
        /// <summary>
        /// Starts true and is only ever set to false, so one problem anywhere fails the whole run.
        /// </summary>
        private bool bValid = true;


        public Parser(Context cxt)
        {
            context = cxt;
        }

        // <summary>
        // Parse the Visual Studio sln file given in the context.
        // </summary>
        public void Parse()
        {
            // A ParsingException ends Parse early after an error has been printed; the finally
            // block still shuts Visual Studio down.
            try
            {
                context.Message("Reading project files...");
                // Wrapped only to get a lowercased full path and an existence check.
                ProjectFileInfo slnPath = new ProjectFileInfo(null, context.solutionFile.FullName);

                // Without a solution there is nothing to parse, so the run stops.
                if (!slnPath.Exists)
                {
                    context.Error(ErrorType.General, context.solutionFile.FullName, "File does not exist");
                    throw new ParsingException();
                }

                // Must come before the first COM call so that busy rejections are retried.
                MessageFilter.Register();

                // interop type for visual studio automation
                Type type;
                try
                {
                    // Passing true makes an unknown ProgID throw instead of returning null.
                    type = Type.GetTypeFromProgID("VisualStudio.DTE.10.0", true);
                }
                catch (NotImplementedException)
                {
                    // No COM activation (Mono): the in-process Visual Studio stand-in (stubs/VisualStudio).
                    type = typeof(VisualStudio.DevelopmentEnvironment);
                }

                // new instance of visual studio, hidden.
                context.Message("Initializing VisualStudio...");
                // The second argument allows a non-public constructor.
                dte = (EnvDTE.DTE)Activator.CreateInstance(type, true);
                dte.SuppressUI = true;
                // Keeps the instance under program control, so Quit below can close it.
                dte.UserControl = false;

                // open the solution
                context.Message("Opening solution...");
                dte.Solution.Open(slnPath.FullName);

                // Saved so the user's configuration can be put back before quitting.
                var originalConfig = GetActiveConfig();
                // Project selection and references are always read from Release|Win32.
                var desiredConfigDesc = new ConfigurationDescription("Release", "Win32");

                if (!ConfigExists(desiredConfigDesc))
                {
                    context.Error(ErrorType.General, context.solutionFile.FullName,
                        string.Format("\"{0}\" configuration not found", desiredConfigDesc));
                    throw new ParsingException();
                }

                // Sometimes the configuration doesn't seem to get set properly the first time around,
                // so retry a few times before giving up.
                const int maxRetries = 5;
                var retryCount = 0;
                // At most five set, close and reopen cycles run: after attempts with retryCount 0
                // to 4, a sixth failing check throws.
                while (desiredConfigDesc != GetActiveConfig())
                {
                    if (retryCount >= maxRetries)
                    {
                        context.Error(ErrorType.General, context.solutionFile.FullName,
                        string.Format("Failed to switch to configuration \"{0}\"", desiredConfigDesc));
                        throw new ParsingException();
                    }

                    SetActiveConfig(desiredConfigDesc);

                    // In at least some cases, setting the active configuration doesn't actually work (when
                    // had two solutions open in Visual Studio), so we'll need to close the solution down
                    // and re-open it for the new configuration to take effect.
                    context.Message("Closing solution...");
                    // Closes without saving, then reopens so the configuration just set is the one
                    // in effect.
                    dte.Solution.Close(false);
                    context.Message("Re-opening solution...");
                    dte.Solution.Open(slnPath.FullName);

                    retryCount++;
                }

                G2Debug.Assert(GetSolutionConfiguration(desiredConfigDesc) == dte.Solution.SolutionBuild.ActiveConfiguration,
                    "Switching solution configuration failed");

                // get the active solution configuration to check which projects are currently enabled
                var config = GetSolutionConfiguration(desiredConfigDesc);

                context.Message("Detecting dependencies...");
                // The query is deferred, so both passes below enumerate it again and repeat the
                // project walk and the context lookups. Projects with no context for this
                // configuration are dropped.
                var projectsToParse = from p in GetProjects(this.dte.Solution)
                                      let sc = config.SolutionContexts.Item(p.UniqueName)
                                      where sc != null && sc.ShouldBuild
                                      select p;


                // 1st pass: Identify projects and their dependencies
                foreach (EnvDTE.Project project in projectsToParse)
                {
                    String name = project.Name;
                    // Ignored projects record no dependencies, and references to ignored projects
                    // are skipped below.
                    if (!context.ignoredProjects.Contains(name))
                    {
                        // When the automation object is not a VSProject, the project adds no
                        // dependencies.
                        VSLangProj.VSProject vsProject = project.Object as VSLangProj.VSProject;
                        if (vsProject != null)
                        {
                            foreach (VSLangProj.Reference reference in vsProject.References)
                            {
                                // Only references to projects that also build in this
                                // configuration become legal dependencies.
                                if (reference.SourceProject != null &&  config.SolutionContexts.Item(reference.SourceProject.UniqueName).ShouldBuild)
                                {
                                    String dependentName = reference.SourceProject.Name;
                                    if (!context.ignoredProjects.Contains(dependentName))
                                        context.legalProjectDependencies.GetValueOrAddNew(name).Add(dependentName);
                                }
                                
                            }
                        }
                    }
                }

                // 2nd pass: Identify all files as part of those projects
                context.Message("Finding project files...");

                foreach (EnvDTE.Project project in projectsToParse)
                {
                    // Each project that builds gets a ProjectInfo even if none of its files match
                    // an extension.
                    FindProjectFiles(project, project.ProjectItems);
                }

                context.Message("Setting up additional dependencies...");
                // Record all explicitly allowed dependencies
                foreach (KeyValuePair<String, HashSet<String>> dependency in context.legalProjectDependencies)
                {
                    // Keys come both from the ini file and from the references found above.
                    String module = dependency.Key;
                    // Only projects registered by FindProjectFiles are found, so a name missing
                    // from the solution, or an ignored project, gets an error here.
                    ProjectInfo moduleInfo = solutionInfo.FindProject(module);
                    // The dependents of a missing module are still checked, so one pass reports
                    // every bad name.
                    if (moduleInfo == null)
                    {
                        context.Error(ErrorType.General, "ini", "Module '" + module + "' not found");
                        bValid = false;
                    }

                    foreach (String dependent in dependency.Value)
                    {
                        // Names ending in '*' are patterns, not project names, so they are not
                        // looked up.
                        if (!dependent.EndsWith("*"))
                        {
                            ProjectInfo dependentInfo = solutionInfo.FindProject(dependent);
                            if (dependentInfo == null)
                            {
                                context.Error(ErrorType.General, "ini", "Module '" + dependent + "' (listed as dependency of '" + module + "') not found");
                                bValid = false;
                            }
                        }
                    }
                }

                // Reset the active config
                SetActiveConfig(originalConfig);

                // Set to null right away so the finally block doesn't quit a second time.
                dte.Quit();
                dte = null;
                MessageFilter.Revoke();

                // Records the first project seen for each path; ProjectFileInfo equality is by
                // full path, so the same file from another project collides here.
                Dictionary<ProjectFileInfo, ProjectInfo> allFiles = new Dictionary<ProjectFileInfo, ProjectInfo>();

                context.Message("Processing projects...");

                // parse all include lines for source files
                foreach (ProjectInfo project in solutionInfo.GetAllProjects())
                {
                    foreach (ProjectFileInfo projectFile in project.GetAllFiles())
                    {
                        // Files under ignored folders are neither checked for duplicates nor read.
                        if (IsIncludedInValidation(projectFile.FullName))
                        {
                            if (allFiles.ContainsKey(projectFile))
                            {
                                // Reporting is optional, but the file is read anyway for each
                                // project that lists it, so each copy gets its own includes.
                                if (context.CheckForError(ErrorType.FileInMultipleProjects))
                                {
                                    context.Error(ErrorType.FileInMultipleProjects, projectFile.FullName, "in " + allFiles[projectFile].name + ", " + project.name);
                                    bValid = false;
                                }
                            }
                            else
                            {
                                allFiles.Add(projectFile, project);
                            }

                            ReadSourceFile(projectFile);
                        }
                    }
                }
            }
            catch (ParsingException)
            {
                // The error behind the exception has already been printed and counted by the
                // context.
                bValid = false;
            }
            finally
            {
                // Only reached with dte set when an exception left before the normal shutdown
                // above.
                if (dte != null)
                {
                    dte.Quit();
                    dte = null;
                    MessageFilter.Revoke();
                }
            }
        }

        private bool ConfigExists(ConfigurationDescription desiredConfigDesc)
        {
            // Compares platform and configuration name exactly as EnvDTE reports them.
            return GetSolutionConfiguration(desiredConfigDesc) != null;
        }

        private ConfigurationDescription GetActiveConfig()
        {
            return ConfigurationDescription.FromSolutionConfiguration(dte.Solution.SolutionBuild.ActiveConfiguration);
        }

        private void SetActiveConfig(ConfigurationDescription newConfig)
        {
            // Reads the current configuration again, so the message shows what was active just
            // before this switch.
            context.Message(String.Format("Switching configuration from {0} to {1}", GetActiveConfig(), newConfig));

            GetSolutionConfiguration(newConfig).Activate();
        }

        private EnvDTE80.SolutionConfiguration2 GetSolutionConfiguration(ConfigurationDescription configDesc)
        {
            // SingleOrDefault returns null when nothing matches and throws when more than one
            // configuration matches.
            return dte.Solution.SolutionBuild.SolutionConfigurations
                .Cast<EnvDTE80.SolutionConfiguration2>()
                .SingleOrDefault(c => c.PlatformName == configDesc.PlatformName && c.Name == configDesc.ConfigurationName);
        }

        // True if successful, false otherwise.
        public bool IsValid
        {
            get { return bValid; }
        }

        public SolutionInfo GetSolutionInfo()
        {
            return solutionInfo;
        }

        private bool IsIncludedInValidation(String path)
        {
            // Both sides are lowercase (file paths from ProjectFileInfo, folders from
            // parseDirectories), so the case-sensitive StartsWith below still matches.
            DirectoryInfo[] ignoredDirs = context.ignoredSourcePaths;
            foreach (DirectoryInfo ignored in ignoredDirs)
            {
                if (path.StartsWith(ignored.FullName))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Tested on a lowercased path with a case-sensitive EndsWith, so an extension listed in
        /// upper case never matches.
        /// </summary>
        private bool HasSourceFileExtension(String path)
        {
            String[] exts = context.sourceFileExtensions;
            foreach (String ext in exts)
            {
                if (path.EndsWith(ext))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Registers the matching files of a project in solutionInfo under that project's name. It
        /// descends into nested folders with the same project and into sub-projects under their own
        /// name. Returns at once for ignored projects, so they get no ProjectInfo from this path.
        /// </summary>
        private void FindProjectFiles(EnvDTE.Project project, EnvDTE.ProjectItems items)
        {
            if (context.ignoredProjects.Contains(project.Name))
                return;

            // Creates the ProjectInfo if needed, so a project whose files are all filtered out
            // still exists for FindProject.
            ProjectInfo projectInfo = solutionInfo.GetProject(project.Name);

            foreach (EnvDTE.ProjectItem projectItem in items)
            {
                if (projectItem.Kind.Equals(vsProjectItemKindPhysicalFile))
                {
                    // An item can list several file names, indexed from 0 by a short.
                    for (short i = 0; i < projectItem.FileCount; i++)
                    {
                        String path = projectItem.get_FileNames(i).ToLower();
                        if (HasSourceFileExtension(path))
                        {
                            // AddFile keys by full path, so a second item with the same path in
                            // this project would throw.
                            projectInfo.AddFile(new ProjectFileInfo(projectInfo, path));
                        }
                    }
                }
                else if (projectItem.SubProject != null)
                {
                    // The sub-project is checked against the ignore list and gets its own
                    // ProjectInfo.
                    FindProjectFiles(projectItem.SubProject, projectItem.SubProject.ProjectItems); // solution folder
                }
                else if (projectItem.ProjectItems != null && projectItem.ProjectItems.Count > 0 && !projectItem.Name.Equals("_external"))
                {
                    // Plain folders stay in the current project; items named "_external" are not
                    // searched.
                    FindProjectFiles(project, projectItem.ProjectItems);   // ignore blobs created by file compiles with resources
                }
            }
        }

        // <summary>
        // Process all the include lines in a source or include file and record the resolved includes for later validation.
        // </summary>
        private void ReadSourceFile(ProjectFileInfo fi)
        {
            // A listed file that is missing is reported against the project name, not the file,
            // and is not read.
            if (!fi.Exists)
            {
                if (context.CheckForError(ErrorType.MissingProjectFile))
                {
                    context.Error(ErrorType.MissingProjectFile, fi.Project.name, 0, "file '" + fi.FullName + "' not found!");
                    bValid = false;
                }

                return;
            }

            // Lines are counted from 1 so the reported numbers match an editor's.
            StreamReader reader = new FileInfo(fi.FullName).OpenText();
            String line;

            int lineNumber = 0;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;

                // Example: #include "core/util.h" gives group 1 = '"' and group 2 = core/util.h;
                // the closing character in group 3 is not used.
                Match m = includeRegex.Match(line);
                if (m.Success)
                {
                    // We found a #include directive
                    // 1 = The type of bracket used, '"' or '<' - used to determine whether it's internal or external
                    // 2 = The full string of the include reference
                    String includedFilename = m.Groups[2].Value;

                    // Exclude property sheets.
                    if (includedFilename.EndsWith(".property.h"))
                        continue;

                    // See if we can find the file
                    ProjectFileInfo includedFile = ResolveIncludedFile(fi, includedFilename);
                    // Only the opening character decides between a quoted and an angle-bracket
                    // include.
                    bool isInternal = m.Groups[1].Value.Equals("\"");

                    // The .h file is either an internal header, external header, G2 header or a standard header

                    if (isInternal)
                    {
                        // A quoted include that is not a solution file is fine if it exists in an
                        // external folder or falls under an ignored folder.
                        if (includedFile == null)
                        {
                            if (!CanResolveExternalInclude(fi, includedFilename) && context.CheckForError(ErrorType.MissingProjectFile))
                            {
                                context.Error(ErrorType.MissingProjectFile, fi.FullName, lineNumber, "file '" + includedFilename + "' not found!");
                                bValid = false;
                            }
                        }
                        else
                        {
                            // record the include lines for validation later.
                            fi.Includes.Add(new KeyValuePair<ProjectFileInfo, int>(includedFile, lineNumber));

                            // A HashSet, so many includes into the same project add it only once.
                            if (!includedFile.Project.Equals(fi.Project))
                                fi.Project.referencedProjects.Add(includedFile.Project);
                        }
                    }
                    else
                    {
                        // Angle brackets are rejected only for files that belong to the solution;
                        // other angle-bracket includes, such as system headers, are skipped.
                        if (includedFile != null && context.CheckForError(ErrorType.AngleBrackets))
                        {
                            context.Error(ErrorType.AngleBrackets, fi.FullName, lineNumber, "quotes expected for G2 includes.");
                            bValid = false;
                        }

                    }
                }
            }

            reader.Close();
        }

        /// <summary>
        /// Uses FileInfo to resolve ".." and mixed separators, then lowercases so the result
        /// matches the keys in ProjectInfo. Example: c:\src\a\..\b/x.h becomes c:\src\b\x.h.
        /// </summary>
        private String SanitizePath(String inputPath)
        {
            // need to do this to make an absolute path with consistent slashes.
            FileInfo info = new FileInfo(inputPath);

            return info.FullName.ToLower();
        }


        /// <summary>
        /// Looks first in the including file's folder, then in each include folder in ini order.
        /// Only files registered in a project are found, so a file on disk that no project lists
        /// resolves to null.
        /// </summary>
        private ProjectFileInfo ResolveIncludedFile(ProjectFileInfo parentProjectFile, String name)
        {
            ProjectFileInfo search = solutionInfo.FindFile(SanitizePath(parentProjectFile.Directory.FullName + "\\" + name));
            if (search != null)
                return search;

            foreach (DirectoryInfo dir in context.includePaths)
            {
                // The DirectoryInfo string is the lowercased full path that parseDirectories
                // built.
                ProjectFileInfo info = solutionInfo.FindFile(SanitizePath(dir + "\\" + name));
                if (info != null)
                    return info;
            }

            return null;
        }


        /// <summary>
        /// Decides whether an unresolved quoted include may stand. It passes if the file exists
        /// under an external include folder. Otherwise it passes if the path, taken relative to the
        /// solution folder, lies under an ignored folder; that second check doesn't test whether
        /// the file exists.
        /// </summary>
        private bool CanResolveExternalInclude(ProjectFileInfo parentProjectFile, String name)
        {
            // Check linked external dependencies
            foreach (DirectoryInfo dir in context.externalIncludePaths)
            {
                FileInfo fileInfo = new FileInfo(dir + "\\" + name);
                if (fileInfo.Exists)
                    return true;
            }

            // Check other locations
            var fullFileInfo = new FileInfo(context.solutionFile.DirectoryName + "\\" + name);

            foreach (DirectoryInfo dir in context.ignoredSourcePaths)
            {
                // Ignores case, unlike the prefix test in IsIncludedInValidation.
                if (fullFileInfo.FullName.StartsWith(dir.FullName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
