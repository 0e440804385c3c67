/*
 * Builds a self-contained model viewer folder from a packed resource graph file and, optionally,
 * an installer for it. Main reads the arguments, deletes the target directory, then runs the copy
 * steps in a fixed order: tool scripts, binaries and configs, common resources, scene resources,
 * and finally the engine.ini rewrite. Every copy ends up in CopyList, which sets the shared static
 * errorOccurred flag on any failed copy, and that flag decides the exit code. Scene resources are
 * collected by walking the packed dependencies of each graph resource through the recursive
 * FindDependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;

namespace CreateModelViewer
{
	class Program
	{
		/// <summary>
		/// Single error context passed to every FileUtil call in this class.
		/// </summary>
		private static readonly ConsoleErrorContext errorContext = new ConsoleErrorContext();
		/// <summary>
		/// Set by the -v option; when true, CopyList prints each successful copy as "source =&gt;
		/// destination".
		/// </summary>
		private static bool showVerboseOutput = false;
		/// <summary>
		/// Set by CopyList when a copy fails. Main returns 1 at the end when it is set, unless the
		/// installer step has already returned its own nonzero code.
		/// </summary>
		private static bool errorOccurred = false;

		/// <summary>
		/// One file copy with full source and destination file paths; CopyList creates the
		/// destination's parent directory before copying.
		/// </summary>
		private class CopyItem
		{
			public string Source
			{
				get;
				set;
			}

			public string Destination
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Returns 1 on bad usage or any failed copy, the installer's code when that is nonzero,
		/// and 0 otherwise.
		/// </summary>
		static int Main(string[] args)
		{
			var application = new G2Application(args, "Code-Tools", false);

			// Init Connection
			var dispatcher = new ManualDispatcher(System.Threading.Thread.CurrentThread);
			RemoteCallManager.SetMainDispatcher(dispatcher);

			// The graph path and the destination are required; every later argument is optional
			// and read as an option.
			if (application.Args.Length < 2)
			{
				Console.WriteLine("Usage: CreateModelViewer <packresourcegraph file> <modelviewer path> [-v] [-msi=<msi-path>]");
				Console.WriteLine("Notes:");
				Console.WriteLine("Before this tools is run a RENNOTIX.Apps.PackResourceGraph.exe must be run to create a <packresourcegraph> file.");
				Console.WriteLine("This tools then gathers all the files needed to make a model viewer and puts it in the <modelviewer path>.");
				Console.WriteLine("*ALL EXISTING CONTENTS OF <modelviewer path> IS DELETED*");
				Console.WriteLine("[-v] : Provide verbose output to stdout");
				Console.WriteLine("[-msi=<msi-path>]: If this is provided the tool will also generate a folder with a G2ModelViewer.msi");
				Console.WriteLine("[-version=<string>]: If this is provided a version name will be added to the installer.");
				Console.WriteLine(" installer all prerequisites, such as C++ redistributables, and a installation guide for the user.");
				Console.WriteLine(" This feature requires that Wix3.8 is installed and the binary folder are in the PATH.");
				return 1;
			}

			string graphPath = application.Args[0];
			// Made absolute against the current directory, which CopyBinariesAndConfigs also uses
			// as its source for binaries.
			string destPath = Path.GetFullPath(application.Args[1]);
			string msiDir = "";
			string msiVersion = "";
			// Each option is checked on its own, so unknown arguments are ignored and a repeated
			// option keeps the last value. For example, "-msi=C:\out" gives Substring(5) =
			// "C:\out", and "-version=1.2" gives "1.2".
			for (int i = 2; i < application.Args.Length; ++i)
			{
				if (application.Args[i] == "-v")
				{
					showVerboseOutput = true;
				}
				if (application.Args[i].StartsWith("-msi="))
				{
					msiDir = application.Args[i].Substring(5);
				}
				if (application.Args[i].StartsWith("-version="))
				{
					msiVersion = application.Args[i].Substring(9);
				}
			}

			Console.WriteLine("Deleting target directory...");
			// Failures here go to the error context only; they neither stop the run nor set
			// errorOccurred.
			FileUtil.TryDeleteDirectoryRecursive(destPath, errorContext);

			CopyMaxToolScripts(destPath);
			CopyBinariesAndConfigs(destPath);
			CopyCommonResources(destPath);
			CopySceneResources(destPath, graphPath);
			// Must run after CopyBinariesAndConfigs, because it reads the bin\engine.ini that step
			// copies in.
			ModifyEngineIni(destPath);

			// A bare "-msi=" leaves msiDir empty, so no installer is built.
			if (msiDir != "")
			{
				var installerMaker = new InstallerMaker();
				var guiFiles = new List<string>();
				guiFiles.Add("G2ModelViewer.wxs");
				guiFiles.Add("InstallerUI.wxs");
				// The installer is built from the finished destination folder, so it has to run
				// after all copy steps.
				var msiRes = installerMaker.GenerateInstaller(destPath, guiFiles, msiDir, "G2ModelViewer.msi", msiVersion);
				if (msiRes != 0)
				{
					return msiRes;
				}
			}

			if (errorOccurred)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Rewrites bin\engine.ini by copying it to _engine.ini, reading the copy as an IniFile,
		/// recreating engine.ini section by section with the same keys and values, and then
		/// deleting the copy.
		/// </summary>
		private static void ModifyEngineIni(string destPath)
		{
			Console.WriteLine("Modifying target engine settings...");
			string src = Path.Combine(destPath, "bin", "engine.ini");
			string copy = Path.Combine(destPath, "bin", "_engine.ini");
			// Reading from a separate copy lets File.CreateText below truncate and rewrite
			// engine.ini.
			FileUtil.TryCopy(src, copy, true, errorContext);

			IniFile sourceIni = new IniFile(copy);
			using (StreamWriter target = File.CreateText(src))
			{
				foreach (string section in sourceIni.GetSections())
				{
					target.WriteLine("[{0}]", section);
					foreach (string key in sourceIni.GetKeys(section))
					{
						target.WriteLine("{0}={1}", key, sourceIni.GetValue(section, key));
					}

					// Extra settings are written only after the keys of a section named exactly
					// "application". Without that section nothing is inserted, and a key that
					// already exists there ends up written twice.
					if (section == "application")
					{
						InsertEngineSettings(target);
					}
					target.WriteLine();
				}
			}

			FileUtil.TryDeleteFile(copy, errorContext);
		}

		/// <summary>
		/// Writes a fixed block of lines into the section the caller is writing, then a blank line
		/// and a new section header with its own lines. The caller's following blank line closes
		/// that section, and the next original section comes after it.
		/// </summary>
		private static void InsertEngineSettings(StreamWriter writer)
		{
			writer.WriteLine("MENU_SCENES=assembly:/common/modelviewer/modelviewer.entity");
			writer.WriteLine("SCENE_FILE=assembly:/common/modelviewer/modelviewer.entity");
			writer.WriteLine("RUNTIME_PATH=runtime");
			writer.WriteLine("PROJECT_PATH=..\\");
			writer.WriteLine("MEMDEBUG=false");
			writer.WriteLine("CycleCheckPoints=false");
			writer.WriteLine("QUICK_EXIT=true");
			writer.WriteLine("BOOT_MOVIE=");
			writer.WriteLine("ContractsEnabled=true");
			writer.WriteLine("NO_RESOURCEDB=false");
			writer.WriteLine("PASSIVE=false");
			writer.WriteLine("NON_EXCLUSIVE_MOUSE=true");
			writer.WriteLine("ConsoleCmd Render_ShowDebug 1");
			writer.WriteLine("CONTRACTS_ACCESS_KEY_REQUIRED=false");
			writer.WriteLine("SkipSteamAuthentication=true");
			writer.WriteLine("FREECAMFORCE=true");
			writer.WriteLine();

			writer.WriteLine("[Hitman5]");
			writer.WriteLine("usegamecontroller=false");
			writer.WriteLine("ConsoleCmd MaxFPS 30");
			writer.WriteLine("ConsoleCmd EnableFPSLimiter 1");
		}

		/// <summary>
		/// Copies every file the graph's resources depend on, keeping each file's path relative to
		/// the project's assembly folder.
		/// </summary>
		private static void CopySceneResources(string destPath, string graphPath)
		{
			// Only dependencies under this folder are copied. Both sides are lowercased in the
			// filter, because FindDependencies stores lowercased paths.
			string sourceBasePath = Path.GetFullPath(Path.Combine(ProjectPath.Path, "assembly"));

			string destResourcesBasePath = Path.Combine(destPath, "assembly");

			Console.WriteLine("Reading resource graph...");
			ResourceGraphDocument document = ResourceInfoMap.Load(graphPath);

			// A set, so a file shared by several graph resources is listed and copied only once.
			var sourceResourcePaths = new Set<string>();
			Console.WriteLine("Resolving scene source resources...");
			document.Resources.Run(r =>
				{
					FindDependencies(r.ID, sourceResourcePaths);
				}
			);

			Console.WriteLine("Resolving resources referenced from code...");
			// An extra root for resources the code loads by itself, so their files are copied even
			// when no graph resource depends on them.
			FindDependencies(new ResourceID("[assembly:/common/globalresources.ini].pc_resourceidx"), sourceResourcePaths);

			var copyList = new List<CopyItem>();
			// Keeps paths under the project's assembly folder and drops the two named files
			// wherever they appear in a path.
			var sources = from path in sourceResourcePaths
						  where path.ToLowerInvariant().StartsWith(sourceBasePath.ToLowerInvariant())
							    && !path.ToLowerInvariant().Contains("common\\modelviewer\\modelviewer.wl2")
								&& !path.ToLowerInvariant().Contains("common\\languages-user.ini")
						  select path;
			foreach (string path in sources)
			{
				// For example, <project>\assembly\common\x.ini gives the relative path
				// common\x.ini, which is copied to <dest>\assembly\common\x.ini.
				string relativePath = PathUtil.GetRelativePath(sourceBasePath, path);
				copyList.Add(new CopyItem
					{
						Source = path,
						Destination = Path.Combine(destResourcesBasePath, relativePath)
					}
				);
			}

			Console.WriteLine("Copying required source resources...");
			CopyList(copyList);
		}

		/// <summary>
		/// Copies resources needed regardless of the graph: shader sources, material class files,
		/// texture pack settings and the files at the top of the common folder.
		/// </summary>
		private static void CopyCommonResources(string destPath)
		{
			Console.WriteLine("Copying common resource files...");
			string sourceShaders = Path.Combine(ProjectPath.Path, "assembly", "shaders");
			string destShaders = Path.Combine(destPath, "assembly", "shaders");
			CopyFiltered(sourceShaders, "*.fx", destShaders, SearchOption.AllDirectories);
			CopyFiltered(sourceShaders, "*.fxh", destShaders, SearchOption.AllDirectories);
			CopyFiltered(sourceShaders, "*.h", destShaders, SearchOption.AllDirectories);
			CopyFiltered(sourceShaders, "nodelist.xml", destShaders, SearchOption.AllDirectories);

			string sourceAssembly = Path.Combine(ProjectPath.Path, "assembly");
			string destAssembly = Path.Combine(destPath, "assembly");
			CopyFiltered(sourceAssembly, "*.materialclass", destAssembly, SearchOption.AllDirectories);
			CopyFiltered(sourceAssembly, "*.mcd", destAssembly, SearchOption.AllDirectories);

			string sourceTextures = Path.Combine(ProjectPath.Path, "assembly", "textures");
			string destTextures = Path.Combine(destPath, "assembly", "textures");
			CopyFiltered(sourceTextures, "*.texture-pack-settings", destTextures, SearchOption.TopDirectoryOnly);

			string sourceCommon = Path.Combine(ProjectPath.Path, "assembly", "common");
			string destCommon = Path.Combine(destPath, "assembly", "common");
			// Top level only; files in subfolders of common arrive only if they are scene
			// dependencies.
			CopyFiltered(sourceCommon, "*", destCommon, SearchOption.TopDirectoryOnly);
		}

		/// <summary>
		/// Copies the three tool script folders with all their subfolders, keeping their layout
		/// under &lt;dest&gt;\Tools.
		/// </summary>
		private static void CopyMaxToolScripts(string destPath)
		{
			Console.WriteLine("Copying 3ds Max and MotionBuilder tool scripts...");
			string source = Path.Combine(ProjectPath.Path, "Tools", "Max");
			string dest = Path.Combine(destPath, "Tools", "Max");
			CopyFiltered(source, "*", dest, SearchOption.AllDirectories);

			source = Path.Combine(ProjectPath.Path, "Tools", "MotionBuilder");
			dest = Path.Combine(destPath, "Tools", "MotionBuilder");
			CopyFiltered(source, "*", dest, SearchOption.AllDirectories);

			source = Path.Combine(ProjectPath.Path, "Tools", "PythonShared");
			dest = Path.Combine(destPath, "Tools", "PythonShared");
			CopyFiltered(source, "*", dest, SearchOption.AllDirectories);
		}

		/// <summary>
		/// Sources given as relative names ("." and folder names) resolve against the current
		/// directory in CopyFiltered. Folders from ProjectPath.Path resolve against the project
		/// root, and the loose files listed near the end go to the destination root, not bin.
		/// </summary>
		private static void CopyBinariesAndConfigs(string destPath)
		{
			Console.WriteLine("Copying binaries and config files...");
			string destBin = Path.Combine(destPath, "bin");
			CopyFiltered(".", "*.exe", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.dll", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.pdb", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.version", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.config", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.ini", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.xml", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "sf_video_license.txt", destBin, SearchOption.TopDirectoryOnly);
			CopyFiltered(".", "*.generated.fx", destBin, SearchOption.TopDirectoryOnly);

			var destBinPluginSupport = Path.Combine(destBin, "plugin_support");
			CopyFiltered("plugin_support", "*.dll", destBinPluginSupport, SearchOption.TopDirectoryOnly);
			CopyFiltered("plugin_support", "*.pdb", destBinPluginSupport, SearchOption.TopDirectoryOnly);
			CopyFiltered("plugin_support", "*.8*", destBinPluginSupport, SearchOption.TopDirectoryOnly);

			var destBinPluginSettings = Path.Combine(destBin, "pluginsettings");
			CopyFiltered("pluginsettings", "*", destBinPluginSettings, SearchOption.TopDirectoryOnly);

			var destBinMaxPlugins2015 = Path.Combine(destBin, "maxplugins2015");
			CopyFiltered("maxplugins2015", "*.pdb", destBinMaxPlugins2015, SearchOption.TopDirectoryOnly);
			CopyFiltered("maxplugins2015", "*.dl?", destBinMaxPlugins2015, SearchOption.TopDirectoryOnly);

			var destBinXNormal = Path.Combine(destBin, "xNormal");
			CopyFiltered("xNormal", "*.dl?", destBinXNormal, SearchOption.TopDirectoryOnly);

			var destBinExportPlugin2014 = Path.Combine(destBin, "MBXmdExporter2014");
			CopyFiltered("MBXmdExporter2014", "mbxmdexporter2014.*", destBinExportPlugin2014, SearchOption.AllDirectories);

			var destBinModules = Path.Combine(destBin, "modules");
			CopyFiltered("modules", "*", destBinModules, SearchOption.TopDirectoryOnly);

			var destBinRalbetro = Path.Combine(destBin, "Ralbetro");
			CopyFiltered("Ralbetro", "*", destBinRalbetro, SearchOption.AllDirectories);

			{
				var sourceG2Dist = Path.Combine(ProjectPath.Path, "G2Dist");
				var destG2Dist = Path.Combine(destPath, "G2Dist");
				CopyFiltered(sourceG2Dist, "*", destG2Dist, SearchOption.AllDirectories);
			}

			CopyFiltered(ProjectPath.Path, "settings.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "dev_buildrules.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "resource-config.ini", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "collisiontypedefinitions.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "objecttypedefinitions.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "layertypedefinitions.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "texturemongerconfig.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "highrestextureconfig.xml", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "KillG2Processes.js", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "ShowDesktopMessage.exe", destPath, SearchOption.TopDirectoryOnly);
			CopyFiltered(ProjectPath.Path, "CleanupTray.exe", destPath, SearchOption.TopDirectoryOnly);

			// CopyList is used directly here because the file is renamed, dropping its leading
			// underscore, and CopyFiltered always keeps the source names.
			CopyList(new List<CopyItem>
				{
					new CopyItem
						{
							Source = Path.GetFullPath(Path.Combine(ProjectPath.Path, "_settings-user-noperforce.xml")),
							Destination = Path.GetFullPath(Path.Combine(destPath, "settings-user-noperforce.xml"))
						}
				}
			);
		}

		/// <summary>
		/// Lists the files in sourcePath that match filter and copies each one to the same relative
		/// path under destinationPath, so subfolders are recreated when AllDirectories is used. If
		/// the listing fails, nothing is copied and errorOccurred is left unchanged.
		/// </summary>
		private static void CopyFiltered(string sourcePath, string filter, string destinationPath, SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			string[] files;
			string sourcePathFull = Path.GetFullPath(sourcePath);
			if (!FileUtil.TryGetDirectoryFiles(sourcePathFull, filter, searchOption, out files, errorContext))
			{
				return;
			}

			string destPathFull = Path.GetFullPath(destinationPath);

			var copyList = new List<CopyItem>();
			foreach (string path in files)
			{
				string relativePath = PathUtil.GetRelativePath(sourcePathFull, path);
				string destination = Path.Combine(destPathFull, relativePath);
				copyList.Add(new CopyItem
					{
						Source = path,
						Destination = destination
					}
				);
			}

			CopyList(copyList);
		}

		/// <summary>
		/// For each item, creates the parent directory, copies the file with overwrite, and clears
		/// its read-only flag. A failed copy sets errorOccurred, but the remaining items are still
		/// copied.
		/// </summary>
		private static void CopyList(List<CopyItem> copyItems)
		{
			foreach (CopyItem copyItem in copyItems)
			{
				string destinationPath = Path.GetDirectoryName(copyItem.Destination);
				FileUtil.TryCreateDirectory(destinationPath, errorContext);
				if (FileUtil.TryCopy(copyItem.Source, copyItem.Destination, true, errorContext))
				{
					// Remove read-only flag
					FileUtil.RemoveReadOnlyFlag(copyItem.Destination);
					
					if (showVerboseOutput)
					{
						Console.WriteLine("{0} => {1}", copyItem.Source, copyItem.Destination);
					}
				}
				else
				{
					errorOccurred = true;
				}
			}
		}

		/// <summary>
		/// Adds to dependencies the lowercased file path of each non-derived packed dependency of
		/// resourceId. Derived IDs are not added; the method recurses into them, so their own
		/// dependencies are collected in their place.
		/// </summary>
		private static void FindDependencies(ResourceID resourceId, Set<string> dependencies)
		{
			foreach (string path in Singleton<ResourceDatabase>.Instance.GetPackedResourceDependencies(resourceId))
			{
				// Each dependency string ("s id md5" or "d id md5") is cut at its first and last
				// space to pull out the resource ID between them; the Remove calls assume both
				// spaces are present. The cut keeps a space on each side, which Trim drops.
				int dotIndex = path.IndexOf(' ');
				int lastDotIndex = path.LastIndexOf(' ');
				string pathId = path.Remove(0, dotIndex).Remove(lastDotIndex);
				var id = new ResourceID(pathId.Trim());
				// Do not add derived ResourceIDs (e.g. animationlistproxy, animlistcacheinfo, etc.), instead
				// resolve their dependencies.
				if (id.IsDerived)
				{
					FindDependencies(id, dependencies);
				}
				else
				{
					var info = Singleton<ResourceDatabase>.Instance.GetResourceInfo(id);
					// Dependencies with no existing resource in the database are skipped without
					// any error.
					if (info.Exists)
					{
						// Lowercasing lets the set merge case variants of the same path and
						// matches the case-insensitive filter in CopySceneResources.
						dependencies.Add(id.GetFilePathFromResourceDatabase().ToLowerInvariant());
					}
				}
			}
		}
	}
}
