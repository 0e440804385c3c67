/*
 * Builds a tree of entity types from dot-separated type paths. The root has an empty path, inner
 * nodes have no resource ID, and leaves carry the ResourceID of a resource. AddNode and RemoveNode
 * keep a typed child list together with the Parent link. The entity category is looked up lazily
 * from the resource extension, unless SetCategory has already chosen one. IColorableNode takes its
 * text colour and font style from that category.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Aga.Controls.Tree;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Views.Entities
{
    public class EntityTypeNode : Node, IColorableNode
    {
        private string typeName;
        private string typePath;
        private ResourceID resourceId;

        private bool categorySet;
        private EntityCategory category;

        public string Type
        {
            get { return typeName; }
        }

        public string TypePath
        {
            get { return typePath; }
        }

        /// <summary>
        /// Only the node whose path is the empty string counts as the root; GetTreePath stops its
        /// walk there.
        /// </summary>
        public bool IsRoot
        {
            get { return typePath == string.Empty; }
        }

        /// <summary>
        /// The cast assumes every parent is an EntityTypeNode.
        /// </summary>
        public new EntityTypeNode Parent
        {
            get { return (EntityTypeNode) base.Parent; }
            set { base.Parent = value; }
        }

        /// <summary>
        /// Kept in step with Parent only by AddNode and RemoveNode.
        /// </summary>
        private List<EntityTypeNode> children = new List<EntityTypeNode>();

        /// <summary>
        /// A node built with a non-empty ID has a resource, so IsLeaf is true.
        /// </summary>
        public EntityTypeNode(string typePath, ResourceID id)
        {
            G2Debug.Assert(!id.IsEmpty);
            G2Debug.Assert(typePath != null);
            resourceId = id;
            this.typePath = typePath;
            this.typeName = GetNameFromPath(typePath);
        }

        /// <summary>
        /// An empty ResourceID makes HasResource and IsLeaf false, so the node acts as a grouping
        /// node.
        /// </summary>
        public EntityTypeNode(string typePath)
        {
            G2Debug.Assert(typePath != null);
            resourceId = new ResourceID();
            this.typePath = typePath;
            this.typeName = GetNameFromPath(typePath);
        }

        /// <summary>
        /// Unknown names and the current category are ignored. A real change sets categorySet, so
        /// the lazy lookup in Category never overwrites it, and then calls NotifyModel.
        /// </summary>
        public void SetCategory(string categoryName)
        {
            var newCategory = DisposableSingleton<EntityCategoryManager>.Instance.FindCategory(categoryName);
            if (newCategory != null && newCategory != category)
            {
                this.category = newCategory;
                this.categorySet = true;
                NotifyModel();
            }
        }

        public void AddNode(EntityTypeNode node)
        {
            // A node must be detached before it is added; RemoveNode asserts the reverse.
            G2Debug.Assert(node.Parent == null);

            children.Add(node);
            node.Parent = this;
        }

        public void RemoveNode(EntityTypeNode node)
        {
            G2Debug.Assert(node.Parent == this);
            children.Remove(node);
            node.Parent = null;
        }

        public override bool IsLeaf
        {
            get { return HasResource; }
        }

        public bool HasResource
        {
            get { return !resourceId.IsEmpty; }
        }

        public ResourceID ID
        {
            get { return resourceId; }
        }

        public Image MainCategoryIcon
        {
            get
            {
                if (Category == null)
                    return null;

                return Category.Icon;
            }
        }

        public override string ToString()
        {
            return typePath;
        }

        public override string Text
        {
            get { return typeName; }
        }

        public new IEnumerable<EntityTypeNode> Children
        {
            get { return children; }
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        public bool HasChildren
        {
            get { return children.Count > 0; }
        }

        public TreePath TreePath
        {
            get { return GetTreePath(this); }
        }

        /// <summary>
        /// "A.B.C" gives "A.B"; "A" (index -1) and ".A" (index 0) both give the empty root path.
        /// </summary>
        public string ParentTypePath
        {
            get
            {
                int index = typePath.LastIndexOf('.');
                if (index > 0)
                    return typePath.Substring(0, index);

                return string.Empty;
            }
        }

        public Color TextColor
        {
            get
            {
                if (Category == null)
                    return Color.Empty;

                return Category.Color;
            }
        }

        public Color BackColor
        {
            get { return Color.Empty; }
        }

        public FontStyle? FontStyle
        {
            get
            {
                if (Category == null)
                    return null;

                return Category.FontStyle;
            }
        }

        /// <summary>
        /// On the first read, a case-insensitive extension of "entitytemplate" or "class" asks the
        /// manager for the category; any other extension leaves it null. categorySet is then true,
        /// so even a null result is not looked up again.
        /// </summary>
        private EntityCategory Category
        {
            get
            {
                if (!categorySet)
                {
                    if (resourceId.Extension.Equals("entitytemplate", StringComparison.OrdinalIgnoreCase))
                        category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(resourceId);
                    else if (resourceId.Extension.Equals("class", StringComparison.OrdinalIgnoreCase))
                        category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(resourceId);

                    categorySet = true;
                }

                return category;
            }
        }

        /// <summary>
        /// Pushes each node on the way up, but not the root. For root→A→B it pushes B, then A, and
        /// ToArray returns [A, B], the top-down order a TreePath expects.
        /// </summary>
        private static TreePath GetTreePath(EntityTypeNode node)
        {
            G2Debug.Assert(node.IsRoot || node.Parent != null);

            Stack<object> stack = new Stack<object>();

            while (!node.IsRoot)
            {
                stack.Push(node);
                node = node.Parent;
            }

            return new TreePath(stack.ToArray());
        }

        /// <summary>
        /// Returns null when the manager knows no category of that name.
        /// </summary>
        private Image GetCategoryIcon(string categoryName)
        {
            EntityCategory category = DisposableSingleton<EntityCategoryManager>.Instance.FindCategory(categoryName);
            if (category == null)
                return null;

            return category.Icon;
        }

        private enum NodeType
        {
            Unknown,
            Class,
            Template
        }

        /// <summary>
        /// "A.B.C" gives "C". With no dot, LastIndexOf returns -1, so the whole path is returned.
        /// </summary>
        private static string GetNameFromPath(string typePath)
        {
            return typePath.Substring(typePath.LastIndexOf('.') + 1);
        }
    }
}
