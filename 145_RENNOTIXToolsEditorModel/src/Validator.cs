using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Constraints;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// Provides methods for the Editor model to decide the constency of a scene. Some methods validate premises without the
	/// existance of an underlying scene. Such methods are used for making guards to the operations that must be taken to
	/// guarantee the constency of a scene.
	/// </summary>
	public static class Validator
	{
		/// <summary>
		/// Whether the pin connection is valid.
		/// </summary>
		/// <param name="pinConnection">Pin connection to be validated.</param>
		/// <param name="scene">Scene that pin connection works on.</param>
		/// <param name="isPlaceholder">Whether one of the endpoints of the connection is placeholder, determinant of late-linking.</param>
		public static bool ValidatePinConnection(PinConnection pinConnection, Scene scene, out bool isPlaceholder)
		{
			// Stays true on every early false return. It is only set from the two pins once
			// validation succeeds.
			isPlaceholder = true;
			Entity fromEntity = scene.FindEntity(pinConnection.FromEntity);
			Entity toEntity = scene.FindEntity(pinConnection.ToEntity);
			if (fromEntity == null || toEntity == null) return false;

			IList<PinInfo> fromPins, toPins;
			// Forward connections join pins of the same direction; a normal connection goes from
			// an output pin to an input pin.
			if (PinConnection.IsInputPinForward(pinConnection, scene))
			{
				fromPins = fromEntity.InputPinInfos;
				toPins = toEntity.InputPinInfos;
			}
			else if (PinConnection.IsOutputPinForward(pinConnection, scene))
			{
				fromPins = fromEntity.OutputPinInfos;
				toPins = toEntity.OutputPinInfos;
			}
			else
			{
				fromPins = fromEntity.OutputPinInfos;
				toPins = toEntity.InputPinInfos;
			}

			// This holds the variant type ID despite its name, so mismatched types are accepted
			// only when the to pin is a variant.
			ResourceID intTypeID = TypeInfoManager.variantTypeID;
			ResourceID voidTypeID = TypeInfoManager.voidTypeID;

			PinInfo fromPin;
			if (!fromPins.TryGetValue(out fromPin, p => p.Name == pinConnection.FromPinName)) return false;
			PinInfo toPin;
			if (!toPins.TryGetValue(out toPin, p => p.Name == pinConnection.ToPinName)) return false;

			// Pins of different types may only be connected when the "to pin" is a variant type and the "from pin" is
			// not a void type.
			if (fromPin.DataTypeID != toPin.DataTypeID)
			{
				if (fromPin.DataTypeID == voidTypeID || toPin.DataTypeID != intTypeID) return false;
			}

			isPlaceholder = fromPin.IsPlaceholder || toPin.IsPlaceholder;
			
			return true;
		}
		/// <summary>
		/// Not just known to all, but also validated, EXCEPT for brick constraints. Late linking will defer the brick constraint
		/// validation when opening a brick without dependency.
		/// </summary>
		/// <param name="entity">Entity to which a property belongs.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">Value of the property.</param>
		/// <returns>Property value that is valid for the target entity, null if not valid.</returns>
		public static Object ValidatePropertyValueIgnoreBrickConstraints(Entity entity, String propertyName, Object value)
		{
			PropertyInfo propertyInfo;
			if (!entity.TryGetPropertyInfo(propertyName, out propertyInfo)) return null;
			var dynamicType = TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID);
			if (dynamicType == null) return null;
			// Reference checks only run after the generic value check has passed.
			if (!dynamicType.IsValueValid(value)) return null;
			
			// Only perform the type check below if the property is actually an EntityReference type otherwise the
			// loading of the scene will take a tremendously long time.
			Type propertyType = TypeInfoManager.GetType(propertyInfo.DataTypeID);
			if (propertyType == typeof(EntityReference))
			{
				// NOTE: if isValid == true here, isValueValid above will return true for any EntityReference...here we
				// are essentially duplicating that check.
				EntityReference entityReference = value as EntityReference;
				// NULL is valid...it basically means "points to no entity" anyway.
				if (entityReference.IsNull)
					return value;

				// A reference to the root is accepted for the parent reference.
				if (entityReference == entity.Scene.Ref)
				{
					// The scene root is accepted only through the parent property. In any other
					// property it must pass the lookup and checks below.
					if (propertyName == "m_eidParent")
					{
						return value;
					}
				}
				Entity referencedEntity = entity.Scene.FindEntity(entityReference.entityID);
				// A reference to an entity that is not in the scene makes the whole value invalid.
				if (referencedEntity == null) return null;
				// Disallow an entity reference if it refers to an entity that is marked for deletion in the Overrides.g2impsc
				if (entity.Scene.IsInOverrideDeletedSubTree(referencedEntity)) return null;
				if (!IsEntityReferenceValidIgnoreBrickConstraints(entity, propertyName, referencedEntity, entityReference.exposedEntity)) return null;

				return value;
			}
			else if (propertyType == typeof(List<EntityReference>))
			{
				var entityReferenceList = value as List<EntityReference>;
				// A null or empty list is returned unchanged rather than treated as invalid.
				if (entityReferenceList == null || entityReferenceList.Count == 0) return value;
				var validRefList = new List<EntityReference>();
				foreach (EntityReference entityReference in entityReferenceList)
				{
					var referencedEntity = entity.Scene.FindEntity(entityReference.entityID);
					if (referencedEntity != null 
						&& !entity.Scene.IsInOverrideDeletedSubTree(referencedEntity) 
						&& IsEntityReferenceValidIgnoreBrickConstraints(entity, propertyName, referencedEntity, entityReference.exposedEntity)) 
					{
						validRefList.Add(entityReference);
					}
				}
				// Invalid entries are dropped rather than rejecting the value, so the result can
				// be a shorter list.
				return validRefList;
			}

			return value;
		}
		/// <remarks>
		/// <para>
		/// While this validates if a property actually exists, it neither tests whether the referenced entity underlies the
		/// underlying type system, nor, if an exposed entity name specified, whether such an entity exists.
		/// </para>
		/// </remarks>
		public static bool ValidateEntityReference(Entity referringEntity, string referringPropertyName, Entity referencedEntity, string exposedEntity)
		{
			if (!referringEntity.HasPropertyInfo(referringPropertyName))
				return false;
			// This is the only place brick reachability is checked; the IgnoreBrickConstraints
			// path leaves it out.
			if (!ValidateEntityReferenceAccess(referringEntity, referencedEntity))
				return false;
			return IsEntityReferenceValidIgnoreBrickConstraints(referringEntity, referringPropertyName, referencedEntity, exposedEntity);
		}
		public static bool ValidateEntityReferenceAlias(Entity compositeEntity, string exposedPropertyName, PropertyReference propertyReference)
		{
			Scene scene = compositeEntity.Scene;    // optimization

			PropertyInfo exposedPropertyInfo = compositeEntity.FindExposedProperty(exposedPropertyName);
			if (exposedPropertyInfo == null) return false;
			Entity underlyingEntity = scene.FindEntity(propertyReference.EntityID);
			PropertyInfo underlyingPropertyInfo;
			// underlyingEntity is used without a null check, so the referenced ID has to exist in
			// the scene.
			if (!underlyingEntity.TryGetPropertyInfo(propertyReference.PropertyName, out underlyingPropertyInfo)) return false;

			var exposedTypeIsList = TypeInfoManager.GetType(exposedPropertyInfo.DataTypeID) == typeof(List<EntityReference>);
			var underlyingTypeIsList = TypeInfoManager.GetType(underlyingPropertyInfo.DataTypeID) == typeof(List<EntityReference>);
			// A single reference cannot alias a list reference, and a list cannot alias a single
			// one.
			if (exposedTypeIsList != underlyingTypeIsList) return false;

			// An empty constraint on the exposed property accepts any underlying constraint.
			if (exposedPropertyInfo.ReferenceConstraint.Length == 0) return true;
			return EntityContracts.ContractConformsToContract(exposedPropertyInfo.ReferenceConstraint, underlyingPropertyInfo.ReferenceConstraint);
		}
		/// <summary>
		/// Whether the property alias refers to a valid exposed to a valid underlying property.
		/// Request for checking an entity reference is delegated to ValidateEntityReferenceAlias.
		/// Beside, the type system and validity of entity, this does not validate whether the aliased property exists
		/// in a target entity. For example, [rp]X.P, does not look for existance of "P" in [rp]X, but X must exist prior 
		/// to calling this function and thus in whole scene.
		/// </summary>
		/// <param name="compositeEntity">Entity that owns both the exposed and underlying properties.</param>
		/// <param name="exposedPropertyName">Name of exposed property.</param>
		/// <param name="propertyReference">Reference to underlying property.</param>
		public static bool ValidatePropertyAlias(Entity compositeEntity, string exposedPropertyName, PropertyReference propertyReference)
		{
			PropertyInfo exposedPropertyInfo = compositeEntity.FindExposedProperty(exposedPropertyName);
			if (exposedPropertyInfo == null) return false;
			Type exposedPropertyType = TypeInfoManager.GetType(exposedPropertyInfo.DataTypeID);
			// Entity reference aliases are checked by contract rather than by the strict exposure
			// rules.
			if (exposedPropertyType == typeof(EntityReference))
				return ValidateEntityReferenceAlias(compositeEntity, exposedPropertyName, propertyReference);

			return ValidatePropertyAliasInternal(exposedPropertyInfo, propertyReference, compositeEntity.Scene);
		}
		/// <summary>
		/// Whether an exposed property is valid within its containing scene. This also means that it is valid inside the alias
		/// lists of its exposing entity and of exposing peer entities (if any).
		/// </summary>
		/// <param name="compositeEntity">Entity that owns both the exposed property and its underlying alias.</param>
		/// <param name="exposedPropertyName">Name of exposed property.</param>
		/// <returns>If exposed property is valid.</returns>
		public static bool ValidateExposedProperty(Entity compositeEntity, string exposedPropertyName)
		{
			PropertyInfo exposedPropertyInfo = compositeEntity.FindExposedProperty(exposedPropertyName);
			if (exposedPropertyInfo == null) return false;
			foreach (var alias in compositeEntity.GetPropertyAliases(exposedPropertyName))
			{
				if (!ValidatePropertyAliasInternal(exposedPropertyInfo, alias, compositeEntity.Scene))
					return false;
			}
			// Also checks the alias one level up, where the parent exposes this exposed property.
			// compositeEntity must have a parent.
			PropertyInfo headerProperty = compositeEntity.Parent.FindExposedPropertyFromPropertyAlias(compositeEntity, exposedPropertyName);
			if (headerProperty != null
				&& !ValidatePropertyAliasInternal(headerProperty, new PropertyReference(compositeEntity.ID, exposedPropertyName), compositeEntity.Scene))
				return false;
			return true;
		}
		/// <summary>
		/// Determines whether the proposed forward exposure between the entities under given names is valid to validate 
		/// the decision to create such an exposure.
		/// </summary>
		public static bool ValidateExposedEntityForward(Entity parentEntity, string parentExposedName, Entity entity, string exposedName)
		{
			// Using try-get to validate the named versus the accessor which does parameter make.
			ExposedEntityInfo parentExposedEntity;
			if (!parentEntity.TryGetExposedEntityInfo(parentExposedName, out parentExposedEntity))
			{
				G2Debug.Assert(false, "No exposed entity named " + parentExposedName + " found on " + parentEntity.Name);
			}
			string forwardedContract = parentExposedEntity.UpheldContract;
			// An exposed entity with no upheld contract cannot be forwarded.
			if (forwardedContract.Length == 0) return false;	// nothing to forward

			// Just check if the given entity supports the given contracts.
			if (exposedName.Length == 0)
				return EntityContracts.EntitySupportsContract(entity, forwardedContract);
			
			// Also: child could be a composite entity that exposes the forwarded contract.
			ExposedEntityInfo childExposedEntity;
			if (!entity.TryGetExposedEntityInfo(exposedName, out childExposedEntity))
				return false;	// nothing to forward
			if (childExposedEntity.UpheldContract.Length == 0)
				return false;	// nothing to forward

			return EntityContracts.ContractConformsToContract(childExposedEntity.UpheldContract, forwardedContract);
		}
		/// <summary>
		/// Determines if a given entity actually supports an entity contract. This call does a name-by-name test and so
		/// doesn't validate that the contract is not empty, that the type string doesn't include illegal characters, etc.
		/// </summary>
		/// <param name="entity">An entity.</param>
		/// <param name="contract">An entity contract string of ';' separated cpp type names.</param>
		/// <returns>true if the entity supports the contract; false otherwise.</returns>
		public static bool EntitySupportsContract(Entity entity, string contract)
		{
			return EntityContracts.EntitySupportsContract(entity, contract);
		}
		/// <summary>
		/// Determines if a given entity type satisfies an entity contract. This call does a name-by-name test and so
		/// doesn't validate that the contract is not empty, that the type string doesn't include illegal characters, etc.
		/// </summary>
		/// <param name="entityType">An entity type.</param>
		/// <param name="contract">An entity contract string of ';' separated cpp type names.</param>
		/// <returns>true if the entity type "supports" the contract; false otherwise.</returns>
		public static bool EntityTypeSupportsContract(EntityType entityType, string contract)
		{
			return EntityContracts.EntityTypeSupportsContract(entityType, contract);
		}

		public static bool ValidateEntityReferenceContract(Entity referringEntity, string referringPropertyName, Entity referencedEntity, string exposedEntity)
		{
			PropertyInfo propertyInfo = referringEntity.GetPropertyInfo(referringPropertyName);

			string cppInterface;
			if (propertyInfo.ParsedConstraintText.TryGetValue("CppInterface", out cppInterface))
			{
				// CppInterface lists types separated by commas, and every one must be supported.
				string[] contractTypes = cppInterface.Split(new char[]{ ',' });
				// Either just validate that we refer to the entire entity
				if (exposedEntity.Length == 0)
				{
					foreach (var cppType in contractTypes)
					{
						if (!referencedEntity.SupportedTypes.Contains(cppType.Trim()))
							return false;
					}
				}
				// Or validate that we refer to a contract specifically exposed by that entity. This also makes for a proper
				// upheld contract check (while we're at it).
				else
				{
					ExposedEntityInfo exposedEntityInfo;
					if (!referencedEntity.TryGetExposedEntityInfo(exposedEntity, out exposedEntityInfo)) return false;
					var exposedCppTypes = EntityContracts.TypesSupportedByContract(exposedEntityInfo.UpheldContract);
					foreach (var cppType in contractTypes)
					{
						// As in the whole-entity branch, these names are trimmed before the
						// lookup.
						if (!exposedCppTypes.Contains(cppType.Trim()))
							return false;
					}
				}
			}

			string contract = propertyInfo.ReferenceConstraint;
			if (contract.Length == 0) return true;

			if (exposedEntity.Length == 0)
			{
				// whole entity test (could fail)
				if (referencedEntity.EntityType == null)
					return false;
				return EntityContracts.EntitySupportsContract(referencedEntity, contract);
			}
			// test for exposed contract test (could be either)
			ExposedEntityInfo exposedEntityInfo2;
			if (!referencedEntity.TryGetExposedEntityInfo(exposedEntity, out exposedEntityInfo2)) return false;
			// An exposed entity with no upheld contract passes because there is nothing to
			// compare.
			if (exposedEntityInfo2.UpheldContract.Length == 0) return true;	// cannot test possibility
			return EntityContracts.ContractConformsToContract(exposedEntityInfo2.UpheldContract, contract);
		}
		/// <summary>
		/// Verify the validity of entity references ignoring brick dependency,
		/// </summary>
		private static bool IsEntityReferenceValidIgnoreBrickConstraints(Entity referringEntity, string referringPropertyName, Entity referencedEntity, string exposedEntity)
		{
			if (!ValidateEntityReferenceContract(referringEntity, referringPropertyName, referencedEntity, exposedEntity))
				return false;
			if (!ValidateEntityReferenceCyclic(referencedEntity, referringEntity))
				return false;
			return true;
		}
		/// <summary>
		/// Determines whether the initiator of the reference chain is the same as the current entity.
		/// </summary>
		public static bool ValidateEntityReferenceCyclic(Entity current, Entity initiator)
		{
			// Only a direct self-reference is caught; longer reference chains are not followed.
			if (initiator == current) // exit path 1 - initiator reached thus reference back will create cyclic errors
				return false;

			return true; // exit path 2 -- no problems detected validating cyclic references
		}
		// Determine if a property alias is valid based on the proposed exposed property info and a resolved
		// reference. This is a helper function so as to not duplicate error check and error logging code.
		private static bool ValidatePropertyAliasInternal(PropertyInfo exposedPropertyInfo, PropertyReference propertyReference, Scene scene)
		{
			if (propertyReference.EntityID == null)
			{
				return false;
			}
			Entity underlyingEntity = scene.FindEntity(propertyReference.EntityID);
			if (underlyingEntity == null)
			{
				return false;
			}
			PropertyInfo underlyingPropertyInfo;
			if (!underlyingEntity.TryGetPropertyInfo(propertyReference.PropertyName, out underlyingPropertyInfo))
			{
				return false;
			}
			return PropertiesValidForExposure(exposedPropertyInfo, underlyingPropertyInfo);
		}
		/// <summary>
		/// Check access by brick dependencies.
		/// </summary>
		private static bool ValidateEntityReferenceAccess(Entity referringEntity, Entity referencedEntity) 
		{
			return BrickFileConstraints.IsReachable(referringEntity, referencedEntity);
		}
		/// <summary>
		/// Determines if the property exposing is valid: the same data type and the exposed property does not "improve" the underlying 
		/// (e.g., a read-only property cannot be exposed as editable) because users might find they can edit it, but then be unable to
		/// create a transaction for it. NOTE: To exposed as read-only, or init only, the underlying property can be editable. Performing
		/// a scene update in BuildTime will deny the setting of the property outside of initialization.
		/// </summary>
		/// <param name="exposedPropertyInfo">PropertyInfo for the exposed property.</param>
		/// <param name="underlyingPropertyInfo">PropertyInfo for the underlying property.</param>
		/// <returns>If including in the exposing list for the property (and all suchs) is valid.</returns>
		private static bool PropertiesValidForExposure(PropertyInfo exposedPropertyInfo, PropertyInfo underlyingPropertyInfo)
		{
			// Types must match exactly, with no variant widening as in pin connections.
			if (exposedPropertyInfo.DataTypeID != underlyingPropertyInfo.DataTypeID)
				return false;
			if (exposedPropertyInfo.IsInitTime && !underlyingPropertyInfo.IsInitTime) return false;
			if (exposedPropertyInfo.IsRunTimeEditable && !underlyingPropertyInfo.IsRunTimeEditable) return false;
			// Const after start is allowed when the underlying property is either runtime editable
			// or const after start.
			if (exposedPropertyInfo.IsConstAfterStart && !underlyingPropertyInfo.IsRunTimeEditableOrConstAfterStart) return false;

			return true; // not detected as improving the underlying property -- should be true exposure validation otherwise.
		}
	}
}
