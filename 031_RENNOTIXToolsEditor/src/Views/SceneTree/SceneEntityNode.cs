/*
 * Wraps one entity as a scene-tree node and answers most node queries by reading the entity's own
 * properties. The category comes from a shared category manager, and the brick and
 * override-deletion checks go through brick constraints and the entity's scene. The constructor
 * subscribes to the entity's PropertyChanged, and the handler raises Changed only for a few
 * property names. NotifyInterfaceChanged also raises Changed on demand, and Dispose removes the
 * subscription so the node stops reporting entity changes.
 */
using System;
using System.ComponentModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
	#region SceneEntityNode

	/// <summary>
	///   <para>Represents a single node in a <see cref="SceneTreeModel" />.</para>
	/// </summary>
	public class SceneEntityNode : SceneNode, IDisposable
	{
		#region Events

		/// <summary>
		///   <para>Signaled when any of the node's properties a re changed.</para>
		/// </summary>
		public event SceneEntityNodeChanged Changed;

		#endregion
		#region Fields

		/// <summary>
		/// The wrapped entity, set once in the constructor, which asserts that it is not null.
		/// </summary>
		readonly Entity entity;

		#endregion
		#region Constructors

		public SceneEntityNode(Entity entity)
		{
			G2Debug.Assert(entity != null);
			this.entity = entity;
			// The entity's event now holds a delegate to this node, so the node stays reachable
			// through the entity until Dispose unsubscribes.
			entity.PropertyChanged += OnEntityPropertyChanged;
		}

		#endregion
		#region Public methods

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Destructor

		~SceneEntityNode()
		{
			// Passing false means a finalized node leaves the entity's handler list untouched.
			Dispose(false);
		}

		#endregion

		#endregion

		public override SceneNodeType GetNodeType()
		{
			// The type check comes first, so an entity with no type reports None even if it is
			// spatial; a typed, non-spatial entity falls back to the base result.
			if (entity.EntityType == null)
				return SceneNodeType.None;
			if (entity.IsSpatial)
				return SceneNodeType.Spatial;
			return base.GetNodeType();
		}

		#region Properties

		public override Entity Entity
		{
			get { return entity; }
		}

		public override EntityCategory EntityCategory
		{
			get { return DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(entity); }
		}

		public override bool IsReadOnly
		{
			get { return entity.IsReadOnly; }
		}

		public override bool EditorHidden
		{
			get { return entity.IsHidden; }
		}

		public override bool IsFrozen
		{
			get { return entity.IsFrozen; }
		}

		public override bool FrozenState
		{
			get { return entity.FrozenState; }
		}

		public override bool HasFrozenChildren
		{
			get { return entity.HasFrozenChildren; }
		}

		public override bool IsIncludeRoot
		{
			get { return entity.IsIncludeRoot; }
		}

		public override bool IsStickyIncludeRoot
		{
			get { return entity.IsStickyIncludeRoot; }
		}

		public override bool IsContainedInActiveBrick
		{
			get
			{
				// The brick checks need a scene, so an entity outside any scene reports false
				// without consulting the constraints.
				if (entity.Scene != null)
					return BrickFileConstraints.IsContainedInActiveBrick(entity);
				return false;
			}
		}

		public override bool IsReachableFromActiveBrick
		{
			get
			{
				if (entity.Scene != null)
					return BrickFileConstraints.IsReachableFromActiveBrick(entity);
				return false;
			}
		}

		public override bool IsOverrideDeleted
		{
			get
			{
				// This is true when the entity lies anywhere in an override-deleted subtree, while
				// IsOverrideDeletedDirectly only asks about the entity itself.
				if (entity.Scene != null)
					return entity.Scene.IsInOverrideDeletedSubTree(entity);
				return false;
			}
		}

		public override bool IsOverrideDeletedDirectly
		{
			get
			{
				if (entity.Scene != null)
					return entity.Scene.IsOverrideDeleted(entity);
				return false;
			}
		}

		public override bool MustShowInGraph
		{
			get { return entity.MustShowInGraph; }
		}

		public override bool IsContextEntity
		{
			get { return entity.IsContextEntity; }
		}

		public override bool IsLeaf
		{
			get { return !entity.HasChildren; }
		}

		public override string Text
		{
			get { return entity.Name; }
		}

		#endregion

	    #endregion
		#region Internal implementation

		internal override void NotifyInterfaceChanged()
		{
			RaiseChanged();
		}

		#endregion
		#region Private Implementation

		#region IDisposable

		void Dispose(bool disposing)
		{
			// Only the explicit Dispose call unsubscribes; the finalizer call does nothing here.
			if (disposing)
				entity.PropertyChanged -= OnEntityPropertyChanged;
		}

		#endregion

		/// <summary>
		///   <para>Signals <see cref="Changed" />.</para>
		/// </summary>
		void RaiseChanged()
		{
			// With no subscribers attached, the event is not raised.
			if (Changed != null)
				Changed(this);
		}

		/// <summary>
		///   <para>Invokes <see cref="RaiseChanged" />.</para>
		/// </summary>
		void OnEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these five names raise Changed, so a change to another property such as
			// IsFrozen raises nothing here.
			if (e.PropertyName == "Name" ||
				e.PropertyName == "IsReadOnly" ||
				e.PropertyName == "IsIncludeRoot" ||
				e.PropertyName == "IsStickyIncludeRoot" ||
				e.PropertyName == "IsContextEntity")
			{
				RaiseChanged();
			}
		}

		#endregion
	}

	#endregion
}
