/*
 * Loads a resource graph map from the single command-line path into a shared static dictionary,
 * then runs the main form. Two tree models read that dictionary. One shows root resources and lets
 * each node expand into the resources it references. The other groups all resources by ID
 * extension, with counts, summed sizes and failure counts. Node classes hold only a key or totals
 * and get their display strings through the shared map and the static formatting helpers, so the
 * map must be filled before any model is built or queried.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using Aga.Controls.Tree;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;

namespace ResourceGraphInfoViewer
{
    class ResourceTreeNode
    {
        /// <summary>
        /// Only the key is stored, and every property looks it up in the shared map, so an ID
        /// absent from the map throws KeyNotFoundException when the node is displayed.
        /// </summary>
        ResourceID id;

        public ResourceTreeNode(ResourceID id)
        {
            this.id = id;
        }

        public string Text { get { return id.ToString(); } }

        public string Size { get { int size = Program.resourceInfoMap[id].DataSize;  return Program.SizeToString(size); } }

        public string Time { get { TimeSpan time = Program.resourceInfoMap[id].PackTime; return Program.TimeToString(time); } }

        public List<ResourceReference> References { get { return Program.resourceInfoMap[id].References; } }
    }

    class ResourceTreeModel : ITreeModel
    {
        /// <summary>
        /// An empty path yields every resource flagged as root. Otherwise a fresh node is made for
        /// each reference of the last node, so a resource referenced by two parents appears under
        /// both.
        /// </summary>
        public System.Collections.IEnumerable GetChildren(TreePath treePath)
        {
            List<ResourceTreeNode> nodes = new List<ResourceTreeNode>();

            if (treePath.IsEmpty())
            {
                foreach (var kvp in Program.resourceInfoMap)
                    if (kvp.Value.IsRoot)
                        nodes.Add(new ResourceTreeNode(kvp.Key));
            }
            else
            {
                var node = treePath.LastNode as ResourceTreeNode;
                foreach (var reference in node.References)
                    nodes.Add(new ResourceTreeNode(reference.ID));
            }

            return nodes;
        }

        public bool IsLeaf(TreePath treePath)
        {
            var node = treePath.LastNode as ResourceTreeNode;
            // A resource with no references has no expander in the tree.
            return node.References.Count == 0;
        }

        public System.Collections.IEnumerable Search(string searchPattern, SeachCallback callback)
        {
            return new ResourceTreeNode[] { };
        }

        /// <summary>
        /// Empty accessors drop subscriptions; the models never raise change events after they are
        /// created.
        /// </summary>
        public event EventHandler<TreeModelEventArgs> NodesChanged { add { } remove { } }

        public event EventHandler<TreeModelEventArgs> NodesInserted { add { } remove { } }

        public event EventHandler<TreeModelEventArgs> NodesRemoved { add { } remove { } }

        public event EventHandler<TreePathEventArgs> StructureChanged { add { } remove { } }
    }

    class ResourceTypeTreeNode
    {
        private string type;

        /// <summary>
        /// Public so the type model's constructor can accumulate totals directly.
        /// </summary>
        public int count = 0;
        public int size = 0;
        public int failed = 0;

        public ResourceTypeTreeNode(string type)
        {
            this.type = type;
        }

        public string Type { get { return type; } }

        public string Count { get { return count.ToString(); } }

        public string Size { get { return Program.SizeToString(size); } }

        public string Failed { get { return failed.ToString(); } }
    }

    class ResourceTypeTreeModel : ITreeModel
    {
        Dictionary<string, ResourceTypeTreeNode> typeMap = new Dictionary<string, ResourceTypeTreeNode>();

        /// <summary>
        /// One pass over the map builds per-extension totals. For example, two resources with the
        /// same extension, of 1000 and 2000 bytes with one failed, give count 2, size 3000 and
        /// failed 1.
        /// </summary>
        public ResourceTypeTreeModel()
        {
            foreach (var kvp in Program.resourceInfoMap)
            {
                var type = kvp.Key.Extension;
                if (!typeMap.ContainsKey(type))
                    typeMap.Add(type, new ResourceTypeTreeNode(type));
                typeMap[type].count++;
                typeMap[type].size += kvp.Value.DataSize;
                if (!kvp.Value.Success)
                    typeMap[type].failed++;
            }
        }

        public System.Collections.IEnumerable GetChildren(TreePath treePath)
        {
            List<ResourceTypeTreeNode> nodes = new List<ResourceTypeTreeNode>();

            // The list is flat: only the root level has children.
            if (treePath.IsEmpty())
            {
                nodes.AddRange(typeMap.Values);
            }

            return nodes;
        }

        public bool IsLeaf(TreePath treePath)
        {
            return true;
        }

        public System.Collections.IEnumerable Search(string searchPattern, SeachCallback callback)
        {
            return new ResourceTreeNode[] { };
        }

        public event EventHandler<TreeModelEventArgs> NodesChanged { add { } remove { } }

        public event EventHandler<TreeModelEventArgs> NodesInserted { add { } remove { } }

        public event EventHandler<TreeModelEventArgs> NodesRemoved { add { } remove { } }

        public event EventHandler<TreePathEventArgs> StructureChanged { add { } remove { } }
    }

    static class Program
    {
        /// <summary>
        /// Stays empty unless Main loads a file.
        /// </summary>
        public static Dictionary<ResourceID, ResourceNode> resourceInfoMap = new Dictionary<ResourceID, ResourceNode>();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            G2Application app = new G2Application(args, "Code-Editor Bugs", false);

            // The map is loaded only when there is exactly one argument; otherwise the viewer
            // opens with empty trees.
            if (args.Length == 1)
                resourceInfoMap = ResourceInfoMap.Load(args[0]).GetNodeMap();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        public static string SizeToString(int size)
        {
            int i = 0;
            // Integer division truncates at each step, so 1536 becomes 1 with i = 1, giving "1K",
            // and 5 * 1024 * 1024 gives "5M". Values below 1024 get no suffix.
            while (size >= 1024)
            {
                size /= 1024;
                i++;
            }
            return size.ToString() + (i > 0 ? "KMGT".Substring(i - 1, 1) : "");
        }

        /// <summary>
        /// "F" uses the current culture's default number of decimals, so 1.5 seconds is typically
        /// shown as "1.50s".
        /// </summary>
        public static string TimeToString(TimeSpan time) { return time.TotalSeconds.ToString("F") + "s"; }
    }
}
