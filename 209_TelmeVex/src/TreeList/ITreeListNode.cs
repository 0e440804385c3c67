using System;
using System.Collections.Generic;
using System.Drawing;

namespace TelmeVex.TreeList
{
    /// <summary>
    /// Represents a tree list node, including all style information.
    /// </summary>
    public interface ITreeListNode
    {
        #region Node icons
        /// <summary>
        /// Index of the default icon.
        /// </summary>
        /// <remarks>
        ///     Assigning an icon index greater than or equal to the image list size will
        ///     draw no icon.
        /// </remarks>
        int IconIndex { get; set; }

        /// <summary>
        /// Index of the icon to use if this node is disabled, or the tree is disabled.
        /// </summary>
        /// <remarks>
        ///     Assigning an icon index equal or greater than the image list size will draw
        ///     nothing, or if it is a state-based icon, it will draw the icon according to
        ///     the state only.
        /// </remarks>
        int IconIndexDisabled { get; set; }

        /// <summary>
        /// Index of the alternate icon to reflect a tree state.
        /// </summary>
        /// <remarks>
        ///     Assigning an icon index equal or greater than the image list size will draw
        ///     nothing, or if it is a state-based icon, it will draw the icon according to
        ///     the state only.
        /// </remarks>
        /// <remarks>
        ///     If the style Normal is used for a state icon, it must be the first icon because
        ///     it is used as a base.
        /// </remarks>
        int IconIndexState { get; set; }
        #endregion

        #region Category
        /// <summary>
        /// Gets or sets the category of this node.
        /// </summary>
        ITreeListNodeCategory Category { get; set; }
        #endregion

        #region Colors
        /// <summary>
        /// Gets the background color of this node.
        /// </summary>
        Color BackColor { get; }
        
        /// <summary>
        /// Gets the fore color of this node.
        /// </summary>
        Color ForeColor { get; }

        /// <summary>
        /// The font used to draw this node's text.
        /// </summary>
        Font Font { get; }
        #endregion

        #region Structure
        /// <summary>
        /// Gets the parent of this node.
        /// </summary>
        ITreeListNode Parent { get; }

        /// <summary>
        /// Gets the list of children of this node.
        /// </summary>
        IList<ITreeListNode> Children { get; }
        #endregion

        #region Visual states
        /// <summary>
        /// Visible, Enabled and Expanded are independent; a visible node can sit under a collapsed
        /// parent and still not be drawn. Disabled nodes use IconIndexDisabled.
        /// </summary>
        bool Visible { get; set; }
        bool Enabled { get; set; }
        bool Expanded { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets user data associated with this node.
        /// </summary>
        object Tag { get; set; }
    }
}
