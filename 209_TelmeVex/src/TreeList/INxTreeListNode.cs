namespace TelmeVex.TreeList
{
    /// <summary>
    /// A node of a tree list as seen from other nodes (root, siblings).
    /// </summary>
    public interface INxTreeListNode
    {
    }
}
