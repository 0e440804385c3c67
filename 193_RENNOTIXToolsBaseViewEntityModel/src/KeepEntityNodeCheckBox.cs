/*
 * Check-box column of the duplicate-ID tree. ID rows show an indeterminate box and ignore clicks,
 * while entity rows read and write the keep flag through their node's model.
 */
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.EntityModelFixing
{
    internal sealed class KeepEntityNodeCheckBox : NodeCheckBox
    {
        protected override void SetCheckState(TreeNodeAdv node, CheckState value)
        {
            if (node.Tag is EntityID)
                return;

            // Any tag that is not an EntityID is cast to EntityDataNode. Any state other than
            // Checked becomes SetKeep(false), which the model ignores.
            var entityDataNode = (DuplicateEntityIDTreeModel.EntityDataNode) node.Tag;
            entityDataNode.Model.SetKeep(entityDataNode.EntityData, value == CheckState.Checked);
        }


        protected override CheckState GetCheckState(TreeNodeAdv node)
        {
            if (node.Tag is EntityID)
                return CheckState.Indeterminate;

            var entityDataNode = (DuplicateEntityIDTreeModel.EntityDataNode) node.Tag;
            return
                entityDataNode.Model.GetKeep(entityDataNode.EntityData)
                    ? CheckState.Checked
                    : CheckState.Unchecked;
        }
    }
}
