/*
 * Builds resource package files (.rpkg) for one platform from a package definition. It parses the
 * command line, loads the definition and builds a resource graph. It then writes graph.xml and one
 * package per partition into a freshly emptied destination directory. Each package gets a sibling
 * .md5 file listing every resource id with its MD5, and with a patch base those files let a later
 * run find which resources changed. Package writes and file copies run as concurrent tasks but
 * share a one-slot semaphore, so they take turns at the disk. Main blocks on Run and returns its
 * result as the exit code.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.IO;

namespace RENNOTIX.Apps.CreateResourcePackages
{
    public class Program
    {
		/// <summary>
		/// Name under which the input package definition is copied into the destination directory.
		/// </summary>
		public const string PackageDefinitionFilename	= "packagedefinition.txt";
		public const string MD5sFilename				= "md5s.txt";
		/// <summary>
		/// Name of the XML dump of the resource graph written into the destination directory.
		/// </summary>
		public const string GraphFilename				= "graph.xml";

		/// <summary>
		/// Initial count 1: WriteResourcePackageAsync and CopyFileAsync both wait on it, so package
		/// writes and copies take turns even though Run starts them all as parallel tasks.
		/// </summary>
		readonly SemaphoreSlim	diskWriteThrottle		= new SemaphoreSlim(1);

		public static int Main(string[] args)
        {
			G2Application		application			= new G2Application(args, "Code-Tools", false);
			try
			{
				//Set the main thread into manual processing mode.
				ManualDispatcher dispatcher = new ManualDispatcher(System.Threading.Thread.CurrentThread);
				RemoteCallManager.SetMainDispatcher(dispatcher);

                var program	= new Program();
                // .Result blocks the main thread until Run finishes and yields its exit code; an
                // exception thrown by Run surfaces here wrapped in an AggregateException.
                var result	= program.Run(application.Args).Result;
                if (result != 0)
                {
                    Console.WriteLine("CreateResourcePackages failed - exit code: " + result);
                }
                return result;
            }
            finally
            {
				// Runs whether Run returned or threw, so the resource database is shut down before
				// the process exits.
				ResourceDatabase.Shutdown();
				G2Application.Instance.PauseAtEnd();
            }
        }

        /// <summary>
        /// PatchBase stays null unless /patchbase is given, and Run requires it only when the
        /// definition asks for a patch level.
        /// </summary>
        class Arguments
        {
            public string	PackageDefinitionPath;
            public string	DestinationPath;
			public string	PatchBase;
            public string	Platform;
        }

        /// <summary>
        /// Returns null after printing the reason on any malformed, unknown or duplicate input, or
        /// when a required value is missing, so the caller needs only a null check. Options have
        /// the form /name=value; any argument not starting with '/' is the package definition path.
        /// </summary>
        static Arguments ParseArguments(string[] args)
        {
            var result = new Arguments();

			foreach (var v in args)
            {
                if (v.StartsWith("/"))
                {
                    var index	= v.IndexOf('=');
                    if (index == -1)
                    {
                        Console.WriteLine("Invalid argument: {0}", v);
                        return null;
                    }

                    // For "/DestPath=c:/out" the index is 9, so type is "DestPath" and value is
                    // "c:/out"; "/=x" gives an empty type and falls to the default case.
                    var type	= v.Substring(1, index - 1);
                    var value	= v.Substring(index + 1).Trim();

                    // Only the name is lower-cased, so option names match in any case while values
                    // keep theirs. A repeated option replaces the earlier value.
                    switch (type.ToLower())
                    {
                        case "destpath"	: result.DestinationPath	= value; break;
                        case "platform"	: result.Platform			= value; break;
						case "patchbase": result.PatchBase			= value; break;

						default:
                            Console.WriteLine("Invalid argument: {0}", type);
                            return null;
                    }
                }
                else
                {
                    if (result.PackageDefinitionPath != null)
                    {
                        Console.WriteLine("More than one package definition file given");
                        return null;
                    }

                    result.PackageDefinitionPath	= v.Trim();
                }
            }

            // An option given with an empty value, such as "/destpath=", is reported as missing
            // here; PatchBase is optional and not checked.
            if (string.IsNullOrEmpty(result.DestinationPath))
            {
                Console.WriteLine("DestPath is missing.");
                return null;
            }

            if (string.IsNullOrEmpty(result.PackageDefinitionPath))
            {
                Console.WriteLine("No packages definition file given");
                return null;
            }

            if (string.IsNullOrEmpty(result.Platform))
            {
                Console.WriteLine("Platform argument missing");
                return null;
            }

            return result;
        }

        static void PrintUsage()
        {
            Console.WriteLine("Usage: CreateResourcePackages <options> [<package definition file>]");
            Console.WriteLine("\t/destpath=<path> The directory where the output will be stored");
            Console.WriteLine("\t/platform=<platform> The platform ('pc', 'orbis' or 'durango'} to create packages for");
			Console.WriteLine("\t/patchbase=<path> Generate patches based on previously generated content in the given path");

			Console.WriteLine("Example 1: CreateResourcePackages /destpath=c:/builds/foo /platform=pc fullgame.packagesdefinition");
			Console.WriteLine("Example 2: CreateResourcePackages /destpath=c:/builds/foo2 /platform=pc /patchbase=c:/builds/foo fullgame.packagesdefinition");
        }


		/// <summary>
		/// Layout written: an RPKG header, four ints (zero, count, table size, header-info size), a
		/// table of id and data-offset pairs, every resource header, then every resource's data,
		/// all in the sorted order. Unsuccessful nodes are dropped before sorting.
		/// </summary>
		async Task WriteResourcePackageAsync(string filePath, IEnumerable<ResourceNode> resourceCollection, string platform)
		{
			var resources = SortPackageResources(resourceCollection.Where(r => r.IsSuccessful));

			G2Debug.Assert(!resources.IsEmpty());

			var resourceMap			= new Dictionary<ResourceNode, byte[]>();
			// Header bytes are serialized before taking the throttle and are used only to sum
			// their lengths into resourceInfoSize; the headers are written below with the same
			// flags.
			resourceMap.AddRange(resources.Select(x => new KeyValuePair<ResourceNode, byte[]>(x, x.ResourceHeader.GetBytes(true, true))));
			// From here to the finally this call holds the disk, so the MD5 file and the package
			// are written in one turn.
			await diskWriteThrottle.WaitAsync();
			try
			{

            // chunk0.rpkg gets chunk0.md5 beside it, the name GetPartitionMD5FileName produces, so
            // a later run given this directory as /patchbase reads it back.
            await WriteMD5FileAsync(resources, Path.ChangeExtension(filePath, "md5")).ConfigureAwait(false);

			// Each table entry is an 8-byte resource id plus an 8-byte data offset, hence 16 bytes
			// per resource.
			long resourceTableSize	= 16 * resources.Count();
			long resourceInfoSize	= resourceMap.Values.Sum(x => (long)x.Length);

			// CreateNew throws if the file already exists; Run empties the destination directory
			// before any package is written.
			using (var stream = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
			using (var writer = new BinaryWriter(stream))
			{
				var header = new ResourceHeader("RPKG", platform){DataSize = -1};
				header.WriteToStream(writer.BaseStream, true);

				writer.Write((int)0);
				writer.Write((int)resources.Count());
				writer.Write((int)resourceTableSize);
				writer.Write((int)resourceInfoSize);

				// The first resource's data starts after the count fields, the table and all
				// headers. Example: three resources with headers totalling 150 bytes give a
				// 48-byte table, so data starts 198 bytes past the current position; DataSize
				// values 100, 200 and 300 then give offsets D, D+100 and D+300.
				var resourceHeaderOffset	= (ulong)(writer.BaseStream.Position + resourceTableSize + resourceInfoSize);
				var resourceDataOffset		= resourceHeaderOffset;

				foreach (var n in resources)
				{
					var resourceIdentifier	= RuntimeResourceID.FromResourceID(n.ResourceID).AsULong;
					writer.Write((System.UInt64)resourceIdentifier);
					writer.Write(resourceDataOffset);

					resourceDataOffset		+= (ulong)n.ResourceHeader.DataSize;
				}

				foreach (var n in resources)
				{
					// Headers follow the table in the same order, written with the flags used for
					// the lengths summed above.
					n.ResourceHeader.WriteToStream(stream, true, true);
				}

				foreach (var n in resources)
				{
					// Data is appended in table order, matching the running offsets written into
					// the table.
					using (var dstream = await ResourceDatabase.Instance.LoadResourceAsync(n.ResourceID, 100).ConfigureAwait(false))
                    {
                        // The header is parsed off the loaded stream before the copy, so
                        // CopyToAsync continues from where that parse left the stream.
                        var sanityHeader = new ResourceHeader(dstream, true, null);
                        await dstream.CopyToAsync(stream).ConfigureAwait(false);
                    }
				}
			}

			}
			finally
			{
				diskWriteThrottle.Release();
			}
		}

		/// <summary>
		/// Get the content and md5 of the resources in the patch baseline patch for this package definition.
		///
		/// Looks for patch partitions in the package definition, and reads md5 files in the patch dir for those partitions.
		/// </summary>
		async Task<Dictionary<ResourceID, MD5>> GetPatchBaseContentsAsync(PackageDefinition packageDefinition, string patchBaseDir)
		{
			// No patch base gives null; Run only reads the result in the patch branch, which it
			// allows only when a patch base was given.
			if (patchBaseDir != null)
			{
				var contents		= new Dictionary<ResourceID, MD5>();

				foreach (var partition in packageDefinition.Partitions.Where(partition => partition.Patch))
				{
					var md5path		= Path.Combine(patchBaseDir, GetPartitionMD5FileName(partition));
					foreach (var pair in await ReadMD5FileAsync(md5path).ConfigureAwait(false))
                    {
						contents[pair.Key]	= pair.Value;
                    }
				}

				// Patch levels are read in ascending order after the partition files, so a later
				// file's MD5 replaces an earlier one and each resource maps to its newest recorded
				// MD5. Example: if chunk1.md5 and patch1.md5 both list a resource, the patch1
				// value wins.
				for (var patchLevel = 0; patchLevel < packageDefinition.PatchLevel; patchLevel++)
				{
					var md5path = Path.Combine(patchBaseDir, GetPatchMD5FileName(patchLevel));
					// A patch level in which no resource changed wrote no patch.
					if (!File.Exists(md5path))
					{
						continue;
					}
					foreach (var pair in await ReadMD5FileAsync(md5path).ConfigureAwait(false))
					{
						contents[pair.Key] = pair.Value;
					}
				}

				return contents;
			}

			return null;
		}

		static string GetPartitionPackageFileName(PackageDefinition.Partition partition)
		{
			// Chunk partition 0 gives "chunk0.rpkg"; a partition of any other type with index 2
			// gives "dlc2.rpkg".
			return string.Format("{0}{1}.rpkg", partition.Type == PartitionType.Chunk ? "chunk" : "dlc", partition.Index);
		}

		static string GetPartitionMD5FileName(PackageDefinition.Partition partition)
		{
			// Swaps the extension, so "chunk0.rpkg" becomes "chunk0.md5".
			return Path.ChangeExtension(GetPartitionPackageFileName(partition), "md5");
		}

		static string GetPatchPackageFileName(int patchLevel)
		{
			// Patch level 3 gives "patch3.rpkg", and GetPatchMD5FileName turns that into
			// "patch3.md5".
			return String.Format("patch{0}.rpkg", patchLevel);
		}

		static string GetPatchMD5FileName(int patchLevel)
        {
            return Path.ChangeExtension(GetPatchPackageFileName(patchLevel), "md5");
		}

		/// <summary>
		/// Writes one "id*md5" line per node in the given order, the format ReadMD5FileAsync
		/// parses. Zip pairs the lists by position and stops at the shorter, so the MD5 list must
		/// follow the id order.
		/// </summary>
		static async Task WriteMD5FileAsync(IEnumerable<ResourceNode> resourceNodes, string filename)
		{
			using (var sw = File.CreateText(filename))
			{
				var ids		= resourceNodes.Select(node => node.ResourceID).ToList();
				var md5s	= ResourceDatabase.Instance.GetResourceMD5s(ids);
				foreach (var pair in ids.Zip(md5s, (id, md5)=> new Tuple<ResourceID, MD5>(id, md5)))
				{
					await sw.WriteLineAsync(pair.Item1 + "*" + pair.Item2.CompactStringRepresentation()).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Each line splits on '*' into an id and a compact MD5; an empty file yields an empty
		/// dictionary. An id is asserted to appear once per file, while repeats across files are
		/// settled by the callers overwriting.
		/// </summary>
		static async Task<Dictionary<ResourceID, MD5>> ReadMD5FileAsync(string filename)
		{
			var fi	= new FileInfo(filename);
			var md5	= new Dictionary<ResourceID, MD5>();

			using (var sr = fi.OpenText())
			{
				string line;
				while((line = await sr.ReadLineAsync().ConfigureAwait(false)) != null)
				{
					var split	= line.Split(new []{'*'});
					G2Debug.Assert(split.Length == 2);

					var id		= new ResourceID(split[0]);
					var md5sum	= MD5.FromCompactStringRepresentation(split[1]);
					G2Debug.Assert(!md5.ContainsKey(id));

					md5[id]		= md5sum;
				}
			}
			return md5;
		}

		/// <summary>
		/// Copies a file byte for byte under the disk throttle; File.Create replaces any existing
		/// destination file.
		/// </summary>
		async Task CopyFileAsync(string srcPath, string dstPath)
		{
			await diskWriteThrottle.WaitAsync().ConfigureAwait(false);
			try
			{

			var srcFileInfo	= new FileInfo(srcPath);
			G2Debug.Assert(srcFileInfo.Exists);

			using (var input = srcFileInfo.OpenRead())
			using (var output = File.Create(dstPath))
				await input.CopyToAsync(output).ConfigureAwait(false);

			}
			finally
			{
				diskWriteThrottle.Release();
			}
		}

		/// <summary>
		/// Sorts package resources, such that runtime never has to wait for a resource dependency to be installed.
		/// </summary>
		static IList<ResourceNode> SortPackageResources(IEnumerable<ResourceNode> resources)
		{
			// Every node that some resource in the input references at install time.
			var installTimeResources	= resources.SelectMany(r => r.InstallTimeReferences).ToHashSet();
			// Resources that no input resource references at install time come first, then
			// non-TEXD types before TEXD, then smaller SizeSum; each key only orders ties of the
			// previous one, and OrderBy is stable, so full ties keep input order. Example: if A
			// references B at install time, B gets key 1 and sorts after A.
			return resources
				.OrderBy(r => installTimeResources.Contains(r) ? 1 : 0)
				.ThenBy(r => (r.ResourceHeader.Type == "TEXD") ? 1 : 0)
				.ThenBy(r => r.SizeSum)
				.ToList();
		}

		/// <summary>
		/// Returns 0 on success and 1 after printing any failure. Validation and the destination
		/// reset happen before any graph work, and package writes start only after every root has
		/// loaded.
		/// </summary>
		async Task<int> Run(string[] args)
		{
			if (args.Length == 0)
			{
				PrintUsage();
				return 1;
			}

			var arguments = ParseArguments(args);
			if (arguments == null)
			{
				PrintUsage();
				return 1;
			}

			var file = new FileInfo(arguments.PackageDefinitionPath);
			if (!file.Exists)
			{
				Console.WriteLine("Failed to open packages definition file " + file.FullName);
				return 1;
			}

			PackageDefinition packageDefinition;
			try
			{
				packageDefinition = PackageDefinition.CreateFromFile(file, arguments.Platform);
			}
			catch (FormatException ex)
			{
                Console.WriteLine("Failed to parse packages definition file '{0}'. Error: {1}", file.FullName, ex.Message);
                return 1;
			}

			// PatchLevel -1 means a full build; any other level needs a patch base, which keeps
			// patchBaseContents non-null in the patch branch below.
			if ((packageDefinition.PatchLevel != -1) && (arguments.PatchBase == null))
            {
                Console.WriteLine("Error: Package definition patch level != -1 and no patch base given in arguments");
                return 1;
            }

            Console.WriteLine("Parsed package definitions file '{0}' - {1} chunks, {2} dlcs, total of {3} toplevel roots.", file.FullName, packageDefinition.Chunks.Count(), packageDefinition.DLCs.Count(), packageDefinition.Partitions.SelectMany(p => p.Roots).Count());
			try
			{
				// The destination is deleted recursively and recreated, which removes any earlier
				// output and lets the CreateNew package writes succeed.
				var destDirInfo	= new DirectoryInfo(arguments.DestinationPath);
				if (destDirInfo.Exists)
				{
					destDirInfo.Delete(true);
				}
				Directory.CreateDirectory(arguments.DestinationPath);

				// write something to verify it's writing
				using (File.Create(Path.Combine(arguments.DestinationPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
				{}
            }
            catch (Exception e)
			{
				Console.WriteLine("Failed to create/write to destination directory {0} - error: {1}", arguments.DestinationPath, e);
				return 1;
			}

			// Started without awaiting, so reading the base MD5 files overlaps graph construction;
			// any exception from it surfaces at the later await.
			var patchBaseContentsTask		= GetPatchBaseContentsAsync(packageDefinition, arguments.PatchBase);

            Console.Write("Creating resource graph ... ");
			var resourceGraphStartTime		= DateTime.Now;

			ResourceGraph graph;
			try
			{
				graph = await ResourceGraph.CreateAsync(packageDefinition, arguments.Platform).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to create resource graph - error was: " + e.Message);
				return 1;
			}

			// graph.xml is written before roots are checked, so it exists even when a root fails.
			using (var sw = File.CreateText(Path.Combine(arguments.DestinationPath, GraphFilename)))
			using (var xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, NewLineOnAttributes = true }))
				graph.WriteXml(xw);

			Console.WriteLine("Done! {1} unique resources in {0}", (DateTime.Now - resourceGraphStartTime), ResourceNode.NodeCache.Count);

			// Only the first failing root is reported: the return inside the loop ends Run after
			// its walk.
			foreach (var root in graph.Roots.Where(root => !root.IsSuccessful))
			{
				Console.WriteLine("Root {0} failed to load because the following (recursive) install dependencies failed:", root.ResourceID);
				// Breadth-first over failed install-time references only; the visited set stops
				// cycles and repeats, and nodes without a header are printed.
				var visitedNodes	= new Set<ResourceNode>();
				var queue			= new Queue<ResourceNode>();
				queue.Enqueue(root);
				while (!queue.IsEmpty())
				{
					var node = queue.Dequeue();
					if (visitedNodes.Contains(node))
					{
						continue;
					}
					visitedNodes.Add(node);
					if (node.ResourceHeader == null)
					{
						Console.WriteLine("\t{0}", node.ResourceID);
					}
					queue.EnqueueRange(node.InstallTimeReferences.Where(n=>!n.IsSuccessful));
				}
				return 1;
			}

			var patchBaseContents			= await patchBaseContentsTask.ConfigureAwait(false);
			var packageWritingStartTime		= DateTime.Now;

			var tasks = new List<Task>();
			var copyTasks = new List<Task>();

			G2Debug.Assert(!graph.Chunks.IsEmpty());

			var allResources		= new HashSet<ResourceNode>();
			var updateResources		= new HashSet<ResourceNode>();

			// Partitions run in definition order and allResources holds what earlier chunks took:
			// a chunk gets only resources no earlier chunk has, while a DLC excludes chunk
			// resources but does not add its own, so later partitions may repeat them. Example:
			// chunk0 reaching {A,B} and chunk1 reaching {B,C} leave chunk1 just {C}.
			foreach (var partition in packageDefinition.Partitions)
			{
				// Create package partition including all references from each root node.

				var partitionResourceCollection	= (partition.Type == PartitionType.Chunk) ? graph.Chunks.ElementAt(partition.Index) : graph.DLCs.ElementAt(partition.Index);
				var resources					= new HashSet<ResourceNode>();
				foreach (var rootNode in partitionResourceCollection.RootNodes)
				{
					resources.UnionWith(rootNode.GetRecursiveReferences());
				}

				// Failed nodes are removed first, so they reach neither a package nor
				// allResources.
				resources.RemoveWhere(n=>!n.IsSuccessful);
				resources.ExceptWith(allResources);
				if (partition.Type == PartitionType.Chunk)
				{
					allResources.UnionWith(resources);
				}

				// Full builds and non-patch partitions are written fresh; a patch partition keeps
				// its base package and contributes only resources that are new or whose MD5
				// differs from the base.
				if ((packageDefinition.PatchLevel == -1) || (!partition.Patch))
                {
                    var partitionFileName	= GetPartitionPackageFileName(partition);

                    Console.WriteLine("Writing package for {0} with {1} resources", partitionFileName, resources.Count);
                    tasks.Add(WriteResourcePackageAsync(Path.Combine(arguments.DestinationPath, partitionFileName), resources, arguments.Platform));
                }
                else
                {
                    // The id list and the zip enumerate the same unmodified set, so each node
                    // pairs with the MD5 for its own id as long as GetResourceMD5s keeps input
                    // order.
                    var md5s				= Singleton<ResourceDatabase>.Instance.GetResourceMD5s(resources.Select(n => n.ResourceID).ToList());
                    var idsMd5				= resources.Zip(md5s, (node, md5) => new { node, md5 }).ToList();
                    var addResources		= idsMd5.Where(x => !patchBaseContents.ContainsKey(x.node.ResourceID) || patchBaseContents[x.node.ResourceID] != x.md5).Select(x => x.node);

                    // Changes from every patch partition gather here into a single new patch
                    // package.
                    updateResources.UnionWith(addResources);

					copyTasks.Add(CopyFileAsync(
						Path.Combine(arguments.PatchBase, GetPartitionPackageFileName(partition)),
						Path.Combine(arguments.DestinationPath, GetPartitionPackageFileName(partition))));
					copyTasks.Add(CopyFileAsync(
						Path.Combine(arguments.PatchBase, GetPartitionMD5FileName(partition)),
						Path.Combine(arguments.DestinationPath, GetPartitionMD5FileName(partition))));
                }
			}
			// Earlier patches and their MD5 files are carried over; levels with no package in the
			// base are skipped, as GetPatchBaseContentsAsync also skips them.
			for (var patchLevel = 0; patchLevel < packageDefinition.PatchLevel; patchLevel++)
			{
				var patchPath = Path.Combine(arguments.PatchBase, GetPatchPackageFileName(patchLevel));
				if (!File.Exists(patchPath))
				{
					continue;
				}
				copyTasks.Add(CopyFileAsync(
					patchPath,
					Path.Combine(arguments.DestinationPath, GetPatchPackageFileName(patchLevel))));
				copyTasks.Add(CopyFileAsync(
					Path.Combine(arguments.PatchBase, GetPatchMD5FileName(patchLevel)),
					Path.Combine(arguments.DestinationPath, GetPatchMD5FileName(patchLevel))));
			}

			if (!updateResources.IsEmpty())
			{
				// The patches of levels 0 through PatchLevel-1 that exist are copied from the base,
				// and this one takes the current level's number. It is written only when at least
				// one resource changed.
				var patchFileName = GetPatchPackageFileName(packageDefinition.PatchLevel);
				tasks.Add(WriteResourcePackageAsync(Path.Combine(arguments.DestinationPath, patchFileName), updateResources, arguments.Platform));
			}

			// The input definition is kept beside the output as packagedefinition.txt.
			copyTasks.Add(CopyFileAsync(arguments.PackageDefinitionPath, Path.Combine(arguments.DestinationPath, PackageDefinitionFilename)));

            Console.WriteLine("Waiting for package writes to complete..");

			// Every write and copy was started when it was created; this waits for all of them,
			// and any failure makes the await throw instead of returning 0.
			await Task.WhenAll(tasks.Concat(copyTasks)).ConfigureAwait(false);

            Console.WriteLine("Done. Created packages in {0}", (DateTime.Now - packageWritingStartTime));
            return 0; // Success
        }

    }
}
