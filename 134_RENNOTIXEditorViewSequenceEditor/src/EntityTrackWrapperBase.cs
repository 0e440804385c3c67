/*
 * Base for sequence-editor tracks backed by an entity, implementing drag and drop in three sealed
 * overrides. CreateItemFromDrag decides whether a drag is accepted and sets its cursor effect.
 * CanDragObjectTo fixes the new item's time and length for a drop time. DropObject creates or
 * updates the item inside a CommandManager command. Each step checks the dragged data in the same
 * order: a ValueSourceWrapperBinding, then the first of a List<ResourceID>, then the first of a
 * List<EntityReference> found in the current document's scene. Subclasses pick which resources and
 * entities they take, and what item is made, through virtual hooks that by default refuse or
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Misc;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	internal class EntityTrackWrapperBase : TrackBase
	{
		public EntityTrackWrapperBase( RENNOTIX.Tools.Editor.Model.Entity instance, ISequenceNode parent ) : base( instance, parent )
		{
		}

		public EntityReference EntityGroup
		{
			get
			{
				object property = this.EntityInstance.GetPropertyValue( "m_entityGroup" );
				// Gives null both when the property is unset and when it holds something other
				// than an EntityReference.
				return property == null ? null : property as EntityReference;
			}
		}

		public Entity GetTargetEntity()
		{
			// Each failed step returns null rather than throwing: the parent is not a group, the
			// group has no target, no scene is loaded, or the target is not found.
			EntityTrackGroupWrapper group = this.Parent as EntityTrackGroupWrapper;
			if( group == null || group.TargetEntityRef == null )
				return null;

			IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			if( domService.CurrentScene == null )
				return null;

			Entity target = domService.CurrentScene.FindEntity( group.TargetEntityRef );
			if( target == null )
				return null;

			return target;
		}

		public sealed override TrackItemCreateInfo CreateItemInfoFromDrag( System.Windows.Forms.DragEventArgs e )
		{
			ValueSourceWrapperBinding valueSource = GetDragValueSourceItem( e );
			if( valueSource != null && IsValueSourceCompatible( valueSource ) )
			{
				// Value sources and resources get Copy, while an entity gets Link. The empty
				// TrackItemCreateInfo only signals acceptance; its time and length are set later
				// in CanDragObjectTo.
				e.Effect = DragDropEffects.Copy;
				return new TrackItemCreateInfo();
			}

			ResourceID resource = GetDragResource( e );
			if( resource != null && IsValidResourceDragItem( resource ) )
			{
				e.Effect = DragDropEffects.Copy;
				return new TrackItemCreateInfo();
			}

			Entity entity = GetDragEntity( e );
			// Any resolvable entity is accepted here; whether this track really takes it is
			// decided in CanDragObjectTo.
			if( entity != null )
			{
				e.Effect = DragDropEffects.Link;
				return new TrackItemCreateInfo();
			}

			return null;
		}

		/// <summary>
		/// Returns the dragged binding only when it has an entity type and is compatible with this
		/// track; otherwise null, so callers fall through to the resource and entity checks.
		/// </summary>
		ValueSourceWrapperBinding GetDragValueSourceItem( System.Windows.Forms.DragEventArgs e )
		{
			ValueSourceWrapperBinding item;
			if( e.Data.GetDataPresent( typeof( ValueSourceWrapperBinding ) ) )
			{
				item = e.Data.GetData( typeof( ValueSourceWrapperBinding ) ) as ValueSourceWrapperBinding;
				if( item == null || item.EntityType == null )
					return null;

				// Is it compatible with this track
				if( !IsValueSourceCompatible( item ) )
					return null;

				return item;
			}
			return null;
		}

		/// <summary>
		/// Only the first resource of a multi-selection is used; an empty list counts as no
		/// resource.
		/// </summary>
		ResourceID GetDragResource( System.Windows.Forms.DragEventArgs e )
		{
			if( e.Data.GetDataPresent( typeof( List<ResourceID> ) ) )
			{
				List<ResourceID> resources = e.Data.GetData( typeof( List<ResourceID> ) ) as List<ResourceID>;
				if( resources == null || resources.Count < 1 )
					return null;
				return resources[ 0 ];
			}
			return null;
		}

		/// <summary>
		/// Only the first reference is looked up, in the current document's scene entity; one that
		/// does not resolve counts as no entity.
		/// </summary>
		Entity GetDragEntity( System.Windows.Forms.DragEventArgs e )
		{
			EntityReference entityRef = null;

			if( e.Data.GetDataPresent( typeof( List<EntityReference> ) ) )
			{
				List<EntityReference> entityRefs = e.Data.GetData( typeof( List<EntityReference> ) ) as List<EntityReference>;
				if( entityRefs != null && entityRefs.Count > 0 )
					entityRef = entityRefs[ 0 ];
			}

			if( entityRef != null )
			{
				Entity entity = DisposableSingleton<RENNOTIX.Tools.Editor.Workspace.Workspace>.Instance.CurrentDocument.SceneEntity.FindEntity( entityRef );
				if( entity != null )
					return entity;
			}

			return null;
		}

		protected virtual bool IsValidResourceDragItem( ResourceID resource )
		{
			return false;
		}

		public sealed override bool CanDragObjectTo( TrackItemCreateInfo info, System.Windows.Forms.DragEventArgs e, double time )
		{
			if( info == null )
				return false;

			// The length starts at DEFAULT_ITEM_LENGTH and is replaced by the animation or event
			// length when the dropped resource's info gives one.
			info.Length = DEFAULT_ITEM_LENGTH;
			ResourceID resource = GetDragResource( e );
			if( resource != null )
			{
				// find length from resource info for animations, if possible
				var resInfo = ResourceHelperManager.Instance.GetResourceInfo( resource );
				var animResInfo = resInfo as AnimationResourceHelper;
				if( animResInfo != null )
				{
					info.Length = animResInfo.Length;
				}
				var ralbetroResInfo = resInfo as RalbetroEventResourceHelper;
				if(null != ralbetroResInfo)
				{
					info.Length = ralbetroResInfo.Length;
				}
			}

			// Centres the item on the cursor, clamped at zero: a drop at time 5 with length 2
			// starts at 4, and a drop at 0.5 starts at 0, not -0.5. TryToFitItem may then change
			// both values, and a false result rejects the drop.
			info.Time = Math.Max( 0, time - ( info.Length * .5 ) );
			if( !TryToFitItem( ref info.Time, ref info.Length ) )
				return false;

			ValueSourceWrapperBinding valueSource = GetDragValueSourceItem( e );
			if( valueSource != null )
			{
				// Take care with aligning event value sources (dragging them from palette)
				ItemBase masterItem = SequenceEntityWrapper.MasterItemUtility.FindMasterRangeAtTime( time );
				// When the drop time falls in a master range on another track, the value-source
				// item takes that range's start and length so it lines up with it.
				if( masterItem != null && this != masterItem.Track )
				{
					info.Time = masterItem.Start;
					info.Length = masterItem.Length;
				}
				return true;
			}

			resource = GetDragResource( e );
			if( resource != null )
			{
				ITrackItem item = GetFirstItemFromTime( time );
				// Dropping a resource onto an item that refuses dragged objects is rejected; empty
				// space or an accepting item is allowed.
				if( item != null && !item.AcceptsDraggedObjects )
				{
					info.Length = 0;
					return false;
				}
				return true;
			}

			Entity entity = GetDragEntity( e );
			if( entity != null )
			{
				ITrackItem item = GetFirstItemFromTime( time );
				// Dropping onto an item that accepts the entity gives zero length at the exact
				// drop time, because that item is updated rather than a new one made; on empty
				// space the track's IsValidDragEntity decides.
				if( item != null && ( (ItemBase)item ).IsValidDragEntity( entity ) )
				{
					info.Length = 0;
					info.Time = time;
					return true;
				}

				if( item == null && IsValidDragEntity( entity ) )
				{
					return true;
				}
			}

			info.Length = 0;
			return false;
		}

		/// <summary>
		/// Called when an item being dragged from the entity tree enters the track.
		/// Check if an item can be created from it on this track.
		/// </summary>
		protected virtual bool IsValidDragEntity( Entity e )
		{
			return false;
		}

		private ITrackItem GetFirstItemFromTime( double time )
		{
			var items = this.GetItemCollectionFromTime( time );
			return items.FirstOrDefault();
		}

		protected IEnumerable<ITrackItem> GetItemCollectionFromTime( double time )
		{
			// An item matches from its start until 0.001 past its end, so a drop on the end
			// boundary still hits it: start 1, length 2 and time 3.0005 match. FirstOrDefault
			// picks the first match in Items order.
			return this.Items.Where(item => (time >= item.Start) && ( time-(item.Start+item.Length) < 0.001f) );
		}

		public sealed override ITrackItem DropObject( TrackItemCreateInfo info, System.Windows.Forms.DragEventArgs e )
		{
			try
			{
				// The finally block calls RaiseEndedChanges on every path, this early return
				// included.
				if( !this.SequenceEntityWrapper.RaiseBeginningChanges( "TrackItem:DropObject" ) )
					return null;

				ValueSourceWrapperBinding valueSource = GetDragValueSourceItem( e );
				if( valueSource != null && CanFitNewItem( info.Time, ( info.Time + info.Length ) ) )
				{
					try
					{
						// A zero length falls back to the binding's DefaultLength.
						if( info.Length <= 0 )
							info.Length = valueSource.DefaultLength;
						CommandManager.BeginCommand( "Sequence editor: Create item from value source" );

						ITrackItem item = SequenceEditorService.Instance.Bindings.CreateItemFromInfo( valueSource, this, info.Time, info.Length );
						// The new item becomes a slave of a master range that contains it before
						// it is added and the track's items property is rewritten.
						this.SequenceEntityWrapper.MasterItemUtility.SetAsSlaveIfWithinMasterRange( (ItemBase)item );
						this.AddItem( item );
						this.UpdateEntityItemsProperty();
						return item;
					}
					finally
					{
						CommandManager.EndCommand();
					}
				}

				ResourceID resource = GetDragResource( e );
				if( resource != null )
				{
					CommandManager.BeginCommand( "Sequence editor: Create item from resource" );
					// The command is opened before the fit check and cancelled when the item does
					// not fit, so a refused drop records nothing.
					if( CanFitNewItem( info.Time, ( info.Time + info.Length ) ) )
					{
						ResourceID entityType = GetResourceItemEntityType( resource );
						ItemBase item = (ItemBase)SequenceEditorService.Instance.Bindings.CreateItemFromType( entityType, this, info.Time, info.Length );
						this.AddItem( item );
						// The resource property is set after AddItem but inside the same command,
						// so it is recorded with the item's creation.
						SetResourceProperty( item.EntityInstance, resource );
						this.UpdateEntityItemsProperty();
						CommandManager.EndCommand();
						return item;
					}
					CommandManager.CancelCommand();
					return null;
				}

				Entity entity = GetDragEntity( e );
				if( entity != null )
				{
					// find track item at the drop position
					ItemBase item = (ItemBase)GetFirstItemFromTime( info.Time );

					if( item != null )
					{
						try
						{
							CommandManager.BeginCommand( "Sequence editor: Set item from entity" );
							item.SetDragEntity( entity );
						}
						finally
						{
							CommandManager.EndCommand();
						}
					}
					// if we didn't drop onto an existing item, maybe we can create one
					else
					{
						if( CanFitNewItem( info.Time, ( info.Time + info.Length ) ) )
						{
							CommandManager.BeginCommand( "Sequence editor: Create item from entity" );
							ITrackItem newItem = this.CreateItemForEntity( entity, info.Time, info.Length );
							if( newItem != null )
							{
								this.AddItem( newItem );
								this.UpdateEntityItemsProperty();
								CommandManager.EndCommand();
								return newItem;
							}
							else
							{
								CommandManager.CancelCommand();
							}
						}
					}
					// Returns the existing item that received the entity, or null when there was
					// none and no new item was created.
					return item;
				}

				return null;
			}
			finally
			{
				this.SequenceEntityWrapper.RaiseEndedChanges();
			}
		}

		/// <summary>
		/// Length used for a new item when the dropped resource gives none.
		/// </summary>
		const double DEFAULT_ITEM_LENGTH = 2.0d;

		/// <summary>
		/// Set a track item's g2 property to reference the given resource
		/// </summary>
		protected virtual void SetResourceProperty( Entity entity, ResourceID resource )
		{
		}

		/// <summary>
		/// Subclasses return the entity type for items made from a dropped resource; DropObject
		/// casts the created item to ItemBase.
		/// </summary>
		protected virtual ResourceID GetResourceItemEntityType( ResourceID resource )
		{
			return null;
		}

		/// <summary>
		/// Hook for making an item from an entity dropped on empty space; returning null cancels
		/// the command so nothing is added.
		/// </summary>
		protected virtual ITrackItem CreateItemForEntity( Entity entity, double time, double length )
		{
			return null;
		}
	}
}
