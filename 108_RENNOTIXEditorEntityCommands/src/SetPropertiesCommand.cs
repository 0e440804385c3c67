using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using System;
using RENNOTIX.Tools.Editor.Model;
using System.Linq;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Constraints;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Undoable command that applies a map of entity to property name to value; executing it
    /// returns another SetPropertiesCommand holding the prior values, so undo and redo are the same
    /// class.
    /// </summary>
    sealed class SetPropertiesCommand : Command, IEntityFileCommand
    {
        private const string TRANSFORM_PARENT_CUSTOM_SET_COMMAND_NAME = "TransformParentSet";
        private const string TRANSFORM_PROPERTY_NAME = "m_mTransform";

        public SetPropertiesCommand(Dictionary<Entity, Dictionary<string, object>> propertyValues) : base(GetCommandName(propertyValues))
        {
            this.propertyValues = propertyValues;
        }

        /// <summary>
        /// This command must be preprocessed if either the transform parent or the transform
        /// are modified (both of which are affected by the transform parent).  If the transform
        /// parent is changed but not the transform, the transform will remain in the same parent
        /// space as before, which is likely not what the user wants.  If the transform is changed
        /// without changing the parent, the parent will remain affect spatial transformations
        /// and potentially cause double-transformations.  In order to undo the  transform parent,
        /// we need to record the updated transform, which has the value of unity, in the
        /// property data of the command so that it can adjust the parent and updated transform
        /// on force.
        /// </summary>
        /// <remarks>
        /// This is best evaluated once on first execution after the command is first created.
        /// </remarks>
        public void Preprocess()
        {
            foreach (var keyValuePair in propertyValues)
            {
                // Entities whose change already carries a transform are skipped, so a second
                // execution never overwrites the matrix recorded on the first one.
                if (!keyValuePair.Value.ContainsKey(TRANSFORM_PROPERTY_NAME))
                {
                    // Get the transform that the object would have at the given parent

                    var entity = keyValuePair.Key;
                    foreach (var propertyKeyValuePair in keyValuePair.Value)
                    {
                        var propertyName = propertyKeyValuePair.Key;
                        var propertyValue = propertyKeyValuePair.Value;
                        
                        if (IsTransformParentProperty(entity, propertyName))
                        {                            
                            Entity newTransformParent = null;
                            if (propertyValue != null && !IsDefaultValue(propertyValue))
                            {
                                // Only reached for non-null, non-sentinel values; a value that is
                                // not an EntityReference throws on this cast.
                                newTransformParent = entity.Scene.FindEntity((EntityReference)propertyValue);
                                // An unresolved reference leaves the transform unrecorded;
                                // VerifyTransform and WillLoseInformationOnParentTransformSetting
                                // deal with that case.
                                if (newTransformParent == null) break; // This case will be caught by the VerifyTransform function because the exception will cause the command data to be considered corrupt
                            }

                            // If the transform parent was not specified in the change, use the immediate parent
                            // If the transform parent is set to itself, this usually happens when using undo
                            if (newTransformParent == null && entity.Parent.IsSpatial)
                            {
                                newTransformParent = entity.Parent;
                            }

                            // The world matrix is read before any property is set, so the new
                            // local matrix keeps the entity at the same world position under the
                            // new parent.
                            var worldMatrix = entity.GetObjectToWorldMatrix();
                            Matrix43 parentMatrix = Entity.GetParentMatrixForWorldMatrix(newTransformParent, worldMatrix);

                            // Set this transform to be on the entity to run with the command so that further changes to the transform parent will not have to be preprocessed
                            // If the transform changes on a second execution of the same command, do not overwrite the transform.  This is necessary for undoing this change correctly.
                            keyValuePair.Value[TRANSFORM_PROPERTY_NAME] = parentMatrix;
                            // Only the first transform-parent property of an entity is handled.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the new parent reference resolves to no entity, since the entity would become
        /// a root with no parent. A value that is not a reference returns false here and is
        /// reported by VerifyTransform.
        /// </summary>
        public bool WillLoseInformationOnParentTransformSetting()
        {
            return ApplyOnTransformProperty(
                (entity, value) =>
                {
                    if (value != null && !IsDefaultValue(value))
                    {
                        EntityReference transformParent = value as EntityReference;
                        if (transformParent == null) return false; // Will cause an exception in verification

                        Entity transformParentEntity = entity.Scene.FindEntity(transformParent);
                        if (transformParentEntity == null) return true; // Will turn the entity into an orphan root
                    }
                    return false;
                },
                false);
        }
        
        /// <summary>
        /// Checks to ensure that the transform can safely be changed without crashing, causing the entity to lose its parent, or
        /// causing a transform loop
        /// </summary>
        public string VerifyTransform()
        {
            string errorMessage = null;
            // The first transform-parent property of each entity is checked, stopping at the
            // first one that fails.
            ApplyOnTransformProperty(
                (entity, value) =>
                {
                    // Clearing the parent or resetting it to default is always accepted.
                    if (value == null || IsDefaultValue(value)) return true;

                    EntityReference transformParent = value as EntityReference;
                    if (transformParent == null)
                    {
                        errorMessage = "Transform parent value is not an entity reference.";
                        return false;
                    }

                    Entity transformParentEntity = entity.Scene.FindEntity(transformParent);
                    // Rejects a parent that is the entity itself or has the entity among its
                    // transform parents, which would form a loop. An unresolved parent passes
                    // here.
                    if (transformParentEntity != null && (entity == transformParentEntity || transformParentEntity.TransformParents.Contains(entity)))
                    {
                        errorMessage = "Transform parent cannot be set to itself or one of its transform children.";
                        return false;
                    }

                    return true;
                },
                true);

            return errorMessage;
        }

        /// <summary>
        /// Checks to ensure that all of the entity references have been assigned, and that there are no circular
        /// references in the assignment
        /// </summary>
        /// <returns>
        /// An error message if the referencing cannot be done, or null if it can.
        /// </returns>
        public string VerifyEntityReferences()
        {
            // Results are chained through every reference, so the returned text reflects all
            // checks, not just the last one.
            ConstraintResult result = ConstraintResult.Initialize(null);

            foreach (var keyValuePair in propertyValues)
            {
                var entity = keyValuePair.Key;
                foreach (var propertyKeyValuePair in keyValuePair.Value)
                {
                    var propertyName = propertyKeyValuePair.Key;
                    EntityReference entityReference = propertyKeyValuePair.Value as EntityReference;
                    if (entityReference != null)
                    {
                        result = VerifyEntityReferenceInternal(entity, entityReference, propertyName, result);
                    }
                    else
                    {
                        // Properties holding a list of references check each element; other value
                        // types are ignored.
                        var entityReferenceList = propertyKeyValuePair.Value as List<EntityReference>;
                        if (entityReferenceList != null)
                        {
                            foreach (var item in entityReferenceList)
                            {
                                result = VerifyEntityReferenceInternal(entity, item, propertyName, result);
                            }
                        }
                    }
                }
            }

            return result.IsAllowed ? null : result.ErrorText;
        }

        private ConstraintResult VerifyEntityReferenceInternal(Entity entity, EntityReference entityReference, string propertyName, ConstraintResult result = null)
        {
            var referencedEntity = entity.Scene.FindEntity(entityReference.entityID);
            return EntityConstraints.CheckEntityReferencesConstraint(entity, propertyName, referencedEntity, entityReference.exposedEntity, result);
        }

        /// <summary>
        /// Applies the delegate to the first transform-parent property of each entity and returns
        /// the first result that differs from defaultReturnValue; otherwise returns defaultReturnValue.
        /// </summary>
        private bool ApplyOnTransformProperty(Func<Entity, object, bool> apply, bool defaultReturnValue)
        {
            foreach (var keyValuePair in propertyValues)
            {
                var entity = keyValuePair.Key;
                foreach (var propertyKeyValuePair in keyValuePair.Value)
                {
                    var propertyName = propertyKeyValuePair.Key;
                    if (IsTransformParentProperty(entity, propertyName))
                    {
                        if (apply(entity, propertyKeyValuePair.Value) != defaultReturnValue) return !defaultReturnValue;
                        break;
                    }
                }
            }
            return defaultReturnValue;
        }

        private static bool IsDefaultValue(object value)
        {
            return ReferenceEquals(value, DefaultValue);
        }

        public static string GetCustomSetCommandConstraint(Entity e, string propertyName)
        {
            PropertyInfo pinfo;
            string customSetCommandConstraint;

            if (e.TryGetPropertyInfo(propertyName, out pinfo) &&
                pinfo.ParsedConstraintText.TryGetValue("CustomSetCommand", out customSetCommandConstraint))
            {
                return customSetCommandConstraint;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compares two instances of this command from different executions and returns whether they both target
        /// the same set of entities for the same properties
        /// </summary>
        /// <returns>True if both commands target the same entities with the same properties</returns>
        public bool HasSameTargetsAs(SetPropertiesCommand other)
        {
            // Matching uses entity IDs and property names only; values are not compared.
            if(this.propertyValues.Count != other.propertyValues.Count) return false;

            var otherEntities = other.propertyValues.ToDictionary(item => item.Key.ID, item => item.Value);

            foreach (var item in this.propertyValues)
            {
                Dictionary<string, object> otherEntityProperties;
                if (!otherEntities.TryGetValue(item.Key.ID, out otherEntityProperties)) return false;
                // With equal counts and every name of this command found in the other, the key
                // sets are equal.
                if (item.Value.Keys.Count != otherEntityProperties.Keys.Count) return false;
                if (!item.Value.Keys.All(propertyName => otherEntityProperties.Keys.Contains(propertyName))) return false;
            }
            return true;
        }

        public override Command Execute()
        {
            var undoPropertyValues = new Dictionary<Entity, Dictionary<string, object>>();
            foreach (var keyValuePair in propertyValues)
            {
                Entity entity = keyValuePair.Key;
                var undoValues = new Dictionary<string, object>();
                undoPropertyValues.Add(entity, undoValues);
                foreach (var propertyKeyValuePair in keyValuePair.Value)
                {
                    var propertyName = propertyKeyValuePair.Key;
                    var propertyValue = propertyKeyValuePair.Value;
                    // Undo records DefaultValue when the current value came from the default, so
                    // undoing resets the property instead of pinning the default as an explicit
                    // value.
                    object objectToFillUndoWith = entity.GetPropertyValue(propertyName, out bool UsedDefaultValue);
                    undoValues.Add(propertyName, UsedDefaultValue ? DefaultValue : objectToFillUndoWith);

                    bool defaultValue = IsDefaultValue(propertyValue);
                    if (defaultValue)
                    {
                        entity.SetDefaultPropertyValue(propertyName);
                    }
                    else
                    {
                        entity.SetPropertyValue(propertyName, propertyValue);
                    }
                }
            }
            // The returned command is the undo; running it captures the values this run wrote,
            // giving the redo.
            return new SetPropertiesCommand(undoPropertyValues);
        }

        public IEnumerable<EntityFile> GetEntityFilesToBeTouched()
        {
            HashSet<EntityFile> EntityFilesToBeTouched = new HashSet<EntityFile>();
            foreach (KeyValuePair<Entity, Dictionary<string, object>> EntityPropertyPair in propertyValues)
            {
                var Entity = EntityPropertyPair.Key;
                var Properties = EntityPropertyPair.Value;
                foreach (var Property in Properties)
                {
                    // A property overridden by bricks touches those brick files; otherwise it
                    // touches the entity's own storage file. The set removes duplicates across
                    // properties.
                    var BricksOverridingProperty = Entity.FindPropertyOverridingBricks(Property.Key);
                    if (BricksOverridingProperty.IsEmpty())
                    {
                        EntityFilesToBeTouched.Add(Entity.StorageManager);
                    }
                    else
                    {
                        EntityFilesToBeTouched.AddRange(BricksOverridingProperty);
                    }
                }
            }
            return EntityFilesToBeTouched;
        }

        static string GetCommandName(Dictionary<Entity, Dictionary<string, object>> propertyValues)
        {
            // Compute the total number of properties and the name of the one property being changed if only one property total is being changed.
            var totalPropertyCount = propertyValues.Sum(propertiesOnEntity => propertiesOnEntity.Value.Count);

            // For example, one entity with one property gives "Set property X"; two entities with
            // two properties each give "Set 4 properties". An empty map gives "Set 0 properties".
            if (totalPropertyCount == 1)
            {
                return string.Format("Set property {0}", propertyValues.First().Value.First().Key);
            }
            else
            {
                return string.Format("Set {0} properties", totalPropertyCount);
            }
        }

        /// <summary>
        /// Entities that declare m_eidParent use only that property as their transform parent.
        /// Others use whichever property carries the CustomSetCommand constraint
        /// "TransformParentSet".
        /// </summary>
        static bool IsTransformParentProperty(Entity entity, string propertyName)
        {
            bool IsSceneEntity = entity.HasPropertyInfo("m_eidParent");
            string customCommandValue = GetCustomSetCommandConstraint(entity, propertyName);
            if (IsSceneEntity)
            {
                return (propertyName == "m_eidParent");
            }
            else
            {
                return (customCommandValue == TRANSFORM_PARENT_CUSTOM_SET_COMMAND_NAME);
            }
        }

        /// <summary>
        /// Sentinel compared by reference only: a property mapped to this object is reset to its
        /// default rather than assigned, which lets null stay a real value.
        /// </summary>
        public static readonly object DefaultValue = new object();

        private readonly Dictionary<Entity, Dictionary<string, object>> propertyValues;
    }
}
