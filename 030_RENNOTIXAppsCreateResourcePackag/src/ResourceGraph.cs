using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.CreateResourcePackages
{
    public class ResourceGraph
    {
        public ResourceGraph()
        {
            Roots = new List<ResourceNode>();
            Partitions = new List<Partition>();
        }

        public ResourceGraph(XmlReader reader)
        {
            // read each of the roots
            reader.MoveToContent();
            // Platform must be read while the reader is still on the ResourceGraph start element,
            // before ReadStartElement moves past its attributes.
            Platform = reader.GetAttribute("Platform");
            reader.MoveToContent();
            reader.ReadStartElement("ResourceGraph");
            reader.MoveToContent();
            var resourceMap = new Dictionary<string, ResourceNode>();

            // Nodes were written in dependency order, so every node a ResourceNode refers to is
            // already in resourceMap when it is read; out-of-order XML would leave references
            // unresolved.
            while (reader.Name == "ResourceNode")
            {
                var newNode = ResourceNode.CreateFromXml(reader, resourceMap);
                // Keyed by the ResourceID string; a duplicate ID replaces the earlier entry, and
                // later nodes resolve to the newest one.
                resourceMap[newNode.ResourceID.ToString()] = newNode;
            }


            // read each of the chunks
            Partitions = new List<Partition>();
            reader.ReadStartElement("Partitions");
            reader.MoveToContent();
            while (reader.Name == "Partition")
            {
                Partitions.Add(Partition.CreateFromXML(reader, resourceMap));
            }

            //add the roots from the partitions
            Roots = new List<ResourceNode>();
            // Roots are not stored separately in the XML; they are rebuilt from the partitions, so
            // a graph with no partitions has no roots.
            Roots.AddRange(Partitions.SelectMany(p => p.RootNodes));

            reader.ReadEndElement();
      }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ResourceGraph");
            writer.WriteAttributeString("Platform", Platform);

            // get the topologically sorted list of resource nodes, output sorted so reader doesn't have to resolve dependencies
            var sortedNodes = GetAllNodesTopologicallySorted();
            foreach (var resourceNode in sortedNodes)
            {
                resourceNode.WriteXml(writer);
            }

            //output chunks
            writer.WriteStartElement("Partitions");
            foreach (var partition in Partitions)
            {
                partition.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        // calculate all the nodes in every chunk, don't include duplicates
        public HashSet<ResourceNode> GetAllNodes()
        {
            // Seeding the set with the roots keeps a root in the result even when nothing
            // references it, and the set removes nodes shared between roots or partitions.
            var allNodes = new HashSet<ResourceNode>(Roots);
            foreach (var root in Roots)
            {
                allNodes.UnionWith(root.GetRecursiveReferences());
            }
            return allNodes;
        }

        // returns all the nodes in the graph sorted into an order such that node[i] should never reference node[j] where j > i
        public List<ResourceNode> GetAllNodesTopologicallySorted()
        {
            var topologicallySorted = new List<ResourceNode>();
            var visited = new Dictionary<ResourceNode, bool>();
            foreach (var root in Roots)
            {
                TopologicalSortVisit(root, topologicallySorted, visited);
            }

            return topologicallySorted;
        }

        static void TopologicalSortVisit(ResourceNode node, List<ResourceNode> sorted, Dictionary<ResourceNode, bool> visited)
        {
            bool inProcess;
            // The flag is true while a node's references are still being walked and false once it
            // is in the sorted list; meeting a true node again means a cycle, meeting a false one
            // means it is already placed and is skipped.
            if (visited.TryGetValue(node, out inProcess))
            {
                // we hit a cyclic dependency indicating a bug somwhere in the code
                if (inProcess)
                {
                    throw new ArgumentException("Cyclic dependency found.");
                }
            }
            else
            {
                visited[node] = true;
                foreach (var reference in node.AllReferences)
                {
                    TopologicalSortVisit(reference, sorted, visited);
                }
                visited[node] = false;
                // A node is added only after all its references, so each node comes after
                // everything it depends on; moving this before the loop would reverse the order
                // the reader relies on.
                sorted.Add(node);
            }
        }


        public List<ResourceNode> Roots { get; private set; }

        public string Platform { get; private set; }

        // Returns only the chunks in Partitions
        public IEnumerable<Partition> Chunks { get { return Partitions.Where(p => p.Type == PartitionType.Chunk); } }

        // Returns only the DLCs in Partitions
        public IEnumerable<Partition> DLCs { get { return Partitions.Where(p => p.Type == PartitionType.DLC); } }

        public IList<Partition> Partitions { get; private set; }

        public static async System.Threading.Tasks.Task<ResourceGraph> CreateAsync(PackageDefinition packageDefinition, string platform)
        {
            // Waits until the tasks for the partition creation have completed in parallel.
            ResourceGraph rg = new ResourceGraph() { Platform = platform };
            // Partitions are built concurrently and WhenAll keeps the order of the package
            // definition's partitions, so Partitions matches the definition order regardless of
            // which task finishes first.
            rg.Partitions = await System.Threading.Tasks.Task.WhenAll(packageDefinition.Partitions.Select(p => Partition.CreateAsync(p.Type, p.Roots))).ConfigureAwait(false);
            rg.Roots = rg.Partitions.SelectMany(p => p.RootNodes).ToList();

            //Probably a good idea to have some error checking here to ensure that the resource graph gets created.
            if(rg.Roots.Any(c => c == null))
            {
                throw new Exception("Root could not be created");
            }

            return rg;
        }

        public static async System.Threading.Tasks.Task<ResourceGraph> CreateAsync(List<ResourceID> roots, string platform)
        {
            // Waits until the tasks for the partition creation have completed in parallel.
            ResourceGraph rg = new ResourceGraph() { Platform = platform, Partitions = new List<Partition>() };
            // Root-list input always yields exactly one partition of type Chunk.
            rg.Partitions.Add(await Partition.CreateAsync(PartitionType.Chunk, roots).ConfigureAwait(false));
            rg.Roots = rg.Partitions.SelectMany(p => p.RootNodes).ToList();

            //Probably a good idea to have some error checking here to ensure that the resource graph gets created.
            if (rg.Roots.Any(c => c == null))
            {
                throw new Exception("Root could not be created");
            }

            return rg;
        }
    }

    public static class Util
    {
        // Extends the Queue class to add an EnqueueRange() just like List's AddRange()
        public static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> enu)
        {
            foreach (var elem in enu)
            {
                queue.Enqueue(elem);
            }
        }
    }

    public enum PartitionType
    {
        Chunk,
        DLC
    };
}
