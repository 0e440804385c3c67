// Stands in for VersionHelper of the BaseDotnetExtentions library (not served): the version of the
// running program, taken from its entry assembly (version major.minor.build, revision as the
// changelist).
using System;
using System.Reflection;

namespace Eidos.BaseDotnetExtentions
{
    public static class VersionHelper
    {
        private static Version AssemblyVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return assembly.GetName().Version;
            }
        }

        public static string Version
        {
            get { return AssemblyVersion.ToString(3); }
        }

        public static string Changelist
        {
            get { return AssemblyVersion.Revision.ToString(); }
        }

        public static string BaseChangelist
        {
            get { return Changelist; }
        }

        public static string[] PatchedChangelists
        {
            get { return new string[0]; }
        }

        public static string GetFullVersionString()
        {
            return string.Format("{0} (CL {1})", Version, Changelist);
        }
    }
}
