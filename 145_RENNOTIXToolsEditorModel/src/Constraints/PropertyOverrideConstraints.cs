/*
 * Decides whether a property override may be created or changed in a brick, and reports invalid or
 * conflicting overrides as issues. The create and change checks have wrappers that first require
 * the entity to belong to a scene and then pass in that scene's active brick. The validation
 * methods only report through the issue factory: CheckPropertyOverridesValid walks one brick's
 * overrides grouped by entity and calls CheckPropertyOverrideValid for each property of every
 * entity it finds, while CheckPropertyOverrideConflicts looks across all bricks for the same
 * entity property overridden more than once.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.TypeSystem;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
    public static class PropertyOverrideConstraints
	{
		public static ConstraintResult CheckCreateInActiveBrickConstraint( Entity entity, string propertyName, ConstraintResult result = null )
		{
			result = ConstraintResult.Initialize( result );
			
			// Without a scene there is no active brick to override in, so the check stops here
			// with a hard refusal.
			if ( entity.Scene == null )
			{
				result.Disallow( ConstraintCategory.HARD, "Scene of entity {0} is null", entity.Name );
				return( result );
			}

			return( CheckCreateConstraint( entity.Scene.ActiveBrick, entity, propertyName, result ) );
		}

		public static ConstraintResult CheckCreateConstraint( BrickFile overridingBrick, Entity entity, string propertyName, ConstraintResult result = null )
		{
			result = ConstraintResult.Initialize( result );
			
			// A property that the entity does not have cannot be overridden. The out value is only
			// read after this guard has succeeded.
			if ( !entity.TryGetPropertyInfo( propertyName, out var propertyInfo ) )
			{
				result.Disallow( ConstraintCategory.HARD, "Property '{0}' does not exist on entity '{1}'.", propertyName, entity.Name );
				
				return( result );
			}

			var propertyDataType = TypeInfoManager.GetType( propertyInfo.DataTypeID );
			bool isEntityReferenceProperty = ( propertyDataType == typeof(EntityReference) );
			bool isEntityReferenceListProperty = ( propertyDataType == typeof(System.Collections.Generic.List< EntityReference >) );

			// Design-only properties are refused only when their type is exactly EntityReference
			// or a List of EntityReference; other design-only properties continue to the later
			// checks.
			if ( propertyInfo.IsDesignOnly )
			{
				if ( isEntityReferenceProperty || isEntityReferenceListProperty )
				{
					result.Disallow( ConstraintCategory.HARD, "Property '{0}' on entity '{1}' is a design-time only {2} and cannot be overridden.\nOverriding this property requires code changes and should be discussed with the responsible programmer.", propertyName, entity.Name, isEntityReferenceProperty ? "entity reference" : "list of entity references" );
					return( result );
				}
			}
			
			result = BrickFileConstraints.CheckIsReachableFromBrickConstraint( overridingBrick, entity, result );
			
			if ( !result.IsAllowed )
			{
				return( result );
			}

			// Overriding within the entity's own brick is refused. Execution does not return here,
			// so the check-out below is still recorded.
			if ( BrickFileConstraints.IsContainedInBrick( entity, overridingBrick ) )
			{
				result.Disallow( ConstraintCategory.HARD, "Cannot override property {0} of entity {1} in same brick", propertyName, entity.Name );
			}

			// The lookup of existing overriding bricks is skipped once the result is refused. Any
			// existing override in any brick blocks a new one.
			if ( result.IsAllowed )
			{
				var overriddenInBricks = entity.FindPropertyOverridingBricks( propertyName ).ToList();

				if ( overriddenInBricks.Any() )
				{
					result.Disallow( ConstraintCategory.HARD, "Property {0} of entity {1} is already overridden in bricks {2}", propertyName, entity.Name, string.Join( ", ", overriddenInBricks.Select( b => b.Name ) ) );
				}
			}
			
			// The brick is added to the check-out list whatever the outcome of the checks above.
			result.AddFilesToCheckOut( overridingBrick );

			return( result );
		}

		public static ConstraintResult CheckChangeInActiveBrickConstraint( Entity entity, string propertyName, ConstraintResult result = null )
		{
			result = ConstraintResult.Initialize( result );
			
			if ( entity.Scene == null )
			{
				result.Disallow( ConstraintCategory.HARD, "Scene of entity {0} is null", entity.Name );
				return( result );
			}

			return( CheckChangeConstraint( entity.Scene.ActiveBrick, entity, propertyName, result ) );
		}

		public static ConstraintResult CheckChangeConstraint( BrickFile overridingBrick, Entity entity, string propertyName, ConstraintResult result = null )
		{
			result = ConstraintResult.Initialize( result );

			// entity.Scene is used without a null check, so a direct caller must pass an entity
			// that belongs to a scene; the active-brick wrapper ensures this.
			var overridingBricks = entity.Scene.FindPropertyOverridingBricks( entity, propertyName ).ToList();
			
			if ( !overridingBricks.Any( b => b == overridingBrick ) )
			{
				result.Disallow( ConstraintCategory.HARD, "Property {0} of entity {1} is not overridden in brick {2}", propertyName, entity.Name, overridingBrick.Name );
			}

			result.AddFilesToCheckOut( overridingBrick );

			return( result );
		}
	
		public static void CheckPropertyOverridesValid( Scene scene, BrickFile overridingBrick, IIssueFactory issueFactory )
		{
			var propertyOverridesByEntity = overridingBrick.PropertyOverrides.ByEntity;

			foreach ( var propOverridesOfSingleEntity in propertyOverridesByEntity )
			{
				var entityId = propOverridesOfSingleEntity.Key;
				var targetEntity = scene.FindEntity( entityId );

				// When the target entity is missing, one issue is raised for each of its
				// overridden properties, each naming a placeholder entity built from the id.
				if ( targetEntity == null )
				{
					foreach ( var propertyOverride in propOverridesOfSingleEntity )
					{
						string fakeName = string.Format( "unknown:{0}", entityId );
						string propertyName = propertyOverride.PropertyName;
						string entityPropertyName = propertyName;
						var namedEntityIDDummy = Entity.CreateIdentityIdDummy( entityId, fakeName );

						issueFactory.Create( IssueType.InvalidEntityReferenceIssue, IssueSeverity.ERROR, null, namedEntityIDDummy, overridingBrick, null, InvalidPropertyOverrideEntityReferenceIssueFixer.Instance, propertyName, entityPropertyName, "Property override target entity does not exist." );
					}
				}
				else
				{
					BrickFile targetEntityBrick = targetEntity.ContainingBrickFile;

					// The same-brick and unreachable-brick checks are independent, so one override
					// can produce both issues. The per-property value checks run in either case.
					if ( targetEntityBrick == overridingBrick )
					{
						foreach ( var overridingBrickPropertyOverride in propOverridesOfSingleEntity )
						{
							issueFactory.Create( IssueType.PropertyOverrideIssue, IssueSeverity.ERROR, null, targetEntity, overridingBrick, targetEntityBrick, NoFix.Instance, overridingBrickPropertyOverride.PropertyName, overridingBrickPropertyOverride.PropertyName, "Cannot override property in same brick." );
						}
					}

					if ( !BrickFileConstraints.IsBrickReachable( overridingBrick, targetEntityBrick ) )
					{
						foreach ( var overridingBrickPropertyOverride in propOverridesOfSingleEntity )
						{
							issueFactory.Create( IssueType.InvalidEntityReferenceIssue, IssueSeverity.ERROR, null, targetEntity, overridingBrick, targetEntityBrick, NoFix.Instance, overridingBrickPropertyOverride.PropertyName, overridingBrickPropertyOverride.PropertyName, "Property override target entity brick is not reachable." );
						}
					}
					
					foreach ( var overriddenProperty in propOverridesOfSingleEntity )
					{
						CheckPropertyOverrideValid( overridingBrick, issueFactory, overriddenProperty.PropertyName, overriddenProperty.PropertyValue, targetEntity, targetEntityBrick );
					}
				}
			}
		}

		public static void CheckPropertyOverrideConflicts( Scene scene, IIssueFactory issueFactory )
		{
			// With zero or one brick no property can be overridden twice, so there is nothing to
			// compare.
			if ( scene.Bricks.Count() <= 1 )
			{
				return;
			}

			// Maps each entity id and property name to the bricks that override them. Any pair
			// with more than one brick is a conflict.
			var overriddenEntityProperties = new NestedDictionary< EntityID, string, System.Collections.Generic.List< BrickFile >>();

			foreach ( var brickFile in scene.Bricks )
			{
				foreach ( var propertyOverride in brickFile.PropertyOverrides.Values )
				{
					overriddenEntityProperties.GetValueOrAddNew( propertyOverride.EntityId, propertyOverride.PropertyName )
											  .Add( brickFile );
				}
			}

			// Each conflicting brick gets its own issue. For example, if two bricks both override
			// the same property of the same entity, two issues are raised, one per brick. The
			// entity can be missing from the scene, in which case the target brick is passed as
			// null.
			foreach ( var conflictingOverridesTriple in overriddenEntityProperties.Where( triplet => triplet.Value.Count > 1 ) )
			{
				var entityId = conflictingOverridesTriple.PrimaryKey;
				var entity = scene.FindEntity( entityId );
				var propertyName = conflictingOverridesTriple.SecondaryKey;

				foreach ( var overridingBrick in conflictingOverridesTriple.Value )
				{
					issueFactory.Create( IssueType.PropertyOverrideIssue, IssueSeverity.ERROR, null, entity, overridingBrick, entity == null ? null : entity.ContainingBrickFile, NoFix.Instance, propertyName, propertyName, "Property was multiply overridden." );
				}
			}
		}

		public static void CheckPropertyOverrideValid( BrickFile brick, IIssueFactory issueFactory, string propertyName, object propertyValue, Entity targetEntity, BrickFile targetBrick )
		{
			// A property that no longer exists on the target gives an INFO-level obsolete issue,
			// not an error, and no further checks are made.
			if ( !targetEntity.TryGetPropertyInfo( propertyName, out PropertyInfo propertyInfo ) )
			{
				string message = string.Format( "Overridden property {0} is obsolete.", propertyName );

				issueFactory.Create( IssueType.ObsoletePropertyIssue, IssueSeverity.INFO, null, targetEntity, brick, targetBrick, NoFix.Instance, propertyName, propertyName, message );

				return;
			}

			if ( propertyValue == null )
			{
				// Null should be allowed to assign for all property types.
				return;
			}
			
			var dynamicType = TypeInfoManager.GetDynamicType( propertyInfo.DataTypeID );

			// When no dynamic type is found for the property's data type, the value is accepted
			// without any check.
			if ( dynamicType == null )
			{
				return;
			}

			if ( !dynamicType.IsValueValid( propertyValue ) )
			{
				var message = string.Format( "Overridden property's value {0} of type {1} is not assignable to target property's type {2}.", propertyValue, propertyValue.GetType().Name, dynamicType.Name );
				issueFactory.Create( IssueType.TypeNotAssignableIssue, IssueSeverity.ERROR, null, targetEntity, brick, targetBrick, NoFix.Instance, propertyName, propertyName, message );
			}
		}
	}
}
