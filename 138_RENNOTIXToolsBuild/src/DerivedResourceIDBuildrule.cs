/*
 * Builds a derived target by expanding a command-line template with the target's macros and
 * running the result as a child process; the rule matches one target extension and one source
 * extension.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Xml;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.Build
{
    class DerivedResourceIDBuildrule : BuildRuleBase
    {
        string sourceExtension;
        string commandLine;

        public override void GetSourceExtensions(Set<string> sourceExtensions)
        {
            if (!sourceExtensions.Contains(sourceExtension))
                sourceExtensions.Add(sourceExtension);
        }

        /// <summary>
        /// The template is expanded on each call, so Source, Target, Parameters, ApplicationDir and
        /// Dependency.&lt;name&gt; are all available to it.
        /// </summary>
        public override string GetBuildCommandLine(ResourceID id)
        {
            Dictionary<string, string> macros = GenerateMacros(id);

            return commandLine.ReplaceMacros(macros);
        }

        /// <summary>
        /// Both extension checks ignore case, and only derived targets qualify.
        /// </summary>
        public override bool CanBuildTarget(ResourceID target)
        {
            return target.IsDerived && string.Compare(target.Extension, Extension, true) == 0
                   && string.Compare(target.SourceResourceID.Extension, sourceExtension, true) == 0;
        }

        public override void AsyncUpdateTarget(ResourceID target, Action<int> onStarted, Action<bool, string, string> onCompletion)
        {
            RunCommandLineAsync(GetBuildCommandLine(target), onStarted, onCompletion);
        }

        public override void Read(XmlNode node, Dictionary<string, string> platformMacros)
        {
            base.Read(node, platformMacros);

            XmlNode sourceExtensionNode = node.SelectSingleNode("SourceExtension");
            if (sourceExtensionNode != null)
                sourceExtension = sourceExtensionNode.InnerText.ReplaceMacros(baseMacros);

            XmlNode commandLineNode = node.SelectSingleNode("CommandLine");
            // Stored unexpanded; GetBuildCommandLine applies baseMacros together with the target
            // macros.
            if (commandLineNode != null)
                commandLine = commandLineNode.InnerText;

            foreach (XmlNode dependency in node.SelectNodes("Dependencies/*"))
                dependencyMap.Add(dependency.Name, dependency.InnerText);
        }

    }
}
