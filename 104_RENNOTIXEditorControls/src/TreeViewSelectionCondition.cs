/*
 * An action-system Condition whose state is the result of a delegate applied to a TreeViewAdv,
 * recomputed on every selection change of that tree.
 */
using System;
using Aga.Controls.Tree;
using RENNOTIX.Tools.ActionSystem;

namespace RENNOTIX.Editor.Controls
{
    public delegate bool TreeViewConditionDelegate(TreeViewAdv treeView);

    public class TreeViewSelectionCondition : Condition
    {
        private TreeViewConditionDelegate condition;
        private TreeViewAdv treeView;

        /// <summary>
        /// Nothing is evaluated here, so the state reflects the tree only after the first
        /// SelectionChanged or an explicit Recalc.
        /// </summary>
        public TreeViewSelectionCondition(TreeViewAdv treeView, TreeViewConditionDelegate condition)
        {
            this.treeView = treeView;
            this.condition = condition;

            treeView.SelectionChanged += treeView_SelectionChanged;
        }

        public void Recalc()
        {
            if (treeView != null)
            {
                SetState(condition(treeView));
            }
        }

        private void treeView_SelectionChanged(object sender, EventArgs e)
        {
            Recalc();
        }
    }
}
