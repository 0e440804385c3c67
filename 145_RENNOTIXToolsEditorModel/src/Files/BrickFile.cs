/*
 * Keeps a brick's entity data together with three things layered on other content: a two-way graph
 * of brick references, plus property overrides and override deletes, both keyed by entity ID.
 * Reference edits keep both ends in step, so adding or removing a reference here also updates the
 * back-reference set of the other brick. Override edits mark the file modified and notify the
 * affected entity or scene. PostLoad rebuilds all three from a BrickReadingContext and the map of
 * loaded files. SaveInternal writes them back after the base content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class BrickFile : EntityDataFileCommon
	{
		/// <summary>
		/// Outgoing references. Each entry holds this brick in its own brickBackReferences, and the
		/// add and remove methods below keep it that way.
		/// </summary>
		private readonly HashSet<BrickFile> brickReferences = new HashSet<BrickFile>();
		/// <summary>
		/// Incoming references, mirrored from other bricks' brickReferences and changed only by
		/// those bricks through AddBrickBackReference and RemoveBrickBackReference.
		/// </summary>
		private readonly HashSet<BrickFile> brickBackReferences = new HashSet<BrickFile>();
		/// <summary>
		/// Both override collections are replaced by the ones the brick context read in PostLoad,
		/// so they are not readonly.
		/// </summary>
		private PropertyOverrides propertyOverrides = new PropertyOverrides();
		private OverrideDeletes overrideDeletes = new OverrideDeletes();

		internal BrickFile( ResourceID resourceID )
			: base( resourceID )
		{ }

		public IEnumerable<BrickFile> BrickReferences
		{
			get { return brickReferences; }
		}

		public IEnumerable<BrickFile> BrickBackReferences
		{
			get { return brickBackReferences; }
		}

		public PropertyOverrides PropertyOverrides
		{
			get { return propertyOverrides; }
		}

		public OverrideDeletes OverrideDeletes
		{
			get { return overrideDeletes; }
		}

		public bool HasBrickReferenceTo( BrickFile other )
		{
			return BrickReferences.Contains( other );
		}

		public ISet<Entity> AllEntities
		{
			// Expands every root into the subtree given by Util.SubTreeInSameBrick. The set
			// collapses an entity that is reached from more than one root.
			get { return RootEntities.SelectMany( Util.SubTreeInSameBrick ).ToHashSet(); }
		}

		public void AddOverrideDeletes( IEnumerable<Entity> entities )
		{
			// Only IDs are stored. AttachOverrideDeletes and DetachOverrideDeletes later map them
			// back to entities through a scene.
			OverrideDeletes.AddRange( entities.Select( e => e.ID ) );
			SetModified( true );
			foreach ( Entity entity in entities )
				entity.NotifyOverrideDeletedChanged( this, Entity.OverrideDeleteChange.DELETED );
		}

		public void RemoveOverrideDeletes( IEnumerable<Entity> entities )
		{
			OverrideDeletes.RemoveRange( entities.Select( e => e.ID ) );
			SetModified( true );
			foreach ( Entity entity in entities )
				entity.NotifyOverrideDeletedChanged( this, Entity.OverrideDeleteChange.RESTORED );
		}

		public void RemoveObsoleteOverrideDelete( Scene scene, EntityID entityId )
		{
			// Takes an ID instead of an Entity, so the notification goes to the scene and not to
			// an entity.
			OverrideDeletes.Remove( entityId );
			SetModified( true );
			scene.NotifyOverrideDeletedChanged( this, Entity.OverrideDeleteChange.RESTORED );
		}

		public bool DoesOverrideDelete( Entity entity )
		{
			return OverrideDeletes.Contains( entity.ID );
		}

		/// <summary>
		/// Collects every brick that references this one, directly or transitively, by walking back
		/// references level by level. Only bricks not yet in the set are expanded, so cycles end.
		/// Example: C references B and B references A. For A the work array goes [B], then [C],
		/// then empty, giving {B, C}. This brick is included itself only if a cycle leads back to
		/// it.
		/// </summary>
		public ISet<BrickFile> BricksOnGraphPath
		{
			get
			{
				HashSet<BrickFile> bricks = new HashSet<BrickFile>();
				BrickFile[] workArray = BrickBackReferences.ToArray();
				while ( workArray.IsNotEmpty() )
				{
					var notYetInWork = workArray.Where( brick => !bricks.Contains( brick ) ).ToArray();
					bricks.AddRange( notYetInWork );
					workArray = notYetInWork
						.SelectMany( brick => brick.BrickBackReferences )
						.ToArray();
				}
				return bricks;
			}
		}

		/// <summary>
		/// A brick gets the context built by CreateDummyReadingContext, and returning true reports
		/// that one was made.
		/// </summary>
		public override bool CreateSceneDataFromRoot( ReadingContext readingContext, out SceneReadingContext dummyReadingContext )
		{
			dummyReadingContext = CreateDummyReadingContext( readingContext );
			return true;
		}

		public void AddBrickReferences( IEnumerable<BrickFile> brickFiles )
		{
			// Raises one change event per batch, and only when at least one reference was new.
			// Bricks already referenced are skipped without touching their back references.
			bool modified = false;
			foreach ( BrickFile brickFile in brickFiles )
			{
				if ( AddBrickReferenceInternal( brickFile ) )
				{
					brickFile.AddBrickBackReference( this );
					modified = true;
				}
			}
			if ( modified )
				RaisePropertyChanged( "BrickReferences" );
		}

		public void RemoveBrickReferences( IEnumerable<BrickFile> brickFiles )
		{
			bool modified = false;
			foreach ( BrickFile brickFile in brickFiles )
			{
				if ( brickReferences.Remove( brickFile ) )
				{
					brickFile.RemoveBrickBackReference( this );
					modified = true;
				}
			}
			if ( modified )
				RaisePropertyChanged( "BrickReferences" );
		}

		public void DetachAllBrickReferences()
		{
			// Outgoing references are dropped first, and each target is told to forget this brick.
			if ( brickReferences.IsNotEmpty() )
			{
				foreach ( BrickFile brickReference in brickReferences )
					brickReference.RemoveBrickBackReference( this );
				brickReferences.Clear();
			}
			// Iterates over a copy because each RemoveBrickReferences call comes back into
			// RemoveBrickBackReference on this brick, which removes from brickBackReferences
			// during the loop.
			foreach ( BrickFile brickBackReference in brickBackReferences.ToArray() )
				brickBackReference.RemoveBrickReferences( new[] { this } );
			G2Debug.Ensure( brickBackReferences.IsEmpty() );
		}

		public void SetPropertyOverrideValue( Entity entity, PropertyOverride propertyOverride, object newValue )
		{
			// The old value is taken before the overwrite so the notification carries both values.
			object oldValue = propertyOverride.PropertyValue;
			propertyOverride.PropertyValue = newValue;
			SetModified( true );
			entity.NotifyPropertyOverridden( propertyOverride.PropertyName, newValue, oldValue );
		}

		public PropertyOverride CreatePropertyOverride( Entity entity, string propertyName )
		{
			// The override starts with the entity's current data value, so creating it does not
			// change the effective value, and the notification passes that value as both new and
			// old.
			object oldValue = entity.EntityData.GetPropertyValue( propertyName );
			PropertyOverride propertyOverride = new PropertyOverride( entity.ID, propertyName, oldValue );
			PropertyOverrides.Set( propertyOverride );
			SetModified( true );
			// An entity not attached to a scene gets only the entity notification.
			if ( entity.Scene != null )
				entity.Scene.NotifyPropertyOverrideChanged( Scene.PropertyOverrideChange.CREATED, this, propertyOverride );
			entity.NotifyPropertyOverridden( propertyName, oldValue, oldValue );
			return propertyOverride;
		}

		public void RemoveObsoletePropertyOverride( Scene scene, EntityID entityId, string propertyName )
		{
			// Built only to name the entity ID and property for Remove and for the scene
			// notification. Its value is null.
			PropertyOverride propertyOverride = new PropertyOverride( entityId, propertyName, null );
			PropertyOverrides.Remove( propertyOverride );
			SetModified( true );
			scene.NotifyPropertyOverrideChanged( Scene.PropertyOverrideChange.REMOVED, this, propertyOverride );
		}

		public void RemovePropertyOverride( Entity entity, string propertyName )
		{
			// The override is fetched before removal so its value can be reported as the old one.
			// The new value is read afterwards from the entity's own data.
			PropertyOverride propertyOverride = PropertyOverrides[entity.ID, propertyName];
			object oldValue = propertyOverride.PropertyValue;
			PropertyOverrides.Remove( entity.ID, propertyName );
			object newValue = entity.EntityData.GetPropertyValue( propertyName );
			SetModified( true );
			if ( entity.Scene != null )
				entity.Scene.NotifyPropertyOverrideChanged( Scene.PropertyOverrideChange.REMOVED, this, propertyOverride );
			entity.NotifyPropertyOverridden( propertyName, newValue, oldValue );
		}

		public void AttachPropertyOverrides( Scene scene )
		{
			// Replays each stored override as a change from the entity's current value to the
			// override value. IDs not found in the scene are skipped, and the file is not marked
			// modified.
			foreach ( IGrouping<EntityID, PropertyOverride> group in PropertyOverrides.ByEntity )
			{
				Entity entity = scene.FindEntity( group.Key );
				if ( entity != null )
				{
					foreach ( PropertyOverride propertyOverride in group )
					{
						object oldValue = entity.GetPropertyValueInternal( propertyOverride.PropertyName );
						entity.NotifyPropertyOverridden( propertyOverride.PropertyName, propertyOverride.PropertyValue, oldValue );
					}
				}
			}
		}

		public void DetachPropertyOverrides( Scene scene )
		{
			// Reverse of AttachPropertyOverrides: reports each change from the override value back
			// to the entity's current value.
			foreach ( IGrouping<EntityID, PropertyOverride> group in PropertyOverrides.ByEntity )
			{
				Entity entity = scene.FindEntity( group.Key );
				if ( entity != null )
				{
					foreach ( PropertyOverride propertyOverride in group )
					{
						object newValue = entity.GetPropertyValueInternal( propertyOverride.PropertyName );
						entity.NotifyPropertyOverridden( propertyOverride.PropertyName, newValue, propertyOverride.PropertyValue );
					}
				}
			}
		}

		public void AttachOverrideDeletes( Scene scene )
		{
			// IDs not found in the scene map to null and are dropped, so only entities that are
			// present are notified.
			foreach ( Entity entity in OverrideDeletes.Select( scene.FindEntity ).ExceptNull() )
				entity.NotifyOverrideDeletedChanged( this, Entity.OverrideDeleteChange.DELETED );
		}

		public void DetachOverrideDeletes( Scene scene )
		{
			foreach ( Entity entity in OverrideDeletes.Select( scene.FindEntity ).ExceptNull() )
				entity.NotifyOverrideDeletedChanged( this, Entity.OverrideDeleteChange.RESTORED );
		}

		public bool OverridesProperty( Entity entity, string propertyName )
		{
			return PropertyOverrides.Contains( entity.ID, propertyName );
		}

		/// <summary>
		/// The Internal variants change the sets without raising events. PostLoad uses them so that
		/// loading does not mark the file modified.
		/// </summary>
		private bool AddBrickReferenceInternal( BrickFile brickFile )
		{
			return brickReferences.Add( brickFile );
		}

		private bool AddBrickBackReferenceInternal( BrickFile brickFile )
		{
			return brickBackReferences.Add( brickFile );
		}

		/// <summary>
		/// Raises the event only when the set actually changed.
		/// </summary>
		private void AddBrickBackReference( BrickFile brickFile )
		{
			if ( AddBrickBackReferenceInternal( brickFile ) )
				RaisePropertyChanged( "BrickBackReferences" );
		}

		private bool RemoveBrickBackReferenceInternal( BrickFile brickFile )
		{
			return brickBackReferences.Remove( brickFile );
		}

		private void RemoveBrickBackReference( BrickFile brickFile )
		{
			if ( RemoveBrickBackReferenceInternal( brickFile ) )
				RaisePropertyChanged( "BrickBackReferences" );
		}

		internal override void PostLoad( ReadingContext context, IDictionary<ResourceID, EntityFile> allLoadedFilesMap )
		{
			base.PostLoad( context, allLoadedFilesMap );
			// Other reading contexts leave references and overrides untouched.
			var brickContext = context as BrickReadingContext;
			if ( brickContext != null )
			{
				foreach ( ResourceID brickResourceID in brickContext.BrickReferences )
				{
					// Every referenced brick must already be in the map and must be a BrickFile,
					// or the lookup or the cast throws.
					BrickFile brickFile = ( BrickFile )allLoadedFilesMap[brickResourceID];
					AddBrickReferenceInternal( brickFile );
					brickFile.AddBrickBackReferenceInternal( this );
				}
				// Takes the collections the context read in place of the empty ones created at
				// construction.
				this.propertyOverrides = brickContext.PropertyOverrides;
				this.overrideDeletes = brickContext.OverrideDeletes;
			}
		}

		protected override EntityDataXMLWriter SaveInternal()
		{
			EntityDataXMLWriter writer = base.SaveInternal();
			// References are stored by ResourceID and resolved against the loaded files in
			// PostLoad.
			foreach ( BrickFile brickReference in BrickReferences )
				writer.WriteBrickReference( brickReference.ResourceID );
			writer.WritePropertyOverrides( this.PropertyOverrides );
			writer.WriteOverrideDeletes( this.OverrideDeletes );
			return writer;
		}

		protected override void RaisePropertyChanged( string name )
		{
			// Only outgoing references are saved, so only their change marks this file modified.
			// Back-reference changes are written by the other brick's file.
			if ( name == "BrickReferences" )
				SetModified( true );
			base.RaisePropertyChanged( name );
		}
	}
}
