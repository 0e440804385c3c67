/*
 * Builds a 64-bit WiX installer for a folder of files by running the WiX toolset's heat, candle
 * and light tools, which it finds through the registry. GenerateInstaller first locates the
 * toolset; CheckVersion sets wixBinFolder, which RunProcess needs. It then harvests the source
 * folder into FileList.wxs, edits that XML in place, and uses PluginWixScript to write one extra
 * .wxs file per plugin settings file. All scripts are compiled together, helper setup files are
 * copied into the output folder, and the compiled objects are linked into the MSI. Each step
 * reports 0 on success, and the first failure stops the run with 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace CreateModelViewer
{
	class InstallerMaker
	{
		/// <summary>
		/// Folder holding the WiX tools. CheckVersion sets it and RunProcess reads it, so no tool
		/// can run before CheckVersion has succeeded.
		/// </summary>
		private string wixBinFolder;

		/// <summary>
		/// Pairs the prefix used for generated WiX ids and the .wxs file name with the plugin
		/// settings XML that describes what to install.
		/// </summary>
		class PluginEntry
		{
			public PluginEntry(string wxsScriptName, string pluginUpdaterXmlName)
			{
				this.WxsScriptName = wxsScriptName;
				this.PluginUpdaterXmlName = pluginUpdaterXmlName;
			}

			public string WxsScriptName { get; private set; }
			public string PluginUpdaterXmlName { get; private set; }
		}

		/// <summary>
		/// Returns 0 on success and 1 on failure. The steps must run in this order because each one
		/// reads files that an earlier step wrote to the working directory. The caller's wixScripts
		/// list is extended in place with FileList.wxs and with each plugin script.
		/// </summary>
		public int GenerateInstaller(string sourceFilePath, List<string> wixScripts, string installerPath, string installerFileName, 
			string versionString)
		{
			var scripts = wixScripts;

			bool success = CheckVersion();
			if(!success)
			{
				return 1;
			}

			int result = HarvestFiles(sourceFilePath, "FileList.wxs");
			if(result != 0)
			{
				return 1;
			}

			XmlDocument document = new XmlDocument();
			// Turns off external resolution, so loading the harvested file does not fetch DTDs or
			// entities.
			document.XmlResolver = null;
			document.Load("FileList.wxs");

			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
			// The harvested elements are in the WiX v3 namespace, so every XPath query needs this
			// prefix to match them.
			namespaceManager.AddNamespace("Wix", "http://schemas.microsoft.com/wix/2006/wi");

			// These three edits change only the in-memory document; the Save below writes them
			// back before compiling.
			RemoveDuplicatesFromHarvestFile(document, namespaceManager);
			AddWin64ToHarvestFile(document, namespaceManager);
			ChangeParentFolderOfHarvestedFiles(document, namespaceManager);

			document.Save("FileList.wxs");
			scripts.Add("FileList.wxs");
			// Each entry writes <prefix>.wxs to the working directory; for example "Max15"
			// produces Max15.wxs.
			List<PluginEntry> plugins = new List<PluginEntry>();
			plugins.Add(new PluginEntry("Max15", "pluginsettings/3DSMax2015.xml"));
			plugins.Add(new PluginEntry("PSCS5", "pluginsettings/photoshopCS5x64.xml"));
			plugins.Add(new PluginEntry("PSCS6", "pluginsettings/photoshopCS6x64.xml"));
			plugins.Add(new PluginEntry("PSCC", "pluginsettings/photoshopCCx64.xml"));
			plugins.Add(new PluginEntry("PSCC2014", "pluginsettings/photoshopCC2014x64.xml"));
			plugins.Add(new PluginEntry("PSCC2015", "pluginsettings/photoshopCC2015x64.xml"));
			plugins.Add(new PluginEntry("xNormal", "pluginsettings/xNormal_3_18_9.xml"));
			plugins.Add(new PluginEntry("MotionBuilder2014", "pluginsettings/MotionBuilder2014x64.xml"));

			foreach(PluginEntry plugin in plugins)
			{
				string scriptFile = CreateWxsScript(plugin.WxsScriptName, plugin.PluginUpdaterXmlName);
				if(EnumerableUtil.IsNullOrEmpty(scriptFile))
				{
					LogError("Create wxs script from PluginUpdater xml failed: " + plugin.PluginUpdaterXmlName);
					return 1;
				}

				scripts.Add(scriptFile);
			}

			// candle writes a .wixobj file next to each script, and Link builds its argument list
			// from those names.
			result = Compile(scripts, versionString);
			if(result != 0)
			{
				return 1;
			}

			// The prerequisite installers and the guide are taken from the working directory and
			// placed next to the MSI.
			Directory.CreateDirectory(installerPath);

			string[] filesToCopy =
			{
				"dxwebsetup.exe",
				"vcredist_x64_2008.exe",
				"vcredist_x64_2010.exe",
				"vcredist_x64_2012.exe",
				"dotNetFx45_Full_setup.exe",
				"G2ModelViewerGuide.docx"
			};

			for(int i = 0; i < filesToCopy.Length; i++)
			{
				if(CopyFile(filesToCopy[i], installerPath) != 0)
				{
					return 1;
				}
			}

			// The -b option gives light sourceFilePath as a bind path, so relative File sources
			// are looked up under the harvested folder.
			result = Link(scripts, installerPath + "/" + installerFileName, sourceFilePath);
			if(result != 0)
			{
				return 1;
			}

			return 0;
		}

		private static string CreateWxsScript(string scriptName, string pluginUpdaterFile)
		{
			var wix = new PluginWixScript(scriptName);
			var success = wix.ImportFromPluginUpdater(pluginUpdaterFile);
			if(!success)
				return null;

			var wixScriptFile = scriptName + ".wxs";
			wix.Save(wixScriptFile);

			return wixScriptFile;
		}

		/// <summary>
		/// Reads the default value of the WiX 3.9 registry key, goes up two directory levels and
		/// appends bin. For example, "C:\Tools\WiX\sdk\lib" becomes "C:\Tools\WiX\bin". The method
		/// succeeds only if light.exe exists in that folder.
		/// </summary>
		private bool CheckVersion()
		{
			string version = "3.9";
			RegistryKey LocalMachine = Registry.LocalMachine;
			RegistryKey key = LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\WiX 3.9");
			string wixBinPath = null;
			if(key != null)
			{
				wixBinPath = (string)key.GetValue("");
			}

			if(wixBinPath != null)
			{
				wixBinPath = Path.GetDirectoryName(Path.GetDirectoryName(wixBinPath));
				wixBinFolder = Path.Combine(wixBinPath, "bin");
				if(!File.Exists(Path.Combine(wixBinFolder, "light.exe")))
				{
					LogError("Could not find Wix Toolset " + version + " binaries in folder indicated by registry. " +
						"Please reinstall Wix Toolset " + version);
					return false;
				}
			}
			else
			{
				LogError("Could not find Wix Toolset " + version + ". Please install it from wixtoolset.org.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Copies the file into destFolder under the same name, overwriting any existing copy, and
		/// clears the read-only flag so a later run can overwrite it again. Returns 0 or 1.
		/// </summary>
		private int CopyFile(string source, string destFolder)
		{
			var dest = Path.Combine(destFolder, Path.GetFileName(source));
			var errorContext = new ConsoleErrorContext();
			if (!FileUtil.TryCopy(source, dest, true, errorContext))
			{
				return 1;
			}

			FileUtil.RemoveReadOnlyFlag(dest);

			return 0;
		}

		/// <summary>
		/// Runs a tool from wixBinFolder and echoes both its command line and its output. All of
		/// standard output is read before WaitForExit, so a full output pipe cannot block the child
		/// process. Returns the tool's exit code.
		/// </summary>
		private int RunProcess(string command, string argumentString)
		{
			Process process = new Process();

			Console.WriteLine(command + " " + argumentString);
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.FileName = Path.Combine(wixBinFolder, command);
			process.StartInfo.Arguments = argumentString;
			process.Start();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			Console.WriteLine(output);

			return process.ExitCode;
		}

		private int HarvestFiles(string filePath, string outFile)
		{
			Log("Harvesting files...");
			// The heat options set the component group MyFileList, generate GUIDs, suppress
			// warnings 5150 and 5151, and reference INSTALLDIR. ChangeParentFolderOfHarvestedFiles
			// later searches for that INSTALLDIR reference.
			return RunProcess("heat.exe", "dir " + filePath + " -cg MyFileList -out " + outFile + " -gg -sw5150 -sw5151 -dr INSTALLDIR -nologo");
		}

		private int Compile(List<string> scripts, string versionString)
		{
			Log("Compiling msi install scripts...");
			// Passes all scripts in one call; VERSIONNAME becomes a preprocessor variable that the
			// scripts can use.
			return RunProcess("candle.exe", string.Join(" ", scripts) + " -nologo -ext WixUtilExtension -ext WiXNetFxExtension -dVERSIONNAME=" + versionString);
		}

		private int Link(List<string> scripts, string outFile, string filePath)
		{
			Log("Linking msi install file...");
			// Maps each script name to its object file and joins them with spaces; for example,
			// Max15.wxs becomes Max15.wixobj.
			string files = scripts.Select(x => Path.ChangeExtension(x, "wixobj")).Aggregate((current, s) => current + " " + s);
			string args = files + " -o " + outFile + " -ext WixUIExtension -ext WixUtilExtension -ext WiXNetFxExtension" +
				" -b " + filePath + " -sw1076 -nologo -spdb";
			return RunProcess("light.exe", args);
		}

		/// <summary>
		/// For each of the two names, removes only the first harvested component whose file source
		/// contains that name.
		/// </summary>
		private void RemoveDuplicatesFromHarvestFile(XmlDocument document, XmlNamespaceManager namespaceManager)
		{
			XmlNode node;

			// remove duplicate engine.exe
			node = document.SelectSingleNode("//Wix:Component[contains(Wix:File/@Source, 'engine.exe')]", namespaceManager);
			node.ParentNode.RemoveChild(node);

			// remove duplicate javascript file
			node = document.SelectSingleNode("//Wix:Component[contains(Wix:File/@Source, 'KillG2Processes.js')]", namespaceManager);
			node.ParentNode.RemoveChild(node);
		}

		/// <summary>
		/// Marks every harvested component as 64-bit, matching the Win64 flag that PluginWixScript
		/// puts on plugin components.
		/// </summary>
		private void AddWin64ToHarvestFile(XmlDocument document, XmlNamespaceManager namespaceManager)
		{
			XmlNodeList nodes = document.SelectNodes("//Wix:Component", namespaceManager);
			foreach(XmlNode node in nodes)
			{
				XmlAttribute attribute = document.CreateAttribute("Win64");
				attribute.Value = "yes";
				node.Attributes.Append(attribute);
			}
		}

		/// <summary>
		/// heat wraps the harvested tree in a Directory under INSTALLDIR. The Id of that Directory
		/// is read from the first child of the DirectoryRef and the fragment is removed. Components
		/// whose Directory attribute contains that Id are then pointed at INSTALLDIR, so their
		/// files go into the install root.
		/// </summary>
		private void ChangeParentFolderOfHarvestedFiles(XmlDocument document, XmlNamespaceManager namespaceManager)
		{
			XmlNode fragmentNode = document.SelectSingleNode("//Wix:Fragment[contains(Wix:DirectoryRef/@Id, 'INSTALLDIR')]", namespaceManager);
			string oldParentFolderID = fragmentNode.FirstChild.FirstChild.Attributes["Id"].Value;
			fragmentNode.ParentNode.RemoveChild(fragmentNode);

			XmlNodeList componentNodes = document.SelectNodes("//Wix:Component[contains(@Directory, '" + oldParentFolderID + "')]", namespaceManager);
			foreach(XmlNode componentNode in componentNodes)
			{
				componentNode.Attributes["Directory"].Value = "INSTALLDIR";
			}

			// Directory node should not exist but to be sure
			{
			XmlNodeList directoryNodes = document.SelectNodes("//Wix:DirectoryRef[contains(@Id, '" + oldParentFolderID + "')]", namespaceManager);
			foreach(XmlNode directoryNode in directoryNodes)
			{
				directoryNode.Attributes["Id"].Value = "INSTALLDIR";
			}
			}
		}

		private void LogError(string msg)
		{
			Log("Error: " + msg);
		}

		private void Log(string msg)
		{
			Console.WriteLine(msg);
		}
	}
}
