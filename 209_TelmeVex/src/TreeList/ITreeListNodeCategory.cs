using System.Drawing;
using System.Linq;

namespace TelmeVex.TreeList
{
    /// <summary>
    /// Represents a tree list node category that can be used to group nodes and categorize them.
    /// </summary>
    public interface ITreeListNodeCategory
    {
        /// <summary>
        /// Gets the text displayed for this node category.
        /// </summary>
        string DisplayString { get; }
        
        /// <summary>
        /// Gets the background color used to differentiate this category from other nodes.
        /// </summary>
        Color BackColor { get; }

        /// <summary>
        /// Gets the text color used to differentiate this category from other nodes.
        /// </summary>
        Color ForeColor { get; }
    }
}
