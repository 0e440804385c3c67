/*
 * Treats two tree paths as equal when their last nodes are the same object, whatever their
 * ancestors. The hash uses the identity hash of that node, or 0 for an empty path.
 */
using Aga.Controls.Tree;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RENNOTIX.ToolsBase.Controls
{
    internal sealed class NodeOnlyTreePathEqualityComparer : IEqualityComparer<TreePath>
    {
        #region IEqualityComparer<TreePath> Members

        public bool Equals(TreePath x, TreePath y)
        {
            return object.ReferenceEquals(x.LastNode, y.LastNode);
        }

        public int GetHashCode(TreePath obj)
        {
            if(!obj.IsEmpty())
            {
                return RuntimeHelpers.GetHashCode(obj.LastNode);
            }

            return 0;
        }

        #endregion
    }
}
