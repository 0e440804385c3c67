/*
 * Rewrites a JSON seed configuration so each unlockable entry also carries repository item IDs.
 * Main reads the repository, builds a lookup from each "Item" record's TokenID to the record, and
 * then passes the parsed JSON and that lookup to AssignRepositoryIDs. The updated JSON is written
 * back, either to the optional output path or over the source file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.Model.PluginServices;

using Record = RENNOTIX.Tools.Repository.Core.Record;

namespace RENNOTIX.Apps.RepositoryItemImport {
    class Program {
        /// <summary>
        /// Turns the resource ID into a file path through the ResourceDatabase singleton each time
        /// it is read.
        /// </summary>
        private static string RepositoryFilePath {
            get {
                return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/Repository/Pro.repo"));
            }
        }

        public static class Messages {
            public const String COULD_NOT_OPEN_REPOSITORY = FAILURE + "Could not open repository.";
            public const String OPERATION = "Importing items from global data brick into repository ";
            public const String FAILURE = OPERATION + "FAILED: ";
            /// <summary>
            /// Set at run time from the running process's executable path, so this is static
            /// readonly rather than const.
            /// </summary>
            public static readonly String APPLICATION_NAME = Process.GetCurrentProcess().MainModule.FileName;
            public static readonly String USAGE = FAILURE +
                "Usage: " + APPLICATION_NAME + " <pathToSeedConfig> [optionalOutputPath]";
        }

        public static class Results {
            /// <summary>
            /// These are the process exit codes returned by Main.
            /// </summary>
            public const int SUCCESS = 0;
            public const int FAILURE_COULD_NOT_OPEN_REPOSITORY = -1;
            public const int FAILURE_WRONG_ARGUMENTS = -3;
        }

        static int Main(string[] args)
        {
            var app = new G2Application(args, Messages.APPLICATION_NAME, useResourceDB: false);

            // One or two arguments are accepted (application options taken out): the source
            // path and an optional output path.
            if (app.Args.Length <= 0 || app.Args.Length > 2) {
                Console.WriteLine(Messages.USAGE);
                return Results.FAILURE_WRONG_ARGUMENTS;
            }

            var srcPath = app.Args[0];
            // With only one argument, the output path equals the source path, so the seed config
            // is overwritten in place.
            var dstPath = srcPath;
            if (app.Args.Length == 2) {
                dstPath = app.Args[1];
            }

            // Registers services and a dispatcher bound to this thread before the repository is
            // read.
            Setup();

            var repositoryResult = Storage.ReadRepository(RepositoryFilePath);

            if (!repositoryResult.HasSucceeded) {
                Console.WriteLine(Messages.COULD_NOT_OPEN_REPOSITORY);
                return Results.FAILURE_COULD_NOT_OPEN_REPOSITORY;
            }
            var repo = repositoryResult.Payload;

            var dataBrickMasterRecord = repo.FindMasterRecord("Item");
            var dataBrickRecords = repo.FindRecords(dataBrickMasterRecord);
            // The lookup covers every record under the "Item" master record.
            var idMappings = TokenToItemDictionary(dataBrickRecords);

            var configFile = File.ReadAllText(srcPath);

            // Parsed as dynamic so the JSON objects can be read and changed through string
            // indexers in AssignRepositoryIDs.
            dynamic importDefinition = JsonConvert.DeserializeObject(configFile);
            AssignRepositoryIDs(importDefinition, idMappings); 
            var outDefinition = JsonConvert.SerializeObject(importDefinition, Formatting.Indented);
            File.WriteAllText(dstPath, outDefinition);

            return Results.SUCCESS; // we're done!
        }

        private static void AssignRepositoryIDs(dynamic json, Dictionary<string, Record> tokenMapping)
        {
            // Entries without an "Id" stay unchanged. For a known Id, "RepositoryId" is set from
            // the matching record's ID_. "GameAssets" tokens are copied in order into
            // "RepositoryAssets" as IDs, and unknown tokens are dropped. For example, ["a","b"]
            // with only "b" known gives just b's ID.
            foreach (dynamic lockable in json["unlockables"])
            {
                // Indexing a JSON object with a missing key yields null, so this check finds
                // entries that have no "Id".
                var configID = lockable["Id"] != null ? lockable["Id"].ToString() : null;
                if (configID != null)
                {
                    if (tokenMapping.ContainsKey(configID))
                    {
                        lockable["Properties"]["RepositoryId"] = tokenMapping[configID].ID_.ToString();
                    }
                    if (lockable["Properties"]["GameAssets"] != null)
                    {
                        var lockableItems = new Newtonsoft.Json.Linq.JArray();
                        foreach (var item in lockable["Properties"]["GameAssets"])
                        {
                            if (tokenMapping.ContainsKey(item.ToString()))
                            {
                                lockableItems.Add(tokenMapping[item.ToString()].ID_.ToString());
                            }
                        }
                        lockable["Properties"]["RepositoryAssets"] = lockableItems;
                    }
                }
            }
        }

        private static Dictionary<string, Record> TokenToItemDictionary(IEnumerable<Record> items)
        {
            // Keys each record by the string form of its TokenID property value. ToDictionary
            // throws on duplicate keys, so two records sharing a TokenID stop the run.
            return items.ToDictionary((record) => record.AccessProperty("TokenID").Payload.Value.ToString());
        }

        static void Setup()
        {
            // The created instance is not kept.
            new ServiceManager();
            RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));
        }
    }
}
