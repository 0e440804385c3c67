// Stands in for Visual Studio's projects and project items (EnvDTE.Project, ProjectItem,
// ProjectItems): a solution folder holds its nested projects; a project file (.vcxproj, .csproj)
// holds the files its item groups include, under the filters (folders) its ".filters" file gives
// them, and the projects it references (ProjectReference). Members no caller uses throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE;

namespace VisualStudio
{
	public class SolutionProject : Project
	{
		private static readonly string[] NoFileItems = { "ProjectConfiguration", "ProjectReference", "Reference", "Filter", "Folder" };

		private readonly OpenSolution solution;
		private readonly string name;
		private readonly string kind;
		private readonly string uniqueName;
		private readonly string fileName;
		private readonly List<string> referencedFiles = new List<string>();

		internal SolutionProject(OpenSolution solution, string guid, string name, string kind, string uniqueName, string fileName)
		{
			this.solution = solution;
			Guid = guid;
			this.name = name;
			this.kind = kind;
			this.uniqueName = uniqueName;
			this.fileName = fileName;
			Items = new ProjectItemList();
		}

		internal string Guid { get; private set; }
		internal SolutionProject Folder { get; set; }
		internal ProjectItemList Items { get; private set; }

		/// <summary>
		/// Setting the name throws in this stub, whereas setting Name on an EnvDTE Project renames
		/// the project.
		/// </summary>
		public string Name { get { return name; } set { throw new NotImplementedException(); } }
		public string Kind { get { return kind; } }
		public string UniqueName { get { return uniqueName; } }
		public ProjectItems ProjectItems { get { return Items; } }

		// The project's references to other projects of the solution.
		public object Object
		{
			get
			{
				// EnvDTE gives the language's own project object here; this stub builds a new
				// object on each call from the ProjectReference paths read by Load, each matched
				// by file name without regard to case, and a reference that matches no project of
				// the solution yields null in that sequence.
				return new LanguageProject(referencedFiles.Select(file =>
					solution.AllProjects.FirstOrDefault(p => string.Equals(p.fileName, file, StringComparison.OrdinalIgnoreCase))));
			}
		}

		// Reads the project file, if the project has one and it is there.
		internal void Load()
		{
			if (fileName == null || !File.Exists(fileName))
				return;

			string folder = Path.GetDirectoryName(fileName);
			var filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (File.Exists(fileName + ".filters"))
			{
				foreach (XElement item in IncludeItems(fileName + ".filters"))
				{
					XElement filter = item.Elements().FirstOrDefault(e => e.Name.LocalName == "Filter");
					if (filter != null)
						filters[item.Attribute("Include").Value] = filter.Value;
				}
			}

			foreach (XElement item in IncludeItems(fileName))
			{
				string include = item.Attribute("Include").Value;
				if (item.Name.LocalName == "ProjectReference")
					referencedFiles.Add(OpenSolution.LocalPath(folder, include));
				else if (!NoFileItems.Contains(item.Name.LocalName))
				{
					string path = OpenSolution.LocalPath(folder, include);
					string filter;
					filters.TryGetValue(include, out filter);
					FilterItems(filter).Add(new ProjectFileItem(Path.GetFileName(path), Constants.vsProjectItemKindPhysicalFile, path, null));
				}
			}
		}

		private static IEnumerable<XElement> IncludeItems(string file)
		{
			return XDocument.Load(file).Root.Elements().Where(e => e.Name.LocalName == "ItemGroup")
				.Elements().Where(e => e.Attribute("Include") != null);
		}

		// The items of a filter such as "Source Files\Core", made on first use; the project's own for none.
		private ProjectItemList FilterItems(string filter)
		{
			ProjectItemList items = Items;
			foreach (string part in (filter ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
			{
				ProjectFileItem folder = items.Items.FirstOrDefault(i => i.Kind == Constants.vsProjectItemKindVirtualFolder && i.Name == part);
				if (folder == null)
				{
					folder = new ProjectFileItem(part, Constants.vsProjectItemKindVirtualFolder, null, null);
					items.Add(folder);
				}
				items = folder.Items;
			}
			return items;
		}

		// Not called by the code that uses this stand-in.
		public string FileName { get { throw new NotImplementedException(); } }
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public Projects Collection { get { throw new NotImplementedException(); } }
		public DTE DTE { get { throw new NotImplementedException(); } }
		public Properties Properties { get { throw new NotImplementedException(); } }
		public object get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public string FullName { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ConfigurationManager ConfigurationManager { get { throw new NotImplementedException(); } }
		public Globals Globals { get { throw new NotImplementedException(); } }
		public ProjectItem ParentProjectItem { get { throw new NotImplementedException(); } }
		public CodeModel CodeModel { get { throw new NotImplementedException(); } }
		public void SaveAs(string NewFileName) { throw new NotImplementedException(); }
		public void Save(string FileName) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
	}

	// A file, a filter (folder) or a project nested in a solution folder.
	public class ProjectFileItem : ProjectItem
	{
		private readonly string name;
		private readonly string kind;
		private readonly string fileName;
		private readonly Project subProject;

		internal ProjectFileItem(string name, string kind, string fileName, Project subProject)
		{
			this.name = name;
			this.kind = kind;
			this.fileName = fileName;
			this.subProject = subProject;
			Items = new ProjectItemList();
		}

		internal ProjectItemList Items { get; private set; }

		/// <summary>
		/// Setting the name throws in this stub, whereas setting Name on an EnvDTE ProjectItem
		/// renames the item.
		/// </summary>
		public string Name { get { return name; } set { throw new NotImplementedException(); } }
		public string Kind { get { return kind; } }
		public short FileCount { get { return (short)(fileName == null ? 0 : 1); } }
		public Project SubProject { get { return subProject; } }
		public ProjectItems ProjectItems { get { return Items; } }

		// An item has one file at most.
		public string get_FileNames(short index)
		{
			// The index is ignored: every index gives this item's one file, or null for a filter
			// or a nested project, whereas EnvDTE's FileNames uses the index to choose among an
			// item's files.
			return fileName;
		}

		// Not called by the code that uses this stand-in.
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ProjectItems Collection { get { throw new NotImplementedException(); } }
		public Properties Properties { get { throw new NotImplementedException(); } }
		public DTE DTE { get { throw new NotImplementedException(); } }
		public bool get_IsOpen(string ViewKind) { throw new NotImplementedException(); }
		public object Object { get { throw new NotImplementedException(); } }
		public object get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ConfigurationManager ConfigurationManager { get { throw new NotImplementedException(); } }
		public FileCodeModel FileCodeModel { get { throw new NotImplementedException(); } }
		public Document Document { get { throw new NotImplementedException(); } }
		public Project ContainingProject { get { throw new NotImplementedException(); } }
		public bool SaveAs(string NewFileName) { throw new NotImplementedException(); }
		public Window Open(string ViewKind) { throw new NotImplementedException(); }
		public void Remove() { throw new NotImplementedException(); }
		public void ExpandView() { throw new NotImplementedException(); }
		public void Save(string FileName) { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
	}

	public class ProjectItemList : ProjectItems
	{
		internal readonly List<ProjectFileItem> Items = new List<ProjectFileItem>();

		internal void Add(ProjectFileItem item)
		{
			Items.Add(item);
		}

		public int Count { get { return Items.Count; } }

		public IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		// Not called by the code that uses this stand-in.
		public object Parent { get { throw new NotImplementedException(); } }
		public DTE DTE { get { throw new NotImplementedException(); } }
		public string Kind { get { throw new NotImplementedException(); } }
		public Project ContainingProject { get { throw new NotImplementedException(); } }
		public ProjectItem Item(object index) { throw new NotImplementedException(); }
		public ProjectItem AddFromFile(string FileName) { throw new NotImplementedException(); }
		public ProjectItem AddFromTemplate(string FileName, string Name) { throw new NotImplementedException(); }
		public ProjectItem AddFromDirectory(string Directory) { throw new NotImplementedException(); }
		public ProjectItem AddFolder(string Name, string Kind) { throw new NotImplementedException(); }
		public ProjectItem AddFromFileCopy(string FilePath) { throw new NotImplementedException(); }
	}
}
