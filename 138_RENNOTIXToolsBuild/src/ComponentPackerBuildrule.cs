/*
 * Builds a target by passing a packer component the target and its source, either through a named
 * persistent packer or by running runpacker.exe or csrunpacker.exe as a child process. Read fills
 * in the component, ini, options, persistent packer name, source extensions and dependencies. The
 * options keep their macros until BuildOptions expands them for a given target, and both build
 * paths use that result.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Xml;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Build
{
    class ComponentPackerBuildRule : BuildRuleBase
    {
        /// <summary>
        /// Compared without case, so "PNG" and "png" count as one source extension.
        /// </summary>
        HashSet<string> sourceExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        string options;
        string ini;
        string packerComponent;
        string persistentPackerName;

        public override void GetSourceExtensions(Set<string> sourceExtensions)
        {
            foreach(string extension in this.sourceExtensions)
                if (!sourceExtensions.Contains(extension))
                    sourceExtensions.Add(extension);
        }

        public string BuildOptions(ResourceID id)
        {
            var macros = GenerateMacros(id);
            var options2 = options.ReplaceMacros(macros);
            return options2;
        }

        public override string GetBuildCommandLine(ResourceID id)
        {
            string options2 = BuildOptions(id);
            // A comma in the component name picks csrunpacker.exe instead of runpacker.exe; it
            // works on the server's own project.
            string commandline = packerComponent.Contains(",") ? "csrunpacker.exe -ao ProjectPath \"" + ProjectPath.Path + "\"" : "runpacker.exe";
            if (ini != "")
            {
                commandline += " @" + ini;
            }
            if (options2 != "")
            {
                commandline += " " + options2;
            }

            // For example, component "Tex", ini "tex.ini" and options "-q" give runpacker.exe
            // @tex.ini -q "Tex" "<target>" "<source>", with the source taken from GetSource.
            commandline += " \"" + packerComponent + "\" \"" + id + "\" \"" + GetSource(id) + "\"";
            return commandline;
        }

        public override bool CanBuildTarget(ResourceID target)
        {
            // Accepts a derived target whose extension equals this rule's, ignoring case, and
            // whose source extension is in the set.
            return target.IsDerived && string.Compare(target.Extension, Extension, true) == 0 && sourceExtensions.Contains(target.SourceResourceID.Extension);
        }

        public override void AsyncUpdateTarget(ResourceID target, Action<int> onStarted, Action<bool, string, string> onCompletion)
        {
            // An empty name means no persistent packer is used. Otherwise the expanded options are
            // passed to the packer as a dictionary instead of on a command line.
            if (persistentPackerName != "")
            {
                string opts = BuildOptions(target);
                Dictionary<string, string> options2 = ParseOptions(opts);

                var packer = PersistentPackerManager.Instance.GetPacker(persistentPackerName);
                packer.PackResourceAsync(packerComponent, GetSource(target), target, options2, onStarted, onCompletion);
            }
            else
            {

                string cmdLine = GetBuildCommandLine(target);
                RunCommandLineAsync(cmdLine, onStarted, onCompletion);
            }
        }

        public override int GetNonReentrantPersistentPackerID()
        {
            if (!string.IsNullOrEmpty(persistentPackerName))
            {
                return PersistentPackerManager.Instance.GetPacker(persistentPackerName).NonReentrantID;
            }
            return -1;
        }

        /// <summary>
        /// Splits on spaces and drops the first character of each option: "-q:3" gives q = 3, and
        /// "-v" gives v = "". Only the first colon splits, so "-p:a:b" gives p = "a:b", and a
        /// repeated key keeps its last value.
        /// </summary>
        static Dictionary<string, string> ParseOptions(string opts)
        {
            var options2 = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(opts))
            {
                foreach (string opt in opts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int parameterDelimiterIndex = opt.IndexOf(':');

                    if (parameterDelimiterIndex == -1)
                    {
                        options2[opt.Substring(1).Trim()] = string.Empty;
                        continue;
                    }

                    string key = opt.Substring(1, parameterDelimiterIndex - 1);
                    string value = opt.Substring(parameterDelimiterIndex + 1);

                    options2[key.Trim()] = value;
                }
            }

            return options2;
        }

        public override void Read(XmlNode node, Dictionary<string, string> platformMacros)
        {
            base.Read(node, platformMacros);

            // A comma list that is trimmed item by item; e.g. "png, tga" gives png and tga.
            string sourceExtension = XmlUtil.ReadNode(node, "SourceExtension").ReplaceMacros(baseMacros);
            foreach (string extension in sourceExtension.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmedExtension = extension.Trim();
                if (!sourceExtensions.Contains(trimmedExtension))
                    sourceExtensions.Add(trimmedExtension);
            }

            packerComponent = XmlUtil.ReadNode(node, "PackerComponent").ReplaceMacros(baseMacros);
            ini = XmlUtil.ReadNode(node, "Ini").ReplaceMacros(baseMacros);
            // Left unexpanded so that the target macros can be resolved for each build in
            // BuildOptions.
            options = XmlUtil.ReadNode(node, "Options");
            persistentPackerName = XmlUtil.ReadNode(node, "PersistentPacker").ReplaceMacros(baseMacros);

            // Dictionary.Add throws if two dependency elements have the same name.
            foreach (XmlNode dependency in node.SelectNodes("Dependencies/*"))
                dependencyMap.Add(dependency.Name, dependency.InnerText);
        }
    }
}
