/*
 * Answers whether editor operations on entities are permitted and which files must be checked out
 * to perform them. Most checks take an optional ConstraintResult, pass it through
 * ConstraintResult.Initialize, and return it, so callers can chain several checks into one result.
 * Disallow messages, warnings and check-out files accumulate on that result. Composite checks call
 * the narrower ones in sequence and usually stop as soon as the result is no longer allowed, so
 * later checks and check-outs are skipped. Brick membership and reachability rules come from
 * BrickFileConstraints.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model {
	// entity specific constraints
	public static class EntityConstraints {

		#region Selection
		/// <summary>
		/// True when the main selection, filtered to entities, holds exactly one entity.
		/// </summary>
		public static bool IsSingleEntitySelected
		{
			get { return Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle(); }
		}
		public static Entity SelectedEntity
		{
			// SingleOrDefault yields null for an empty selection and throws when more than one
			// entity is selected, so guard with IsSingleEntitySelected first.
			get { return Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().SingleOrDefault(); }
		}
		public static IReadOnlyCollection<Entity> SelectedEntities
		{
			get { return Singleton<SelectionManager>.Instance.GetMainSelection<Entity>(); }
		}
		#endregion

		#region PropertyGrid
		/// <summary>
		/// An entity is shown read-only if it is flagged read-only or if it fails the active-brick
		/// containment check; only the IsAllowed flag of that fresh check is used.
		/// </summary>
		public static bool IsReadOnlyInPropertyGrid(Entity entity)
		{
			return entity.IsReadOnly || BrickFileConstraints.CheckContainedInActiveBrickConstraint(entity).IsAllowed == false;
		}
		#endregion

		#region Properties
		// property name is an input since it is used in the Entity Property Control
		/// <summary>检查属性并集`propertyNames`在`entities`中是否可写</summary>
		public static ConstraintResult CheckPropertyGridWritableConstraint(IEnumerable<Entity> entities, IEnumerable<string> _propertyNames, ConstraintResult result = null) {
			// Checks, for every entity, that the union of the named properties can be written. The
			// read-only check runs for every property before the entity is judged. This lets
			// messages for all of an entity's read-only properties accumulate before it returns.
			result = ConstraintResult.Initialize(result);
			// Materialized so the names can be enumerated once per entity.
			var propertyNames = _propertyNames.ToList();
			foreach(Entity entity in entities) {
				//收集所有overriding的Brick
				HashSet<BrickFile> overridingBricks = new HashSet<BrickFile>();
				foreach(var propertyName in propertyNames) {
					var overridingBricksList = entity.FindPropertyOverridingBricks(propertyName).ToList();
					result = CheckPropertyReadOnlyConstraint(entity, overridingBricksList, propertyName, result);
					overridingBricks.AddRange(overridingBricksList);
				}

				if (!result.IsAllowed)
					return result;

				// The set-property check sees the combined overriding bricks of all the
				// properties. If none override, the entity itself must be in the active brick.
				result = CheckSetPropertyConstraint(entity, overridingBricks, result);

				if (!result.IsAllowed)
					return result;
			}

			return result;
		}


		/// <summary>
		/// Unlike the property-grid check, this never stops early. Every entity and property pair
		/// runs the set-property check, so all messages and check-outs pile up in one result.
		/// </summary>
		public static ConstraintResult CheckChangePropertiesConstraint(IEnumerable<Entity> entities, IEnumerable<string> propertyNames, ConstraintResult result = null) {
			result = ConstraintResult.Initialize(result);

			var propertyNamesList = propertyNames.ToList();

			foreach(Entity entity in entities ) {
				foreach(var propertyName in propertyNamesList) {
					var overridingBricks = entity.FindPropertyOverridingBricks(propertyName).ToList(); 
					result = CheckSetPropertyConstraint(entity, overridingBricks, result);
				}
			}
			return result;
		}
		#endregion

		/// <summary>
		/// An already disallowed incoming result is returned untouched. An empty parent list
		/// returns the initialized result without further checks.
		/// </summary>
		public static ConstraintResult CheckCreateEntityConstraint(IEnumerable<Entity> parents, ConstraintResult previousResult = null)
		{
			var result = ConstraintResult.Initialize(previousResult);
			if ( ! result.IsAllowed )
				return result;
			
			foreach ( var parent in parents )
			{
				result = CheckCreateEntityConstraint(parent, result);
			}
			return result;
		}

		/// <summary>
		/// The reachability check writes into result and its return value is ignored. If the parent
		/// lies in the active brick, the parent's own storage manager is checked out. Otherwise the
		/// scene's active brick is, since the new entity will live there.
		/// </summary>
		public static ConstraintResult CheckCreateEntityConstraint(Entity parent, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			BrickFileConstraints.CheckIsReachableFromActiveBrickConstraint(parent, result);
			if(BrickFileConstraints.IsContainedInActiveBrick(parent))
				result.AddFilesToCheckOut(parent.StorageManager);
			else
				result.AddFilesToCheckOut(parent.Scene.ActiveBrick);
			return result;
		}

		/// <summary>
		/// Order matters here: property validity, then writability, then reachability, then the
		/// reference contract and cycle checks. A null referencedEntity (clearing a reference) only
		/// needs the first two.
		/// </summary>
		public static ConstraintResult CheckEntityReferencesConstraint(Entity referringEntity, string referringPropertyName, Entity referencedEntity, 
										string exposedEntity, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);
			
			if(!referringEntity.HasPropertyInfo(referringPropertyName)) {
				// A soft disallow; the method returns only if the result then reports not allowed.
				result.Disallow(ConstraintCategory.SOFT, "The referring property is not valid");
				if(!result.IsAllowed)
					return result;
			}
			
			// The list is kept because it decides which reachability rule applies below.
			var overridingBricks = referringEntity.FindPropertyOverridingBricks(referringPropertyName).ToList();
			result = CheckSetPropertyConstraint(referringEntity, overridingBricks, result);
			if(!result.IsAllowed)
				return result;
			
			if(referencedEntity == null)
				return result;
			
			// if nobody overrides the referring property the referring entity will have to be in the active brick
			if(overridingBricks.IsEmpty()) {
				if(!BrickFileConstraints.IsReachable(referringEntity, referencedEntity)) {
					result.Disallow(ConstraintCategory.SOFT, "The referenced entity is not reachable");
					if(!result.IsAllowed)
						return result;
				}
			}
			else {
				// With overrides, the referenced entity must be reachable from each overriding
				// brick, not from the referring entity's own location.
				foreach(BrickFile overridingBrick in overridingBricks) {
					result = BrickFileConstraints.CheckIsReachableFromBrickConstraint(overridingBrick, referencedEntity, result);
					if(!result.IsAllowed)
						return result;
				}
			}

			// disallow if the entity reference contract is not valid
			if(!Validator.ValidateEntityReferenceContract(referringEntity, referringPropertyName, referencedEntity, exposedEntity))
				result.Disallow(ConstraintCategory.HARD, "The entity reference contract is not valid");
			// The contract failure above does not return early, so an invalid contract and a cycle
			// can both be reported in the same result.
			if(!Validator.ValidateEntityReferenceCyclic(referencedEntity, referringEntity)) {
				result.Disallow(ConstraintCategory.HARD, "Cyclic entity references detected.");
				return result;
			}

			return result;
		}
		/// <summary>
		/// isAdding true means showing in the graph, false means hiding. Only entities whose
		/// ShownInGraph differs from isAdding need changing. Example: adding with A shown and B
		/// hidden leaves only B to modify, and only B's storage manager is checked out.
		/// </summary>
		public static ConstraintResult CheckModifyShownInGraphViewConstraint(IEnumerable<Entity> entities, bool isAdding, ConstraintResult previousResult = null)
		{
			var result = ConstraintResult.Initialize(previousResult);
			var entitiesToModify = entities.Where(entity => isAdding != entity.ShownInGraph).ToArray();
			if(entitiesToModify.IsEmpty())
			{
				// Nothing would change, so the operation is refused outright.
				result.Disallow(ConstraintCategory.HARD, isAdding ? "All entities are already shown in the Graph View" : "None of the entities are shown in the Graph View");
				return result;
			}
			foreach(var entity in entitiesToModify)
			{
				// Containment checks write into result without stopping. Every offending entity is
				// reported, and the check-outs are still added.
				BrickFileConstraints.CheckContainedInActiveBrickConstraint(entity, result);
			}
			result.AddFilesToCheckOut(entitiesToModify.Select(entity => entity.StorageManager));
			return result;
		}

		/// <summary>
		/// Every entity must be in the active brick, and its storage manager is checked out.
		/// </summary>
		public static ConstraintResult CheckChangeEntitiesConstraint(IEnumerable<Entity> entities, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			foreach (var entity in entities) {
				// A null entry or the scene stops the loop immediately. Entities processed before
				// it have already added their check-outs.
				if (entity == null || entity is Scene) {
					result.Disallow(ConstraintCategory.HARD, "Cannot change the scene");
					return result;
				}
				BrickFileConstraints.CheckContainedInActiveBrickConstraint(entity, result);
				result.AddFilesToCheckOut(entity.StorageManager);
			}

			return result;
		}

        /// <summary>
        /// Only gathers check-outs and performs no permission checks. Distinct ensures entities
        /// sharing a storage manager add it once.
        /// </summary>
        public static ConstraintResult CollectEntitiesCheckouts(
			IEnumerable<Entity> entities, ConstraintResult result = null
		) {
			result = ConstraintResult.Initialize(result);

			var storageManagers = entities.Select(e => e.StorageManager).Distinct();
			result.AddFilesToCheckOut(storageManagers);

			return result;
		}

        public static ConstraintResult CollectDeleteEntitiesCheckouts(
			IEnumerable<Entity> entities, ConstraintResult result = null
		) {
			result = ConstraintResult.Initialize(result);

			// Flattens each entity's AllEntitiesRecursive so the storage managers of everything
			// reached that way are checked out, not only those of the listed entities.
			var deletedEntities = entities.SelectMany(e => e.AllEntitiesRecursive);
			var storageManagers = deletedEntities.Select(e => e.StorageManager).Distinct();
			result.AddFilesToCheckOut(storageManagers);

			return result;
		}

		/// <summary>
		/// An already disallowed result is returned as is. Otherwise the check-outs are one per
		/// distinct brick containing the moved entities.
		/// </summary>
		public static ConstraintResult CollectMoveEntitiesStorageManagerCheckouts(Entity newParent, IEnumerable<Entity> movedEntities_, ConstraintResult result = null) {
			 result = ConstraintResult.Initialize(result);
			
			if(!result.IsAllowed)
				return result;

			// Util.CreateDisjointEntitySet builds the set that is used instead of the raw input.
			var movedEntities = Util.CreateDisjointEntitySet(movedEntities_);

			var containingBricks = movedEntities.Select(e => e.ContainingBrickFile).ToHashSet();
			var newParentBrickFile = newParent.ContainingBrickFile;
			// A source brick equal to the new parent's brick is replaced by the new parent's
			// storage manager; other bricks are checked out whole. The cast gives both branches
			// the type EntityFile. Example: entities moved out of bricks X and Y to a parent in Y
			// yield X plus the parent's storage manager.
			var storageManagers = containingBricks.Select(b => b == newParentBrickFile ? (EntityFile)newParent.StorageManager : b);

			result.AddFilesToCheckOut(storageManagers);

			return result;
		}
		

		/// <summary>
		/// Checks run in order and stop at the first failure: moved entities in the active brick,
		/// then the target reachable from it, then no move into itself.
		/// </summary>
		public static ConstraintResult CheckMoveEntitiesConstraint(Entity newParentEntity, IEnumerable<Entity> movedEntities, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);
			if(!result.IsAllowed)
				return result;

			var createdDisjointEntitySet = Util.CreateDisjointEntitySet(movedEntities);

			BrickFileConstraints.CheckContainedInActiveBrickConstraint(createdDisjointEntitySet, result);
			if(!result.IsAllowed)
				return result;

			BrickFileConstraints.CheckIsReachableFromActiveBrickConstraint(newParentEntity, result);
			if(!result.IsAllowed)
				return result;
			
			// Disallow dragging an entity into itself or one of its entities
			if(createdDisjointEntitySet.Any(newParentEntity.IsSelfOrDescendantOf)) {
				result.Disallow(ConstraintCategory.HARD, "Cannot drag entity onto itself or one of its sub-entities");
				return result;
			}

			return result;
		}
		
		/// <summary>
		/// Adding a pin counts as changing the entity, so the entity-change rules and check-out
		/// apply.
		/// </summary>
		public static ConstraintResult CheckAddPinConstraint(Entity entity, ConstraintResult result = null) {
			return CheckChangeEntitiesConstraint(new Entity[] { entity }, result);
		}

		public static ConstraintResult CheckExposeOnParentConstraint(Entity entity, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			// Exposing targets the parent, so a missing entity, a missing parent, or the scene as
			// parent is refused before any parent member is used.
			if(entity == null || entity.Parent == null || entity.Parent is Scene) {
				result.Disallow(ConstraintCategory.HARD, "Cannot expose from null entity, to null entity or to scene");
				return result;
			}

			// Both calls write into result and their return values are ignored. Their failures do
			// not stop the parent's check-out from being added.
			CheckChangeEntitiesConstraint(new[] { entity.Parent }, result);
			BrickFileConstraints.CheckContainedInSameBrickConstraint(new[] { entity.Parent, entity }, result);
			if(entity.Parent != null)
				result.AddFilesToCheckOut(entity.Parent.StorageManager);
			return result;
		}

		/// <summary>
		/// The two brick checks run only while the result is still allowed. The context entity's
		/// storage manager is collected even after a failure.
		/// </summary>
		public static ConstraintResult CheckAddConnectionConstraint(Entity contextEntity, Entity fromEntity, Entity toEntity, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);
			if(result.IsAllowed)
				BrickFileConstraints.CheckContainedInActiveBrickConstraint(contextEntity, result);
			if(result.IsAllowed)
				BrickFileConstraints.CheckContainedInSameBrickConstraint(new[] { contextEntity, fromEntity, toEntity }, result);
			CollectEntitiesCheckouts(new[] { contextEntity }, result);
			return result;
		}


		/// <summary>
		/// Without overriding bricks, the entity's own read-only flag decides. With overrides, only
		/// the overriding bricks matter, and each read-only one adds its own hard message, so all
		/// of them get reported.
		/// </summary>
		private static ConstraintResult CheckPropertyReadOnlyConstraint(Entity entity, IEnumerable<BrickFile> overridingBricks, string propertyName, ConstraintResult result = null) {
			result = ConstraintResult.Initialize(result);

			var overridingBricksList = overridingBricks.ToList();
			if(!overridingBricksList.Any()) {
				if(entity.IsReadOnly) {
					result.Disallow(ConstraintCategory.HARD, "Entity {0} is read only.", entity.Name);
					return result;
				}
			}
			else {
				foreach(var overridingBrick in overridingBricksList.Where(b => b.IsReadOnly)) {
					result.Disallow(ConstraintCategory.HARD, "Brick {0} overriding property {1} in entity {2} is read only.", overridingBrick.Name, propertyName, entity.Name);
				}
			}
			return result;
		}

		/// <summary>
		/// Without overriding bricks, the entity must be in the active brick and its storage
		/// manager is checked out. With overrides, all overriding bricks are checked out and must
		/// equal the scene's active brick.
		/// </summary>
		private static ConstraintResult CheckSetPropertyConstraint(Entity entity, IEnumerable<BrickFile> overridingBricks, ConstraintResult result = null) {
			result = ConstraintResult.Initialize(result);

			var overridingBricksList = overridingBricks.ToList();
			if(!overridingBricksList.Any()) {
				result = BrickFileConstraints.CheckContainedInActiveBrickConstraint(entity, result);
				result.AddFilesToCheckOut(entity.StorageManager);
				return result;
			}
			result.AddFilesToCheckOut(overridingBricksList);

			var activeBrick = entity.Scene.ActiveBrick;
			// Only the first non-active overriding brick is named in the soft message, even when
			// several differ.
			var wrongBrick = overridingBricksList.FirstOrDefault(b => b != activeBrick);
			if (wrongBrick != null) {
				result.Disallow(ConstraintCategory.SOFT, "Overriding brick {0} is not active brick.", wrongBrick.Name);
			}
			return result;
		}

		/// <summary>
		/// First the pin-addition rules run for the entity. Then a name clash with an existing
		/// exposed entity is a hard refusal.
		/// </summary>
		public static ConstraintResult CheckAddExposedEntityConstraint(Entity entity, string exposedName, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			result = CheckAddPinConstraint(entity, result);
			if(!result.IsAllowed)
				return result;

			if(entity.HasExposedEntityInfo(exposedName))
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' already has an exposed entity named '{1}'", entity.Name, exposedName);

			return result;
		}

		/// <summary>
		/// Exposing works on the parent: it must accept a new exposed entity and a connection from
		/// itself to the child.
		/// </summary>
		public static ConstraintResult CheckExposeEntityConstraint(Entity entity, string exposedName, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);
			result = CheckAddExposedEntityConstraint(entity.Parent, exposedName, result);
			result = CheckAddConnectionConstraint(entity.Parent, entity.Parent, entity, result);
			return result;
		}

		/// <summary>
		/// Walks up from the entity, exposing one level per step. Example: E under P under template
		/// root R first exposes E on P, then P on R, and stops once the walk reaches R.
		/// </summary>
		public static ConstraintResult CheckExposeEntityToTemplateRootConstraint(Entity entity, string exposedName, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			var templateRoot = entity.TemplateRoot;
			if(templateRoot == null) {
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' doesn't have a template root", entity.Name);
				return result;
			}

			var parent = entity;
			do {
				result = CheckExposeEntityConstraint(parent, exposedName, result);
				if(!result.IsAllowed)
					return result;

				parent = parent.Parent;
			} while(parent != templateRoot);
			return result;
		}

		/// <summary>
		/// Name validity is checked first, then the parent's editability, duplicate aliases and
		/// connections. Name clashes are checked last.
		/// </summary>
		public static ConstraintResult CheckExposePropertyConstraint(Entity propertyOwner, string propertyName, string exposedName, ResourceID dataTypeID, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			if(!RENNOTIX.Tools.EntityModel.Util.ValidatePropertyName(exposedName)) {
				result.Disallow(ConstraintCategory.HARD, "The property name '{0}' is illegal", exposedName);
				return result;
			}

			result = CheckExposeOnParentConstraint(propertyOwner, result);
			if(!result.IsAllowed)
				return result;

			// Refuses only when this exact alias already maps to this owner's property; a
			// same-named alias for another property falls through to the checks below.
			var alreadyExposesProperty = propertyOwner.Parent.HasExposedPropertyAlias(exposedName, new PropertyReference(propertyOwner.ID, propertyName));
			if(alreadyExposesProperty) {
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' already exposes property '{1}' from entity '{2}'", propertyOwner.Parent.Name, propertyName, propertyOwner.Name);
				return result;
			}

			result = CheckAddConnectionConstraint(propertyOwner.Parent, propertyOwner.Parent, propertyOwner, result);
			if(!result.IsAllowed)
				return result;

			// A clash with a property declared by the parent's entity type is always refused.
			if(propertyOwner.Parent.EntityType.HasPropertyInfo(exposedName)) {
				result.Disallow(ConstraintCategory.HARD, "Parent entity '{0}' already has value a property called '{1}'", propertyOwner.Parent.Name, exposedName);
				return result;
			}
			var propertyInfo = propertyOwner.Parent.ExposedProperties.FirstOrDefault(ep=>ep.Name == exposedName);
			if (propertyInfo != null) {
				// An existing exposed property of the same data type is reused and only produces a
				// warning; a different type is refused.
				if (propertyInfo.DataTypeID == dataTypeID) {
					result.Warning("Parent entity '{0}' already has a property called '{1}', exposing will create a link to the existing property", propertyOwner.Parent.Name, exposedName);
				}
				else {
					result.Disallow(ConstraintCategory.HARD, "Parent entity '{0}' already has a property called '{1}' with different type", propertyOwner.Parent.Name, exposedName);
					return result;
				}
			}
				

			return result;
		}
		
		/// <summary>
		/// At the first level the real property name is exposed. On higher levels the property
		/// being exposed is the alias created one level below, so exposedName is used. The inner
		/// result is written in place and its return value is ignored.
		/// </summary>
		public static ConstraintResult CheckExposePropertyOnTemplateRootConstraint(Entity propertyOwner, string propertyName, string exposedName, ResourceID dataTypeID, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			var templateRoot = propertyOwner.TemplateRoot;
			if(templateRoot == null) {
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' doesn't have a template root", propertyOwner.Name);
				return result;
			}

			var entity = propertyOwner;
			do {
				var entityPropertyName = entity == propertyOwner ? propertyName : exposedName;
				CheckExposePropertyConstraint(entity, entityPropertyName, exposedName, dataTypeID, result);
				if(!result.IsAllowed)
					return result;

				entity = entity.Parent;
			} while(entity != templateRoot);
			return result;
		}

		/// <summary>
		/// Mirrors the exposed-entity check, but the name clash is looked up among input or output
		/// pins depending on isInputPin.
		/// </summary>
		public static ConstraintResult CheckAddExposedSignalPinConstraint(Entity entity, string pinName, bool isInputPin, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			result = CheckAddPinConstraint(entity, result);
			if(!result.IsAllowed)
				return result;

			bool hasPin = isInputPin ? entity.HasInputPinInfo(pinName) : entity.HasOutputPinInfo(pinName);
			if(hasPin)
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' already has a pin named '{1}'", entity.Name, pinName);

			return result;
		}

		public static ConstraintResult CheckExposeSignalPinConstraint(Entity pinOwner, string pinName, string exposedName, bool isInputPin,
										ResourceID dataTypeID, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			// The connection direction follows the pin kind. An input pin is fed from the parent
			// to the owner, while an output pin feeds from the owner to the parent.
			var from = isInputPin ? pinOwner.Parent : pinOwner;
			var to = isInputPin ? pinOwner : pinOwner.Parent;

			var parent = pinOwner.Parent;
			// An identical existing connection means the pin is already exposed under that name,
			// so nothing is added.
			if(parent.HasPinConnection(from, pinName, to, exposedName)) {
				result.Disallow(ConstraintCategory.HARD, "The pin '{0}' is already exposed to pin '{1}' on parent '{2}'", pinName, exposedName, parent.Name);
				return result;
			}
			
			result = CheckAddPinConstraint(parent, result);
			if(!result.IsAllowed)
				return result;
			
			result = CheckAddConnectionConstraint(parent, from, to, result);
			if(!result.IsAllowed)
				return result;

			PinInfo pinInfo;
			// An existing pin of the same kind and name on the parent is reused with a warning
			// when its data type matches, and refused otherwise.
			if((isInputPin ? parent.TryGetInputPinInfo(exposedName, out pinInfo) : parent.TryGetOutputPinInfo(exposedName, out pinInfo))) {
				if(pinInfo.DataTypeID == dataTypeID) {
					result.Warning("Entity '{0}' already has a pin named '{1}', exposing will create a link to the existing pin", parent.Name, exposedName);
				}
				else {
					result.Disallow(ConstraintCategory.HARD, "Entity '{0}' already has a pin named '{1}' with a different type", parent.Name, exposedName);
				}
			}
			return result;
		}

		/// <summary>
		/// Same upward walk as the other template-root checks. The same pinName and exposedName are
		/// passed at every level, and the walk stops at the first disallowed step.
		/// </summary>
		public static ConstraintResult CheckExposeSignalPinToTemplateRootConstraint(Entity pinOwner, string pinName, string exposedName, bool isInputPin,
										ResourceID dataTypeId, ConstraintResult previousResult = null) {
			var result = ConstraintResult.Initialize(previousResult);

			var templateRoot = pinOwner.TemplateRoot;
			if(templateRoot == null) {
				result.Disallow(ConstraintCategory.HARD, "Entity '{0}' doesn't have a template root", pinOwner.Name);
				return result;
			}

			var parent = pinOwner;
			do {
				result = CheckExposeSignalPinConstraint(parent, pinName, exposedName, isInputPin, dataTypeId, result);
				if(!result.IsAllowed)
					return result;

				parent = parent.Parent;
			} while(parent != templateRoot);
			return result;
		}

	}
}
