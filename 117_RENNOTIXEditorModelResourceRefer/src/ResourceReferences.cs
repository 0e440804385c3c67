/*
 * Builds a tree model of resource references for a tree view, following either the resources one
 * resource refers to or those that refer to it. Each ReferenceNode wraps one resource and asks the
 * shared MetaData2 instance for its children the first time they are needed, then keeps that list.
 * The model asks a node to load its children before returning them or judging it a leaf.
 */
using System.Collections;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using MetaDB;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace RENNOTIX.Editor.Model.ResourceReferences {
    public class ReferenceNode {
        private readonly ResourceID id;
        private ReferenceDirection direction;
        public ResourceID ID { get { return id; } }
        public string Name { get { return id.CharacteristicName; } }

        public ReferenceNode(ResourceID id, ReferenceDirection direction) {
            this.direction = direction;
            this.id = id;
        }

        /// <summary>
        /// Null means not yet loaded; until FetchChildren runs, the Children getter returns a new
        /// empty list on each call.
        /// </summary>
        private List<ReferenceNode> children = null;
        public List<ReferenceNode> Children { get { return children ?? new List<ReferenceNode>(); } }
        bool expanded = true;

        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; }
        }
        public void FetchChildren() {
            // Returns at once after the first load, so a node queries metadata only once even when
            // both IsLeaf and GetChildren ask for it.
            if (children != null) { return; }
            children = new List<ReferenceNode>();
            // From lists what this resource references, and To lists what references it; children
            // inherit the same direction, so the whole tree follows one way.
            var result = direction == ReferenceDirection.From 
                ? DisposableSingleton<MetaData2>.Instance.GetReferencedResources(id) 
                : DisposableSingleton<MetaData2>.Instance.GetReferencingResources(id);
            foreach (var referencedResource in result) {
                children.Add(new ReferenceNode(referencedResource, direction));
            }
        }
    }
    
    public enum ReferenceDirection {
        From,
        To
    }
    
    public class ResourceReferenceTree : ITreeModel, IToolTipProvider {
        private readonly ReferenceNode root;

        public ResourceReferenceTree(ResourceID id, ReferenceDirection direction) {
            root = new ReferenceNode(id, direction);
            // Only the root is loaded here; deeper nodes load their children when the tree first
            // asks for them or whether they are leaves.
            root.FetchChildren();
        }


        public IEnumerable GetChildren(TreePath treePath) {
            // The empty path is the hidden top level, whose one child is the root node.
            if (treePath.IsEmpty()) {
                List<ReferenceNode> result = new List<ReferenceNode>();
                result.Add(root);
                return result;
            } else {
                var resourceNodeParent = treePath.LastNode as ReferenceNode;
                G2Debug.Assert(resourceNodeParent != null);
                resourceNodeParent.FetchChildren();
                return resourceNodeParent.Children;
            }
        }

        public bool IsLeaf(TreePath treePath) {
            if (treePath.IsEmpty()) { return false; }
            var node = treePath.LastNode as ReferenceNode;
            G2Debug.Assert(node != null);
            // Judging leafhood loads the node's children, so each node the view checks costs one
            // metadata query.
            node.FetchChildren();
            return node.Children.Count == 0;
        }

        public event System.EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesChanged;
        public event System.EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesInserted;
        public event System.EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesRemoved;
        public event System.EventHandler<Aga.Controls.Tree.TreePathEventArgs> StructureChanged;

        public string GetToolTip(TreeNodeAdv node, NodeControl nodeControl) {
            var resource = node.Tag as ReferenceNode;
            // Shows the full ID text, unlike Name, which gives only the characteristic name.
            return resource.ID.ToString();
        }
    }
}
