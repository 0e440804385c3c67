using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.EntityModel.ToFromXML;

namespace RENNOTIX.Tools.EntityModel.Serialization {
	/// <summary>
	/// Encapsulates the state necessary to read EntityData (including <em>subgraphs</em> like includes and bricks) from a sce.... file.
	/// </summary>
	public class ReadingContext { 
		// -------------------------------------------------------------------------------	
		// data fields
		// -------------------------------------------------------------------------------	

		private ResourceID resource;
		/// <summary>
		/// Keyed by entity ID, so building it from entities with a repeated ID throws and is
		/// reported as duplicates.
		/// </summary>
		private Dictionary<EntityID, EntityData> entitySoupLookup;

		// -------------------------------------------------------------------------------	
		// Behavior
		// -------------------------------------------------------------------------------
		private readonly ReadingContextBehavior behavior;
		/// <summary>
		/// Behavior gets passed to any loaded includes and bricks from the parent context
		/// </summary>
		public ReadingContextBehavior Behavior { get { return behavior; } }


		// -------------------------------------------------------------------------------	
		// Includes
		// -------------------------------------------------------------------------------
		// records the references to includes
		public IEnumerable<IncludeReference> IncludeReferences { get; private set; }

		/// <summary>
		/// includes loaded by this context
		/// Is a hashset because a single include could be referenced multiple times,
		/// and should only be loaded and cached once
		/// </summary>
		public HashSet<IncludeReadingContext> Includes { get; private set; }


		// -------------------------------------------------------------------------------	
		// Establishment of containment relationships based on parents (local only)
		// -------------------------------------------------------------------------------	
		public IEnumerable<EntityData> EntitySoup { get { return entitySoupLookup.Values; } }

		public ResourceID Resource { 
			get { return resource; }
			// The setter has a side effect; assigning Resource also pushes the value into the
			// behavior.
			set {
				resource = value;
				behavior.SetResource( resource ); // propagate the resource id to any includes, bricks, etc... use for error reporting
			}
		}
		// contains the guts of the scene and includes live here; parent may or may not be established
		public ISet<EntityData> UnresolvedEntities { get; protected set; }

		// entities at the toplevel of the file
		public IEnumerable<EntityData> TopLevelEntities { get; protected set; }


		// -------------------------------------------------------------------------------	
		// constructors
		// -------------------------------------------------------------------------------	
		public ReadingContext() : this( new ReadingContextBehavior() ) { }
		
		public ReadingContext(ReadingContextBehavior behavior_) {
			behavior = behavior_;
			// The behavior is handed back a reference to this context, so one behavior instance
			// belongs to exactly one context.
			Behavior.Owner = this;
			Includes = new HashSet<IncludeReadingContext>();
		}

		// -------------------------------------------------------------------------------	
		// all entities read by this context and every context it loaded
		// -------------------------------------------------------------------------------	
		public IEnumerable<EntityData> AllEntities { get { return AllReadingContexts.SelectMany( rc => rc.EntitySoup ); } }


		// -------------------------------------------------------------------------------	
		// Local parent resolution
		// -------------------------------------------------------------------------------	
		public void ResolveParentsLocally() { UnresolvedEntities = EntityData.ResolveParents(EntitySoup, EntitySoup).ToHashSet(); }
		

		// -------------------------------------------------------------------------------	
		// Global parent resolution
		//
		// These require the entire set of parents in order to finish.
		// Their implementation is necessary to fully resolve parents 
		// of ReadingContext.EntitySoup, in particular parents that exist
		// in included scene files
		// -------------------------------------------------------------------------------	
		public void ResolveParentsInAllFiles() {
			// NOTE - ToArray because we're about to try to call EntityData.ResolveParents n times,
			// and don't want to define the enumerable entity soup toplevel entities n times
			var entitySoup = AllEntities.ToArray();
			// The soup holds entities from every file, so parents defined in includes can be
			// found. An ArgumentException here is taken to mean the combined soup repeats an ID.
			foreach( var reading in AllReadingContexts )
				try { 
					reading.UnresolvedEntities = EntityData.ResolveParents( entitySoup, reading.UnresolvedEntities ).ToHashSet();
				} catch( ArgumentException ) {
					throw new DuplicateEntitiesException( entitySoup, AllReadingContexts );
				}
		}

		// -------------------------------------------------------------------------------	
		public void ResolveParentsExternally(IDictionary<EntityID, EntityData> entityLookup) {
			foreach( var reading in AllReadingContexts )
				reading.UnresolvedEntities = EntityData.ResolveParents( entityLookup, reading.UnresolvedEntities ).ToHashSet();
		}

		// -------------------------------------------------------------------------------	
		public void ResolveParentReferencesTo( EntityData parent ) {
			foreach( var reading in AllReadingContexts )
				reading.UnresolvedEntities = EntityData.ResolveParents( new[] { parent }, reading.UnresolvedEntities ).ToHashSet();
		}

		// -------------------------------------------------------------------------------	
		public ISet<EntityData> AllUnresolvedEntities {
			// Rebuilt on each call, so it reflects whatever the last resolution pass left
			// unresolved.
			get { return AllReadingContexts.SelectMany( rc => rc.UnresolvedEntities ).ToHashSet(); }
		}

		// -------------------------------------------------------------------------------	
		// all sub resources loaded or referenced by this scene (bricks, includes)
		// -------------------------------------------------------------------------------	
		public IEnumerable<ResourceID> AllSubResources { get { return AllReadingContexts.Where( rc => rc != this ).Select( rc => rc.Resource ); } }


		// -------------------------------------------------------------------------------	
		// retrieves the physical resource that the given resource aliases; returns the same resource back if it is not an alias
		// -------------------------------------------------------------------------------	
		public ResourceID PhysicalResource( ResourceID resource ) {
			return Behavior.PhysicalResource( resource );
		}

		// -------------------------------------------------------------------------------	
		// reads an include with the given resource
		//
		// NOTE - if we want to enable include elision w/ caching etc..., can override this in subclasses
		// -------------------------------------------------------------------------------	
		public IncludeReadingContext ReadInclude(ResourceID resource) {
			return Behavior.ReadInclude( resource );
		}

		// -------------------------------------------------------------------------------	
		public virtual IEnumerable<ReadingContext> AllReadingContexts {
			get {
				return AllIncludes;
			}
		}

		public EntityData FindEntity( EntityID entityId ) {
			return entitySoupLookup.GetValueOrDefault( entityId );
		}

		// -------------------------------------------------------------------------------	
		// return all include references in this scene
		// -------------------------------------------------------------------------------	
		public IEnumerable<IncludeReference> AllIncludeReferences { get { return AllReadingContexts.SelectMany( i => i.IncludeReferences ); } }
		public IEnumerable<ResourceID> AllIncludeResources { get { return AllIncludeReferences.Select( r => r.includeResource ); } }

		// -------------------------------------------------------------------------------	
		// converts the include tree to a sequence
		// -------------------------------------------------------------------------------	
		public IEnumerable<ReadingContext> AllIncludes { get { return this.SingleValue<ReadingContext>().Concat( AllSubIncludes ); } }
		/// <summary>
		/// Collects includes recursively into a set, so an include reached along several paths is
		/// listed once.
		/// </summary>
		private IEnumerable<IncludeReadingContext> AllSubIncludes {
			get {
				var allIncludesHashset = Includes.ToHashSet();
				var allSubIncludes = Includes.SelectMany( i => i.AllSubIncludes );
				allIncludesHashset.AddRange( allSubIncludes );
				return allIncludesHashset;
			}
		}

		// -------------------------------------------------------------------------------	
		public virtual void SetData( ResourceID resource, EntityData entityData ) {
			// Wraps the single entity so the lookup, top-level list and unresolved set are all
			// built the same way Read builds them.
			UnresolvedEntities = entityData.SingleValue().ToHashSet();
			entitySoupLookup = UnresolvedEntities.ToDictionary( e => e.ID );
			TopLevelEntities = UnresolvedEntities.ToArray();
			Resource = resource;

			// a programmatically created entity data is always read/written flat (not CompositeEntity)
			IncludeReferences = new IncludeReference[0];
		}

		/// <summary>
		/// Order matters: the lookup must exist before ResolveParentsLocally, which reads
		/// EntitySoup, and TopLevelEntities is taken from what stays unresolved afterwards, so
		/// entities with no parent in this file end up as top level.
		/// </summary>
		public virtual void Read( EntityDataXMLReader reader ) {
			IEnumerable<EntityData> entities = reader.ReadAllEntities();
			try {
				// ToDictionary throws ArgumentException when two entities share an ID; this is
				// reported as a DuplicateEntitiesException naming this resource.
				entitySoupLookup = entities.ToDictionary( e => e.ID );
			} catch( ArgumentException ) {
				throw new DuplicateEntitiesException( entities, this.Resource );
			}

			ResolveParentsLocally();
			TopLevelEntities = UnresolvedEntities.ToArray();
			IncludeReferences = reader.ReadAllIncludeReferences();
		}
	} // end ReadingContext

} // end namespace RENNOTIX.Tools.EntityModel.Serialization
