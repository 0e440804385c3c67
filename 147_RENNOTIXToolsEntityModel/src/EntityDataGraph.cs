/*
 * Renders an EntityData tree as a DGML graph and writes it to a stream or file. CreateGraph walks
 * the tree depth-first, adding each entity as a node, then linking it from its parent, then
 * recursing into its children. CreateDgml points those callbacks at one shared Dgml instance.
 */
using System;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityModel
{
    public static class EntityDataGraph
    {
        public static void SerializeGraphDgml(this EntityData root, Stream stream)
        {
            var dgml = CreateDgml(root);
            dgml.Write(stream);
        }

        public static void DumpGraphDgml(this EntityData root, string filename)
        {
            var dgml = CreateDgml(root);
            dgml.Write(filename);
        }

        private static Dgml CreateDgml(EntityData root)
        {
            var dgml = new Dgml();

            CreateGraph(root, null,
                        entityData => AddNodeDgml(dgml, entityData),
                        (from, to) => AddLinkDgml(dgml, from, to));

            return dgml;
        }

        /// <summary>
        /// Callers pass null as the parent for the root, so the root gets no incoming link. A root
        /// with two leaf children yields three nodes and two links.
        /// </summary>
        public static void CreateGraph(EntityData entityData, EntityData parent, Action<EntityData> addNode, Action<EntityData, EntityData> addLink)
        {
            addNode(entityData);
            if (parent != null)
            {
                addLink(parent, entityData);
            }

            foreach (var childData in entityData.Children)
            {
                CreateGraph(childData, entityData, addNode, addLink);
            }
        }

        private static void AddNodeDgml(Dgml dgml, EntityData entityData)
        {
            // The ID string is the node key that AddLinkDgml references in its links.
            var node = new Dgml.Node(entityData.ID.ToString(), entityData.Name, entityData.Description(), null, false);
            dgml.AddNode(node);
        }

        private static void AddLinkDgml(Dgml dgml, EntityData from, EntityData to)
        {
            var link = new Dgml.Link(from.ID.ToString(), to.ID.ToString(), null);
            dgml.AddLink(link);
        }

        private static string Description(this EntityData entityData)
        {
            // The newline puts the path on its own line beneath the type resource.
            return string.Format("{0}\nPath: {1}", entityData.TypeResource, entityData.Path);
        }
    }
}
