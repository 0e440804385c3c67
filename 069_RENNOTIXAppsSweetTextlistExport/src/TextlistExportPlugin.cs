/*
 * Exports the loaded script's conversations to a textlist, choosing them by a path argument. The
 * host passes arguments through SetArguments and the script through SetScript. Execute then keeps
 * conversations inside path (less pathExclude) that contain some valid Logan path, hands them to
 * TextlistScriptExporter, and prints its messages and error and warning counts. loadedScript is
 * read without a null check once a path is set, so SetScript must run before Execute.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter.Textlist;
using RENNOTIX.Apps.Sweet.SweetDLL.Logan;
using RENNOTIX.Apps.Sweet.SweetDLL.Plugin;

namespace RENNOTIX.Apps.Sweet.TextlistExport
{
    [SweetPlugIn("TextlistExport", "Export to textlist.")]
    class TextlistExportPlugin : ISweetArgumentPlugin
    {
        private ScriptModel loadedScript;
        private string path;
        /// <summary>
        /// Stays null when no "pathExclude" argument was given, and is passed to IsWithinPath as it
        /// is.
        /// </summary>
        private string pathExclude;

        public bool Execute()
        {
            // path is set only when the arguments held a "path" key, so without one nothing is
            // exported.
            if (path == null)
            {
                Console.WriteLine("No path specified. Example: -pluginArg=\"/path=\\conversations\\Test\\\"");
                return false;
            }

            Console.WriteLine("Processing path: '{0}'", path);

            // Find conversations that match path
            var loadedScriptConversations = loadedScript.Conversations.ToList();
            var conversationsWithinPath = loadedScriptConversations.Where(conv => Utilities.IsWithinPath(path, pathExclude, conv)).ToList();

            // Filter to only those with valid logan records
            var loadedConversationsWithinPathWithValidLoganRecords = conversationsWithinPath.Where(LoganUtils.ConversationContainsSomeValidLoganPath).ToList();

            Console.WriteLine("Conversations within path: {0}", conversationsWithinPath.Count);
            Console.WriteLine("Conversations within path with a valid Logan path: {0}", loadedConversationsWithinPathWithValidLoganRecords.Count);

            var conversationModels = loadedConversationsWithinPathWithValidLoganRecords;

            Console.WriteLine("Processing conversations: {0}", conversationModels.Count);

            // Also reached when conversations matched the path but none had a valid Logan path.
            if (!conversationModels.Any())
            {
                Console.WriteLine("Nothing to process.");
                return false;
            }

            Console.WriteLine();
            Console.WriteLine("Exporting..");
            var exporter = new TextlistScriptExporter(loadedScript);
            exporter.DoExport(conversationModels);

            Console.WriteLine(exporter.ErrorMessageFull);

            Console.WriteLine();
            Console.WriteLine("Export finished.");
            // Counts are out of the filtered set, e.g. "2 of 5" when five conversations were
            // exported.
            if (exporter.ConversationsWithErrorsCount > 0)
            {
                Console.WriteLine("  {0} of {1} conversations had errors.", exporter.ConversationsWithErrorsCount, conversationModels.Count);
            }
            if (exporter.ConversationsWithWarningsCount > 0)
            {
                Console.WriteLine("  {0} of {1} conversations had warnings.", exporter.ConversationsWithWarningsCount, conversationModels.Count);
            }

            // True once the export ran, even if some conversations had errors or warnings.
            return true;
        }

        public void SetArguments(StringDictionary args)
        {
            // StringDictionary keys are case-insensitive, so "Path" matches too.
            if (args.ContainsKey("path"))
            {
                path = args["path"].Trim();
            }

            if (args.ContainsKey("pathExclude"))
            {
                pathExclude = args["pathExclude"].Trim();
            }
        }

        public void SetScript(ScriptModel script)
        {
            loadedScript = script;
        }
    }
}
