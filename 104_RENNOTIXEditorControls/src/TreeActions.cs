/*
 * Builds an action group for a TreeViewAdv with two separated subgroups. The first holds expand
 * and collapse of the selection, enabled only while the selection is non-empty. The second holds
 * refresh, expand all and collapse all, which carry no condition. Each DelegateAction is created
 * with its parent group and is not kept in a field, and each executer works on the tree given to
 * the constructor.
 */
using RENNOTIX.Tools.ActionSystem;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.Controls
{
    public class TreeActions : ActionGroup
    {
        private TreeViewAdv treeView;

        private TreeViewSelectionCondition treeSelectionNotEmpty;


        public TreeActions(string qualifiedName, string displayName, TreeViewAdv treeView)
            : base(qualifiedName, displayName)
        {
            this.treeView = treeView;

            CreateActions();
        }

        private void CreateActions()
        {
            // The condition re-evaluates the lambda whenever the tree's selection changes, so both
            // selection actions share one enabled state.
            treeSelectionNotEmpty = new TreeViewSelectionCondition(treeView, tva => tva.SelectedNodes.Count > 0);

            ActionGroup selectedGroup = new ActionGroup(QualifiedName + ".SelectedGroup", "", this);
            selectedGroup.IsSeparated = true;

            new DelegateAction(QualifiedName + ".ExpandSelected", "Expand Selected", selectedGroup, treeSelectionNotEmpty, ExpandSelected);
            new DelegateAction(QualifiedName + ".CollapseSelected", "Collapse Selected", selectedGroup, treeSelectionNotEmpty, CollapseSelected);

            ActionGroup allGroup      = new ActionGroup(QualifiedName + ".AllGroup", "", this);
            allGroup.IsSeparated      = true;

            new DelegateAction(QualifiedName + ".Refresh", "Refresh", allGroup, null, Refresh);
            new DelegateAction(QualifiedName + ".ExpandAll", "Expand All", allGroup, null, ExpandAll);
            new DelegateAction(QualifiedName + ".CollapseAll", "Collapse All", allGroup, null, CollapseAll);
        }

        #region Action executers

        private void ExpandSelected(Action a)
        {
            for (int i = 0; i < treeView.SelectedNodes.Count; ++i)
            {
                // ExpandAll on a node opens its whole subtree, not just one level.
                treeView.SelectedNodes[i].ExpandAll();
            }
        }

        private void CollapseSelected(Action a)
        {
            for (int i = 0; i < treeView.SelectedNodes.Count; ++i)
            {
                treeView.SelectedNodes[i].CollapseAll();
            }
        }

        private void Refresh(Action a)
        {
            // The same model is put back after the repaint, so the tree reads its nodes from it
            // again.
            var model = treeView.Model;

            treeView.Model = null;
            treeView.Refresh();
            treeView.Model = model;
        }

        private void ExpandAll(Action a)
        {
            treeView.ExpandAll();
        }

        private void CollapseAll(Action a)
        {
            treeView.CollapseAll();
            // After everything is collapsed, the first visible node after Root is reopened, so its
            // children stay in view.
            ExpandRoot();
        }

        /// <summary>
        /// Expands the fist level node.
        /// </summary>
        private void ExpandRoot()
        {
            if (treeView.Root.NextVisibleNode != null)
            {
                treeView.Root.NextVisibleNode.IsExpanded = true;
            }
        }

        #endregion
    }
}
