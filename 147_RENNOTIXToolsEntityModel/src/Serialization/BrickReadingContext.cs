using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Tools.EntityModel.Serialization {
	/// <summary>
	/// A reading context that also holds brick references, property overrides, override deletes and
	/// any bricks it has loaded.
	/// </summary>
	public class BrickReadingContext : ReadingContext {
		public BrickReadingContext() : this( new ReadingContextBehavior() ) { }
		public BrickReadingContext( ReadingContextBehavior behavior_ ) : base( behavior_ ) { 
			LoadedBricks = new HashSet<BrickReadingContext>(); 
		}

		// -------------------------------------------------------------------------------	
		// sub bricks
		// -------------------------------------------------------------------------------	
		/// <summary>
		/// Bricks loaded by this context
		/// Is a hashset because a single brick could be referenced multiple times,
		/// and should only be loaded and cached once
		/// </summary>
		public ISet<BrickReadingContext> LoadedBricks { get; private set; }

		public IEnumerable<ResourceID> BrickReferences { get; private set; }

		// -------------------------------------------------------------------------------	
		// overrides
		// -------------------------------------------------------------------------------	
		public PropertyOverrides PropertyOverrides { get; private set; }
		public OverrideDeletes OverrideDeletes { get; private set; }

		// -------------------------------------------------------------------------------	
		// reads a brick with the given resource
		// -------------------------------------------------------------------------------	
		public BrickReadingContext ReadBrick(ResourceID resource) {
			return Behavior.ReadBrick( resource );
		}

		/// <summary>
		/// Adds every loaded brick's contexts, and through them their own includes and sub-bricks,
		/// to the include contexts of the base.
		/// </summary>
		public override IEnumerable<ReadingContext> AllReadingContexts {
			get {
				var result = base.AllReadingContexts;
				foreach( var brick in LoadedBricks )
					result = result.Concat( brick.AllReadingContexts );
				return result;
			}
		}

		// -------------------------------------------------------------------------------	
		// converts the brick tree to a sequence
		// -------------------------------------------------------------------------------	
		public IEnumerable<BrickReadingContext> AllBricks { get { return this.SingleValue<BrickReadingContext>().Concat( LoadedBricks ); } }

		/// <summary>
		/// Retrieves a brick's entities as well as (by default only trivial) entities from its included scene
		/// Entities from its included scene won't have their containment or brick includes etc... hierarchy resolved yet.
		/// It is the user's duty to do this.
		///
		/// Useful for finding entities that have preset sub-composite entities, which is useful for transforming/canonizing
		/// scene files.
		/// </summary>
		public IEnumerable<EntityData> AllBrickEntities { get { return AllIncludes.SelectMany( rc => rc.EntitySoup ); } }
		
		// -------------------------------------------------------------------------------	
		// applies the (entity deletes) from this brick to the given scene
		// -------------------------------------------------------------------------------	
		public void ApplyOverrideDeletes( EntitySceneData scene ) {
			// IDs that no longer match any entity in the scene are dropped, not treated as errors.
			if( OverrideDeletes == null )
				return;
			var entities = OverrideDeletes.Select( scene.FindEntity ).ExceptNull();
			foreach( var entity in entities ) {
				// Assumes each entity found still has a parent.
				entity.Parent.RemoveChild( entity, false );
			}
		}

		// -------------------------------------------------------------------------------	
		// applies the property override changes from this brick to the given scene
		// -------------------------------------------------------------------------------	
		public void ApplyPropertyOverrides( EntitySceneData scene ) {
			// group by
			foreach( var entityOverride in PropertyOverrides.ByEntity ) {
				// Overrides aimed at entities missing from the scene are ignored.
				var entity = scene.FindEntity( entityOverride.Key );
				if( entity != null ) {
					foreach( var propertyOverride in entityOverride ) {
						entity.SetPropertyValue( propertyOverride.PropertyName, propertyOverride.PropertyValue );
					}
				}
			}
		}

		// -------------------------------------------------------------------------------	
		public override void SetData( ResourceID resource, EntityData entityData ) {
			// OverrideDeletes is cleared here, so it is null for data that was set
			// programmatically.
			base.SetData( resource, entityData );
			OverrideDeletes = null;
			BrickReferences = new ResourceID[ 0 ];
			PropertyOverrides = new PropertyOverrides();
		}

		/// <summary>
		/// The base read runs first so the entity lookup and includes exist before the brick
		/// sections are read.
		/// </summary>
		public override void Read( EntityDataXMLReader reader ) {
			base.Read( reader );
			BrickReferences = reader.ReadAllBrickReferences();
			PropertyOverrides = reader.ReadAllPropertyOverrides();
			OverrideDeletes = reader.ReadAllOverrideDeletes();
		}
	}
} // end namespace RENNOTIX.Tools.EntityModel.Serialization
