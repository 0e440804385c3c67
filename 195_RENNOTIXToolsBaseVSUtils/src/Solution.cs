/*
 * Parses a Visual Studio .sln file line by line into an in-memory model, lets callers prune
 * projects and empty solution folders, and writes the model back out as a .sln. Read must run
 * first. It records the path that ReadDependencies later uses, fills the project list and the GUID
 * and name lookups through AddProject, and fills five ordered lists, one per known Global section.
 * RemoveProjects keeps these structures consistent: it drops the projects, their lookup entries,
 * other projects' references to them, and configuration and nesting entries keyed by their GUIDs.
 * RemoveEmptyFolders calls it repeatedly until a pass removes nothing, and Write emits a fixed
 * header, the projects in list order, then all five global sections in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.VSUtils
{
  /// <summary>
  /// At end of stream ReadLineSkipEmpty returns the empty string. Between blocks it ends the read;
  /// inside a block it matches none of the patterns, so a truncated file ends in an "Unexpected
  /// line" error instead of a null reference.
  /// </summary>
  static class MyExtensions
  {

    /// <summary>
    /// Skips blank lines so callers see only content lines; the loop stops at the first line that
    /// IsEmpty rejects or at end of stream.
    /// </summary>
    public static string ReadLineSkipEmpty(this StreamReader reader)
    {
      // Starting from the empty string makes the loop read at least one line whenever the stream
      // has data left.
      var line = string.Empty;
      while (!reader.EndOfStream && line.IsEmpty())
      {
        line = reader.ReadLine();
      }
      return line;
    }
  }

  /// <summary>
  /// Represents the contents of a Visual Studio Solution File, as well as the syntax to read/write a .sln file
  /// </summary>
  public class Solution
  {
    /// <summary>
    /// Read the solution file
    /// </summary>
    /// <exception cref="System.IO.IOException"
    /// <exception cref="System.ApplicationException"
    public void Read(string filePath)
    {
      // Kept for ReadDependencies, which resolves each project's relative path against this file's
      // directory.
      solutionPath = filePath;

      // A project header needs four quoted fields (type, name, path, GUID) separated by commas; no
      // field may contain a double quote, and text after the last quote fails the match. Example:
      // Project("{T}") = "Lib", "src\Lib.csproj", "{G}" yields those four groups.
      var projectPattern1 = ("^\\s*Project\\(\"(?<projectType>[^\"]+)\"\\)\\s*=\\s*\"(?<projectName>[^\"]+)\",\\s*\"(?<projectPath>[^\"]+)\",\\s*\"(?<projectGuid>[^\"]+)\"$");
      // ExplicitCapture keeps only the named groups, which are the only ones read below.
      var projectRegex1 = new Regex(projectPattern1, RegexOptions.ExplicitCapture|RegexOptions.Compiled);

      var endProjectPattern = "^\\s*EndProject$";
      var endProjectRegex = new Regex(endProjectPattern, RegexOptions.ExplicitCapture|RegexOptions.Compiled);

      // Shared by both ProjectSection kinds; the name in parentheses alone chooses how the section
      // body is parsed.
      var solutionItemsRegexPattern = "^\\s*ProjectSection\\((?<sectionType>[^)]+)\\)\\s*=\\s*(?<prePost>[a-zA-Z]*)$";
      var solutionItemsRegex = new Regex(solutionItemsRegexPattern, RegexOptions.ExplicitCapture|RegexOptions.Compiled);

      var endSolutionItemsRegexPattern = "^\\s*EndProjectSection$";
      var endSolutionItemsRegex = new Regex(endSolutionItemsRegexPattern, RegexOptions.ExplicitCapture|RegexOptions.Compiled);

      // Both sides must be braced GUIDs; only the first is stored, and Write regenerates the line
      // with that GUID on both sides.
      var projectDependenciesRegexPattern = "^\\s*(?<projectGuid1>{[^}]+})\\s*=\\s*(?<projectGuid2>{[^}]+})$";
      var projectDependenciesRegex = new Regex(projectDependenciesRegexPattern, RegexOptions.ExplicitCapture|RegexOptions.Compiled);

      var globalRegexPattern = "^\\s*Global$";
      var globalRegex = new Regex(globalRegexPattern, RegexOptions.ExplicitCapture | RegexOptions.Compiled);

      var endGlobalRegexPattern = "^\\s*EndGlobal$";
      var endGlobalRegex = new Regex(endGlobalRegexPattern, RegexOptions.ExplicitCapture | RegexOptions.Compiled);

      // As with ProjectSection, only the section name in parentheses decides how the body is read.
      var globalSectionRegexPattern = "^\\s*GlobalSection\\((?<sectionType>[^)]+)\\)\\s*=\\s*(?<prePost>[a-zA-Z]*)$";
      var globalSectionRegex = new Regex(globalSectionRegexPattern, RegexOptions.ExplicitCapture | RegexOptions.Compiled);

      var endGlobalSectionRegexPattern = "^\\s*EndGlobalSection$";
      var endGlobalSectionRegex = new Regex(endGlobalSectionRegexPattern, RegexOptions.ExplicitCapture | RegexOptions.Compiled);

      if (!File.Exists(filePath))
      {
        throw new ApplicationException(String.Format("Solution file does not exist: {0}", filePath));
      }

      using (var reader = new StreamReader(filePath))
      {
        // Exact comparison after skipping blank lines, so any other first content line stops the
        // read with an ApplicationException.
        DemandString(reader, "Microsoft Visual Studio Solution File, Format Version 12.00");

        // A second line other than the 2012 comment is tolerated: a message is printed and the
        // consumed line is not parsed, so reading resumes with the line after it.
        try
        {
          DemandString(reader, "# Visual Studio 2012");
        }
        catch (ApplicationException)
        {
          Console.WriteLine("VS2013+++");
        }

        // Each pass consumes one top-level entry; the loop ends at an empty result from
        // ReadLineSkipEmpty or when the stream is exhausted after an entry.
        while (true)
        {
          var line = reader.ReadLineSkipEmpty();
          if (line.IsEmpty())
          {
            break;
          }

          System.Text.RegularExpressions.Match match;

          // Every top-level entry must be either a Project block or the Global block, apart from
          // key/value header lines before the first project. Anything else throws.
          if (TryMatch(line, projectRegex1, out match))
          {
            var projectType = match.Groups["projectType"].ToString();
            var projectName = match.Groups["projectName"].ToString();
            var projectPath = match.Groups["projectPath"].ToString();
            var projectGuid = match.Groups["projectGuid"].ToString();

            var project = new Project(projectType, projectName, projectPath, projectGuid);
            // AddProject throws if the GUID repeats ignoring case or, for non-folders, if the name
            // repeats.
            AddProject(project);

            // Reads one Project block's body; only ProjectSection blocks may appear before
            // EndProject, anything else throws.
            while (true)
            {
              line = reader.ReadLineSkipEmpty();

              if (TryMatch(line, endProjectRegex, out match))
              {
                break;
              }

              if (TryMatch(line, solutionItemsRegex, out match))
              {
                var sectionType = match.Groups["sectionType"].ToString();
                switch (sectionType)
                {
                // Stored as solution dependencies, which Write emits and which also feed
                // Project.Dependencies.
                case "ProjectDependencies":
                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    if (TryMatch(line, endSolutionItemsRegex, out match))
                    {
                      break;
                    }
                    if (TryMatch(line, projectDependenciesRegex, out match))
                    {
                      var projectReference = match.Groups["projectGuid1"].ToString();
                      project.AddSolutionDependency(projectReference);
                    }
                    else
                    {
                      throw new ApplicationException(String.Format("Unexpected line: {0}", line));
                    }
                  }
                  break;

                // Items keep file order and duplicates, since AddSolutionItem appends to a list.
                case "SolutionItems":
                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    if (TryMatch(line, endSolutionItemsRegex, out match))
                    {
                      break;
                    }
                    string key;
                    string value;
                    if (!MatchKeyValue(line, out key, out value))
                    {
                      throw new ApplicationException(String.Format("Unexpected line: {0}", line));
                    }
                    project.AddSolutionItem(key, value);
                  }
                  break;

                default:
                  throw new ApplicationException(String.Format("Unknown section type: {0} on line:\n{1}", sectionType, line));
                }
              }
              else
              {
                throw new ApplicationException(String.Format("Unexpected line: {0}", line));
              }
            }
          }

          else if (TryMatch(line, globalRegex, out match))
          {
            // there is only ever one globalSection, but its contents are rather particular

            System.Text.RegularExpressions.Match match2;

            // Reads Global's body up to EndGlobal; each known GlobalSection name has its own inner
            // loop and any other name throws.
            while (true)
            {
              line = reader.ReadLineSkipEmpty();

              if (TryMatch(line, endGlobalRegex, out match2))
              {
                break;
              }

              if (TryMatch(line, globalSectionRegex, out match))
              {
                var sectionType = match.Groups["sectionType"].ToString();
                switch (sectionType)
                {
                case "SolutionConfigurationPlatforms":

                  // Collects lines whose two sides are identical; the first line that is not must
                  // be EndGlobalSection, which has no '=' and so ends the loop. Example:
                  // "Debug|Win32 = Debug|Win32" adds "Debug|Win32", while "Debug = Release" ends
                  // the loop and then throws.
                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    string key;
                    var matched = MatchIdenticalKeyValue(line, out key);
                    if (!matched)
                    {
                      break;
                    }
                    solutionConfigurationPlatforms.Add(key);
                  }
                  if (TryMatch(line, endGlobalSectionRegex, out match2))
                  {
                    // This continue resumes the Global while loop, not the switch, so the next
                    // GlobalSection or EndGlobal is read.
                    continue;
                  }
                  throw new ApplicationException(String.Format("Unexpected line: {0}", line));

                case "ProjectConfigurationPlatforms":

                  // Entries keep file order and duplicates; RemoveProjects later filters them by
                  // the text before the first '.' in each key.
                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    string key;
                    string value;
                    var matched = MatchKeyValue(line, out key, out value);
                    if (!matched)
                    {
                      break;
                    }
                    projectConfigurationPlatforms.Add(new KeyValuePair<string, string>(key, value));
                  }
                  if (TryMatch(line, endGlobalSectionRegex, out match2))
                  {
                    continue;
                  }
                  throw new ApplicationException(String.Format("Unexpected line: {0}", line));

                case "SolutionProperties":

                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    string key;
                    string value;
                    var matched = MatchKeyValue(line, out key, out value);
                    if (!matched)
                    {
                      break;
                    }
                    solutionProperties.Add(new KeyValuePair<string, string>(key, value));
                  }
                  if (TryMatch(line, endGlobalSectionRegex, out match2))
                  {
                    continue;
                  }
                  throw new ApplicationException(String.Format("Unexpected line: {0}", line));

                // Each entry maps a child's GUID (key) to its parent folder's GUID (value);
                // RemoveProjects and RemoveEmptyFolders rely on that orientation.
                case "NestedProjects":

                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    string key;
                    string value;
                    var matched = MatchKeyValue(line, out key, out value);
                    if (!matched)
                    {
                      break;
                    }
                    projectToFolderMap.Add(new KeyValuePair<string, string>(key, value));
                  }
                  if (TryMatch(line, endGlobalSectionRegex, out match2))
                  {
                    continue;
                  }
                  throw new ApplicationException(String.Format("Unexpected line: {0}", line));

                case "DPCodeReviewSolutionGUID":

                  while (true)
                  {
                    line = reader.ReadLineSkipEmpty();
                    string key;
                    string value;
                    var matched = MatchKeyValue(line, out key, out value);
                    if (!matched)
                    {
                      break;
                    }
                    dpCodeReviewSolutionGuids.Add(new KeyValuePair<string, string>(key, value));
                  }
                  if (TryMatch(line, endGlobalSectionRegex, out match2))
                  {
                    continue;
                  }
                  throw new ApplicationException(String.Format("Unexpected line: {0}", line));

                default:
                  throw new ApplicationException(String.Format("Unknown section type: {0} on line:\n{1}", sectionType, line));
                }
              }
              else
              {
                throw new ApplicationException(String.Format("Unexpected line: {0}", line));
              }
            }
          }
          else
          {
            // Key/value lines are accepted only before the first Project block and are discarded,
            // so Write does not reproduce them.
            string key;
            string value;
            if (projects.Count == 0 && MatchKeyValue(line, out key, out value))
            {
              continue;
            }
            throw new ApplicationException(String.Format("Unexpected line: {0}", line));
          }

          // Ends after a complete entry when nothing remains, without another ReadLineSkipEmpty
          // call.
          if (reader.EndOfStream)
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Serialise the solution to a .sln file
    /// </summary>
    /// <exception cref="System.ApplicationException"></exception>
    public void Write(string filePath)
    {
      // The existing file is deleted first; only an IOException from the delete is wrapped in an
      // ApplicationException.
      if (File.Exists(filePath))
      {
        try
        {
          File.Delete(filePath);
        }
        catch (IOException exception)
        {
          throw new ApplicationException(String.Format("Output solution file already exists, but it can't be deleted: {0}", exception.Message) , exception);
        }
      }

      using (var writer = new StreamWriter(filePath))
      {
        // The header is fixed, so whatever second line Read met, the output carries the 2012
        // comment.
        writer.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
        writer.WriteLine("# Visual Studio 2012");

        // Solution folders are written too, because this walks the full list rather than the
        // Projects property.
        foreach (var project in projects)
        {
          writer.WriteLine("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"", project.Type, project.Name, project.FilePath, project.Guid);
          if (!project.SolutionDependencies.IsEmpty())
          {
            writer.WriteLine("\tProjectSection(ProjectDependencies) = postProject");

            foreach (var dependency in project.SolutionDependencies)
            {
              // Both sides carry the same GUID, matching what Read keeps from each dependency
              // line.
              writer.WriteLine("\t\t{0} = {0}", dependency);
            }
            writer.WriteLine("\tEndProjectSection");
          }
          if (!project.SolutionItems.IsEmpty())
          {
            writer.WriteLine("\tProjectSection(SolutionItems) = preProject");

            foreach (var item in project.SolutionItems)
            {
              writer.WriteLine("\t\t{0} = {1}", item.Key, item.Value);
            }
            writer.WriteLine("\tEndProjectSection");
          }
          writer.WriteLine("EndProject");
        }

        // All five global sections are written in this fixed order even when empty, whatever order
        // or presence they had in the input.
        writer.WriteLine("Global");
        writer.WriteLine("\tGlobalSection(SolutionConfigurationPlatforms) = preSolution");
        foreach (var entry in solutionConfigurationPlatforms)
        {
          writer.WriteLine("\t\t{0} = {0}", entry);
        }
        writer.WriteLine("\tEndGlobalSection");

        writer.WriteLine("\tGlobalSection(ProjectConfigurationPlatforms) = postSolution");
        foreach (var entry in projectConfigurationPlatforms)
        {
          writer.WriteLine("\t\t{0} = {1}", entry.Key, entry.Value);
        }
        writer.WriteLine("\tEndGlobalSection");

        writer.WriteLine("\tGlobalSection(SolutionProperties) = preSolution");
        foreach (var entry in solutionProperties)
        {
          writer.WriteLine("\t\t{0} = {1}", entry.Key, entry.Value);
        }
        writer.WriteLine("\tEndGlobalSection");

        writer.WriteLine("\tGlobalSection(NestedProjects) = preSolution");
        foreach (var entry in projectToFolderMap)
        {
          writer.WriteLine("\t\t{0} = {1}", entry.Key, entry.Value);
        }
        writer.WriteLine("\tEndGlobalSection");

        writer.WriteLine("\tGlobalSection(DPCodeReviewSolutionGUID) = preSolution");
        foreach (var entry in dpCodeReviewSolutionGuids)
        {
          writer.WriteLine("\t\t{0} = {1}", entry.Key, entry.Value);
        }
        writer.WriteLine("\tEndGlobalSection");

        writer.WriteLine("EndGlobal");
      }
    }

    /// <summary>
    /// Read the project dependencies from the project files of all the projects (use Solution.GetProjectByName() to find a project by its project-name)
    /// </summary>
    public void ReadDependencies()
    {
      // Read must have run first to set solutionPath; each project's FilePath is combined with
      // this directory.
      string solutionDirectory = Path.GetDirectoryName(solutionPath);
      foreach (var project in projects)
      {
        // Folders return early inside Project.ReadDependencies; the first project that throws
        // stops the loop, leaving later projects unread.
        project.ReadDependencies(solutionDirectory);
      }
    }

    /// <summary>
    /// Find a project by its name, e.g. RENNOTIX_Vector
    /// </summary>
    public Project GetProjectByName(string name)
    {
      Project project;
      // Solution folders are never in this map, so they cannot be found by name; an unknown name
      // yields null.
      if (!nameToProjectMap.TryGetValue(name, out project))
      {
        return null;
      }
      return project;
    }

    /// <summary>
    /// Find a project by its GUID, e.g. {90FA177F-51AF-4FD9-B8B8-89DC73D5730E}
    /// </summary>
    public Project GetProjectByGuid(string guid)
    {
      Project project;
      // The lookup ignores case, so GUIDs differing only in letter case find the same project.
      if (!guidToProjectMap.TryGetValue(guid, out project))
      {
        return null;
      }
      return project;
    }

    /// <summary>
    /// Remove the Project from the Solution (it will get serialised out that way when the .sln is written)
    /// </summary>
    public void RemoveProjects(HashSet<Project> projectsToRemove)
    {
      // Uses the default case-sensitive comparer, so the GUID filters at the end of this method
      // match exact case only; two projects to remove with the same GUID make ToDictionary throw.
      var projectsToRemoveGuidToProjectMap = projectsToRemove.ToDictionary(project => project.Guid, project => project);

      // first remove any references to the projects we are removing that may occur within the projects' solutionDependencies
      foreach (var project in Projects.Where(project => !projectsToRemove.Contains(project)))
      {
        // Projects excludes solution folders, so only ordinary projects that remain get the
        // removed GUIDs stripped from their dependency sets.
        project.RemoveProjects(projectsToRemove);
      }

      foreach (var project in projectsToRemove)
      {
        if (guidToProjectMap.ContainsKey(project.Guid))
        {
          guidToProjectMap.Remove(project.Guid);
        }
        if (nameToProjectMap.ContainsKey(project.Name))
        {
          nameToProjectMap.Remove(project.Name);
        }
      }
      // Project does not override Equals, so this removes by reference identity, not by GUID.
      projects.RemoveAll(projectsToRemove.Contains);

      // remove build instructions (these are linked to the project's GUIDs, rather than to the project itself)
      bool HasGuidMatch(KeyValuePair<string, string> kvp)
      {
        // Example: key "{A}.Debug|Win32.ActiveCfg" gives "{A}"; each key needs a '.', since the
        // substring end comes from IndexOf.
        var key = kvp.Key;
        var index = key.IndexOf('.');
        var guid = key.Substring(0, index);
        return projectsToRemoveGuidToProjectMap.ContainsKey(guid);
      }
      projectConfigurationPlatforms.RemoveAll(HasGuidMatch);

      // Drops entries where a removed project is the child; entries naming it as the parent stay.
      projectToFolderMap.RemoveAll(kvp => projectsToRemoveGuidToProjectMap.ContainsKey(kvp.Key));
    }

    /// <summary>
    /// Solution folders with no child items (i.e. no solution items or projects) are useless. Remove them. Unless the empty solution folder is the parent for a project, in which case keep the folder so as not to orphan the project.
    /// </summary>
    public void RemoveEmptyFolders()
    {
      // Repeats because removing a folder also drops its own nesting entry, which can leave its
      // parent unreferenced. Example: empty folder B nested in itemless folder A: pass one removes
      // B and the entry B→A, pass two removes A, pass three finds nothing.
      bool refresh;
      do
      {
        var solutionFoldersToRemove = new HashSet<string>();
        // Candidates are folders without solution items; whether they have children is checked
        // next.
        foreach (var project in projects.Where(project => project.IsSolutionFolder && !project.HasSolutionItems))
        {
          solutionFoldersToRemove.Add(project.Guid);
        }

        // A folder named as the parent in any nesting entry is kept, whether its child is a
        // project or another folder.
        var solutionFoldersToKeep = new HashSet<string>();
        foreach (var kvp in projectToFolderMap.Where(kvp => !solutionFoldersToKeep.Contains(kvp.Value)))
        {
          solutionFoldersToKeep.Add(kvp.Value);
        }
        solutionFoldersToRemove.RemoveWhere(solutionFoldersToKeep.Contains);

        var projectsToRemove = new HashSet<Project>(projects.Where(project => solutionFoldersToRemove.Contains(project.Guid)));
        RemoveProjects(projectsToRemove);

        // The loop stops on the first pass that finds nothing to remove.
        refresh = !solutionFoldersToRemove.IsEmpty();
      } while (refresh);
    }

    /// <summary>
    /// Enumerate projects (i.e. not including solution folders)
    /// </summary>
    public IEnumerable<Project> Projects
    {
      get
      {
        // Filtered afresh on each enumeration, so it reflects later additions and removals.
        return projects.Where(project => !project.IsSolutionFolder);
      }
    }

    private static void DemandString(StreamReader reader, string demandedString)
    {
      var line = reader.ReadLineSkipEmpty();
      // Ordinal comparison of the whole line, so leading or trailing whitespace makes it fail.
      if (line != demandedString)
      {
        throw new ApplicationException(string.Format("Expected line:\n{0}\nRead line:\n{1}\n", demandedString, line));
      }
    }

    private static bool TryMatch(string input, Regex regex, out Match match)
    {
      // Regex.Match returns a Match object even on failure, so success is reported through the
      // return value.
      match = regex.Match(input);
      return match.Success;
    }

    private static bool MatchIdenticalKeyValue(string input, out string key)
    {
      key = null;
      // Splits at the first '='; both sides are trimmed of spaces and tabs only.
      var index = input.IndexOf('=');
      if (index == -1)
      {
        return false;
      }
      var key1 = input.Substring(0, index).Trim(' ', '\t');
      var key2 = input.Substring(index+1).Trim(' ', '\t');
      if (key1 != key2)
      {
        return false;
      }
      key = key1;
      return true;
    }

    /// <summary>
    /// Example: "\t\tA = B = C" gives key "A" and value "B = C", because only the first '=' splits.
    /// </summary>
    private static bool MatchKeyValue(string input, out string projectConfiguration, out string value)
    {
      projectConfiguration = null;
      value = null;
      var index = input.IndexOf('=');
      if (index == -1)
      {
        return false;
      }
      projectConfiguration = input.Substring(0, index).Trim(' ', '\t');
      value = input.Substring(index+1).Trim(' ', '\t');
      return true;
    }

    private void AddProject(Project project)
    {
      // Folders go into the list and the GUID map but not the name map, so folders may share names
      // with each other.
      projects.Add(project);

      guidToProjectMap.Add(project.Guid, project);
      if (!project.IsSolutionFolder)
      {
        nameToProjectMap.Add(project.Name, project);
      }
    }

    /// <summary>
    /// GUID keys ignore case under the invariant culture; names compare exactly.
    /// </summary>
    readonly Dictionary<string, Project> guidToProjectMap = new Dictionary<string, Project>(StringComparer.InvariantCultureIgnoreCase);
    readonly Dictionary<string, Project> nameToProjectMap = new Dictionary<string, Project>();
    /// <summary>
    /// Holds projects and solution folders in file order, which Write preserves.
    /// </summary>
    readonly List<Project> projects = new List<Project>();

    /// <summary>
    /// These five lists mirror the Global sections in file order; Write emits them in that order,
    /// less what RemoveProjects prunes.
    /// </summary>
    readonly List<string> solutionConfigurationPlatforms = new List<string>();
    readonly List<KeyValuePair<string,string>> projectConfigurationPlatforms = new List<KeyValuePair<string, string>>();
    readonly List<KeyValuePair<string, string>> solutionProperties = new List<KeyValuePair<string, string>>();
    readonly List<KeyValuePair<string, string>> projectToFolderMap = new List<KeyValuePair<string, string>>();
    readonly List<KeyValuePair<string, string>> dpCodeReviewSolutionGuids = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Set by Read; ReadDependencies depends on it.
    /// </summary>
    string solutionPath;
  }
}
