using System;

using Aga.Controls.Tree;

using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
    #region SceneNode

    /// <summary>
    /// The <see cref="SceneNode"/> is the base class of all scene nodes of entities and subentities.
    /// </summary>
    public abstract class SceneNode : Node
    {
        #region Object Info

        /// <summary>
        /// Returns the type of the node.
        /// </summary>
        /// <returns>The type of the node.</returns>
        public virtual SceneNodeType GetNodeType()
        {
            // Subclasses override this to report a more specific node type; plain nodes report
            // Normal.
            return SceneNodeType.Normal;
        }
        #endregion
        #region Node Information

        public override Boolean IsLeaf
        {
            get
            {
                // A scene node is a leaf unless a subclass overrides this, so the tree offers no
                // expansion for it.
                return true;
            }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public override String Text
        {
            get
            {
                // Placeholder text shown for nodes whose subclass does not provide its own text.
                return "[]";
            }
        }

        #endregion

        #region Entity Access

        /// <summary>
        /// Gets the entity of this node in case this node is an entity, otherwise <c>null</c>.
        /// </summary>
        /// <value>The entity of this node.</value>
        public virtual Entity Entity
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the category of the entity of this node in case this node is an entity, otherwise <c>null</c>.
        /// </summary>
        /// <value>The category of the entity of this node.</value>
        public virtual EntityCategory EntityCategory
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Expanded property

        /// <summary>
        /// All state flags default to false. Subclasses override only the flags that apply to them,
        /// so the tree can query any node without type checks.
        /// </summary>
        public virtual Boolean IsReadOnly { get { return false; } }
        public virtual Boolean EditorHidden { get { return false; } }
        public virtual Boolean IsFrozen { get { return false; } }
        public virtual Boolean FrozenState { get { return false; } }
        /// <summary>
        /// Returns <c>true</c> if this node has children which are frozen, and <c>false</c> otherwise.
        /// </summary>
        /// <value>The flag if this node has children which are frozen.</value>
        public virtual Boolean HasFrozenChildren { get { return false; } }

        /// <summary>
        /// Defaults to false, so only subclasses that override this count as include roots.
        /// </summary>
        public virtual Boolean IsIncludeRoot { get { return false; } }

        /// <summary>
        /// See <see cref="IEntityDisplayManager.StickyIncludeRoot"/>.
        /// </summary>
        public virtual Boolean IsStickyIncludeRoot { get { return false; } }

        /// <summary>
        /// Both brick relationship flags default to false, so a base node is treated as unrelated
        /// to the active brick.
        /// </summary>
        public virtual Boolean IsContainedInActiveBrick { get { return false; } }

        public virtual Boolean IsReachableFromActiveBrick { get { return false; } }

        /// <summary>
        /// Gets the value false in any case.
        /// </summary>
        /// <value>The flag if this network entity has at least one network input overridden deleted.</value>
        public virtual Boolean IsOverrideDeleted { get { return false; } }

        /// <summary>
        /// Gets the value false in any case.
        /// </summary>
        /// <value>The flag if this network entity has any network input directly overridden deleted.</value>
        public virtual Boolean IsOverrideDeletedDirectly { get { return false; } }

        /// <summary>
        /// Is <c>true</c> while this is a visualization scene node of interest (e.g., was selected, has changed output pin values, or is requested to be visible) hence 
        /// must show as a currently active visualization scene node in the scene tree view, and <c>false</c> otherwise.
        /// </summary>
        /// <value>The current flag.</value>
        public virtual Boolean MustShowInGraph
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets if the <see cref="Entity"/> or a sub-entity is the context entity and hence can be used for the node explorer commands.
        /// </summary>
        /// <value>The value of the flag.</value>
        public virtual Boolean IsContextEntity
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Interface Meshes

        /// <summary>
        /// Notifies that the interface have been changed by the meshes.
        /// </summary>
        internal virtual void NotifyInterfaceChanged()
        {
        }

        #endregion
    }

    #endregion
}
