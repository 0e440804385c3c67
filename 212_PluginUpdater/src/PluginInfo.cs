/*
 * Describes how one application's plugin is installed, read from an XML file, and carries out that
 * install. Load reads the file in a fixed order: the application name, the built-in folder macros,
 * then the <Path> definitions. These add more macros and decide whether the application counts as
 * installed. The back-link folders, files to copy and files to delete follow, all with macros
 * expanded. PerformUpdate writes the back-link ini files, copies the files and deletes the listed
 * files, and stops at the first failure. Configuration errors end the whole process with exit code
 * 1 instead of being returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace PluginUpdater
{
    class PluginInfo
    {
        /// <summary>
        /// Taken from the name attribute of the root &lt;Plugin&gt; element; Program compares it
        /// with the argument of the update command.
        /// </summary>
        private string applicationName;
        private readonly IPrinter printer;
        /// <summary>
        /// Macro table searched by ResolveMacro: the built-in folders come first, then one "[ID]"
        /// entry for each &lt;Path&gt; in document order.
        /// </summary>
        private readonly List<NamedPath> namedPaths = new List<NamedPath>();
        private readonly List<string> projectLocations = new List<string>();
        private readonly List<CopyInfo> filesToCopy = new List<CopyInfo>();
        private readonly List<string> filesToDelete = new List<string>();
        /// <summary>
        /// Cleared by any mandatory &lt;Path&gt; folder that does not exist and by any registry key
        /// that cannot be opened.
        /// </summary>
        private bool isInstalled = true;

        /// <summary>
        /// One &lt;File&gt; entry: source is already combined with the project or build path, and
        /// destination has its macros expanded.
        /// </summary>
        class CopyInfo
        {
            public string source;
            public string destination;
        }

        class NamedPath
        {
            public readonly string name;
            public readonly string path;

            public NamedPath(string name, string path)
            {
                this.name = name;
                this.path = path;
            }
        }

        public PluginInfo(IPrinter printer)
        {
            this.printer = printer;
        }

        /// <summary>
        /// Each loader relies on those before it: &lt;Path&gt; definitions can use the built-in
        /// macros, and later sections can use any "[ID]" defined by &lt;Path&gt;. Only XmlException
        /// is caught here; other exceptions, such as one for a missing file, leave this method.
        /// </summary>
        public void Load(string configFileName)
        {
            try
            {
                using (FileStream configFileStream = new FileStream(configFileName, FileMode.Open, FileAccess.Read))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configFileStream);

                    LoadApplicationName(doc);
                    SetSystemPaths();
                    LoadPaths(doc);
                    LoadProjectLocations(doc);
                    LoadListOfFilesToUpdate(doc);
                    LoadListOfFilesToDelete(doc);
                }

            }
            catch (XmlException e)
            {
                printer.PrintError("Malformed XML detected while adding plugin :'" + configFileName + "' : " + e.Message);
                // Exits the whole process, so no further plugin is loaded.
                Environment.Exit(1);
            }

        }

        /// <summary>
        /// Returns true without touching anything when the application is not installed, so a
        /// missing application never counts as a failure. The steps run in order (back links,
        /// copies, deletions), and the first failing step returns false without running the rest.
        /// </summary>
        public bool PerformUpdate()
        {
            printer.Print("Updating: " + applicationName);

            if (!IsInstalled())
            {
                printer.Print("Skipped. Application not installed.");
                return true;
            }

            foreach (var location in projectLocations)
                if (CreateBackLinkFiles(location) == false)
                    return false;

            foreach (var file in filesToCopy)
                if (UpdateFileToCopy(file) == false)
                    return false;

            foreach (var file in filesToDelete)
                if (UpdateFileToDelete(file) == false)
                    return false;

            printer.Print("Done");
            return true;
        }

        public string ApplicationName
        {
            get { return applicationName; }
        }

        public bool IsInstalled()
        {
            return isInstalled;
        }

        /// <summary>
        /// Repeats full passes over the macro table until a pass changes nothing, so a macro whose
        /// value contains another macro is also expanded. Example: with [Tools] mapped to "[Program
        /// Files]\Tools", "[Tools]\bin" first becomes "[Program Files]\Tools\bin", then the
        /// ProgramFiles folder plus "\Tools\bin". Replacement is literal and case-sensitive.
        /// </summary>
        private string ResolveMacro(string path)
        {
            bool search;

            do
            {
                search = false;
                foreach (var p in namedPaths)
                {
                    string tmp = path.Replace(p.name, p.path);
                    if (tmp != path)
                    {
                        search = true;
                        path = tmp;
                    }
                }

            }
            while (search == true);

            return path;
        }

        /// <summary>
        /// Exits with code 1 when the root element is not &lt;Plugin&gt;; the name attribute is
        /// read without a check.
        /// </summary>
        private void LoadApplicationName(XmlDocument doc)
        {
            var node = doc.SelectSingleNode("Plugin");
            if (node == null)
            {
                printer.PrintError("<Plugin> tag not found");
                Environment.Exit(1);
            }
            applicationName = node.Attributes["name"].Value;
        }

        /// <summary>
        /// The three Program Files macros come from environment variables, and [UserDocuments] is
        /// the user's Documents folder. [ProjectPath] uses the same project path as relative
        /// sources and the back-link files.
        /// </summary>
        private void SetSystemPaths()
        {
            namedPaths.Add(new NamedPath("[Program Files]", Environment.GetEnvironmentVariable("ProgramFiles")));
            namedPaths.Add(new NamedPath("[Program Files32]", Environment.GetEnvironmentVariable("ProgramFiles(x86)")));
            namedPaths.Add(new NamedPath("[Program Files64]", Environment.GetEnvironmentVariable("ProgramW6432")));
            namedPaths.Add(new NamedPath("[UserDocuments]", Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
            namedPaths.Add(new NamedPath("[ProjectPath]", RENNOTIX.Tools.G2Utility.ProjectPath.Path));
        }

        /// <summary>
        /// Each &lt;Path&gt; needs ID and type attributes. Type "path" joins the &lt;Base&gt; and
        /// &lt;Path&gt; texts. Type "registry" reads the value named by &lt;Key&gt; under the key
        /// &lt;Base&gt;\&lt;Path&gt;. Any other type exits the process. Either way, the result
        /// becomes the macro "[ID]".
        /// </summary>
        private void LoadPaths(XmlDocument doc)
        {
            isInstalled = true;
            var pathsNodes = doc.SelectNodes("/Plugin/Path");
            foreach (XmlNode pathNode in pathsNodes)
            {
                string id = pathNode.Attributes["ID"].Value;

                if (pathNode.Attributes["type"].Value == "path")
                {
                    var baseNode = pathNode.SelectSingleNode("Base");
                    var pathNode2 = pathNode.SelectSingleNode("Path");

                    if (baseNode == null || pathNode2 == null)
                    {
                        printer.PrintError("<Base> or <Path> tag not found.");
                        Environment.Exit(1);
                    }

                    // Macros are expanded after joining, so <Base> may hold a macro such as
                    // [Program Files]; only entries already in the table are known at this point.
                    string fullpath = Path.Combine(baseNode.InnerText.Trim(), pathNode2.InnerText.Trim());
                    fullpath = ResolveMacro(fullpath);

                    namedPaths.Add(new NamedPath("[" + id + "]", fullpath));

                    // A path is mandatory unless the attribute is exactly "false"; a missing
                    // optional folder still defines its macro.
                    bool mandatory = (pathNode.Attributes["mandatory"] == null || pathNode.Attributes["mandatory"].Value != "false");
                    if (!Directory.Exists(fullpath))
                        if (mandatory)
                            isInstalled = false;
                }
                else if (pathNode.Attributes["type"].Value == "registry")
                {
                    var baseNode = pathNode.SelectSingleNode("Base").InnerText.Trim();
                    var pathNode2 = pathNode.SelectSingleNode("Path").InnerText.Trim();
                    var pathKey = pathNode.SelectSingleNode("Key").InnerText.Trim();

                    RegistryKey rootFolder;
                    switch (baseNode)
                    {
                        // Any unrecognised base name, including a misspelt one, falls back to
                        // HKEY_LOCAL_MACHINE.
                        default:
                        case "LocalMachine":
                            rootFolder = Registry.LocalMachine;
                            break;

                        case "CurrentUser":
                            rootFolder = Registry.CurrentUser;
                            break;

                        case "CurrentConfig":
                            rootFolder = Registry.CurrentConfig;
                            break;

                        case "ClassesRoot":
                            rootFolder = Registry.ClassesRoot;
                            break;
                    }

                    var path = rootFolder.OpenSubKey(pathNode2);

                    if (path == null)
                    {
                        // A missing key marks the application as not installed even when the
                        // <Path> is optional, and no "[ID]" macro is defined for it.
                        isInstalled = false;
                    }
                    else
                    {
                        // The value is cast to a string holding a folder; the same mandatory rule
                        // then applies to that folder.
                        var fullpath = (string)path.GetValue(pathKey);

                        namedPaths.Add(new NamedPath("[" + id + "]", fullpath));

                        bool mandatory = (pathNode.Attributes["mandatory"] == null || pathNode.Attributes["mandatory"].Value != "false");
                        if (!Directory.Exists(fullpath))
                            if (mandatory)
                                isInstalled = false;
                    }
                }
                else
                {
                    printer.PrintError("<Path> type attribute is invalid.");
                    Environment.Exit(1);
                }

            }
        }

        /// <summary>
        /// Each &lt;ProjectLocation&gt;/&lt;Destination&gt; names a folder that receives the
        /// back-link ini files during the update.
        /// </summary>
        private void LoadProjectLocations(XmlDocument doc)
        {
            var nodeDestination = doc.SelectNodes("/Plugin/ProjectLocation/Destination");
            foreach (XmlNode fileNode in nodeDestination)
            {
                string destination = ResolveMacro(fileNode.InnerText.Trim());
                projectLocations.Add(destination);
            }
        }

        private void LoadListOfFilesToUpdate(XmlDocument doc)
        {
            var nodeFiles = doc.SelectNodes("/Plugin/File");
            foreach (XmlNode fileNode in nodeFiles)
            {
                var info = new CopyInfo();

                string source = ResolveMacro(fileNode.SelectSingleNode("Source").InnerText.Trim());
                // The source is relative to the project path when RelativeToProjectPath is present
                // and its value does not contain "false" in any letter case; otherwise it is
                // relative to the build path. Example: RelativeToProjectPath="False", or no
                // attribute at all, uses the build path. An absolute source text is returned
                // unchanged by Path.Combine.
                bool relativeToProjectPath = fileNode.SelectSingleNode("Source").Attributes.GetNamedItem("RelativeToProjectPath") != null &&
                    !fileNode.SelectSingleNode("Source").Attributes.GetNamedItem("RelativeToProjectPath").Value.ToLowerInvariant().Contains("false");
                info.source = Path.Combine(relativeToProjectPath ? RENNOTIX.Tools.G2Utility.ProjectPath.Path : RENNOTIX.Tools.G2Utility.BuildPath.Path, source);

                info.destination = ResolveMacro(fileNode.SelectSingleNode("Destination").InnerText.Trim());

                filesToCopy.Add(info);
            }
        }

        private void LoadListOfFilesToDelete(XmlDocument doc)
        {
            // Each <DeleteFile>/<Filename> is macro-expanded here; PerformUpdate deletes these
            // files only after all copies have succeeded.
            var nodeDeleteFiles = doc.SelectNodes("/Plugin/DeleteFile");
            foreach (XmlNode fileNode in nodeDeleteFiles)
            {
                string filename = ResolveMacro(fileNode.SelectSingleNode("Filename").InnerText.Trim());
                filesToDelete.Add(filename);
            }
        }

        private bool UpdateFileToDelete(string fileToDelete)
        {
            // A file that is already gone counts as success.
            if (!File.Exists(fileToDelete))
            {
                return true;
            }

            // Clearing the attributes first lets read-only files be deleted.
            File.SetAttributes(fileToDelete, FileAttributes.Normal);
            try
            {
                File.Delete(fileToDelete);
                printer.PrintIfVerbose("File '" + fileToDelete + "' deleted.");
            }
            catch (IOException)
            {
                // Only an IOException is turned into a false result; the message assumes the file
                // is locked by a running program.
                printer.PrintError("Attempt to delete " + fileToDelete + " failed because the file is in use.");
                printer.PrintError("Please close this program and make sure that UAC is turned off");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the whole missing directory chain of the destination's folder.
        /// </summary>
        private void EnsureFolderExists(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Returns true when the file was copied or already matched, and false when the source is
        /// missing or any step throws.
        /// </summary>
        private bool UpdateFileToCopy(CopyInfo copyInfo)
        {
            try
            {
                if (!File.Exists(copyInfo.source))
                {
                    printer.PrintError("File '" + copyInfo.source + "' cannot be found.'");
                    return false;
                }

                EnsureFolderExists(copyInfo.destination);
                var sourceLastWriteTime = File.GetLastWriteTime(copyInfo.source);
                if (File.Exists(copyInfo.destination))
                {
                    var destLastWriteTime = File.GetLastWriteTime(copyInfo.destination);
                    // A destination is left alone only when both its last-write time and its
                    // length equal the source's; the same time with a different length still leads
                    // to a copy.
                    if (sourceLastWriteTime == destLastWriteTime)
                    {
                        var sourceFileInfo = new FileInfo(copyInfo.source);
                        var destFileInfo = new FileInfo(copyInfo.destination);

                        if (sourceFileInfo.Length == destFileInfo.Length)
                        {
                            printer.PrintIfVerbose("File '" + copyInfo.source + "' identical to target file. Not copied.'");
                            return true;
                        }
                    }

                    // Read-only or other attributes on the existing target are cleared so the
                    // overwrite is not refused.
                    File.SetAttributes(copyInfo.destination, FileAttributes.Normal);
                    File.Copy(copyInfo.source, copyInfo.destination, true);
                    // The log compares the old target time with the source: d < 0 means the source
                    // was newer and d > 0 older. With d == 0 (same time, different size), the file
                    // is copied without a verbose message.
                    var d = DateTime.Compare(destLastWriteTime, sourceLastWriteTime);
                    if (d < 0)
                    {
                        printer.PrintIfVerbose("File '" + copyInfo.source + "' (Overwritten with newer file from " + sourceLastWriteTime + ")");
                    }
                    else if (d > 0)
                    {
                        printer.PrintIfVerbose("File '" + copyInfo.source + "' (Overwritten with OLDER file from " + sourceLastWriteTime + ")");
                    }
                }
                else
                {
                    File.Copy(copyInfo.source, copyInfo.destination, true);
                    printer.PrintIfVerbose("File '" + copyInfo.source + "' (Installed for the first time. " + sourceLastWriteTime + ")");
                }
            }
            catch (Exception ex)
            {
                printer.PrintError("Copy file failed: " + ex.Message);
                printer.PrintError("Please close this program and make sure that UAC is turned off");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes projectselect.ini and buildselect.ini into the folder, creating the folder first
        /// if needed. Each file holds an [Application] section with one key giving the project or
        /// build path; existing files are overwritten.
        /// </summary>
        private bool CreateBackLinkFiles(string targetLocation)
        {
            if (!Directory.Exists(targetLocation))
                Directory.CreateDirectory(targetLocation);

            try
            {
                string tmp1 = "[Application]" + Environment.NewLine + "ProjectPath=" + RENNOTIX.Tools.G2Utility.ProjectPath.Path;
                File.WriteAllText(Path.Combine(targetLocation, "projectselect.ini"), tmp1);

                string tmp2 = "[Application]" + Environment.NewLine + "BuildPath=" + RENNOTIX.Tools.G2Utility.BuildPath.Path;
                File.WriteAllText(Path.Combine(targetLocation, "buildselect.ini"), tmp2);
            }
            catch (Exception)
            {
                printer.PrintError("Could not create back link (project) files in " + targetLocation);
                printer.PrintError("Please close this program and make sure that UAC is turned off");
                return false;
            }

            return true;
        }
    }
}
