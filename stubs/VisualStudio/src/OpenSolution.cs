// Stands in for Visual Studio's solution (EnvDTE.Solution, SolutionBuild and its configurations):
// Open reads a .sln file - its projects and solution folders (NestedProjects), its solution
// configurations (SolutionConfigurationPlatforms) and which projects build in each
// (ProjectConfigurationPlatforms "<project>.<configuration>.Build.0"). The configuration made
// active is kept for the next Open of the same file, as Visual Studio keeps it beside the
// solution. Members no caller uses throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;

namespace VisualStudio
{
	public class OpenSolution : Solution
	{
		private const string SolutionFolderType = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
		private static readonly Regex ProjectLine = new Regex("^Project\\(\"(\\{[^}]+\\})\"\\)\\s*=\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"\\s*,\\s*\"(\\{[^}]+\\})\"");
		private static readonly Regex SectionLine = new Regex("^\\s*GlobalSection\\((\\w+)\\)");
		private static readonly Regex EntryLine = new Regex("^\\s*(.+?)\\s*=\\s*(.*?)\\s*$");

		private readonly Dictionary<string, string> activeConfigurations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string fullName;
		private List<SolutionProject> projects = new List<SolutionProject>();
		private SolutionBuildState build = new SolutionBuildState(new List<BuildConfiguration>());

		internal IEnumerable<SolutionProject> AllProjects { get { return projects; } }

		public SolutionBuild SolutionBuild { get { return build; } }

		public void Open(string FileName)
		{
			Close(false);
			fullName = Path.GetFullPath(FileName);
			var byGuid = new Dictionary<string, SolutionProject>(StringComparer.OrdinalIgnoreCase);
			var configurationNames = new List<string>();
			var buildEntries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var nested = new List<KeyValuePair<string, string>>();
			string section = null;

			foreach (string line in File.ReadAllLines(fullName))
			{
				Match match = ProjectLine.Match(line);
				if (match.Success)
				{
					bool isFolder = match.Groups[1].Value.Equals(SolutionFolderType, StringComparison.OrdinalIgnoreCase);
					string guid = match.Groups[4].Value;
					var project = isFolder
						? new SolutionProject(this, guid, match.Groups[2].Value, Constants.vsProjectKindSolutionItems, guid, null)
						: new SolutionProject(this, guid, match.Groups[2].Value, match.Groups[1].Value.ToUpperInvariant(), match.Groups[3].Value, LocalPath(Path.GetDirectoryName(fullName), match.Groups[3].Value));
					projects.Add(project);
					byGuid[project.Guid] = project;
					continue;
				}
				match = SectionLine.Match(line);
				if (match.Success)
					section = match.Groups[1].Value;
				else if (line.Trim() == "EndGlobalSection")
					section = null;
				else if (section != null && (match = EntryLine.Match(line)).Success)
				{
					if (section == "SolutionConfigurationPlatforms")
						configurationNames.Add(match.Groups[1].Value);
					else if (section == "ProjectConfigurationPlatforms")
						buildEntries.Add(match.Groups[1].Value);
					else if (section == "NestedProjects")
						nested.Add(new KeyValuePair<string, string>(match.Groups[1].Value, match.Groups[2].Value));
				}
			}

			// A nested project is reached through its solution folder only.
			foreach (KeyValuePair<string, string> pair in nested)
			{
				byGuid[pair.Key].Folder = byGuid[pair.Value];
				byGuid[pair.Value].Items.Add(new ProjectFileItem(pair.Key, Constants.vsProjectItemKindSubProject, null, byGuid[pair.Key]));
			}
			foreach (SolutionProject project in projects)
				project.Load();

			var configurations = new List<BuildConfiguration>();
			foreach (string name in configurationNames)
			{
				var contexts = projects.Where(p => p.Kind != Constants.vsProjectKindSolutionItems)
					.Select(p => new BuildContext(p.UniqueName, buildEntries.Contains(p.Guid + "." + name + ".Build.0")));
				configurations.Add(new BuildConfiguration(this, name, contexts.ToList()));
			}
			build = new SolutionBuildState(configurations);
			string active;
			activeConfigurations.TryGetValue(fullName, out active);
			build.Active = configurations.FirstOrDefault(c => c.Key == active) ?? configurations.FirstOrDefault();
		}

		/// <summary>
		/// SaveFirst is ignored and nothing is ever written, unlike Visual Studio, which saves the
		/// solution first when SaveFirst is true. The configuration remembered for this file in
		/// activeConfigurations survives the close.
		/// </summary>
		public void Close(bool SaveFirst)
		{
			fullName = null;
			projects = new List<SolutionProject>();
			build = new SolutionBuildState(new List<BuildConfiguration>());
		}

		public IEnumerator GetEnumerator()
		{
			return projects.Where(p => p.Folder == null).GetEnumerator();
		}

		internal void Activate(BuildConfiguration configuration)
		{
			activeConfigurations[fullName] = configuration.Key;
			build.Active = configuration;
		}

		// A path as a solution or project file writes it (relative, '\'), made full for this machine.
		internal static string LocalPath(string folder, string path)
		{
			return Path.GetFullPath(Path.Combine(folder, path.Replace('\\', Path.DirectorySeparatorChar)));
		}

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public DTE Parent { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
		public Properties Properties { get { throw new NotImplementedException(); } }
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string get_TemplatePath(string ProjectType) { throw new NotImplementedException(); }
		public string FullName { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public Globals Globals { get { throw new NotImplementedException(); } }
		public AddIns AddIns { get { throw new NotImplementedException(); } }
		public object get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool IsOpen { get { throw new NotImplementedException(); } }
		public Projects Projects { get { throw new NotImplementedException(); } }
		public Project Item(object index) { throw new NotImplementedException(); }
		public void SaveAs(string FileName) { throw new NotImplementedException(); }
		public Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) { throw new NotImplementedException(); }
		public Project AddFromFile(string FileName, bool Exclusive) { throw new NotImplementedException(); }
		public void Remove(Project proj) { throw new NotImplementedException(); }
		public void Create(string Destination, string Name) { throw new NotImplementedException(); }
		public ProjectItem FindProjectItem(string FileName) { throw new NotImplementedException(); }
		public string ProjectItemsTemplatePath(string ProjectKind) { throw new NotImplementedException(); }
	}

	public class SolutionBuildState : SolutionBuild
	{
		private readonly BuildConfigurationList configurations;

		internal SolutionBuildState(List<BuildConfiguration> configurations)
		{
			this.configurations = new BuildConfigurationList(configurations);
		}

		internal BuildConfiguration Active { get; set; }

		public SolutionConfiguration ActiveConfiguration { get { return Active; } }
		public SolutionConfigurations SolutionConfigurations { get { return configurations; } }

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public Solution Parent { get { throw new NotImplementedException(); } }
		public BuildDependencies BuildDependencies { get { throw new NotImplementedException(); } }
		public vsBuildState BuildState { get { throw new NotImplementedException(); } }
		public int LastBuildInfo { get { throw new NotImplementedException(); } }
		public object StartupProjects { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public void Build(bool WaitForBuildToFinish) { throw new NotImplementedException(); }
		public void Debug() { throw new NotImplementedException(); }
		public void Deploy(bool WaitForDeployToFinish) { throw new NotImplementedException(); }
		public void Clean(bool WaitForCleanToFinish) { throw new NotImplementedException(); }
		public void Run() { throw new NotImplementedException(); }
		public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish) { throw new NotImplementedException(); }
	}

	public class BuildConfigurationList : SolutionConfigurations
	{
		private readonly List<BuildConfiguration> configurations;

		internal BuildConfigurationList(List<BuildConfiguration> configurations)
		{
			this.configurations = configurations;
		}

		public IEnumerator GetEnumerator()
		{
			return configurations.GetEnumerator();
		}

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public SolutionBuild Parent { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public SolutionConfiguration Item(object index) { throw new NotImplementedException(); }
		public SolutionConfiguration Add(string NewName, string ExistingName, bool Propagate) { throw new NotImplementedException(); }
	}

	// One "<Name>|<Platform>" solution configuration.
	public class BuildConfiguration : SolutionConfiguration2
	{
		private readonly OpenSolution solution;
		private readonly BuildContextList contexts;

		internal BuildConfiguration(OpenSolution solution, string key, List<BuildContext> contexts)
		{
			this.solution = solution;
			this.contexts = new BuildContextList(contexts);
			Key = key;
		}

		internal string Key { get; private set; }

		public string Name { get { return Key.Split('|')[0]; } }
		public string PlatformName { get { return Key.Split('|').Last(); } }
		public SolutionContexts SolutionContexts { get { return contexts; } }

		public void Activate()
		{
			solution.Activate(this);
		}

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public SolutionConfigurations Collection { get { throw new NotImplementedException(); } }
		public void Delete() { throw new NotImplementedException(); }
	}

	public class BuildContextList : SolutionContexts
	{
		private readonly List<BuildContext> contexts;

		internal BuildContextList(List<BuildContext> contexts)
		{
			this.contexts = contexts;
		}

		// By the project's unique name; null for a name that is no project of the solution.
		public SolutionContext Item(object index)
		{
			// The index must be a project's unique name. Visual Studio's collection also takes a
			// numeric index as a position, but here a number throws InvalidCastException as soon
			// as there is a context to compare it with.
			return contexts.FirstOrDefault(c => c.ProjectName == (string)index);
		}

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public SolutionConfiguration Parent { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}

	// Whether one project builds in one solution configuration.
	public class BuildContext : SolutionContext
	{
		internal BuildContext(string projectName, bool shouldBuild)
		{
			ProjectName = projectName;
			ShouldBuild = shouldBuild;
		}

		public string ProjectName { get; private set; }
		/// <summary>
		/// Setting ShouldBuild changes only this object: the .sln file is not written, and the next
		/// Open reads the Build.0 entries again. In Visual Studio, the change goes into the
		/// solution's configuration.
		/// </summary>
		public bool ShouldBuild { get; set; }

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public SolutionContexts Collection { get { throw new NotImplementedException(); } }
		public string ConfigurationName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string PlatformName { get { throw new NotImplementedException(); } }
		public bool ShouldDeploy { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}
}
