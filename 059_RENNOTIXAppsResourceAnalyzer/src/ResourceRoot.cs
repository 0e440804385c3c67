using RENNOTIX.Apps.CreateResourcePackages;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    using RENNOTIX.Tools.G2Utility.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Holds the loaded resource tree and a reverse-reference graph built from it.
    /// </summary>
    public class ResourceRoot
    {
        /// <summary>
        /// The <see cref="ResourceNode"/> tree node.
        /// </summary>
        public ResourceNode RootNode { get; private set; }


        public DirectedGraph<ResourceNode> Graph
        {
            get; private set;
        }

        /// <summary>
        /// Sets up all the import data structures for analysis.
        /// </summary>
        public void SetData(RENNOTIX.Apps.CreateResourcePackages.ResourceNode root)
        {
            RootNode = root;
            this.Graph = new DirectedGraph<ResourceNode>();

            BuildGraph(this.Graph, root);

            // After the build, ReferencesTo holds the number of distinct nodes that reference r.
            // Nodes nothing references are not keys, so theirs is left unchanged.
            foreach (var kvp in this.Graph.References)
            {
                var r = kvp.Key;
                r.ReferencesTo = kvp.Value.Count;
            }
        }

        private void BuildGraph(DirectedGraph<ResourceNode> graph, ResourceNode node)
        {
            ISet<ResourceNode> nodes;
            foreach (ResourceNode a in node.AllReferences)
            {
                // Keys are referenced nodes. Values are the set of nodes referencing them.
                if (!graph.References.TryGetValue(a, out nodes))
                {
                    nodes = new HashSet<ResourceNode>();
                    graph.References.Add(a, nodes);
                    nodes.Add(node);
                    BuildGraph(graph, a); // first time seen, recurse
                }
                else if (nodes.Add(node))
                {
                    BuildGraph(graph, a); // recurse if not been here from this path (cycle check)
                }
            }
        }
    }
}
