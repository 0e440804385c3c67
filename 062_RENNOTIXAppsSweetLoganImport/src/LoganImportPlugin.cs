/*
 * Imports Logan data for selected languages into the conversations of a loaded script, driven from
 * the command line. SetArguments parses the languages and path filters, SetScript supplies the
 * script, and both must run before Execute, which dereferences the script once the arguments pass.
 * Execute validates the inputs, narrows the conversations to those under the path that carry a
 * usable Logan path, and hands them to ImportFromLogan. ImportFromLogan runs one importer per
 * language over the same conversation list and reports the outcome on the console.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Importer;
using RENNOTIX.Apps.Sweet.SweetDLL.Logan;
using RENNOTIX.Apps.Sweet.SweetDLL.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.LoganImport
{
    [SweetPlugIn("LoganImport", "Import from Logan to Sweet.")]
    class LoganImportPlugin : ISweetArgumentPlugin
    {
        /// <summary>
        /// Set only by SetScript; Execute reads its language map and conversations.
        /// </summary>
        private ScriptModel loadedScript;

        /// <summary>
        /// Parsed from the comma-separated "languages" argument; order matters, since the first
        /// entry also triggers the batch check during import.
        /// </summary>
        List<string> languages;
        private string path;
        private string pathExclude;

        public bool Execute()
        {
            if (languages == null || !languages.Any())
            {
                Console.WriteLine("No languages specified. Example: -pluginArg=\"/languages=fr,it\"");
                return false;
            }

            if (path == null)
            {
                Console.WriteLine("No path specified. Example: -pluginArg=\"/path=\\conversations\\Test\\\"");
                return false;
            }

            // Each requested code must be a key of the script's language map, which also selects
            // the importer's target; with "fr,it" and only "fr" mapped, this prints "it" and
            // aborts before anything is imported.
            var unsupported = languages.Where(lang => !loadedScript.LoganLanguageMap.ContainsKey(lang)).ToList();

            if (unsupported.Any())
            {
                Console.WriteLine("Language(s) {0} are unsupported.", String.Join(",", unsupported.ToArray()));
                return false;
            }

            Console.WriteLine("Logan Server:   {0}", Settings.LoganServerUrl);
            Console.WriteLine("Logan Database: {0}", Settings.LoganDatabaseName);
            Console.WriteLine("Logan Username: {0}", Settings.LoganUsername);
            Console.WriteLine("Logan Batch:    {0}", Settings.LoganBatchDescription);
            Console.WriteLine();
            Console.WriteLine("Processing path: '{0}'", path);
            Console.WriteLine("Processing languages: '{0}'", String.Join(",", languages.ToArray()));

            var allConversations = loadedScript.Conversations.ToList();
            // Two filters in sequence: first the path and optional exclude path, then whether the
            // conversation has any valid Logan path.
            var conversationsWithinPath = allConversations.Where(conv => Utilities.IsWithinPath(path, pathExclude, conv)).ToList();
            var conversationsWithLoganPath = conversationsWithinPath.Where(LoganUtils.ConversationContainsSomeValidLoganPath).ToList();

            Console.WriteLine("Conversations within path: {0}", conversationsWithinPath.Count);
            Console.WriteLine("Conversations within path with a valid Logan path: {0}", conversationsWithLoganPath.Count);

            var conversationsToProcess = conversationsWithLoganPath;

            Console.WriteLine("Processing conversations: {0}", conversationsToProcess.Count);

            if (!conversationsToProcess.Any())
            {
                Console.WriteLine("Nothing to process.");
                return false;
            }

            var result = ImportFromLogan(conversationsToProcess);

            Console.WriteLine();

            if (!result)
                Console.WriteLine("Import finished with errors.");
            else
                Console.WriteLine("Import finished.");

            // Returns true once an import has run, even with errors or a cancellation; those
            // appear only in the console output.
            return true;
        }

        private bool ImportFromLogan(List<ConversationModel> conversations)
        {
            // Passed by ref to every importer and read after a Failure result to list that
            // language's errors.
            IEnumerable<String> errors = null;
            bool success = true;

            foreach (var lang in languages)
            {
                try
                {
                    Console.WriteLine();
                    Console.WriteLine("Importing language '{0}'..", lang);

                    var importer = new LoganScriptImporter(loadedScript, conversations, loadedScript.LoganLanguageMap[lang]);

                    // Matches by value, so the missing-paths report runs only for languages equal
                    // to the first; a repeated first code such as "fr,it,fr" runs it again.
                    if (lang == languages.First())
                    {
                        var pathsNotInBatch = importer.GetPathsNotInBatch().ToList();
                        if (pathsNotInBatch.Any())
                        {
                            Console.WriteLine();
                            // Missing paths are sorted and joined with two spaces and a newline,
                            // giving one path per line.
                            Console.WriteLine((string.Format("{0} Logan paths were not found in the batch:  {1}", pathsNotInBatch.Count, string.Join("  \n", pathsNotInBatch.OrderBy(x => x).ToArray()))));
                            Console.WriteLine();
                            Console.WriteLine("These lines won't be imported!");
                            Console.WriteLine();
                        }
                    }

                    var result = importer.ApplyImportToConversations(ref errors);

                    switch (result)
                    {
                        case ImportState.Success:
                            Console.WriteLine("Import of '{0}' successful.", lang);
                            break;
                        case ImportState.Cancelled:
                            Console.WriteLine("Import of '{0}' cancelled!", lang);
                            // Cancellation stops the loop, so later languages are not attempted.
                            return false;
                        case ImportState.Failure:
                            success = false;
                            Console.WriteLine("Encountered error(s) while importing '{0}':", lang);
                            foreach (var error in errors)
                            {
                                Console.WriteLine("  " + error.TrimEnd());
                            }
                            break;
                    }
                }
                catch (LoganException e)
                {
                    success = false;
                    Console.WriteLine("Encountered an error while importing: {0}", e.Message);
                }
            }

            return success;
        }

        public void SetArguments(System.Collections.Specialized.StringDictionary args)
        {
            // StringDictionary keys are case-insensitive. Entries are trimmed but not
            // deduplicated, so "fr, it" gives "fr" and "it".
            if (args.ContainsKey("languages"))
                languages = args["languages"].Split(',').Select(s => s.Trim()).ToList();

            if (args.ContainsKey("path"))
                path = args["path"].Trim();

            // Optional; when absent it stays null and only the path filter applies.
            if (args.ContainsKey("pathExclude"))
                pathExclude = args["pathExclude"].Trim();
        }

        public void SetScript(ScriptModel script)
        {
            loadedScript = script;
        }
    }
}
