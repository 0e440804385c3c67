using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;

namespace RENNOTIX.ToolsBase.VSUtils
{
  /// <summary>
  /// One entry from a solution file. Solution folders are also held as Project objects and differ
  /// only by their type GUID.
  /// </summary>
  public class Project
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public Project(string type, string name, string path, string guid)
    {
      Type = type;
      Name = name;
      FilePath = path;
      Guid = guid;
    }

    /// <summary>
    /// Read the project dependencies from the project file.
    /// </summary>
    /// <exception cref="System.Xml.XmlException"
    /// <exception cref="System.IO.IOException"
    /// <exception cref="System.ApplicationException"
    public void ReadDependencies(string solutionPath)
    {
      // Solution folders have no project file, so they return before the existence check and the
      // project file is never opened.
      if (IsSolutionFolder)
      {
        return;
      }

      // FilePath is relative to the solution's directory, so the caller must pass that directory
      // and not the solution file path.
      var projectFilePath = Path.Combine(solutionPath, FilePath);
      if (!File.Exists(projectFilePath))
      {
        throw new ApplicationException(String.Format("Project file does not exist: {0}", projectFilePath));
      }

      using (var projectFile = new FileStream(projectFilePath, FileMode.Open, FileAccess.Read))
      {
        var document = new XmlDocument();
        document.Load(projectFile);

        var extension = Path.GetExtension(projectFilePath);
        switch (extension)
        {
        case ".csproj":
        case ".vcxproj":
          {
            var nsmgr = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement == null)
            {
              return;
            }
            // XPath cannot match elements in a default namespace without a prefix, so the root's
            // namespace URI (empty when there is none) is bound to "msbuild". The prefix name is local to this query.
            nsmgr.AddNamespace("msbuild", document.DocumentElement.NamespaceURI);
            var projectReferences = document.SelectNodes("/msbuild:Project/msbuild:ItemGroup/msbuild:ProjectReference/msbuild:Project", nsmgr);
            if (projectReferences == null)
            {
              return;
            }

            foreach (XmlNode projectReference in projectReferences)
            {
              // The inner text of ProjectReference/Project is the referenced project's GUID.
              // Repeated GUIDs fold into one entry because the field is a set.
              projectDependencies.Add(projectReference.InnerText);
            }
          }
          break;

        case ".vcproj":
          {
            var nsmgr = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement == null)
            {
              return;
            }

            // The older .vcproj format uses no XML namespace, so plain element paths match and the
            // namespace manager holds no prefixes.
            var projectReferences = document.SelectNodes("/VisualStudioProject/References/ProjectReference", nsmgr);
            if (projectReferences == null)
            {
              return;
            }

            foreach (XmlNode projectReference in projectReferences)
            {
              if (projectReference.Attributes == null)
              {
                continue;
              }
              var projectIdentifier = projectReference.Attributes.GetNamedItem("ReferencedProjectIdentifier");
              if (projectIdentifier != null)
              {
                // References without a ReferencedProjectIdentifier attribute are skipped silently
                // rather than treated as errors.
                projectDependencies.Add(projectIdentifier.Value);
              }
            }
          }
          break;

        default:
          // Any other extension fails the whole read, including project files that exist but use
          // an unlisted format.
          throw new ApplicationException(String.Format("Unknown project type: {0}", extension));
        }
      }
    }

    /// <summary>
    /// Add a project dependency to this project (this assures that when this project is built the dependency will be built as well)
    /// </summary>
    public void AddSolutionDependency(string guid)
    {
      // A GUID that is already present is ignored, so repeated lines in a ProjectDependencies
      // section write back once.
      if (!solutionDependencies.Contains(guid))
      {
        solutionDependencies.Add(guid);
      }
    }

    /// <summary>
    /// Add a solution-item file
    /// </summary>
    public void AddSolutionItem(string key, string value)
    {
      // Items keep their read order and duplicates are kept, so Write emits them exactly as they
      // were added.
      solutionItems.Add(new KeyValuePair<string, string>(key, value));
    }

    // properties

    /// <summary>
    /// The project's unique ID, e.g. {B14CE7FD-444D-3457-B43C-357695D39096}
    /// </summary>
    public string Guid { get; private set; }
    /// <summary>
    /// The file path to the project e.g. "Aspects\RENNOTIX_Vector\RENNOTIX_Vector.csproj"
    /// </summary>
    public string FilePath { get; private set; }
    /// <summary>
    /// The project's name; e.g. RENNOTIX_Vector. Must be unique, for now
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// The project's type - GUID representing the project type, e.g. {90FA177F-51AF-4FD9-B8B8-89DC73D5730E} is an International project type
    /// </summary>
    public string Type { get; private set; }

    /// <summary>
    /// Whether this project represents a solution folder
    /// </summary>
    public bool IsSolutionFolder
    {
      get
      {
        // This is the fixed project-type GUID that marks a solution folder. The comparison is
        // exact and case-sensitive.
        return Type == "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
      }
    }

    /// <summary>
    /// Enumerate the project's dependencies (in the form of GUIDs)
    /// </summary>
    public IEnumerable<string> SolutionDependencies
    {
      get
      {
        return solutionDependencies;
      }
    }

    /// <summary>
    /// Whether the project has any solution items (normally non-code files like .ncb etc)
    /// </summary>
    public bool HasSolutionItems
    {
      get
      {
        return !EnumerableUtil.IsEmpty(solutionItems);
      }
    }

    /// <summary>
    /// Enumerate the project's solution items (I think these are normally non-code files like .ncb files etc.)
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> SolutionItems
    {
      get
      {
        return solutionItems;
      }
    }

    /// <summary>
    /// Enumerate the project's dependencies (both its solution dependencies and its project dependencies)
    /// </summary>
    public IEnumerable<string> Dependencies
    {
      get
      {
        // A new set is built on every call, so callers get a snapshot without duplicates that
        // merges both sources. Later changes to either source do not show in it.
        var dependencies = new HashSet<string>();
        dependencies.UnionWith(solutionDependencies);
        dependencies.UnionWith(projectDependencies);
        return dependencies;
      }
    }

    /// <summary>
    /// Remove the projects
    /// </summary>
    public void RemoveProjects(HashSet<Project> projectsToRemove)
    {
      // Only dependency GUIDs are pruned. Solution items are left unchanged.
      foreach (var project in projectsToRemove.Where(project => solutionDependencies.Contains(project.Guid)))
      {
        solutionDependencies.Remove(project.Guid);
      }
      foreach (var project in projectsToRemove.Where(project => projectDependencies.Contains(project.Guid)))
      {
        projectDependencies.Remove(project.Guid);
      }
    }

    // fields

    readonly HashSet<String> solutionDependencies = new HashSet<string>();
    readonly HashSet<string> projectDependencies = new HashSet<string>();
    readonly List<KeyValuePair<string, string>> solutionItems = new List<KeyValuePair<string, string>>();
  }
}
