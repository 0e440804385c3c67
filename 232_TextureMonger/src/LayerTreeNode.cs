using System.Windows.Forms;

namespace TextureMonger
{
    /// <summary>
    /// Tree node of a layer group.
    /// </summary>
    public class LayerTreeNode : TreeNode
    {
    }
}
