using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// Class to enhance a tree of RalbetroItems with Ralbetro-specific functions.
    /// </summary>
    /// <remarks>
    /// Media tag hierarchy file paths are in the form:
    ///     Music Group/Music Work Unit/Switch Container/Music Sequence Container/Music Segment/_music_space.wem
    /// So the hierarchy of objects seems to be
    ///     Music Group                                 // RalbetroItemCollection
    ///         Music Work Unit                         // WorkUnit (along with wwu.xml file)
    ///             Music Switch Container              // SwitchContainer
    ///                 Music Sequence Container        // SequenceContainer
    ///                     Music Segment               // MusicSegment
    ///                         Media                   // AudioFileSource
    /// </remarks>
    internal class RalbetroHierarchy
    {
        public class ConstructionException : Exception
        {
            public ConstructionException(string message) : base(message)
            {
            }
        }

        readonly GenericTreeNode<RalbetroItem> rootNode;

        public RalbetroHierarchy(
            RalbetroItem rootItem,
            RalbetroItemCollection collection,
            Func<RalbetroItem, bool> traversePredicate = null,
            bool verbose = false
        )
        {
            rootNode = new GenericTreeNode<RalbetroItem>(rootItem);
            // Unwind recursion so that massively nested Sweet-generated tag hierarchies  don't hit that nasty stack overflow thang ...
            var nodesToProcess = new Queue<GenericTreeNode<RalbetroItem>>();
            nodesToProcess.Enqueue(rootNode);
            // Breadth-first with a queue, so depth never grows the call stack.
            while (nodesToProcess.Any())
            {
                var node = nodesToProcess.Dequeue();
                // Only containers have children!
                if (node.Value is RalbetroContainer)
                {
                    var container = node.Value as RalbetroContainer;
                    foreach (var child in container.Children)
                    {
                        var wRalbetroItem = child;
                        // The element 'WorkUnit' is polymorphic: it can be a nested or a referenced Work Unit.
                        // If it is an unnested reference one, we need to get the referenced object and use that instead.
                        if (wRalbetroItem is WorkUnit)
                        {
                            var workUnit = wRalbetroItem as WorkUnit;
                            // The following is confusingly stated in Ralbetro Help (v2016.1.5.5846):
                            // Within a *work unit*, the *elements* have the following additional limitations:
                            // - Modification times: A container can be affected by the modification time of one of its children,
                            //   regardless of its *persist mode*. Modifications to a nested or referenced work unit
                            //   will impact the modification time of the top-level document (the one that is loaded in the *Project Explorer*),
                            //   even if that nested or referenced work unit isn't visible in the *Project Explorer*.
                            // What this means is that a nested workunit has its modification time attributed to the containing file, but a reference
                            // workunit doesn't. When we check modification times to see which workunits need saving, we don't want to include those
                            // workunits that are double counted because they are nested.
                            // This means that a reference workunit does not have behaviour a consistent with other containers
                            // with respect to modification times.
                            // To solve this, we have the CheckModificationTimes() code take references into account, and here
                            // we substitute reference workunits with their referenced equivalents.
                            if (workUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Reference)
                            {
                                // Reference work units are swapped for the work unit they point
                                // to, so the tree holds the loaded object instead of the reference
                                // stub.
                                var referencedItem = collection.GetNestedWorkUnit(workUnit);
                                if (referencedItem == null)
                                {
                                    // A dangling reference aborts the whole construction instead
                                    // of leaving a gap in the tree.
                                    throw new ConstructionException($"Unable to find nested Work Unit '{collection.GetPathToItem(node.Value)}/{workUnit.Name}' with Guid {workUnit.Id}");
                                }
                                wRalbetroItem = referencedItem;
                            }
                            else
                            {
                                wRalbetroItem = workUnit;
                            }
                        }

                        // A rejected child is not added and is never queued, so its whole subtree
                        // is skipped.
                        if (traversePredicate == null || traversePredicate(wRalbetroItem))
                        {
                            var childNode = new GenericTreeNode<RalbetroItem>(wRalbetroItem);
                            node.AddChild(childNode);
                            nodesToProcess.Enqueue(childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parent of the specified RalbetroItem.
        /// </summary>
        /// <remarks>
        /// Parent might not be the actual one specified in the <see cref="RalbetroDocument.LocalRootElement"/>
        /// if it is a nested element.
        /// </remarks>
        /// <param name="child">
        /// The child whose parent is to be found.
        /// <returns></returns>
        /// </param>
        public RalbetroItem GetParent(RalbetroItem child)
        {
            // Treats a null result as not found, and otherwise takes the last matching node.
            var nodes = rootNode.SearchNodes((GenericTreeNode<RalbetroItem> node) => node.HasChild(child));
            if (nodes == null)
                return null;
            return nodes.Last().Value;
        }

        public RalbetroItem GetItem(string path)
        {
            // Path components start at the root's own name. For "Root/A/B" the root must be named
            // "Root", then A is looked for among its children and B among A's.
            var pathComponents = path.Split('/').ToList();
            // We treat the hierarchy as a flattened list
            var nodes = new List<GenericTreeNode<RalbetroItem>>();
            // Add the root node, as we're looking for the the actual root item, not its parent
            nodes.Add(rootNode);
            RalbetroItem item = rootNode.Value;
            // Process each node, ensuring that we have parents at all times
            while (nodes.Any() && pathComponents.Any())
            {
                // Enumerate nodes, because 'nodes' may get replaced in our loop 
                var interestingNodes =
                    from node in nodes
                    where
                        node.Value is RalbetroNamedItem && (node.Value as RalbetroNamedItem).Name == pathComponents.First()
                    select node;
                // With duplicate names among siblings, only the first one is followed.
                if (interestingNodes.Any())
                {
                    item = interestingNodes.First().Value;
                    nodes = interestingNodes.First().Children.ToList();
                    pathComponents.RemoveRange(0, 1);
                }
                else
                {
                    item = null;
                    break;
                }
            }
            return pathComponents.Any() ? null : item;
        }

        public string Dump()
        {
            return rootNode.Dump();
        }

        /// <summary>
        /// Iterates through all ralbetro items breadth-first
        /// </summary>
        /// <param name="enumeratePredicate"></param>
        /// <returns></returns>
        public IEnumerable<RalbetroItem> ItemsBreadthFirst(Func<GenericTreeNode<RalbetroItem>, bool> enumeratePredicate = null)
        {
            return rootNode.ValuesBreadthFirst(enumeratePredicate);
        }
    }
}
