/*
 * Reads manipulator behaviour from string-list attributes on entity types, which are loaded
 * through the EntityTypeManager singleton. Selection works in steps. For each entity,
 * GetManipulatorEntityTypes collects types from its MANIPULATOR attribute and from an optional
 * property-value mapping. GetCommonManipulatorEntityTypes intersects these across the selection.
 * GetManipulatorEntityTypesFromSelection then keeps the types whose edit mode matches and, for
 * multiple Move selections, those that allow multi-selection. An ID that is empty or cannot be
 * loaded falls back to Move, to "m_mTransform", or to false.
 */
namespace RENNOTIX.Tools.Editor.Views.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RENNOTIX.ToolsBase.Model.EngineInterface;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Exchange;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.Tools.TypeSystem;

    /// <summary>
    /// Utility class with helper methods for the set of entity manipulators
    /// which are used in the engine view.
    /// </summary>
    public static class ManipulatorUtil
    {
        /// <summary>
        /// Returns the edit mode from the manipulator entity type
        /// identifier.
        /// </summary>
        public static EditMode GetEditMode(ResourceID manipulatorEntityTypeID)
        {
            EntityType entityType = GetEntityType(manipulatorEntityTypeID);
            if (entityType == null)
            {
                return EditMode.Move;
            }

            // A type without this attribute defaults to Move. Otherwise exactly one value is
            // expected.
            IList<string> editModeAttribute = entityType.Attributes["MANIPULATOR_EDIT_MODE"];
            if (editModeAttribute.Count == 0)
            {
                return EditMode.Move;
            }

            G2Debug.Assert(editModeAttribute.Count == 1);

            // Enum.Parse matches case-sensitively and throws ArgumentException if the attribute
            // text is not an EditMode name.
            return (EditMode)Enum.Parse(typeof(EditMode), editModeAttribute[0]);
        }

        /// <summary>
        /// Returns the manipulator types from the entities currently selected
        /// </summary>
        public static IEnumerable<ResourceID> GetManipulatorEntityTypesFromSelection(
            IEnumerable<Entity> selectedEntities, EditMode editMode)
        {
            // Each candidate type is loaded again through GetEditMode to compare its declared mode
            // with the requested one.
            var manipulatorEntityTypes = new List<ResourceID>(
                from manipulatorEntityType in GetCommonManipulatorEntityTypes(selectedEntities)
                where GetEditMode(manipulatorEntityType) == editMode
                select manipulatorEntityType
                );

            // When nothing matches, a single Empty ID is returned instead of an empty list, so
            // callers always get at least one entry.
            if (manipulatorEntityTypes.IsNullOrEmpty())
            {
                return new ResourceID[] { ResourceID.Empty };
            }

            // Take three selected entities in Move mode with candidates A and B, where only A
            // supports multiple selection: the result is {A}. If neither supported it, the result
            // would be {Empty}.
            if (editMode == EditMode.Move && selectedEntities.Count() > 1)
            {
                var filteredEntityTypes = manipulatorEntityTypes.Where(
                    (entityType) => SupportsMultiSelection(entityType)).ToList();

                if (filteredEntityTypes.IsNullOrEmpty())
                {
                    return new ResourceID[] { ResourceID.Empty };
                }

                manipulatorEntityTypes = filteredEntityTypes;
            }

            return manipulatorEntityTypes;
        }

        /// <summary>
        /// Returns the array of property names to change, from
        /// the entity type id of the manipulator
        /// </summary>
        public static IEnumerable<string> GetPropertyNamesFromManipulatorEntityType(
            ResourceID manipulatorEntityTypeID)
        {
            EntityType entityType = GetEntityType(manipulatorEntityTypeID);
            if (entityType == null)
            {
                return new string[] { "m_mTransform" };
            }

            // The attribute list is returned as it is, so a type may name several properties to
            // change.
            IList<string> propertyNames = entityType.Attributes["MANIPULATOR_PROPERTY_NAME"];
            if (propertyNames.Count == 0)
            {
                return new string[] { "m_mTransform" };
            }

            return propertyNames;
        }

        public static IEnumerable<ResourceID> GetCommonManipulatorEntityTypes(
            IEnumerable<Entity> entities)
        {
            if (entities.IsNullOrEmpty())
            {
                return new ResourceID[] { };
            }

            // The first entity's types seed the set, and each later entity removes what it lacks.
            // For {A,B,C}, {B,C} and {C,D}, only {C} remains. An empty selection yields an empty
            // set.
            var commonManipulatorEntityTypes =
                new Set<ResourceID>(GetManipulatorEntityTypes(entities.First()));

            foreach (Entity entity in entities.Skip(1))
            {
                var manipulatorEntityTypes =
                    new Set<ResourceID>(GetManipulatorEntityTypes(entity));

                commonManipulatorEntityTypes.RemoveWhere(
                        (manipulatorEntityType) => !manipulatorEntityTypes.Contains(manipulatorEntityType));
            }

            return commonManipulatorEntityTypes;
        }

        public static bool SupportsSelectionChange(ResourceID manipulatorEntityTypeID)
        {
            EntityType entityType = GetEntityType(manipulatorEntityTypeID);
            if(entityType == null)
            {
                return false;
            }

            // Only the presence of the attribute counts; its values are ignored.
            return entityType.Attributes["MANIPULATOR_SUPPORTS_SELECTION_CHANGE"].Count > 0;
        }

        public static bool SupportsMultiSelection(ResourceID manipulatorEntityTypeID)
        {
            EntityType entityType = GetEntityType(manipulatorEntityTypeID);
            if (entityType == null)
            {
                return false;
            }

            return entityType.Attributes["MANIPULATOR_SUPPORTS_MULTIPLE_SELECTION"].Count > 0;
        }

        public static ManipulatorSelectionInfo GetManipulatorSelectionInfo(
            Entity entity)
        {
            List<string> propertyInfo = entity.Attributes["MANIPULATOR_SELECTION_PROPERTY"];
            List<string> manipulatorSelectionInfo = entity.Attributes["MANIPULATOR_SELECTION_INFO"];

            // A mapping exists only with exactly one selection property and at least one info
            // line. Otherwise the result is null.
            if (!propertyInfo.IsSingle() || manipulatorSelectionInfo.IsEmpty())
            {
                return null;
            }

            var info = new ManipulatorSelectionInfo();
            info.Property = propertyInfo.Single();

            foreach (string line in manipulatorSelectionInfo)
            {
                // The split stops after the first ';' or ',', so "red;x:/a,b" becomes "red" and
                // "x:/a,b". A line with no separator makes the whole mapping null.
                string[] splitInfo = line.Split(new char[] { ';', ',' }, 2);
                if(splitInfo.Length != 2)
                {
                    TraceSink.TraceError("Manipulator", string.Format(
                        "Error parsing manipulator selection string on entity type '{0}'.",
                        entity.EntityType.GetShortDisplayName()
                        ));

                    return null;
                }

                // Keys compare without regard to case, so two lines whose values differ only in
                // case make Add throw.
                info.ManipulatorByValue.Add(splitInfo[0], new ResourceID(splitInfo[1]));
            }

            return info;
        }

        /// <summary>
        /// Maps the text of an entity property's serialized value to the manipulator type used for
        /// it.
        /// </summary>
        public class ManipulatorSelectionInfo
        {
            public string Property;

            public readonly Dictionary<string, ResourceID> ManipulatorByValue =
                new Dictionary<string, ResourceID>(StringComparer.InvariantCultureIgnoreCase);
        }

        private static IEnumerable<ResourceID> GetManipulatorEntityTypes(Entity entity)
        {
            var types = new HashSet<ResourceID>();

            ManipulatorSelectionInfo selectionInfo = GetManipulatorSelectionInfo(entity);
            if(selectionInfo != null)
            {
                // The property value must be a SerializedValue. Its Content is matched against the
                // map, and any other kind of value adds no type.
                SerializedValue propertyValue = entity.GetPropertyValue(selectionInfo.Property) as SerializedValue;
                ResourceID manipulatorType;
                if (propertyValue != null && selectionInfo.ManipulatorByValue.TryGetValue(
                    propertyValue.Content, out manipulatorType))
                {
                    types.Add(manipulatorType);
                }
            }

            // Strings that are not valid resource IDs are skipped. The HashSet removes a type that
            // appears both here and in the value mapping.
            types.AddRange(entity.Attributes["MANIPULATOR"]
                .Where(ResourceID.IsValidResourceID)
                .Select((typeString) => typeString.AsResourceID()));

            return types;
        }

        private static EntityType GetEntityType(ResourceID manipulatorEntityTypeID)
        {
            if (manipulatorEntityTypeID.IsNullOrEmpty())
            {
                return null;
            }

            // Each call asks the manager for a set holding only this ID. An ID that is missing
            // from the returned dictionary gives null, which callers treat as a missing type.
            Dictionary<ResourceID, EntityType> entityTypes =
                Singleton<EntityTypeManager>.Instance.LoadEntityTypes(
                    new Set<ResourceID>(new ResourceID[] { manipulatorEntityTypeID })
                    );

            EntityType entityType;
            if (!entityTypes.TryGetValue(manipulatorEntityTypeID, out entityType))
            {
                return null;
            }

            return entityType;
        }
    }
}
