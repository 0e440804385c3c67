using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// A utility class that contains useful helper functions.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Gets the default value of the specified property.
		/// </summary>
		public static Object GetDefaultValue(this PropertyInfo propertyInfo)
		{
			// Passes the type lookup so the property's data type ID can be resolved to a dynamic
			// type when the default is computed.
			return propertyInfo.GetDefaultValue(new DynamicType.TypeGetter(TypeInfoManager.GetDynamicType));
		}
		/// <summary>
		/// Determines whether the specified value is the default value of the specified property.
		/// </summary>
		public static bool IsDefaultValue(this PropertyInfo propertyInfo, Object value)
		{
			// Uses the same type lookup as GetDefaultValue, so both judge defaults against the
			// same dynamic types.
			return propertyInfo.IsDefaultValue(value, new DynamicType.TypeGetter(TypeInfoManager.GetDynamicType));
		}
		/// <summary>
		/// Goes through Entity.GetProxy rather than a constructor, so each EntityData maps to
		/// whatever proxy that call returns.
		/// </summary>
		public static Entity Wrap(EntityData entity)
		{
			return Entity.GetProxy(entity);
		}
		/// <summary>
		/// If provided with a null entityData argument it will instead just return null.  This is useful when unwrapping
		/// an entity because it won't require a null test to be inserted prior to the unwrap.
		/// </summary>
		public static Entity TryWrap(this EntityData entity)
		{
			return Entity.TryGetProxy(entity);
		}
		public static PinConnection Wrap(PinConnectionData pinConnection)
		{
			return new PinConnection(pinConnection);
		}
		public static PropertyReference Wrap(PropertyReferenceData propertyReference)
		{
			return new PropertyReference(propertyReference);
		}
		/// <summary>
		/// Lazy: the list is enumerated and wrapped again each time the result is enumerated.
		/// </summary>
		public static IEnumerable<PinConnection> Wrap(this IEnumerable<PinConnectionData> list)
		{
			return list.Select(Wrap);
		}
		public static IEnumerable<Entity> Wrap(IEnumerable<EntityData> list)
		{
			return list.Select(Wrap);
		}
		public static IEnumerable<Entity> TryWrap(IEnumerable<EntityData> list)
		{
			// Entries whose TryWrap gives null are dropped, so the result can be shorter than the
			// input.
			return list.Select(TryWrap).ExceptNull();
		}
		public static IEnumerable<PropertyReference> Wrap(IEnumerable<PropertyReferenceData> list)
		{
			return list.Select(Wrap);
		}
		/// <summary>
		/// Walks every ancestor up to the root, so the check crosses brick boundaries.
		/// </summary>
		private static bool HasParentInSet(Entity entity, HashSet<Entity> set)
		{
			for (Entity parent = entity.Parent; parent != null; parent = parent.Parent)
			{
				if (set.Contains(parent)) return true;
			}
			return false;
		}
		/// <summary>
		/// Creates a hash set of <see cref="Entity"/> objects from an enumeration
		/// removing any entity that is a strict descendant of another entity in the enumeration
		/// </summary>
		/// <param name="entities">Any enumeration of entities. </param>
		/// <returns>A new hashset containing only the disjoint set of entities.</returns>
		public static HashSet<Entity> CreateDisjointEntitySet(IEnumerable<Entity> entities)
		{
			HashSet<Entity> entitySet = new HashSet<Entity>(entities);
			// The test runs against the full set while it is being filtered. If A contains B and B
			// contains C, only A stays, because C still finds A among its ancestors.
			entitySet.RemoveWhere(e => HasParentInSet(e, entitySet));
			return entitySet;
		}
		/// <summary>
		/// Determines whether an ancestor of the entity is in the given set. Always false for a brick root.
		/// </summary>
		/// <param name="entity">Entity whose ancestors are tested.</param>
		/// <param name="set">Set of entities to look in.</param>
		/// <returns>true if an ancestor of the entity is in the set; false otherwise.</returns>
		public static bool HasParentInSameBrickInSet(this Entity entity, ISet<Entity> set)
		{
			// The IsBrickRoot check is on the entity below the current parent, so a brick root
			// stops the loop at once, and for any other entity the walk stops after testing the
			// root of its own brick.
			for (Entity child = entity, parent = entity.Parent; parent != null && !child.IsBrickRoot; child = parent, parent = parent.Parent)
			{
				if (set.Contains(parent)) return true;
			}
			return false;
		}
		/// <summary>
		/// Creates a hash set of <see cref="Entity"/> objects from an enumeration
		/// removing any entity that has an ancestor in the enumeration, unless the entity is a brick root.
		/// </summary>
		/// <param name="entities">Any enumeration of entities. </param>
		/// <returns>A new hashset containing only the disjoint set of entities.</returns>
		public static ISet<Entity> CreateDisjointEntityInSameBrickSet(IEnumerable<Entity> entities)
		{
			HashSet<Entity> disjointInSameBrick = entities.ToHashSet();
			// Brick roots always stay in the set, even when an ancestor is also selected.
			disjointInSameBrick.RemoveWhere(e => HasParentInSameBrickInSet(e, disjointInSameBrick));
			return disjointInSameBrick;
		}

		/// <summary>
		/// Collect sub tree of the given entity, down through child nodes in the same brick
		/// </summary>
		/// <param name="entity">The parent of the subtree</param>
		/// <returns>The enumeration of the subtree nodes in the same brick</returns>
		public static IEnumerable<Entity> SubTreeInSameBrick(Entity entity)
		{
			List<Entity> entityList = new List<Entity>();
			// op is called once per level, so AddRange adds a whole breadth-first level at a time.
			TraverseSubTreeInSameBrick(new Entity[] { entity }, entityList.AddRange);
			return entityList;
		}
		/// <summary>
		/// Traverse sub tree of the given entities, down through child nodes in the same brick, and execute the provided operation
		/// </summary>
		/// <param name="entities">The parents of the subtree</param>
		/// <param name="op">The operation executed on each level of the traversal</param>
		public static void TraverseSubTreeInSameBrick(IEnumerable<Entity> entities, Action<IEnumerable<Entity>> op)
		{
			Entity[] currentEntities = entities.ToArray();
			// Ends when a level has no children that are not brick roots. Empty input means op is
			// never called.
			while (!currentEntities.IsEmpty())
			{
				op(currentEntities);
				// Children that are brick roots are skipped, and so is everything below them.
				currentEntities = currentEntities.SelectMany(e => e.Children.Where(c => !c.IsBrickRoot)).ToArray();
			}
		}
		public static HashSet<Entity> GetEntitiesAndDescendants(IEnumerable<Entity> entities)
		{
			HashSet<Entity> children = new HashSet<Entity>();
			foreach (Entity entity in entities)
			{
				// Subtrees that overlap count each entity once because the result is a hash set.
				children.AddRange(entity.AllEntitiesRecursive);
			}
			return children;
		}
		/// <summary>
		/// Collect include files of the given entities, down through child nodes in the same brick
		/// </summary>
		/// <param name="entities">The roots of the subtrees</param>
		/// <returns>The include files within the same brick</returns>
		public static ISet<IncludeFile> IncludeFilesDirectlyInSameBricks(IEnumerable<Entity> entities)
		{
			HashSet<IncludeFile> includeFiles = new HashSet<IncludeFile>();
			TraverseSubTreeInSameBrick(entities, current => {
				// StorageManagerLocal is cast to IncludeFile, so an include root is expected to
				// have an IncludeFile storage manager. Any other type throws here.
				includeFiles.AddRange(current.Where(e => e.IsIncludeRoot)
					.Select(e => (IncludeFile)e.StorageManagerLocal));});
			return includeFiles;
		}
		/// <summary>
		/// Complete subtree of a given set of roots, taking hierarchy changed entities into account.
		/// </summary>
		/// <param name="roots">The nodes that serve as roots in the full subtree.</param>
		/// <returns>The full subtree list considering hierarchy Changed entities.</returns>
		public static IEnumerable<Entity> GetFullSubtreeInHierarchyChange(IEnumerable<Entity> roots)
		{
			// No de-duplication: overlapping roots produce their shared descendants more than
			// once.
			return roots.SelectMany(root => root.AllEntitiesRecursive);
		}
		/// <summary>
		/// Collect references from source entities
		/// </summary>
		/// <param name="sourceEntities">Source entities to collect references from</param>
		/// <returns>References from the source entities </returns>
		public static List<EntityReferenceInfo> GetAllEntityReferencesFrom(IEnumerable<Entity> sourceEntities)
		{
			List<EntityReferenceInfo> referencesFrom = new List<EntityReferenceInfo>();

			foreach (var entity in sourceEntities)
			{
				foreach (string property in entity.EntityData.PropertyNames)
				{
					Object value = entity.GetPropertyValue(property);
					EntityReference reference = value as EntityReference;
					// Only the exact List<EntityReference> type matches. Other collection types
					// are ignored.
					var referenceList = value as List<EntityReference>;
					if (reference != null)
					{
						referencesFrom.Add(new EntityReferenceInfo(entity, property, reference));
					}
					else if (referenceList != null)
					{
						// The list is copied, and -1 is passed for the reference list case in
						// place of a single reference.
						referencesFrom.Add(new EntityReferenceInfo(entity, property, referenceList.ToList(), -1));
					}
				}
			}
			return referencesFrom;
		}
		/// <summary>
		/// Collect references to target
		/// </summary>
		/// <param name="scene">Scene that includes target entities</param>
		/// <param name="targetEntities">Target entities to collect references to</param>
		/// <returns>References to the target entities</returns>
		public static IEnumerable<EntityReferenceInfo> GetAllEntityReferencesTo(Scene scene, IEnumerable<Entity> targetEntities)
		{
			HashSet<Entity> targetSet = new HashSet<Entity>(targetEntities);
			// Scans every entity in the scene, so the cost grows with the scene size, not with the
			// number of targets.
			foreach (EntityReferenceInfo referenceFrom in GetAllEntityReferencesFrom(scene.AllEntitiesRecursive))
			{
				foreach (var reference in referenceFrom.GetEntityReferences())
				{
					// The same EntityReferenceInfo is yielded once for each matching reference
					// inside it. A list property that holds two targets is returned twice.
					if (targetSet.Contains(scene.FindEntity(reference)))
						yield return referenceFrom;
				}
			}
		}
		/// <summary>
		/// Find an unused pin name with the proposed pin name by appending an increasing integer suffix
		/// to the end of the proposed pin name. For example, if the proposed name is X_Y, then it will
		/// be X_Y_2, X_Y_3, X_Y_4 ... until an unused name is found.
		/// </summary>
		/// <param name="entity">Target entity.</param>
		/// <param name="isInputPin">To make sure of the in/out directionality of the unique name.</param>
		/// <param name="name">Proposed to be unique.</param>
		/// <returns>Unique pin name.</returns>
		public static string FindUnusedPinName(Entity entity, bool isInputPin, string name)
		{
			// Only names in the same direction clash, so an input pin and an output pin may share
			// a name.
			return UniqueStringGenerator.Generate(name, s => isInputPin ? !entity.HasInputPinInfo(s) : !entity.HasOutputPinInfo(s));
		}
		/// <summary>
		/// Find an unused entity exposing name for the target entity.
		/// </summary>
		/// <param name="entity">Target entity.</param>
		/// <param name="name">Proposed to be unique.</param>
		/// <returns>Unique entity exposing name.</returns>
		public static string FindUnusedEntityExposingName(Entity entity, string name)
		{
			return UniqueStringGenerator.Generate(name, s => !entity.HasExposedEntityInfo(s));
		}
		/// <summary>
		/// Find an unused entity reference name for the target entity.
		/// </summary>
		/// <param name="entity">Target entity.</param>
		/// <param name="name">Proposed to be unique.</param>
		/// <returns>Unique entity reference name.</returns>
		public static string FindUnusedEntityReferenceName(Entity entity, string name)
		{
			return UniqueStringGenerator.Generate(name, s => !entity.HasPropertyInfo(s));
		}
		/// <summary>
		/// Find an unused entity exposing display name for the target entity.
		/// </summary>
		/// <param name="entity">Target entity.</param>
		/// <param name="displayName">Proposed to be unique.</param>
		/// <returns>Unique entity exposing display name.</returns>
		public static string FindUnusedEntityExposingDisplayName(Entity entity, string displayName)
		{
			return UniqueStringGenerator.Generate(displayName, s => !entity.HasExposedEntityInfoByDisplayName(s));
		}
		/// <summary>
		/// Find the first entity or entity in a subtree of an entity corresponding to a given path.
		/// </summary>
		/// <param name="scene">Scene containing the entities to traverse.</param>
		/// <param name="path">Format is [EntityName][lb32][EntityName]...</param>
		public static Entity FindClosestEntityFromPath(Scene scene, string path)
		{
			// Both the entity path separator and "/" split the path. The first segment is skipped
			// because the walk starts at the scene itself.
			var names = path.Split(new[] {EntityData.EntityPathSeparator, "/"}, StringSplitOptions.RemoveEmptyEntries).Skip(1);
			Entity entity = scene;
			foreach (var name in names)
			{
				// When siblings share a name, the first child with that name is taken.
				var nextEntity = entity.Children.FirstOrDefault(childEntity => childEntity.Name == name);
				if (nextEntity == null)
					break;
				entity = nextEntity;
			}
			// Returns the deepest entity that matched. If not even the first name matched, it
			// returns null rather than the scene.
			return entity != scene ? entity : null;
		}
	}
}
