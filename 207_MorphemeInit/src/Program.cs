/*
 * Sets up a G2 application, checks that a build path exists, then writes the build path and a
 * series of Morpheme project settings into a temp text file, one per line. Main runs the check and
 * then the write, returning 1 at the first failure and 0 on success. Failures are traced to the
 * MorphemeInit channel, and a missing build or a missing required setting also shows a message
 * box. GetProjectSettingsPath reads each setting from the "G2" section, joins it to a base path
 * and turns forward slashes into backslashes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace MorphemeInit
{
    class Program
    {
        private const string APPLICATION_CHANNEL = "MorphemeInit";

        static int Main(string[] args)
        {
            new G2Application(args, "Code-Animation", false, true, true);

            // try to validate the build path
            if (!ValidatePaths())
            {
                TraceSink.TraceError(APPLICATION_CHANNEL, "Project/Build Paths are not valid.");
                // A non-zero exit code lets a calling process see the failure without reading the
                // trace.
                return 1;
            }

            // try to update paths file
            if (!WritePathsFile())
            {
                TraceSink.TraceError(APPLICATION_CHANNEL, "Failed to write paths.");
                return 1;
            }

            TraceSink.TraceInfo(APPLICATION_CHANNEL, "Executed successfully");
            return 0;
        }

        /// <summary>
        /// Attempts to validate the build path.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if the build path is valid and <c>false</c> otherwise.
        /// </returns>
        private static bool ValidatePaths()
        {
            if (BuildPath.IsValid) return true;

            ReportError("No build was found.");
            return false;
        }

        /// <summary>
        /// The same text goes to the trace and to a modal error box, so the program waits here
        /// until the user dismisses it.
        /// </summary>
        private static void ReportError(string reason)
        {
            string exceptionString = string.Format("Failed to initialize Morpheme:connect: {0}", reason);

            TraceSink.TraceError(APPLICATION_CHANNEL, exceptionString);
            MessageBox.Show(exceptionString, "Failed to initialize Morpheme:connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Attempts to (re)create the paths file in %TEMP%.
        /// </summary>
        /// <returns>Returns <c>true</c> if the file was written successfully and <c>false</c> otherwise.</returns>
        private static bool WritePathsFile()
        {
            // The name is fixed, so every run targets the same file, and this StreamWriter
            // constructor overwrites any earlier content.
            string tempfile = Path.Combine(Path.GetTempPath(), "F1829F5C-0F02-43e8-AEB6-874F664BA10C.txt");

            using (StreamWriter writer = new StreamWriter(tempfile))
            {
                TraceSink.TraceInfo(APPLICATION_CHANNEL, "Writing MorphemeConnect settings to '{0}'", tempfile);

                writer.WriteLine(BuildPath.Path);

                // note that the Default RootDir does have a trailing slash. If this is not included in future, then just
                // make it so for the G2 case.
                string morphemeRootDir = GetProjectSettingsPath("MorphemeRootDir", ProjectPath.Path, true, true);
                // Returning inside the using block still disposes the writer, so the file is left
                // holding only the build path line.
                if (morphemeRootDir == null) return false;
                writer.WriteLine(morphemeRootDir);

                // With an empty base path, Path.Combine returns the setting unchanged, so the
                // value is written as given apart from the slash handling. A missing optional
                // setting writes no line, so every later entry moves up one line.
                string defaultAnimSourceDir = GetProjectSettingsPath("MorphemeDefaultAnimSourceDir", "", true, false);
                if (defaultAnimSourceDir != null) writer.WriteLine(defaultAnimSourceDir);

                string defaultMarkupDir = GetProjectSettingsPath("MorphemeDefaultMarkupDir", "", true, false);
                if (defaultMarkupDir != null) writer.WriteLine(defaultMarkupDir);

                // These values get no trailing backslash because mustEndWithSlash is false.
                string defaultPreviewRig = GetProjectSettingsPath("MorphemeDefaultPreviewRig", "", false, false);
                if (defaultPreviewRig != null) writer.WriteLine(defaultPreviewRig);

                string defaultExportRig = GetProjectSettingsPath("MorphemeDefaultExportRig", "", false, false);
                if (defaultExportRig != null) writer.WriteLine(defaultExportRig);

                string defaultAnimationDataBase = GetProjectSettingsPath("MorphemeDefaultAnimationDataBase", "", false, false);
                if (defaultAnimationDataBase != null) writer.WriteLine(defaultAnimationDataBase);

                string defaultCharacterType = GetProjectSettingsPath("MorphemeDefaultCharacterType", "", false, false);
                if (defaultCharacterType != null) writer.WriteLine(defaultCharacterType);
            }

            TraceSink.TraceInfo(APPLICATION_CHANNEL, "MorphemeConnect settings successfully written to '{0}'", tempfile);
            return true;
        }

        /// <summary>
        /// Returns null when the setting is absent and reports it only when required is true.
        /// Example: basePath "C:\proj" and value "tools/morph" combine to "C:\proj\tools/morph",
        /// which becomes "C:\proj\tools\morph", and then "C:\proj\tools\morph\" when a trailing
        /// slash is required. A rooted value makes Path.Combine ignore basePath.
        /// </summary>
        private static string GetProjectSettingsPath(string propertyName, string basePath, bool mustEndWithSlash, bool required)
        {
            string propertyValue = ProjectPath.GetSettingsString("G2", propertyName);
            if (propertyValue != null)
            {
                string s = System.IO.Path.Combine(basePath, propertyValue);

                s = s.Replace('/', '\\');

                // The check runs after the slash replacement, so a value that ended in "/" already
                // ends in "\" here and is not given a second one.
                if (mustEndWithSlash && !s.EndsWith("\\"))
                {
                    s += '\\';
                }

                return s;
            }

            if (required) ReportError(string.Format("No '{0}' property found in 'settings.xml'.", propertyName));
            return null;
        }
    }
}
