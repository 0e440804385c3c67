/*
 * Loads build rules from a repository XML file, registers them by target extension in one shared
 * BuildManager, and later picks the first registered rule that can build a given target.
 * BuildRuleRepository.Load reads the platform macro sets first. It then creates and Reads one rule
 * per BuildObject and per listed platform, and passes the whole list to AddBuildRules in one call.
 * Each rule hashes its own expanded XML into a ResourceID, and every target built by that rule
 * lists the ID as a dependency. A build runs through a persistent packer or as a child process;
 * the child's output is collected on a small waiting thread and returned through the onStarted and
 * onCompletion callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.Build
{
    /// <summary>
    /// Manages the build process. Allows registration of BuildRules to be used.
    /// </summary>
    public class BuildManager
    {
        /// <summary>
        /// The nested class with an explicit static constructor delays creating the manager until
        /// Instance is first read. The runtime runs that initializer once, so every caller shares
        /// one manager.
        /// </summary>
        class InternalInstance
        {
            static InternalInstance() { }
            internal static readonly BuildManager Instance = new BuildManager();
        }
        /// <summary>
        /// Maps a target extension, compared without case, to its rules in registration order; that
        /// order decides which rule wins in GetBuildRuleFromTarget.
        /// </summary>
        private readonly Dictionary<string, List<BuildRuleBase>> buildRules = new Dictionary<string, List<BuildRuleBase>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set once by AddBuildRules. The lookups assert it so they are not used before rules are
        /// loaded.
        /// </summary>
        private bool rulesAdded;

        /// <summary>
        /// Read by BuildRuleBase.Read; while it is null no rule XML is written to disk, so it must
        /// be set before LoadBuildRules for those files to appear.
        /// </summary>
        public IResourceServer ResourceServer { get; set; }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static BuildManager Instance
        {
            get { return InternalInstance.Instance; }
        }

        /// <summary>
        /// Yields lazily, grouped by extension, so a caller sees the live registry rather than a
        /// snapshot.
        /// </summary>
        public IEnumerable<BuildRuleBase> BuildRules
        {
            get
            {
                foreach (var ruleset in buildRules)
                    foreach (var rule in ruleset.Value)
                        yield return rule;
            }
        }

        /// <summary>
        /// Finds the list for the target's extension, then returns the first rule whose
        /// CanBuildTarget accepts the target; e.g. two "tex" rules with different source extensions
        /// are told apart here. Gives null if the extension is unknown or no rule accepts the
        /// target.
        /// </summary>
        public BuildRuleBase GetBuildRuleFromTarget(ResourceID target)
        {
            G2Debug.Assert(rulesAdded);
            List<BuildRuleBase> result;
            if (!buildRules.TryGetValue(target.Extension, out result))
                return null;

            foreach (var rule in result)
                if (rule.CanBuildTarget(target))
                    return rule;

            return null;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that changes it changes the
        /// registry; gives null when no rule uses the extension.
        /// </summary>
        public List<BuildRuleBase> GetBuildRulesForTargetExtension(string targetExtension)
        {
            G2Debug.Assert(rulesAdded);
            List<BuildRuleBase> buildRuleForTarget;
            if (!buildRules.TryGetValue(targetExtension, out buildRuleForTarget))
                return null;
            return buildRuleForTarget;
        }

        /// <summary>
        /// Always returns true; a missing file or malformed XML comes out as an exception from
        /// FileStream or Load rather than as false.
        /// </summary>
        public bool LoadBuildRules(string file)
        {
            BuildRuleRepository buildRuleReader = new BuildRuleRepository();

            using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                buildRuleReader.Load(stream);

            return true;
        }

        public void StartAllPersistantPackers()
        {
            PersistentPackerManager.Instance.StartAllPackers();
        }

        public void StopAllPersistantPackers()
        {
            PersistentPackerManager.Instance.StopAllPackers();
        }

        /// <summary>
        /// Appends each rule to the list for its Extension, creating the list on first use, so
        /// rules keep their file order within an extension. The assert allows only one call.
        /// </summary>
        internal void AddBuildRules(IEnumerable<BuildRuleBase> rules)
        {
            G2Debug.Assert(!rulesAdded);
            foreach (var rule in rules)
            {
                List<BuildRuleBase> rulesByExtension;
                if (!buildRules.TryGetValue(rule.Extension, out rulesByExtension))
                {
                    rulesByExtension = new List<BuildRuleBase>();
                    buildRules.Add(rule.Extension, rulesByExtension);
                }
                rulesByExtension.Add(rule);
            }

            rulesAdded = true;
        }

        /// <summary>
        /// pid is a process ID as reported through onStarted. An ID that no persistent packer owns
        /// gives false, and so does a reentrant packer.
        /// </summary>
        public bool IsNonReentrantPersistentPacker(int pid)
        {
            PersistentPacker packer = PersistentPackerManager.Instance.GetPackerFromPid(pid);
            if (packer == null)
                return false;
            return !packer.IsReentrant;
        }

    }

    public abstract class BuildRuleBase
    {
        /// <summary>
        /// Every target built by any rule depends on this resource; see GetStaticDependencies.
        /// </summary>
        public readonly static ResourceID ResourceSystemVersionID = new ResourceID("applications:/ResourceSystem.version");

        /// <summary>
        /// Platform macros copied in by Read; each GenerateMacros call starts from a copy of these.
        /// </summary>
        protected readonly Dictionary<string, string> baseMacros = new Dictionary<string, string>();
        /// <summary>
        /// Maps a dependency element's name to its unexpanded text and is filled by the subclasses'
        /// Read. Each value is expanded per target and is also exposed as a Dependency.&lt;name&gt;
        /// macro.
        /// </summary>
        protected readonly Dictionary<string, string> dependencyMap = new Dictionary<string, string>();

        public string Name { get; private set; }
        public string Extension { get; private set; }

        public ResourceID ResourceID { get; private set; }
        /// <summary>
        /// Stays null unless the ForcedPriority attribute parses as an integer.
        /// </summary>
        public int? ForcedPriority { get; private set; }

        public bool HasDynamicDependencies { get; private set; }
        public bool IsResultCacheable { get; private set; }

        public MD5 MD5 { get; private set; }

        public abstract void GetSourceExtensions(Set<string> sourceExtensions);
        public abstract string GetBuildCommandLine(ResourceID id);
        public abstract bool CanBuildTarget(ResourceID target);
        public abstract void AsyncUpdateTarget(ResourceID target, Action<int> onStarted, Action<bool, string, string> onCompletion);

        /// <summary>
        /// Raw SourceOverride text, which GetSource expands for each target.
        /// </summary>
        private string sourceOverride;

        /// <summary>
        /// Subclasses call this first and then read their own elements. Name, Extension and the
        /// attribute values are expanded with baseMacros only; per-target macros are applied later.
        /// </summary>
        public virtual void Read(XmlNode node, Dictionary<string, string> platformMacros)
        {
            if (platformMacros != null)
                baseMacros.AddRange(platformMacros);

            Name = XmlUtil.GetRequiredAttribute(node, "name").ReplaceMacros(baseMacros);


            // The hash covers the node serialized with an added Debug="True" attribute and then
            // macro-expanded, so the same rule read with different platform macros gets a
            // different hash and ResourceID.
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
            {
                XmlAttribute debugAttr = node.OwnerDocument.CreateAttribute("Debug");
                debugAttr.Value = "True";
                // Prepend changes the caller's XmlNode, so the attribute stays in the document
                // after Read returns.
                node.Attributes.Prepend(debugAttr);
                node.WriteTo(xmlWriter);
            }

            string xmlStr = sb.ToString().ReplaceMacros(baseMacros);
            MD5 = new MD5(System.Text.Encoding.ASCII.GetBytes(xmlStr));

            // For example, a rule named "Tex" gives applications:/buildrules/Tex.<hash>.xml.
            // Editing the rule text yields a new ID and so, through GetStaticDependencies, a new
            // dependency for each of its targets.
            ResourceID = new ResourceID("applications:/buildrules/" + Name + "." + MD5.CompactStringRepresentation() + ".xml");

            //Save to disk so that the runpacker process can perform various off-line jobs. Will only work with file-based server
            if(BuildManager.Instance.ResourceServer != null)
            {
                try
                {
                    string buildRuleFilePath = BuildManager.Instance.ResourceServer.ConvertResourceIDToFilePath(ResourceID);
                    // A file with this name already holds the text for this hash, so it is left as
                    // it is; CreateNew will not overwrite an existing file.
                    if (!File.Exists(buildRuleFilePath))
                    {
                        using (var fileStream = File.Open(buildRuleFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                        using (var writer = new StreamWriter(fileStream))
                        {
                            writer.Write(xmlStr);
                        }
                    }
                }
                catch(Exception) 
                {
                    // The assert flags the failure in debug builds, and the rethrow lets it stop
                    // the load.
                    G2Debug.Assert(false);
                    throw;
                }
            }

            // Only the exact lowercase "true" counts, so "True" reads as false. cacheable defaults
            // to true.
            HasDynamicDependencies = XmlUtil.GetOptionalAttribute(node, "DynamicDependencies", "false") == "true";
            IsResultCacheable = XmlUtil.GetOptionalAttribute(node, "cacheable", "true") == "true";

            XmlAttribute forcedPriorityNode = node.Attributes != null ? node.Attributes["ForcedPriority"] : null;
            if (forcedPriorityNode != null)
            {
                // A non-numeric value is swallowed, and ForcedPriority stays null.
                try
                {
                    ForcedPriority = Convert.ToInt32(forcedPriorityNode.Value);
                }
                catch { }
            }

            // Without a TargetExtension element, Extension stays null.
            XmlNode targetExtensionNode = node.SelectSingleNode("TargetExtension");
            if (targetExtensionNode != null)
                Extension = targetExtensionNode.InnerText.ReplaceMacros(baseMacros);
            sourceOverride = XmlUtil.ReadNode(node, "SourceOverride");
        }

        /// <summary>
        /// With no override, the target's own source is used. Otherwise the override is expanded
        /// with the target's macros, so it can name a source other than the one the target ID
        /// carries.
        /// </summary>
        public ResourceID GetSource(ResourceID id)
        {
            if (sourceOverride == "")
                return id.SourceResourceID;
            var macros = GenerateMacros(id);

            return new ResourceID(sourceOverride.ReplaceMacros(macros));
        }

        /// <summary>
        /// Lists the source's root, the resource-system version, the rule's own hashed ID and every
        /// dependencyMap entry expanded for this target; each entry must be a rooted ID.
        /// </summary>
        public List<ResourceID> GetStaticDependencies(ResourceID target)
        {
            G2Debug.Assert(target.IsDerived);

            List<ResourceID> dependencies = new List<ResourceID>
            {
                GetSource(target).Root, 
                ResourceSystemVersionID, 
                ResourceID
            };

            Dictionary<string, string> macros = GenerateMacros(target);
            foreach (string dependency in dependencyMap.Values)
            {
                string dependencyExpanded = dependency.ReplaceMacros(macros);
                G2Debug.Assert(dependencyExpanded != null);

                dependencies.Add(new ResourceID(dependencyExpanded));
            }


            G2Debug.Assert(dependencies.All(id => id.IsRooted));
            return dependencies;
        }

        /// <summary>
        /// Expands with no target, so Source, Target and Parameters are not defined. An entry whose
        /// expansion comes back null is skipped here, whereas GetStaticDependencies asserts on it.
        /// </summary>
        public void GetTargetIndependentDependencies(ICollection<ResourceID> dependencies)
        {
            Dictionary<string, string> macros = GenerateMacros(null);

            foreach (string dependency in dependencyMap.Values)
            {
                string dependencyExpanded = dependency.ReplaceMacros(macros);
                if (dependencyExpanded != null)
                    dependencies.Add(new ResourceID(dependencyExpanded));
            }
        }

        /// <summary>
        /// -1 means the rule uses no non-reentrant persistent packer; ComponentPackerBuildRule
        /// overrides this.
        /// </summary>
        public virtual int GetNonReentrantPersistentPackerID()
        {
            return -1;
        }

        /// <summary>
        /// Builds the macro set for one expansion: a copy of baseMacros, then the target macros,
        /// ApplicationDir and the Dependency.&lt;name&gt; entries. Dictionary.Add throws if
        /// baseMacros already defines any of these names.
        /// </summary>
        protected Dictionary<string, string> GenerateMacros(ResourceID target)
        {
            Dictionary<string, string> macros = new Dictionary<string, string>(baseMacros);

            if (target != null)
            {
                macros.Add("Source", target.SourceResourceID.ToString());
                macros.Add("Target", target.ToString());

                // For example, parameters "q=2" give "(q=2)", and no parameters give "".
                macros.Add("Parameters", target.ParametersAsString == "" ? "" : "(" + target.ParametersAsString + ")");
            }

            // Uses the process's current directory at call time, not the executable's folder.
            macros.Add("ApplicationDir", Directory.GetCurrentDirectory());

            // Each dependency is expanded against the macros built so far, so it may refer to
            // Source, Target, Parameters or ApplicationDir.
            foreach (var dependency in dependencyMap)
            {
                string dependencyExpanded = dependency.Value.ReplaceMacros(macros);
                if (dependencyExpanded != null)
                    macros.Add("Dependency." + dependency.Key, dependencyExpanded);
            }

            return macros;
        }

        /// <summary>
        /// Starts the command without waiting for it. onStarted gets the process ID, or -1 if the
        /// process could not start or its ID could not be read. onCompletion later gets success
        /// (exit code 0), stdout and stderr. If the start fails, both callbacks run on the calling
        /// thread; otherwise onCompletion runs on a new thread.
        /// </summary>
        protected static void RunCommandLineAsync(string commandLine, Action<int> onStarted, Action<bool, string, string> onCompletion)
        {
            // Splits at the first space, and the arguments keep that space; e.g. "tool.exe -a b"
            // gives "tool.exe" and " -a b".
            int commandEndIndex = commandLine.IndexOf(' ');
            string fileName = commandEndIndex < 0 ? commandLine : commandLine.Substring(0, commandEndIndex);
            string arguments = commandEndIndex < 0 ? "" : commandLine.Substring(commandEndIndex);
            // A packer program is looked for beside the tools first, as Windows does for the
            // running program's folder; other names are left to the search path.
            string toolsFile = Path.Combine(BuildPath.Path, fileName);
            if (File.Exists(toolsFile))
                fileName = toolsFile;

            var buildProcess = new System.Diagnostics.Process
            {
                StartInfo = {
                    FileName = fileName,
                    Arguments = arguments,

                    UseShellExecute = false,        // Needed to capture errors and output
                    CreateNoWindow = true,          // Don't create a console window for process
                    RedirectStandardOutput = true,  // Redirect stdout stream
                    RedirectStandardError = true    // Redirect stderr stream
                }
            };

            // The output events are raised on other threads, hence the lock around each writer.
            var outWriter = new StringWriter();
            var errWriter = new StringWriter();

            buildProcess.OutputDataReceived += (sender, e) =>
            {
                // A null line marks the end of that stream.
                if (e.Data == null)
                    return;
                lock (outWriter)
                    outWriter.WriteLine(e.Data);
            };

            buildProcess.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    return;
                lock (errWriter)
                    errWriter.WriteLine(e.Data);
            };


            try
            {
                buildProcess.Start();

                //Set the priority of the task to match what the building process is running at
                buildProcess.PriorityClass = System.Diagnostics.Process.GetCurrentProcess().PriorityClass;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
            {
                Trace.TraceSink.TraceError("resourceserver", string.Format("Process.Start failed. exception: {0}", ex));
                errWriter.Write(string.Format("Unable to run packer: {0}\n{1}\n", fileName, ex.Message));
                // Both callbacks still run, so the caller sees a pid of -1 and a failed result
                // with the error text in stderr.
                onStarted(-1);
                onCompletion(false, outWriter.ToString(), errWriter.ToString());
                buildProcess.Dispose();
                return;
            }

            int pid = -1;
            try
            {
                // Reading Id can throw even after a successful start. pid then stays -1, but the
                // build goes on.
                pid = buildProcess.Id;
            }
            catch (InvalidOperationException ex)
            {
                //This should never happen, but seems to happen occasionally
                Trace.TraceSink.TraceError("resourceserver", string.Format("Unexpected error while getting querying process ID: {0}", ex));
            }

            onStarted(pid);         // onStarted must be called before BeginO/E-ln called in case we get callbacks for
            // those method calls

            // Ensure we start collecting stderr and stdout data
            try { buildProcess.BeginOutputReadLine(); }
            catch (InvalidOperationException ex) { Trace.TraceSink.TraceError("resourceserver", string.Format("Unexpected exception: {0}", ex)); }

            try { buildProcess.BeginErrorReadLine(); }
            catch (InvalidOperationException ex) { Trace.TraceSink.TraceError("resourceserver", string.Format("Unexpected exception: {0}", ex)); }


            // A 16 KB stack is enough for the waiting thread, which only polls and copies strings.
            const int SmallStackSize = 16384;
            var thread = new Thread(new ParameterizedThreadStart((o) =>
            {
                while (true)
                {
                    try
                    {
                        // Polls with a one-second timeout. A SystemException reports failure and
                        // ends the thread without reading the exit code.
                        if (buildProcess.WaitForExit(1000))
                            break;
                    }
                    catch (SystemException e)
                    {
                        onCompletion(false, "", string.Format("Unexpected error while waiting for packer process: {0}", e));
                        return;
                    }
                }

                // The timed wait can return before the redirected output is all read; this waits for it.
                buildProcess.WaitForExit();
                // The exit code is read before Dispose, and only 0 counts as success.
                int exitCode = buildProcess.ExitCode;
                buildProcess.Dispose();

                string outString;
                // Taken under the same locks that the output handlers use.
                lock (outWriter)
                    outString = outWriter.ToString();

                string errString;
                lock (errWriter)
                    errString = errWriter.ToString();

                onCompletion(exitCode == 0, outString, errString);
            }), SmallStackSize);
            thread.Start();
        }
    }

	/// <summary>
	/// Parses a document whose BuildRuleRepository root holds Platform, BuildObject and
	/// PersistentPacker elements.
	/// </summary>
	class BuildRuleRepository
	{
        /// <summary>
        /// Platforms are read first because BuildObjects need their macros. The rules are
        /// registered in a single AddBuildRules call, whose assert allows only one Load per
        /// process, and the persistent packers are added last.
        /// </summary>
        public void Load(Stream inStream)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(inStream);

            var platformMacros = new Dictionary<string, Dictionary<string, string>>();
            XmlNodeList platforms = xmlDoc.SelectNodes("BuildRuleRepository/Platform");
            if (platforms != null)
            {
                foreach (XmlNode platformNode in platforms)
                {
                    if (platformNode.Attributes == null)
                        continue;
                    string platformName = platformNode.Attributes["name"].Value;
                    var macroNodes = platformNode.SelectNodes("*").Cast<XmlNode>();
                    // Each child element becomes one macro from its name to its inner text; e.g.
                    // <Ext>dds</Ext> gives Ext = dds. Duplicate child names, or duplicate platform
                    // names, throw.
                    var buildMacros = macroNodes.ToDictionary(macroNode => macroNode.Name, macroNode => macroNode.InnerText);
                    platformMacros.Add(platformName, buildMacros);
                }
            }

            var buildRules = new List<BuildRuleBase>();
            XmlNodeList buildRuleNodes = xmlDoc.SelectNodes("BuildRuleRepository/BuildObject");
            if (buildRuleNodes != null)
            {
                foreach (XmlNode buildRuleNode in buildRuleNodes)
                {
                    // For example, platforms="pc,x" creates one rule for each name that has a
                    // Platform block, each with that platform's macros and so its own hash.
                    // Unknown names are logged and skipped. An empty or missing list creates a
                    // single rule with no platform macros.
                    var platformList = XmlUtil.GetOptionalAttribute(buildRuleNode, "platforms", "");
                    var platforms2 = platformList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!platforms2.IsNullOrEmpty())
                    {
                        foreach (string platform in platforms2)
                        {
                            Dictionary<string, string> buildMacros;
                            if (!platformMacros.TryGetValue(platform, out buildMacros))
                                Trace.TraceSink.TraceError("resourceserver", "Unknown platform {0}", platform);
                            else
                                CreateBuildRule(buildRules, buildRuleNode, buildMacros);
                        }
                    }
                    else
                    {
                        CreateBuildRule(buildRules, buildRuleNode, null);
                    }
                }
            }
            BuildManager.Instance.AddBuildRules(buildRules);

            XmlNodeList persistendPackerNodes = xmlDoc.SelectNodes("BuildRuleRepository/PersistentPacker");
            if (persistendPackerNodes != null)
            {
                foreach (XmlNode node in persistendPackerNodes)
                {
                    var persistentPacker = new PersistentPacker();
                    persistentPacker.Read(node);
                    PersistentPackerManager.Instance.AddPacker(persistentPacker);
                }
            }
        }

		/// <summary>
		/// Returns without adding anything for a node with no attributes or an unknown type name,
		/// logging the unknown type, so the other rules still load.
		/// </summary>
		static void CreateBuildRule(List<BuildRuleBase> buildRules, XmlNode buildRuleNode, Dictionary<string, string> platformMacros)
		{
		    if (buildRuleNode.Attributes == null)
                return;
		    string type = buildRuleNode.Attributes["type"].Value;
            BuildRuleBase buildRule = CreateBuildRule(type);
            if (buildRule == null)
            {
                Trace.TraceSink.TraceError("resourceserver", "Invalid build-rule type {0}", type);
                return;
            }

		    buildRule.Read(buildRuleNode, platformMacros);

			buildRules.Add(buildRule);
		}

		/// <summary>
		/// Maps the type attribute to a concrete rule class; any other string gives null.
		/// </summary>
		static BuildRuleBase CreateBuildRule(string type)
		{
		    switch (type)
		    {
		        case "Tool.Build.DerivedResourceIDBuildRule":
		            return new DerivedResourceIDBuildrule();
		        case "Tool.Build.ComponentPackerBuildRule":
		            return new ComponentPackerBuildRule();
		        default:
		            return null;
		    }
		}
	}
}
