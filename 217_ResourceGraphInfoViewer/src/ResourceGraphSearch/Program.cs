/*
 * A command-line search over a packed resource graph file. Main parses the flags, loads the graph
 * and keeps each node whose innermost source resource ID matches a regex or a substring. It then
 * turns each match into a printable resource ID or disk path, optionally keeping only those not
 * found on disk. With -l it walks referencing nodes up to entities through
 * FindEntitiesReferencingResource and groups the matches by entity path. Results are printed
 * sorted, and the referencing maps are built only when -l is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using EntityMap = System.Collections.Generic.Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, System.Collections.Generic.List<RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.EntityNode>>;
using NodeMap = System.Collections.Generic.Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceNode>;
using NodeListMap = System.Collections.Generic.Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, System.Collections.Generic.List<RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceNode>>;


namespace ResourceGraphSearch
{
	static class Program
	{
		/// <summary>
		/// Prints help text to standard output; Main calls it when an unknown dash option appears
		/// or no path is given.
		/// </summary>
		static void Usage()
		{
			Console.Out.WriteLine("Usage: {0} [-p] [-e] [-r|-R <regex> | -s|-S <substring>] <path>", Path.GetFileName(Application.ExecutablePath));
			Console.Out.WriteLine();
			Console.Out.WriteLine("Search a resource graph for resources with innermost resource ID matching a search pattern, and");
			Console.Out.WriteLine("print either disk path or resource ID, optionally with the logical (scene hierarchy) location of");
			Console.Out.WriteLine("any entities referencing the resource.");
			Console.Out.WriteLine();
            Console.Out.WriteLine("      <path>     Path to a file output by RENNOTIX.Apps.PackResourceGraph (text or gzipped).");
            Console.Out.WriteLine("                 Must be the last argument passed.");
            Console.Out.WriteLine();
            Console.Out.WriteLine("    -r <regex>   Regex (.NET format) to match against innermost resource ID.");
            Console.Out.WriteLine("                 Use -R for case sensitive search.");
			Console.Out.WriteLine();
			Console.Out.WriteLine(" -s <substring>  Substring to find in innermest resource ID.");
			Console.Out.WriteLine("                 Use -S for case sensitive search.");
			Console.Out.WriteLine();
			Console.Out.WriteLine("         -e      Only output if the source resource does not exist on disk.");
			Console.Out.WriteLine("         -p      Print disk path rather than resource ID.");
			Console.Out.WriteLine("         -l      Print the logical location of any entities referencing each resource.");
		}

		[STAThread]
		static void Main(string[] args)
		{
			var myApplication = new RENNOTIX.Tools.G2Utility.G2Application(args, "ResourceGraphSearch", false);

			// Parse command line arguments
			bool onlyReportMissingResources = false;
			bool printDiskPath = false;
			bool printReferencers = false;

			string substringToFind = null;
			string regexToMatch = null;
			bool caseSensitive = false;

			string graphFilePath = null;

			int i;
			// When an option takes a value, i is advanced past that value so it is not read again
			// as a path or option; e.g. "-r foo g.txt" handles "-r" and "foo" together and then
			// reads "g.txt" as the path.
			for (i = 0; i < args.Length; ++i)
			{
				switch (args[i])
				{
					case "-p":
						printDiskPath = true;
						break;
					case "-e":
						onlyReportMissingResources = true;
						break;
					case "-l":
						printReferencers = true;
						break;
					case "-r":
					case "-R":
						if (i + 1 >= args.Length)
						{
							Console.Error.WriteLine("No argument passed for {0}", args[i]);
							return;
						}
						// caseSensitive is never reset, so once -R or -S appears, matching stays
						// case sensitive even if a later -r or -s replaces the pattern.
						if (args[i] == "-R")
							caseSensitive = true;
						regexToMatch = args[i+1];
						++i;
						break;
					case "-s":
					case "-S":
						if (i + 1 >= args.Length)
						{
							Console.Error.WriteLine("No argument passed for {0}", args[i]);
							return;
						}
						if (args[i] == "-S")
							caseSensitive = true;
						substringToFind = args[i+1];
						++i;
						break;
					default:
						// Any other token starting with "-" counts as an unknown option, so a path
						// beginning with "-" cannot be passed.
						if (args[i].StartsWith("-"))
						{
							Usage();
							return;
						}
						// A plain token is accepted only as the final argument; e.g. "g.txt -p"
						// stops here.
						if (i != args.Length - 1)
						{
							Console.Error.WriteLine("Path must be the last argument");
							return;
						}
						graphFilePath = args[i];
						break;
				}
			}

			if (graphFilePath == null)
			{
				Usage();
				return;
			}

			// Exactly one search mode is required; these two checks reject neither and both.
			if (regexToMatch == null && substringToFind == null)
			{
				Console.Error.WriteLine("You must pass a search string with -r or -s");
				return;
			}

			if (regexToMatch != null && substringToFind != null)
			{
				Console.Error.WriteLine("Only one of -r or -s is permitted, not both");
				return;
			}

			RemoteCallManager.SetMainDispatcher(new RENNOTIX.Tools.Connection.ManualDispatcher(Thread.CurrentThread));

			// A null result means the load failed, and the details are left to the trace output.
			var graph = ResourceInfoMap.Load(graphFilePath);

			if (graph == null)
			{
				Console.Error.WriteLine("Unable to read resource graph, check TraceSink for errors");
				return;
			}

			// The regex is built once, before the scan; a bad pattern throws ArgumentException,
			// which is reported before exiting.
			Regex regex = null;
			if (regexToMatch != null)
			{
				try
				{
					var opts = RegexOptions.None;
					if (!caseSensitive)
						opts |= RegexOptions.IgnoreCase;
					regex = new Regex(regexToMatch, opts);
				}
				catch (ArgumentException exception)
				{
					Console.Error.WriteLine("Unable to parse regex pattern '{0}': {1}", regexToMatch, exception.Message);
					return;
				}
			}

			NodeMap idToNodeMap = graph.GetNodeMap();

			// Find nodes matching search
			var matchingNodeIds = new HashSet<ResourceID>();
			// The substring test uses current-culture comparison, ignoring case unless -S was
			// given.
			var comparison = caseSensitive ? System.StringComparison.CurrentCulture : System.StringComparison.CurrentCultureIgnoreCase;
			foreach (var pair in idToNodeMap)
			{
				var resourceId = pair.Key;
				var innermostResourceId = resourceId.InnermostSourceResourceID;
				// Nodes whose ID has no innermost source ID can never match and are skipped.
				if (innermostResourceId == null)
					continue;

				var path = innermostResourceId.ToString();
				// The full node ID is stored even though only its innermost part is tested, so
				// several nodes sharing one innermost ID are each kept.
				if ((regex != null && regex.IsMatch(path)) || (substringToFind != null && path.Contains(substringToFind, comparison)))
					matchingNodeIds.Add(pair.Key);
			}

			// Build node and entity search maps
			EntityMap referencingEntitesMap = null;
			NodeListMap referencingNodesMap = null;

			// The two referencing maps are used only by FindEntitiesReferencingResource, so they
			// are built only when -l is set.
			if (printReferencers)
			{
				referencingNodesMap = graph.BuildReferencingNodesMap();
				referencingEntitesMap = graph.BuildReferencingEntitiesMap();
			}

			// Report any missing resources
			var printIdMap = new Dictionary<ResourceID, string>();

			// Map of logical entity locations to the list of node IDs under that location
			var logicalEntityLocationMap = new Dictionary<string, HashSet<ResourceID>>();

			// List of node IDs which do not have an entity node.
			var noEntityForNodeIds = new List<ResourceID>();

			var sortedIds = new List<ResourceID>();

			// HashSet iteration order is unspecified; the output order comes from the later sorts.
			foreach (var matchingNodeId in matchingNodeIds)
			{
				var resourceId = matchingNodeId.InnermostSourceResourceID;

				bool inclusionCriteriaMet = true;
				var printId = resourceId.ToString();
				// The resource database lookup runs only when a disk path is needed for printing
				// or for the existence check.
				if (printDiskPath || onlyReportMissingResources)
				{
					string path = RENNOTIX.Tools.Resource.ResourceIDExtension.GetFilePathFromResourceDatabase(resourceId);
					if (printDiskPath)
						printId = path;

					// If we're only reporting missing resources, check whether the resource ID is in the resource database
					// and on disk and exclude it from matching criteria if it is
					if (onlyReportMissingResources && File.Exists(path))
						inclusionCriteriaMet = false;
				}

				// The printable form is recorded once per innermost ID; later nodes with the same
				// innermost ID would compute the same value anyway.
				if (!printIdMap.ContainsKey(resourceId))
					printIdMap[resourceId] = printId;

				if (!inclusionCriteriaMet)
					continue;

				sortedIds.Add(resourceId);

				if (printReferencers)
				{
					bool referencingEntityFound = false;
					// The full node ID is passed rather than the innermost one, because the
					// referencing maps are keyed by graph node ID.
					foreach (var referencingEntity in FindEntitiesReferencingResource(matchingNodeId, referencingNodesMap, referencingEntitesMap))
					{
						if (!logicalEntityLocationMap.ContainsKey(referencingEntity.Path))
							logicalEntityLocationMap.Add(referencingEntity.Path, new HashSet<ResourceID>());
						logicalEntityLocationMap[referencingEntity.Path].Add(resourceId);
						referencingEntityFound = true;
					}

					if (!referencingEntityFound)
						noEntityForNodeIds.Add(resourceId);
				}
			}

			// Print everything, sorted
			sortedIds.Sort();
			foreach (var id in sortedIds)
				Console.Out.WriteLine(printIdMap[id]);
		    if (printReferencers)
		    {
		        Console.Out.WriteLine();
		        Console.Out.WriteLine("Found in:");
		        Console.Out.WriteLine();

		        var sortedLogicalNames = logicalEntityLocationMap.Keys.ToList();
		        sortedLogicalNames.Sort();
		        foreach (var logicalName in sortedLogicalNames)
		        {
		            Console.Out.WriteLine("{0}:", logicalName);
		            var ids = logicalEntityLocationMap[logicalName];
		            // IDs within one location come from a HashSet, so their order is not sorted.
		            foreach (var id in ids)
		            {
		                Console.Out.WriteLine("  {0}", printIdMap[id]);
		            }
		            Console.Out.WriteLine();
		        }

		        noEntityForNodeIds.Sort();
		        foreach (var id in noEntityForNodeIds)
		        {
		            Console.Out.WriteLine("Referencing entity not found for {0}", printIdMap[id]);
		        }
		    }
		}

		/// <summary>
		/// Lazily yields entities that reference the node. If any entity references it directly,
		/// only those are yielded. Otherwise it recurses into each resource node that references
		/// it, with maxDepth reduced by one per hop. With the default of 100, a chain of up to 100
		/// resource hops is followed. At depth 0 it prints a warning to standard output and yields
		/// nothing for that branch. An entity reached by several paths can be yielded more than
		/// once; the caller's per-location HashSet removes the repeats.
		/// </summary>
		private static IEnumerable<EntityNode> FindEntitiesReferencingResource(ResourceID resourceId,
			NodeListMap referencingResourceNodesMap,
			EntityMap referencingEntityNodesMap,
			int maxDepth = 100)
		{
			var reportedReferencingResource = false;

			if (referencingEntityNodesMap.ContainsKey(resourceId))
			{
				foreach (var referencingEntity in referencingEntityNodesMap[resourceId])
				{
					yield return referencingEntity;
					// The flag is set after the yield, so it only takes effect if the caller keeps
					// iterating; Main consumes the whole sequence.
					reportedReferencingResource = true;
				}
			}

			// Try referencing resources if we failed to get an entity
			if (!reportedReferencingResource)
			{
				if (maxDepth <= 0)
				{
					Console.Out.WriteLine("Warning: reached maximum recursion depth trying to find an entity for {0}", resourceId);
					yield break;
				}

				if (referencingResourceNodesMap.ContainsKey(resourceId))
				{
					foreach (var node in referencingResourceNodesMap[resourceId])
					{
						var sequenceRoot = FindEntitiesReferencingResource(node.ID, referencingResourceNodesMap, referencingEntityNodesMap, maxDepth - 1);
						foreach (var e in sequenceRoot)
							yield return e;
					}
				}
			}
		}
	}
}
