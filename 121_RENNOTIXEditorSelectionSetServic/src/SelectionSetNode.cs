using System.Drawing;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Base;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.SelectionSetServices
{
	/// <summary>
	/// This class extends the <see cref="Aga.Controls.Tree.Node"/> class for use in a hierarchical
	/// control to represent the content of a selection.
	/// </summary>
	public class SelectionSetNode : Node
	{
		/// <summary>
		/// A node wraps either a set or an entity; only one of selectionSet and entity is set,
		/// depending on the constructor used.
		/// </summary>
		private readonly ISelectionSet selectionSet;
		private readonly Entity entity;
		private readonly Image icon;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionSetNode"/> class.
		/// </summary>
		/// <param name="set">The set.</param>
		/// <param name="icon">The icon.</param>
		public SelectionSetNode(ISelectionSet set, Image icon)
		{
			selectionSet = set;
			this.icon = icon;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionSetNode"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="icon">The icon.</param>
		public SelectionSetNode(Entity entity, Image icon)
		{
			this.entity = entity;
			this.icon = icon;
		}

		/// <summary>
		/// The icon
		/// </summary>
		public Image Icon
		{
			get { return icon; }
		}

		/// <summary>
		/// Is this node a selection set
		/// </summary>
		public bool IsSelectionSet
		{
			get { return selectionSet != null; }
		}

		/// <summary>
		/// The selection set, if <see cref="IsSelectionSet"/>
		/// </summary>
		public ISelectionSet SelectionSet
		{
			get { return selectionSet; }
		}

		/// <summary>
		/// Is this node an entity
		/// </summary>
		public bool IsEntity
		{
			get { return entity != null; }
		}

		/// <summary>
		/// The entity, if <see cref="IsEntity"/>
		/// </summary>
		public Entity Entity
		{
			get { return entity; }
		}

		/// <summary>
		/// The name.
		/// </summary>
		public string Name
		{
			get
			{
				// A node with neither a set nor an entity is an error here; this check runs before
				// each name or state read.
				RequireSelectionSetNodeValidity();
				if (IsSelectionSet) {
					return selectionSet.Name;
				} else if (IsEntity) {
					return entity.Name;
				} else {
					return string.Empty;
				}
			}
			set
			{
				// Only renameable set nodes may be renamed; on an entity node selectionSet is null
				// and the assignment throws.
				G2Debug.Assert(selectionSet != null && selectionSet.CanRename);
				selectionSet.Name = value;
			}
		}

		/// <summary>
		/// Are this node's entities hidden
		/// </summary>
		public bool IsHidden
		{
			// A set counts as hidden only when all its entities are hidden; some hidden gives
			// false.
			get { return HiddenEntities == AffectedEntities.AllEntities; }
		}

		/// <summary>
		/// Are this node's entities frozen
		/// </summary>
		public bool IsFrozen
		{
			get { return FrozenEntities == AffectedEntities.AllEntities; }
		}

		/// <summary>
		/// Returns whether some, all or none of this node's entities are hidden.
		/// </summary>
		public AffectedEntities HiddenEntities
		{
			get
			{
				RequireSelectionSetNodeValidity();
				if (IsSelectionSet) {
					return selectionSet.HiddenEntities;
				} else if (IsEntity) {
					// A single entity is either fully affected or not at all, never partly.
					return entity.IsHidden ? AffectedEntities.AllEntities : AffectedEntities.NoEntities;
				} else {
					return AffectedEntities.NoEntities;
				}
			}
		}

		/// <summary>
		/// Returns whether some, all or none of this node's entities are frozen.
		/// </summary>
		public AffectedEntities FrozenEntities
		{
			get
			{
				RequireSelectionSetNodeValidity();
				if (IsSelectionSet) {
					return selectionSet.FrozenEntities;
				} else if (IsEntity) {
					return entity.IsFrozen ? AffectedEntities.AllEntities : AffectedEntities.NoEntities;
				} else {
					return AffectedEntities.NoEntities;
				}
			}
		}

		#region Private Members
		private void RequireSelectionSetNodeValidity()
		{
			G2Debug.Require(IsSelectionSet || IsEntity,
				"A SelectionSetNode cannot have neither an ISelectionSet nor an Entity assigned.");
		}

		#endregion
	}
}
