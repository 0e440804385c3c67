/*
 * Assembles a build output folder from compiled files, resource packages and generated
 * configuration files. Main wraps Run, which parses the arguments and wipes the destination. Run
 * then copies each build's files, writing engine.ini, version.txt and gameinfo.txt beside them,
 * moves the resource source folder into Runtime, and copies tool files. Last, it writes
 * platform-specific chunk layout files. The layout step lists what is already in Runtime, so it
 * must follow the move. Failures show up either as a return of 1 or as a CreateSushiBuildException
 * thrown out of Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;

using RENNOTIX.Tools.G2Utility;

namespace CreateSushiBuild
{
    public sealed partial class Program
    {
        /// <summary>
        /// Returns Run's exit code: 0 on success and 1 on a reported failure. PauseAtEnd sits in
        /// the finally block, so it also runs when Run throws.
        /// </summary>
        public static int Main(String[] args)
        {
            var g2App = new G2Application(args, "Code-Editor Bugs", false);
            try
            {
                var me = new Program();
                var ret = me.Run(g2App.Args);

                if (ret != 0)
                {
                    Console.WriteLine("CreateSushiBuild failed.");
                }

                return ret;
            }
            finally
            {
                G2Application.Instance.PauseAtEnd();
            }
        }

        /// <summary>
        /// Prints a message and returns null when an option is malformed or unknown, a build cannot
        /// be matched, or a required value is missing. Options are read in command-line order, and
        /// a repeated option overwrites the earlier value.
        /// </summary>
        private Arguments ParseArgs(IEnumerable<String> args)
        {
            var arguments = new Arguments();

            String platform = null;
            var configs = new List<String>();

            foreach (String arg in args)
            {
                if (arg.StartsWith("/")) // argument ist kein resource.packagedefinition
                {
                    int eqPos = arg.IndexOf('=');
                    if (eqPos == -1)
                    {
                        Console.WriteLine("Invalid argument: {0}", arg);
                        return null;
                    }

                    // The name is the text between the slash and the first "=", and the value is
                    // everything after it. So "/builds=debug,release" gives the name "builds" and
                    // the list debug, release. Name matching is case-sensitive, so "/Platform=pc"
                    // is reported as invalid.
                    var argName = arg.Substring(1, eqPos-1);
                    var argValue = arg.Substring(eqPos+1);

                    if (argName == "platform")
                    {
                        platform = argValue;
                    }
                    else if (argName == "builds")
                    {
                        configs = argValue.Split(',').ToList();
                    }
                    else if (argName == "bootscene")
                    {
                        arguments.bootScene = argValue;
                    }
                    else if (argName == "destpath")
                    {
                        arguments.destPath = argValue;
                    }
                    else if (argName == "versionstring")
                    {
                        arguments.version = argValue;
                    }
                    else if (argName == "locales")
                    {
                        arguments.locales = argValue.Split(',').ToList();
                    }
                    else if (argName == "textlocales")
                    {
                        arguments.textLocales = argValue.Split(',').ToList();
                    }
                    else if (argName == "defaultlocale")
                    {
                        arguments.defaultLocale = argValue;
                    }
                    else if (argName == "defaulttextlocale")
                    {
                        arguments.defaultTextLocale = argValue;
                    }
                    else
                    {
                        Console.WriteLine("Invalid argument: {0}", argName);
                        return null;
                    }
                }
                else
                {
                    // Any argument without a leading slash is taken as the resource source folder,
                    // and the last such argument wins. A missing folder only prints a warning at
                    // this point.
                    arguments.resourceSrc = arg;
                    if (!Directory.Exists(arguments.resourceSrc))
                    {
                        Console.WriteLine("Resource packages not found. Invalid argument {0}", arg);
                    } 
                }
            }

            // Every requested build is looked up against the single /platform value, so all
            // selected builds share one platform and keep the order given in /builds.
            foreach (String config in configs)
            {
                var buildInfo = buildInfos.FirstOrDefault(b => b.platform.argumentName == platform && b.config.argumentName == config);
                if (buildInfo == null)
                {
                    Console.WriteLine("Unknown build configuration: {0}|{1}", platform, config);
                    return null;
                }
                arguments.BuildInfos.Add(buildInfo);
            }

            if (arguments.BuildInfos.Count == 0)
            {
                Console.WriteLine("Missing build configuration.");
                return null;
            }

            if (String.IsNullOrEmpty(arguments.destPath))
            {
                Console.WriteLine("DestPath is missing.");
                return null;
            }

            if (String.IsNullOrEmpty(arguments.bootScene))
            {
                Console.WriteLine("BootScene is missing.");
                return null;
            }

            if (arguments.resourceSrc.IsNullOrEmpty())
            {
                Console.WriteLine("Package file argument is missing.");
                return null;
            }

            return arguments;
        }

        /// <summary>
        /// Returns 0 only after every step has finished. Checks that print a message return 1,
        /// while copy and move errors escape as exceptions to Main.
        /// </summary>
        private int Run(String[] args)
        {
            if (args.Length == 0)
            {
                PrintHelp();
                return 1;
            }

            var arguments = ParseArgs(args);
            if (arguments == null)
            {
                return 1;
            }

            var exePath = ExecutableDirectory.Path;

            if (!ProjectPath.IsValid)
            {
                Console.WriteLine("ProjectPath is invalid.");
                return 1;
            }

            // Built files are looked up two levels above the executable's folder, under each
            // platform's and configuration's output subfolders.
            var outPath = Path.Combine(exePath, "../..");

            // The whole destination tree is removed first, so files from an earlier run cannot mix
            // with the new output and the Runtime move target does not exist yet.
            if (Directory.Exists(arguments.destPath))
            {
                Console.WriteLine("Deleting {0}", arguments.destPath);
                Directory.Delete(arguments.destPath, true);
            }

            if (!CreateExecutableAndIniFiles(outPath, arguments))
            {
                Console.WriteLine("Could not create executable files!");
                return 1;
            }

            // Runtime is filled by moving the resource source folder, so that folder is gone
            // afterwards. This must happen before the platform step, which lists Runtime's
            // contents.
            CreateDataFiles(arguments.resourceSrc, Path.Combine(arguments.destPath, "Runtime"));

            if (!CreateToolFiles(exePath, arguments))
            {
                Console.WriteLine("Could not create tool files!");
                return 1;
            }

            // Checking only the first build's platform is enough because ParseArgs matches every
            // build against the same platform; other platforms get no extra files.
            if (arguments.BuildInfos[0].platform == PI_Orbis)
            {
                GenerateOrbisFiles(arguments);
            }
            else if (arguments.BuildInfos[0].platform == PI_Durango)
            {
                GenerateDurangoFiles(arguments);
            }

            return 0;
        }


        /// <summary>
        /// For each selected build, copies its output files into the build's destination subfolder,
        /// keeping their folder structure. It then writes engine.ini, version.txt and gameinfo.txt
        /// there. Returns false at the first copy that reports failure, while a pattern with no
        /// matches throws from CopyFiles instead.
        /// </summary>
        private bool CreateExecutableAndIniFiles(String outPath, Arguments arguments)
        {
            foreach (var buildInfo in arguments.BuildInfos)
            {
                var srcPath = Path.Combine(outPath, buildInfo.platform.outFolderName, buildInfo.configOutFolderName);
                var destPath = Path.Combine(arguments.destPath, buildInfo.config.destOutFolderName);

                //exe and other files
                foreach (var filename in buildInfo.outFiles)
                {
                    if (!CopyFiles(srcPath, filename, destPath, true))
                        return false;
                }
                //engine.ini
                GenerateEngineIniFile(destPath, buildInfo.platform.iniTemplate, arguments.bootScene, arguments.version, arguments.locales, arguments.textLocales,
                    arguments.defaultLocale, arguments.defaultTextLocale);

                //version.txt
                GenerateVersionTxt(destPath, arguments.version);

                //gameinfo.txt
                GenerateGameInfo(destPath, null, arguments);
            }
            return true;
        }

        private void CreateDataFiles(String srcRuntimePath, String destRuntimePath)
        {
            DirectoryCopy(srcRuntimePath, destRuntimePath);
        }

        /// <summary>
        /// Here outPath is the executable's own folder, not the build output folder. Platform tools
        /// are copied from the project path into a Tools subfolder of each build.
        /// </summary>
        private bool CreateToolFiles(String outPath, Arguments arguments)
        {
            foreach (var buildInfo in arguments.BuildInfos)
            {
                var destPath = Path.Combine(arguments.destPath, buildInfo.config.destOutFolderName);

                foreach (var file in buildInfo.toolFiles)
                {
                    if (!CopyFiles(outPath, file, destPath, false))
                    {
                        Console.WriteLine("Could not copy file {0}", file);
                        return false;
                    }
                }
            
                if (buildInfo.platform == PI_Durango)
                {
                    foreach (var tool in durangoTools)
                    {
                        CopyFiles(ProjectPath.Path, tool, Path.Combine(destPath, "Tools"), false);
                    }
                }
                else if (buildInfo.platform == PI_Orbis)
                {
                    foreach (var tool in orbisTools)
                    {
                        CopyFiles(ProjectPath.Path, tool, Path.Combine(destPath, "Tools"), false);
                    }
                }
            }
            return true;
        }

        ///<summary>
        ///<result> True if all srcFiles could be found and copied, otherwise false. </result>
        ///</summary>
        private bool CopyFiles(String srcDir, String searchPattern, String destDir, bool keepFolderStructure = false)
        {
            // Searches srcDir and all its subfolders for the pattern. Zero matches throws rather
            // than returning false, so the run stops even where the bool result is ignored.
            Directory.CreateDirectory(destDir);
            var srcFiles = Directory.GetFiles(srcDir, searchPattern, SearchOption.AllDirectories);
            if (srcFiles.IsEmpty())
            {
                throw new CreateSushiBuildException("No files found at " + srcDir + @" (" + searchPattern + @")");
            }

            foreach (var srcFile in srcFiles)
            {
                if (!File.Exists(srcFile))
                {
                    Console.WriteLine("Error! Could not find srcFile {0}", srcFile);
                    return false;
                }
                var dstSubPath = @"";
                if (keepFolderStructure && searchPattern.Contains('/'))
                    dstSubPath = searchPattern.Substring(0, searchPattern.LastIndexOf('/'));
                var destFile = Path.Combine(destDir, dstSubPath, Path.GetFileName(srcFile));
                var destFileParentDir = Directory.GetParent(destFile).FullName;
                if (!Directory.Exists(destFileParentDir))
                {
                    Directory.CreateDirectory(destFileParentDir);
                }

                Console.WriteLine("Copying {0} -> {1}", srcFile, destFile);
                try
                {
                    // Existing destination files are overwritten, and an IOException is rethrown
                    // as CreateSushiBuildException naming both paths.
                    File.Copy(srcFile, destFile, true);
                }
                catch (IOException e)
                {
                    throw new CreateSushiBuildException(@"yo " + srcFile + @" " + destFile + @" " + e);
                }

                // The read-only flag a copy inherits from its source is cleared, so the output
                // files stay writable.
                var attributes = File.GetAttributes(destFile);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    Console.WriteLine("Flipping read only flag on {0}", destFile);
                    File.SetAttributes(destFile, attributes & ~FileAttributes.ReadOnly);
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the folder rather than copying it. Any failure, including an existing destination
        /// or a move across volumes, becomes one CreateSushiBuildException without the inner
        /// details.
        /// </summary>
        private void DirectoryCopy(String sourceDirName, String destDirName)
        {
            try
            {
                Directory.Move(sourceDirName, destDirName);
            }
            catch (Exception)
            {
                throw new CreateSushiBuildException("Could not move runtime packages to output folder.");
            }
        }

        /// <summary>
        /// Writes playgo-chunks.xml for the main package and one dlcN.xml per DLC package file in
        /// destPath. The main list uses the first build's output files plus gameinfo.txt and
        /// packagedefinition.txt. The DLC lists carry only the icon and their own package.
        /// </summary>
        private bool GenerateOrbisFiles(Arguments arguments)
        {
            IEnumerable<string> binaryFiles = arguments.BuildInfos[0].outFiles.Concat(new[] { "gameinfo.txt", "Runtime/packagedefinition.txt" });
            // Only Runtime files named chunk*.<resource extension> become main chunks; dlc* files
            // are handled separately below.
            string[] ResourcePackageFiles = Directory.GetFiles(Path.Combine(arguments.destPath, "Runtime"), String.Format("chunk*.{0}", PI_Orbis.resourceExtName));
            makeChunkDef(binaryFiles, ResourcePackageFiles, Path.Combine(arguments.destPath, "playgo-chunks.xml"));

            string[] DLCResourcePackageFiles = Directory.GetFiles(Path.Combine(arguments.destPath, "Runtime"), String.Format("dlc*.{0}", PI_Orbis.resourceExtName));
            binaryFiles = new String[] { @"sce_sys/icon0.png" };//Do not add engine.ini, gameinfo.txt, packagedefinition.txt.
            int curDlcId = 0;
            foreach (string file in DLCResourcePackageFiles)
            {
                // DLC numbering follows the order Directory.GetFiles returns, starting at
                // dlc0.xml. Each DLC file has its package as the only chunk, so it always gets
                // chunk_count 1.
                makeChunkDef(binaryFiles, new String[] { file }, Path.Combine(arguments.destPath, String.Format("dlc{0}.xml", curDlcId)));
                curDlcId++;
            }
            return true;
        }

        private bool GenerateDurangoFiles(Arguments arguments)
        {
            #region Engine.ini
            // OpenWrite neither truncates nor requires the file to exist, which is why moving
            // Position to Length below is what makes this an append.
            using (FileStream fileStream = File.OpenWrite(String.Format(@"{0}\engine.ini", arguments.destPath)))
            {
                // set writing/append position at the end of the file
                fileStream.Position = fileStream.Length;

                // include user.ini from engine.ini
                String line = @"!include ""d:\user.ini""";
                fileStream.Write(Encoding.ASCII.GetBytes(line), 0, line.Length);
            }
            #endregion
            
            // package.map gets a Registration chunk, a Launch chunk with Id 1000, and one chunk
            // for each further .rpkg file.
            String outPath = Path.Combine(arguments.destPath, "package.map");

            XmlDocument outMap = new XmlDocument();
            XmlNode nodeDec = outMap.CreateXmlDeclaration("1.0", "UTF-8", null);
            outMap.AppendChild(nodeDec);

            XmlNode nodePackage = outMap.CreateElement("Package");
            outMap.AppendChild(nodePackage);

            XmlNode nodeChunkRegistration = outMap.CreateElement("Chunk");
            addAttributeToNode("Id", "Registration", nodeChunkRegistration, outMap);


            foreach (string regFile in durangoRuntimeFilesRegistration)
            {
                addFileToChunk(regFile, nodeChunkRegistration, outMap);
            }
            nodePackage.AppendChild(nodeChunkRegistration);

            XmlNode nodeChunkLaunch = outMap.CreateElement("Chunk");
            addAttributeToNode("Id", "1000", nodeChunkLaunch, outMap);
            addAttributeToNode("Marker", "Launch", nodeChunkLaunch, outMap);
            nodePackage.AppendChild(nodeChunkLaunch);

            foreach (string launchFile in durangoRuntimeFilesLaunch)
            {
                addFileToChunk(launchFile, nodeChunkLaunch, outMap);
            }

            addFileToChunk("gameinfo.txt", nodeChunkLaunch, outMap);
            addFileToChunk("Runtime/packagedefinition.txt", nodeChunkLaunch, outMap);

            // The first .rpkg in GetFiles order goes into the Launch chunk. Package i after it
            // gets Id (i + 1) followed by "000", so i = 1 gives "2000" and i = 2 gives "3000",
            // which keeps clear of 1000.
            string[] resourcePackages = Directory.GetFiles(Path.Combine(arguments.destPath, "Runtime"), @"*.rpkg");
            for (int i = 0; i < resourcePackages.Length; i++)
            {
                if (i == 0)
                {
                    addFileToChunk(String.Format(@"Runtime/{0}", new FileInfo(resourcePackages[i]).Name), nodeChunkLaunch, outMap);
                    continue;
                }

                XmlNode nodeChunkRpkg = outMap.CreateElement("Chunk");
                addAttributeToNode("Id",  (i + 1).ToString() + "000", nodeChunkRpkg, outMap);
                nodePackage.AppendChild(nodeChunkRpkg);
                addFileToChunk(String.Format(@"Runtime/{0}", new FileInfo(resourcePackages[i]).Name), nodeChunkRpkg, outMap);
            }

            TextWriter writer = new StreamWriter(outPath);
            XmlSerializer serializer = new XmlSerializer(typeof(XmlElement));
            serializer.Serialize(writer, outMap);
            writer.Close();
            return true;
        }

        /// <summary>
        /// Every binary file is assigned chunk 0, and the k-th resource package, counted from 0, is
        /// assigned chunk k. With two packages, the binaries and the first package share chunk 0
        /// and the second gets chunk 1. chunk_count is then 2, and chunk elements 0 and 1 are
        /// listed as "Chunk #0" and "Chunk #1"; scenario_count is fixed at 1.
        /// </summary>
        private static void makeChunkDef(IEnumerable<string> binaryFiles, IEnumerable<string> ResourcePackageFiles, string fileName)
        {
            int chunk_version = 0;
            XmlSerializer serializer = new XmlSerializer(typeof(XmlElement));
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(node);
            XmlNode psproject = addNode(doc, "psproject", doc);
            addAttribue(doc, "fmt", "playgo-chunks", psproject);
            addAttribue(doc, "version", "2000", psproject);
            XmlNode volumenode = addNode(doc, "volume", psproject);
            XmlNode chunkinfo = addNode(doc, "chunk_info", volumenode);
            XmlNode chunks = addNode(doc, "chunks", chunkinfo);
            XmlNode files = addNode(doc, "files", psproject);
            foreach (string filename in binaryFiles)
            {
                XmlNode file = addNode(doc, "file", files);
                addAttribue(doc, "targ_path", filename, file);
                addAttribue(doc, "chunks", chunk_version.ToString(CultureInfo.InvariantCulture), file);
            }

            foreach (string filename in ResourcePackageFiles)
            {
                XmlNode file = addNode(doc, "file", files);
                addAttribue(doc, "targ_path", String.Format(@"Runtime/{0}", Path.GetFileName(filename)), file);
                addAttribue(doc, "chunks", chunk_version.ToString(CultureInfo.InvariantCulture), file);
                chunk_version++;
            }
            addAttribue(doc, "chunk_count", chunk_version.ToString(CultureInfo.InvariantCulture), chunkinfo);
            addAttribue(doc, "scenario_count", "1", chunkinfo);
            for (int i = 0; i < chunk_version; i++)
            {
                XmlNode chunk = addNode(doc, "chunk", chunks);
                addAttribue(doc, "id", i.ToString(CultureInfo.InvariantCulture), chunk);
                addAttribue(doc, "label", String.Format("Chunk #{0}", i), chunk);
            }
            TextWriter writer = new StreamWriter(fileName, false);
            serializer.Serialize(writer, doc);
            writer.Close();
        }

        private static XmlNode addNode(XmlDocument doc, String name, XmlNode parent)
        {
            XmlNode file = doc.CreateElement(name);
            parent.AppendChild(file);
            return file;
        }

        /// <summary>
        /// Same effect as addAttributeToNode, with the document passed first and the node last.
        /// </summary>
        private static void addAttribue(XmlDocument doc, String name, String value, XmlNode node)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }

        private static void addAttributeToNode(String name, String value, XmlNode node, XmlDocument doc)
        {
            XmlAttribute attribute = doc.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }

        /// <summary>
        /// Splits at the last '/'. "Runtime/packagedefinition.txt" gives DestinationPath
        /// "\Runtime", SourcePath ".\Runtime" and Include "packagedefinition.txt". A name without
        /// '/', such as "gameinfo.txt", gets "\" and ".\".
        /// </summary>
        private static void addFileToChunk(String file, XmlNode chunk, XmlDocument doc)
        {
            int i = file.LastIndexOf('/');
            String fileName = file;
            String destinationPath = "";
            if (i != -1)
            {
                fileName = file.Substring(i + 1);
                destinationPath = file.Substring(0, i);
            }

            XmlNode node = doc.CreateElement("FileGroup");
            addAttributeToNode("DestinationPath", String.Format(@"\{0}", destinationPath), node, doc);
            addAttributeToNode("SourcePath", String.Format(@".\{0}", destinationPath), node, doc);
            addAttributeToNode("Include", fileName, node, doc);
            chunk.AppendChild(node);
        }

        /// <summary>
        /// Merges a platform template into the base engine.ini found beside the executable and
        /// writes the result to destinationPath. The template's &lt;bootscene&gt;, &lt;version&gt;
        /// and &lt;extra_application_lines&gt; placeholders are filled first. The filled template
        /// is then inserted among the base file's lines: inside its application section when one
        /// can be located, otherwise at the end. A missing base file throws.
        /// </summary>
        private void GenerateEngineIniFile(String destinationPath, String templateIniFile, String bootScene, String versionString, List<String> availableLocales, List<String> availableTextLocales, 
            String defaultLocale, String defaultTextLocale)
        {
            String srcFile = Path.Combine(ExecutableDirectory.Path, @"engine.ini");

            if (!File.Exists(srcFile))
            {
                throw new CreateSushiBuildException("Could not find engine.ini at " + srcFile + "\n");
            }

            var destFile = Path.Combine(destinationPath, @"engine.ini");
            using (StreamWriter writer = File.CreateText(destFile))
            {
                // Every output line, the last one included, ends with CRLF.
                Action<String> write = x => writer.Write(x + "\r\n");

                using (StreamReader readerOld = new StreamReader(srcFile), readerNew = new StreamReader(templateIniFile))
                {
                    const string bootSceneKey = "<bootscene>";
                    // Both files are split only on CRLF, so a bare LF does not start a new list
                    // entry.
                    List<string> engineIniLines = Regex.Split(readerOld.ReadToEnd(), @"\r\n").ToList();
                    var engineIniFile = readerNew.ReadToEnd();
                    var extraApplicationLines = new List<string>();
                    if (!availableLocales.IsNullOrEmpty())
                    {
                        extraApplicationLines.Add(String.Format(@"AvailableLocales={0}", String.Join(",", availableLocales)));
                    }

                    if (!availableTextLocales.IsNullOrEmpty())
                    {
                        extraApplicationLines.Add(String.Format(@"AvailableTextLocales={0}", String.Join(",", availableTextLocales)));
                    }

                    if (!defaultLocale.IsNullOrEmpty())
                    {
                        extraApplicationLines.Add(String.Format(@"DefaultActiveLocale={0}", defaultLocale));
                    }

                    if (!defaultTextLocale.IsNullOrEmpty())
                    {
                        extraApplicationLines.Add(String.Format(@"DefaultActiveTextLocale={0}", defaultTextLocale));
                    }

                    var changeListNr = "";
                    if (versionString != null)
                    {
                        //Search for changelist
                        var all = versionString.Split(',');
                        // The version placeholder gets the text after "cl: " in the first
                        // comma-separated part that contains it, so "cl: 1234,main" gives "1234".
                        // With no such part, or a null version string, it stays empty.
                        var cl = all.FirstOrDefault(s => s.Contains(@"cl: "));
                        if (!cl.IsNullOrEmpty())
                        {
                            changeListNr = cl.Substring(@"cl: ".Length);
                        }
                    }

                    // Extra lines appear in the fixed order AvailableLocales,
                    // AvailableTextLocales, DefaultActiveLocale, DefaultActiveTextLocale, each
                    // only when its value is set, joined with CRLF. With none set, the placeholder
                    // becomes empty.
                    var replacements = new Dictionary<string, string> { { bootSceneKey, bootScene }, { @"<version>", changeListNr }, {@"<extra_application_lines>", String.Join("\r\n", extraApplicationLines) }};
                    engineIniFile = replacements.Aggregate(engineIniFile, (current, replacement) => current.Replace(replacement.Key, replacement.Value));

                    var _line = -1;
                    var _deltaLine = 0;
                    // Collects the base file's lines that contain a bracketed header, each with
                    // the index IndexOf gives for the first equal line. The "[application]" lookup
                    // below compares the whole line after lower-casing, so the header must stand
                    // alone on its line.
                    var linesWithQuadBrackets = engineIniLines.Select(line => new { text = line, pos = engineIniLines.IndexOf(line), matches = Regex.Match(line, @"\[.*\]").Success }).Where(x => x.matches == true).OrderBy(x => x.pos);
                    if (linesWithQuadBrackets.Count() > 1)
                    {
                        if(linesWithQuadBrackets.Count(x => x.text.ToLower().Equals("[application]")) >= 1)
                        {
                            _line = linesWithQuadBrackets.First(x => x.text.ToLower().Equals("[application]")).pos;
                            // The distance from the line after "[application]" to the next header
                            // after it decides how far the insert is pushed down. When no header
                            // follows "[application]", the insert goes to the end of the file.
                            var nextHeader = linesWithQuadBrackets.FirstOrDefault(x => x.pos > _line);
                            _deltaLine = (nextHeader != null ? nextHeader.pos : engineIniLines.Count) - (_line + 1);
                        }
                    }

                    // With exactly one header, the insert goes at the first line containing
                    // "!include". Without such a line it goes at index 1, which is the header
                    // count.
                    if (linesWithQuadBrackets.Count() == 1)
                    {
                        var firstIncludeLine = engineIniLines.IndexOf(engineIniLines.Find(x => x.Contains(@"!include")));
                        _line = firstIncludeLine == -1 ? linesWithQuadBrackets.Count() : firstIncludeLine;
                    }

                    if (_line != -1)
                    {
                        // Once a position is found, the template's own "[application]" header is
                        // removed so the output does not get a second one; this Replace is
                        // case-sensitive.
                        engineIniFile = engineIniFile.Replace(@"[application]", string.Empty);
                    }
                    else
                    {
                        // No position means several headers without "[application]", or no header
                        // at all. The template then goes after the last line, keeping its header.
                        _line = engineIniLines.Count;
                    }

                    // Worked example: with "[application]" at index 2 and the next section header
                    // at index 6, _line is 2 and _deltaLine is 3. The banner therefore goes in at
                    // index 5, just before the next header, which keeps the inserted lines inside
                    // the application section. When no position is found, the banner and the
                    // template are appended at the end of the base file with _deltaLine 0.
                    engineIniLines.Insert(_line++ + _deltaLine, "\r\n\r\n# -------------------------------------------------------\r\n# -- Inserted by CreateSushiBuild: ----------------------\r\n# -------------------------------------------------------\r\n");
                    Regex.Split(engineIniFile, @"\r\n").ToList().ForEach(x => engineIniLines.Insert(_line++ + _deltaLine, x));

                    engineIniLines.ForEach(write);
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Writes the version string, replacing any existing version.txt; with no version string,
        /// no file is written.
        /// </summary>
        private void GenerateVersionTxt(String destinationPath, String versionString)
        {
            if (versionString.IsNullOrEmpty())
            {
                return;
            }

            using (StreamWriter writer = File.CreateText(Path.Combine(destinationPath, @"version.txt")))
            {
                writer.WriteLine(versionString);
            }
        }

        /// <summary>
        /// Starts from a gameinfo.txt beside the executable when one exists, then sets the build
        /// properties and saves them for destPath. File.Copy does not overwrite, so an existing
        /// target only logs a message and the properties are still written. BuildPath on the shared
        /// GameInfo.Properties is reset on every call, once per selected build. The scene list is
        /// always empty, the platform comes from the first build, and MadeBy reads "machine
        /// [user]".
        /// </summary>
        private void GenerateGameInfo(String destPath, String projectDir, Arguments args)
        {
            var srcFile = Path.Combine(ExecutableDirectory.Path, @"gameinfo.txt");

            var scenes = new List<String>();

            var outFile = Path.Combine(destPath, @"gameinfo.txt");
            if (File.Exists(srcFile))
            {
                try
                {
                    File.Copy(srcFile, outFile);
                }
                catch (Exception)
                {
                    Console.WriteLine("Failed to copy {0}->{1}, will attempt to generate new gameinfo.txt instead.", srcFile, outFile);
                }
            }

            GameInfo.Properties.BuildPath = destPath;
            GameInfo.Properties.Set(GameInfo.Keys.Scenes, String.Join(",", scenes));
            GameInfo.Properties.Set(GameInfo.Keys.Platform, args.BuildInfos.ElementAt(0).platform.argumentName);
            GameInfo.Properties.Set(GameInfo.Keys.Type, GameInfo.Types.Sushi);
            GameInfo.Properties.Set(GameInfo.Keys.MadeBy, String.Format(@"{0} [{1}]", Environment.MachineName, Environment.UserName));
            GameInfo.Properties.Set(GameInfo.Keys.BuildName, args.version);
            GameInfo.Properties.Save(destPath);
        }

        private void PrintHelp()
        {
            Console.WriteLine("Usage: CreateSushiBuild <options> <packagedefinitions>");
            Console.WriteLine("\t/platform=<platform>: pc, orbis or durango");
            Console.WriteLine("\t/builds=<builds>: Comma separated list of build types: debug,release,gamerelease,retail");
            Console.WriteLine("\t/destpath=<path>: The directory where the output will be stored.");
            Console.WriteLine("\t/bootscene: The engine will load this scene.");
            Console.WriteLine("\t/versionstring: This string is written into the version.txt file and used for debugging purposes.");
            Console.WriteLine("\t/locales=<locales>: Sets the AvailableLocales variable in the engine.ini file. Example: /locales=en,de,fr,ja");
            Console.WriteLine("\t/textlocales=<locales>: Sets the AvailableTextLocales variable in the engine.ini file. Example: /textlocales=en,de,fr,ja");
            Console.WriteLine("\t/createpkg: path to custom build package creator + args");
            Console.WriteLine("\t/defaultlocale=<locale> Sets DefaultActiveLocale variable in engine.ini.");
            Console.WriteLine("\t/defaulttextlocale=<locale> Sets DefaultActiveTextLocale variable in engine.ini.");
            Console.WriteLine("Example: CreateSushiBuild /platform=pc /builds=debug,release /destpath=c:\\sushi assembly:/common/test.packagedefinition");
        }

    }
}
