/*
 * Turns a plugin settings XML file into a WiX fragment that installs the plugin's files into
 * folders given by named paths, registry lookups or system folders. ImportFromPluginUpdater must
 * run first. It records named paths, registry searches, files and project locations, then
 * BuildDirectoryList turns each destination into a chain of DirectoryEntry objects kept in
 * directoryList. Save then writes the registry properties, the directory references, and one
 * component per file or project location, all inside a single ComponentGroup named after the
 * prefix. Bracketed macros are expanded through namedPaths, and one counter supplies the numeric
 * suffixes for generated ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace CreateModelViewer
{
	class PluginWixScript
	{
		/// <summary>
		/// Lets files and project locations go through the same directory resolution in
		/// BuildDirectoryList.
		/// </summary>
		interface IDestination
		{
			string Destination { get; set; }
			DirectoryEntry DestinationDirectory { get; set; }
		}

		private class FileEntry : IDestination
		{
			public string Source { get; set; }
			public string Destination { get; set; }
			public DirectoryEntry DestinationDirectory { get; set; }
		}

		private class ProjectLocationEntry : IDestination
		{
			public string Destination { get; set; }
			public DirectoryEntry DestinationDirectory { get; set; }
		}

		/// <summary>
		/// A registry value searched for at install time. Its Id, upper-cased, is also the macro
		/// name for the folder the value holds.
		/// </summary>
		private class RegistryEntry
		{
			public string Id { get; set; }
			public string RegistryRoot { get; set; }
			public string RegistryKey { get; set; }
			public string RegistryKeyProperty { get; set; }
		}

		/// <summary>
		/// One node of the target folder tree. Name is null for system folders, and a null
		/// ParentDirectory places the node under TARGETDIR in the output.
		/// </summary>
		private class DirectoryEntry
		{
			public string Name { get; set; }
			public string Id { get; set; }
			public DirectoryEntry ParentDirectory { get; set; }
		}

		/// <summary>
		/// Maps a macro, brackets included, to the text that replaces it.
		/// </summary>
		private class NamedPath
		{
			public readonly string Name;
			public readonly string Path;

			public NamedPath(string name, string path)
			{
				this.Name = name;
				this.Path = path;
			}
		}

		/// <summary>
		/// Windows Installer's per-user documents folder property. Expanded destinations that start
		/// with it are handled as per-user installs.
		/// </summary>
		private const string USER_DOCUMENTS = "[PersonalFolder]";
		private readonly string prefixID;
		/// <summary>
		/// Shared by component ids and generated directory ids, so every number is used only once
		/// within a script.
		/// </summary>
		private int idCounter;

		private readonly List<FileEntry> fileList = new List<FileEntry>();
		private readonly List<RegistryEntry> registryList = new List<RegistryEntry>();
		private readonly List<DirectoryEntry> directoryList = new List<DirectoryEntry>();
		private readonly List<ProjectLocationEntry> projectLocationList = new List<ProjectLocationEntry>();

		/// <summary>
		/// The constructor adds the system paths first; import then appends the plugin paths.
		/// </summary>
		private readonly List<NamedPath> namedPaths = new List<NamedPath>();

		public PluginWixScript(string prefixID)
		{
			this.prefixID = prefixID;
			AddSystemPaths();
		}

		/// <summary>
		/// Returns false on an unsupported Path type, on a path entry without Base or Path, or on
		/// an unknown registry base. Entries added before the failure stay in the lists. Path
		/// entries are read before files, so their macros are known when destinations are resolved.
		/// </summary>
		public bool ImportFromPluginUpdater(string pluginUpdaterFileName)
		{
			XmlDocument pluginUpdaterDocument = new XmlDocument();
			pluginUpdaterDocument.XmlResolver = null;
			pluginUpdaterDocument.Load(pluginUpdaterFileName);
			XmlNodeList pathNode = pluginUpdaterDocument.SelectNodes("/Plugin/Path");
			foreach(XmlNode node in pathNode)
			{
				if(node.Attributes["type"].Value == "path")
				{
					XmlNode baseNode = node.SelectSingleNode("Base");
					XmlNode pathValueNode = node.SelectSingleNode("Path");
					if(baseNode == null || pathValueNode == null)
					{
						Console.WriteLine("<Base> or <Path> tag not found.");
						return false;
					}
					// Base and Path are joined and expanded right away, so a path can use macros
					// defined earlier. For example, Base "[UserDocuments]" with Path "Plugins"
					// gives "[PersonalFolder]\Plugins".
					string basedirectory = Path.Combine(baseNode.InnerText.Trim(), pathValueNode.InnerText.Trim());
					basedirectory = this.ResolveMacro(basedirectory);

					string name = node.Attributes["ID"].Value;
					// Stored with brackets, so later text containing "[ID]" is replaced with this
					// folder.
					namedPaths.Add(new NamedPath("[" + name + "]", basedirectory));
				}
				else if(node.Attributes["type"].Value == "registry")
				{
					RegistryEntry registry = new RegistryEntry();
					// Upper-cased because TryGetRegistryEntry is called with upper-cased macro
					// names.
					registry.Id = node.Attributes["ID"].Value.ToUpper();
					foreach(XmlNode i in node.ChildNodes)
					{
						switch(i.Name)
						{
							case "Base":
								// Maps the settings file's hive names to WiX RegistrySearch roots;
								// any other value stops the import.
								switch(i.InnerText)
								{
									case "LocalMachine":
										registry.RegistryRoot = "HKLM";
										break;
									case "CurrentUser":
										registry.RegistryRoot = "HKCU";
										break;
									case "CurrentConfig":
									case "ClassesRoot":
										registry.RegistryRoot = "HKCR";
										break;
									default:
										Console.WriteLine("Invalid Registry base given: ." + i.InnerText);
										return false;
								}
								break;
							case "Path":
								registry.RegistryKey = i.InnerText;
								break;
							case "Key":
								registry.RegistryKeyProperty = i.InnerText;
								break;
						}
					}
					registryList.Add(registry);
				}
				else
				{
					Console.WriteLine("The Path node type is not supported: " + node.Attributes["type"].Value);
					return false;
				}
			}

			XmlNodeList fileNode = pluginUpdaterDocument.SelectNodes("/Plugin/File");
			foreach(XmlNode node in fileNode)
			{
				FileEntry file = new FileEntry();
				foreach(XmlNode i in node.ChildNodes)
				{
					switch(i.Name)
					{
						case "Source":
							// Makes the source relative to SourceDir. Without
							// RelativeToProjectPath="true" the file is taken from bin, so "x.dll"
							// becomes "SourceDir/bin/x.dll"; with it, the result is
							// "SourceDir/x.dll".
							var relative = i.Attributes.GetNamedItem("RelativeToProjectPath");
							file.Source = i.InnerText;
							if (relative == null || relative.Value != "true")
								file.Source = "bin/" + file.Source;
							file.Source = "SourceDir/" + file.Source;
							break;
						case "Destination":
							file.Destination = i.InnerText;
							break;
					}
				}
				fileList.Add(file);
			}

			// Each destination gets a component that writes projectselect.ini and buildselect.ini
			// there.
			XmlNodeList projectLocationNodes = pluginUpdaterDocument.SelectNodes("/Plugin/ProjectLocation/Destination");
			foreach(XmlNode node in projectLocationNodes)
			{
				var projectLocation = new ProjectLocationEntry();
				projectLocation.Destination = node.InnerText;
				projectLocationList.Add(projectLocation);
			}

			// Must run after all lists are filled, because registryList decides which macros
			// resolve to registry-backed folders.
			BuildDirectoryList();

			return true;
		}

		/// <summary>
		/// A component that installs into the user profile uses an HKCU value as its key path. The
		/// key ends with the component's id, so each component gets its own value.
		/// </summary>
		private void CreateKeyPathRegistryElement(XmlDocument document, string namespaceURI,
			XmlElement parentNode, string id)
		{
			XmlElement registry = document.CreateElement("RegistryValue", namespaceURI);
			registry.SetAttribute("Root", "HKCU");
			registry.SetAttribute("Key", @"Software\TelneBex\G2ModelViewer\" + id);
			registry.SetAttribute("Value", "Installed");
			registry.SetAttribute("Type", "string");
			registry.SetAttribute("KeyPath", "yes");
			parentNode.AppendChild(registry);
		}

		/// <summary>
		/// Adds a RemoveFolder for the component's folder and for each ancestor, walking up until
		/// it reaches a folder without a Name (a system folder) or the root. The ids end in _0, _1
		/// and so on, in the order of the walk.
		/// </summary>
		private void CreateUserFolderRemoveNodes(XmlDocument document, string namespaceURI,
			XmlElement parentNode, DirectoryEntry componentDirectory, string idString)
		{
			var removeFileDirectory = componentDirectory;
			for(int i = 0; removeFileDirectory != null && !EnumerableUtil.IsNullOrEmpty(removeFileDirectory.Name);
				removeFileDirectory = removeFileDirectory.ParentDirectory)
			{
				XmlElement removeElement = document.CreateElement("RemoveFolder", namespaceURI);
				removeElement.SetAttribute("Id", "RemoveFolderFor" + prefixID + "_file_" + idString + "_" + i);
				i++;
				removeElement.SetAttribute("On", "uninstall");
				removeElement.SetAttribute("Directory", removeFileDirectory.Id);
				parentNode.AppendChild(removeElement);
			}
		}

		/// <summary>
		/// Each call creates new GUIDs and advances the id counter. If no import has run, only an
		/// empty ComponentGroup is written.
		/// </summary>
		public void Save(string fileName)
		{
			XmlDocument document = new XmlDocument();
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
			namespaceManager.AddNamespace("Wix", "http://schemas.microsoft.com/wix/2006/wi");

			XmlElement wixNode = document.CreateElement("Wix", namespaceManager.LookupNamespace("Wix"));
			document.AppendChild(wixNode);

			XmlElement fragmentNode = document.CreateElement("Fragment", namespaceManager.LookupNamespace("Wix"));
			wixNode.AppendChild(fragmentNode);

			foreach(RegistryEntry registry in registryList)
			{
				// This property id equals the Id that GetOrCreateDirectoryEntryFromRegistryMacro
				// gives the matching directory, so the folder takes the value found by the search.
				// For example, prefix "Max15" with id "ROOT" gives "MAX15_ROOT".
				string registryID = this.prefixID.ToUpper() + "_" + registry.Id;

				XmlElement propertyNode = document.CreateElement("Property", namespaceManager.LookupNamespace("Wix"));
				propertyNode.SetAttribute("Id", registryID);
				fragmentNode.AppendChild(propertyNode);

				XmlElement registrySearchNode = document.CreateElement("RegistrySearch", namespaceManager.LookupNamespace("Wix"));
				registrySearchNode.SetAttribute("Id", this.prefixID + "_reg_" + registry.Id);
				registrySearchNode.SetAttribute("Root", registry.RegistryRoot);
				registrySearchNode.SetAttribute("Key", registry.RegistryKey);
				registrySearchNode.SetAttribute("Name", registry.RegistryKeyProperty);
				registrySearchNode.SetAttribute("Type", "raw");
				registrySearchNode.SetAttribute("Win64", "yes");
				propertyNode.AppendChild(registrySearchNode);
			}

			// Each directory goes in its own DirectoryRef pointing at its parent, or at TARGETDIR
			// at the top. System folders get no Name, so their Id alone names a standard folder.
			foreach(DirectoryEntry directory in directoryList)
			{
				XmlElement fragmentDirectory = document.CreateElement("DirectoryRef", namespaceManager.LookupNamespace("Wix"));
				string parent = directory.ParentDirectory == null ? "TARGETDIR" : directory.ParentDirectory.Id;
				fragmentDirectory.SetAttribute("Id", parent);
				fragmentNode.AppendChild(fragmentDirectory);

				XmlElement directoryElement = document.CreateElement("Directory", namespaceManager.LookupNamespace("Wix"));
				directoryElement.SetAttribute("Id", directory.Id);
				if(!EnumerableUtil.IsNullOrEmpty(directory.Name))
				{
					directoryElement.SetAttribute("Name", directory.Name);
				}
				fragmentDirectory.AppendChild(directoryElement);
			}

			XmlElement componentGroup = document.CreateElement("ComponentGroup", namespaceManager.LookupNamespace("Wix"));
			componentGroup.SetAttribute("Id", this.prefixID + "_CompGroup");
			fragmentNode.AppendChild(componentGroup);

			foreach(FileEntry file in fileList)
			{
				string idString = GenerateNewID();

				XmlElement component = document.CreateElement("Component", namespaceManager.LookupNamespace("Wix"));
				component.SetAttribute("Id", prefixID + "_comp_" + idString);
				component.SetAttribute("Directory", file.DestinationDirectory.Id);
				component.SetAttribute("Guid", Guid.NewGuid().ToString());
				component.SetAttribute("Win64", "yes");
				componentGroup.AppendChild(component);

				XmlElement fileNode = document.CreateElement("File", namespaceManager.LookupNamespace("Wix"));
				fileNode.SetAttribute("Id", prefixID + "_file_" + idString);
				fileNode.SetAttribute("Source", file.Source);
				component.AppendChild(fileNode);

				string destination = ResolveMacro(file.Destination);
				// Per-user files get a registry key path and folder cleanup; all other files use
				// the File element itself as the key path.
				if(IsUserPath(destination))
				{
					CreateKeyPathRegistryElement(document, namespaceManager.LookupNamespace("Wix"),
						component, prefixID + "_file_" + idString);
					CreateUserFolderRemoveNodes(document, namespaceManager.LookupNamespace("Wix"),
						component, file.DestinationDirectory, idString);
				}
				else
				{
					fileNode.SetAttribute("KeyPath", "yes");
				}
			}

			foreach(ProjectLocationEntry projectLocation in projectLocationList)
			{
				string idString = GenerateNewID();

				XmlElement component = document.CreateElement("Component", namespaceManager.LookupNamespace("Wix"));
				component.SetAttribute("Id", prefixID + "_ini_" + idString);
				component.SetAttribute("Directory", projectLocation.DestinationDirectory.Id);
				component.SetAttribute("Guid", Guid.NewGuid().ToString());
				component.SetAttribute("Win64", "yes");
				componentGroup.AppendChild(component);

				XmlElement prjNode = document.CreateElement("IniFile", namespaceManager.LookupNamespace("Wix"));
				prjNode.SetAttribute("Id", prefixID + "_ini_prj_" + idString);
				prjNode.SetAttribute("Action", "addLine");
				prjNode.SetAttribute("Section", "Application");
				prjNode.SetAttribute("Directory", projectLocation.DestinationDirectory.Id);
				prjNode.SetAttribute("Name", "projectselect.ini");
				prjNode.SetAttribute("Key", "ProjectPath");
				// [INSTALLDIR] is expanded at install time, so the ini line points to wherever the
				// product was installed.
				prjNode.SetAttribute("Value", "[INSTALLDIR]");
				component.AppendChild(prjNode);

				XmlElement bldNode = document.CreateElement("IniFile", namespaceManager.LookupNamespace("Wix"));
				bldNode.SetAttribute("Id", prefixID + "_ini_bld_" + idString);
				bldNode.SetAttribute("Action", "addLine");
				bldNode.SetAttribute("Section", "Application");
				bldNode.SetAttribute("Directory", projectLocation.DestinationDirectory.Id);
				bldNode.SetAttribute("Name", "buildselect.ini");
				bldNode.SetAttribute("Key", "BuildPath");
				bldNode.SetAttribute("Value", "[INSTALLDIR]bin");
				component.AppendChild(bldNode);

				string destination = ResolveMacro(projectLocation.Destination);
				if(IsUserPath(destination))
				{
					CreateKeyPathRegistryElement(document, namespaceManager.LookupNamespace("Wix"),
						component, prefixID + "_ini_" + idString);
					CreateUserFolderRemoveNodes(document, namespaceManager.LookupNamespace("Wix"),
						component, projectLocation.DestinationDirectory, idString);
				}
				else
				{
					// There is no File element here, so the component's directory is made the key
					// path.
					component.SetAttribute("KeyPath", "yes");
				}
			}

			document.Save(fileName);
		}

		/// <summary>
		/// A file is resolved by the folder part of its destination; a project location is resolved
		/// by its whole destination. For example, "[UserDocuments]/Plugins/a.dll" resolves
		/// "[UserDocuments]/Plugins".
		/// </summary>
		private void BuildDirectoryList()
		{
			var files = fileList.Concat<IDestination>(projectLocationList);
			foreach (IDestination file in files)
			{
				string pathName = file as FileEntry != null ? Path.GetDirectoryName(file.Destination) : file.Destination;
				var resultDirectory = BuildDirectoryEntry(pathName);
				file.DestinationDirectory = resultDirectory;
			}
		}

		/// <summary>
		/// Expands macros, splits the path on either slash and walks the segments, making each
		/// segment a child of the one before. An existing entry with the same name and parent is
		/// reused. Returns the deepest entry, or null when no segment remains. For example,
		/// "[PersonalFolder]\Plugins" gives PersonalFolder, then Plugins under it.
		/// </summary>
		private DirectoryEntry BuildDirectoryEntry(string destinationDirectory) 
		{
			destinationDirectory = ResolveMacro(destinationDirectory);
			var directories = destinationDirectory.Split(new char[] { '\\', '/' });

			DirectoryEntry parent = null;

			foreach(string directory in directories)
			{
				if (EnumerableUtil.IsEmpty(directory))
					continue;

				// A segment that still starts with '[' after expansion names a registry value or a
				// system folder, not a named path.
				bool fromMacro = directory[0] == '[';
				if (fromMacro)
				{
					parent = GetOrCreateDirectoryEntryFromMacro(directory, parent);
				}
				else
				{
					parent = GetOrCreateDirectoryEntry(directory, parent);
				}
			}

			return parent;
		}

		private DirectoryEntry GetOrCreateDirectoryEntryFromMacro(string part, DirectoryEntry parent)
		{
			// Strips the brackets, so "[ROOT]" becomes "ROOT".
			string pathName = part.Substring(1, part.Length - 2);
			string pathNameUpper = pathName.ToUpper();
			var registryEntry = TryGetRegistryEntry(pathNameUpper);
			if (registryEntry != null)
			{
				return GetOrCreateDirectoryEntryFromRegistryMacro(part, parent);
			}
			else
			{
				return GetOrCreateDirectoryEntryFromSystemFolderMacro(part, parent);
			}
		}

		private DirectoryEntry GetOrCreateDirectoryEntryFromRegistryMacro(string part, DirectoryEntry parent)
		{
			string pathName = part.Substring(1, part.Length - 2);
			string pathNameUpper = pathName.ToUpper();
			// This name is used only to find and reuse the entry; the Id set below is the one that
			// links the folder to the registry search property.
			string namedDirectoryName = prefixID + "_macroname_" + pathName;
			var result = TryGetDirectoryEntry(namedDirectoryName, parent);
			if (result == null)
			{
				result = new DirectoryEntry();
				result.Name = namedDirectoryName;
				var registryEntry = TryGetRegistryEntry(pathNameUpper);
				if (registryEntry == null)
				{
					G2Debug.Fail(pathNameUpper + " is an unknown macro.");
				}

				result.Id = prefixID.ToUpper() + "_" + pathNameUpper;
				result.ParentDirectory = parent;
				directoryList.Add(result);
			}
			return result;
		}

		/// <summary>
		/// Any other macro is taken as a Windows Installer folder id. For example,
		/// "[ProgramFiles64Folder]" becomes a Directory with that Id and no Name.
		/// </summary>
		private DirectoryEntry GetOrCreateDirectoryEntryFromSystemFolderMacro(string part, DirectoryEntry parent)
		{
			string pathName = part.Substring(1, part.Length - 2);
			var result = TryGetSystemDirectoryEntry(pathName, parent);
			if (result == null)
			{
				result = new DirectoryEntry();
				result.Id = pathName;
				result.Name = null;
				result.ParentDirectory = parent;
				directoryList.Add(result);
			}

			return result;
		}

		/// <summary>
		/// A plain folder name gets a generated id such as "Max15_dir_00003". The same name under
		/// the same parent object reuses the existing entry.
		/// </summary>
		private DirectoryEntry GetOrCreateDirectoryEntry(string part, DirectoryEntry parent)
		{
			var result = TryGetDirectoryEntry(part, parent);
			if (result == null)
			{
				result = new DirectoryEntry();
				result.Name = part;
				result.Id = prefixID + "_dir_" + GenerateNewID();
				result.ParentDirectory = parent;
				directoryList.Add(result);
			}
			return result;
		}

		private DirectoryEntry TryGetDirectoryEntry(string directoryName, DirectoryEntry parent)
		{
			return directoryList.FirstOrDefault((DirectoryEntry directoryEntry) =>
				directoryEntry.Name == directoryName && directoryEntry.ParentDirectory == parent);
		}

		/// <summary>
		/// System folders have no Name, so they are matched by Id.
		/// </summary>
		private DirectoryEntry TryGetSystemDirectoryEntry(string directoryId, DirectoryEntry parent)
		{
			return directoryList.FirstOrDefault((DirectoryEntry directoryEntry) =>
				directoryEntry.Id == directoryId && directoryEntry.ParentDirectory == parent);
		}

		private RegistryEntry TryGetRegistryEntry(string entryName)
		{
			return registryList.FirstOrDefault((RegistryEntry regEntry) => regEntry.Id == entryName);
		}

		/// <summary>
		/// Applies every known macro and repeats until a full pass changes nothing, so macros whose
		/// expansion contains other macros are also expanded. For example, "[Program Files64]\X"
		/// becomes "[ProgramFiles64Folder]\X". Unknown bracketed names are left unchanged.
		/// </summary>
		private string ResolveMacro(string path)
		{
			bool resolvedAgain;
			do
			{
				resolvedAgain = false;
				foreach (var namedPath in namedPaths)
				{
					var resolvedPath = path.Replace(namedPath.Name, namedPath.Path);
					if(resolvedPath != path)
					{
						resolvedAgain = true;
						path = resolvedPath;
					}
				}
			}
			while(resolvedAgain);
			return path;
		}

		/// <summary>
		/// Maps friendly names to Windows Installer folder properties; "Program Files" and "Program
		/// Files32" both map to the 32-bit folder.
		/// </summary>
		private void AddSystemPaths()
		{
			namedPaths.Add(new NamedPath("[Program Files]", "[ProgramFilesFolder]"));
			namedPaths.Add(new NamedPath("[Program Files32]", "[ProgramFilesFolder]"));
			namedPaths.Add(new NamedPath("[Program Files64]", "[ProgramFiles64Folder]"));
			namedPaths.Add(new NamedPath("[UserDocuments]", USER_DOCUMENTS));
		}

		/// <summary>
		/// Checked on the already expanded path and ignores case.
		/// </summary>
		private bool IsUserPath(string path)
		{
			return path.StartsWith(USER_DOCUMENTS, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Pads the number to five digits and increments the counter afterwards; for example, 7
		/// gives "00007".
		/// </summary>
		private string GenerateNewID()
		{
			return string.Format("{0:D5}", idCounter++);
		}
	}
}
