/*
 * Decides whether a scene's entity layout stays valid under a hypothetical change. Moving entities
 * into a brick is modelled by an entity-to-brick map, while unloading bricks or dropping brick
 * references is modelled by an edited BrickGraph. All three entry points feed CheckEntitiesValid,
 * which walks the entities with one shared BrickCheckContext. For each entity it checks the
 * parent, obsolete and entity-valued properties, registered external checkers, pin connections,
 * property aliases, and exposed interfaces and entities. Every target goes through
 * IsReferenceToValid, which accepts scene targets and brickless entities and otherwise asks the
 * graph whether the target brick is reachable.
 */
namespace RENNOTIX.Tools.Editor.Model.Constraints {
    using System.Collections.Generic;
    using System.Linq;

    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.Editor.Model.Issues;
    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    /// Defines constraints which ensure a valid scene structure for bricks.
    /// </summary>
    public static class BrickValidationConstraints {

        // ----------------------------------------------
        // constraints
        // ----------------------------------------------

        /// <summary>
        /// Checks whether moving of the given entities to the given brick
        ///  results in a valid scene structure using current brick graph and
        ///  entity references between entities.
        /// </summary>
        public static ConstraintResult CheckMoveEntitiesToBrickConstraint(
                                            Scene scene, 
                                            IEnumerable<Entity> entities, 
                                            BrickFile newBrick,
                                            ConstraintResult result = null) {

            // Every moved entity maps to newBrick, and MapEntityBrick consults this map before
            // ContainingBrickFile, so all other entities keep their current brick. ToDictionary
            // throws ArgumentException if the same entity appears twice in the input.
            Dictionary<Entity, BrickFile> dict = entities
                .ToDictionary(e => e, b => newBrick);

            // The whole scene is checked, not just the moved entities, because references from
            // unmoved entities into moved ones can become unreachable. The null graph makes
            // CheckEntitiesValid build one from the current scene.
            return CheckEntitiesValid(scene, scene.AllEntitiesRecursive,
                                      dict, null,
                                      result);
        }

        /// <summary>
        /// Checks whether removing of the given bricks would lead to an invalid
        ///  entity layout on the scene.
        /// </summary>
        public static ConstraintResult CheckUnloadBricksConstraint(
                                            Scene scene,
                                            IEnumerable<BrickFile> bricksToRemove,
                                            ConstraintResult result = null) {

            // The bricks to unload are removed only from this locally built graph, so reachability
            // is judged on the layout after unloading while entities still report their current
            // bricks.
            var graph = new BrickGraph(scene);
            graph.RemoveRange(bricksToRemove);

            return CheckEntitiesValid(scene, scene.AllEntitiesRecursive,
                                      null, graph, result);
        }

        /// <summary>
        /// Checks whether removing the references from one brick to the given
        ///  bricks would lead to an invalid entity layout on the scene.
        /// </summary>
        public static ConstraintResult CheckRemoveBrickReferencesConstraint(
                                            Scene scene,
                                            IEnumerable<Entity> entitiesToCheck,
                                            BrickFile from,
                                            IEnumerable<BrickFile> to,
                                            ConstraintResult result = null) {

            var graph = new BrickGraph(scene);
            ISet<BrickFile> references;
            // If from has an entry in References, its outgoing targets are reduced by the given
            // bricks; if it has none, the graph stays as built.
            if (graph.References.TryGetValue(from, out references)) {
                references.ExceptWith(to);
            }

            // Only the caller's entities are rechecked, against the graph with the reduced
            // reference set.
            return CheckEntitiesValid(scene, entitiesToCheck,
                                      null, graph, result);
        }

        /// <summary>
        /// Checks the structural validity of entities regarding the entity
        ///  tree layout and references between entities.
        /// </summary>
        public static ConstraintResult CheckEntitiesValid(Scene scene,
                                                          IEnumerable<Entity> entitiesToCheck,
                                                          IDictionary<Entity, BrickFile> entityBrickMap,
                                                          BrickGraph brickGraph,
                                                          ConstraintResult result = null) {

            result = ConstraintResult.Initialize(result);

            // The checks below report through this factory, which is given the result and the SOFT
            // category; the same result object is returned once every entity has been checked.
            var factory = new ConstraintResultIssueFactory(result,
                                                           ConstraintCategory.SOFT);

            CheckEntitiesValid(scene, entitiesToCheck, entityBrickMap, brickGraph,
                               factory);

            return result;
        }


        /// <summary>
        /// Checks whether the entities are valid with respect to entity references and
        ///  entity tree structure.
        /// </summary>
        public static void CheckEntitiesValid(Scene scene,
                                              IEnumerable<Entity> entitiesToCheck,
                                              IDictionary<Entity, BrickFile> entityBrickMap,
                                              BrickGraph brickGraph,
                                              IIssueFactory issueFactory) {

            // One context is reused for all entities, and the fields set per entity are
            // overwritten on each pass. A null graph is replaced by one built from the scene as it
            // currently is.
            var context = new BrickCheckContext() {
                Scene = scene,
                EntityBrickMap = entityBrickMap,
                BrickGraph = brickGraph ?? new BrickGraph(scene),
                IssueFactory = issueFactory
            };

            foreach (var entity in entitiesToCheck) {

                if (entity is Scene) {
                    continue;
                }

                context.FromEntity = entity;
                // FromBrick comes from the hypothetical map if present, otherwise from the
                // entity's containing brick. When it is null, IsReferenceToValid accepts every
                // reference from this entity.
                context.FromBrick = context.MapEntityBrick(entity);

                CheckParent(context);

                var invalidProps = new List<KeyValuePair<string, object>>();
                var validProps = new List<KeyValuePair<string, object>>();
                // A property counts as obsolete when the entity has no property info for its key.
                // For example, a stored key that the entity no longer defines lands in
                // invalidProps and is reported as an INFO issue.
                SplitProperties(entity, validProps, invalidProps);

                CheckInvalidProperties(invalidProps, context);
                CheckProperties(validProps, context);

                // External checkers receive both property lists and the issue factory, but not the
                // context. They therefore see the entity's real data rather than the hypothetical
                // brick map.
                foreach (var checker in sceneIssueCheckers) {
                    checker.Check(scene, entity, invalidProps, validProps, 
                                  context.IssueFactory);
                }

                CheckPinConnections(context);
                CheckPropertyAliases(context);
                CheckExposedInterfaces(context);
                CheckExposedEntities(context);

            }
        }

        static void SplitProperties(Entity fromEntity, 
                                    ICollection<KeyValuePair<string, object>> validProperties,
                                    ICollection<KeyValuePair<string, object>> invalidProperties) {

            // Every stored value goes into exactly one of the two collections, in the order
            // PropertyValues enumerates them.
            foreach (var valuePair in fromEntity.EntityData.PropertyValues) {
                if (!fromEntity.HasPropertyInfo(valuePair.Key)) {
                    invalidProperties.Add(valuePair);
                } else {
                    validProperties.Add(valuePair);
                }
            }

            return;
        }

        static void CheckInvalidProperties(IEnumerable<KeyValuePair<string, object>> invalidProperties,
                                           BrickCheckContext context) {

            foreach(var valuePair in invalidProperties) {
                var key = valuePair.Key;
                var desc = string.Format("Entity {0} has obsolete property '{1}' (= {2}).",
                                         context.FromEntity.Name,
                                         key, valuePair.Value);

                // The key is passed as both the property name and the label, and the issue carries
                // ObsoletePropertyFixer as its fixer.
                context.IssueFactory.Create(
                    IssueType.ObsoletePropertyIssue, IssueSeverity.INFO,
                    context.FromEntity, null, context.FromBrick, null,
                    ObsoletePropertyFixer.Instance, key, key, desc);
            }

        }

        static void CheckExposedEntities(BrickCheckContext context) {

            Entity e = context.FromEntity;
            CheckEntityReferences("'{0}' cannot expose entity of '{1}'",
                                  e.EntityData.ExposedEntities.Values, context);
            
        }

        static void CheckExposedInterfaces(BrickCheckContext context) {

            Entity e = context.FromEntity;
            CheckEntityReferences("'{0}' cannot expose interface of '{1}'",
                                  e.EntityData.ExposedInterfaces.Values, context);

        }

        static void CheckPropertyAliases(BrickCheckContext context) {

            Entity e = context.FromEntity;
            // Each alias is checked by the entity ID it points at, so aliases to unknown entities
            // yield a warning instead of a reference error.
            foreach(PropertyReferenceData propRef in e.EntityData.PropertyAliases.Values) {
                CheckEntityReferenceId("Property alias cannot point from '{0}' to '{1}'",
                                       propRef.entityID, context);
            }

        }

        static void CheckPinConnections(BrickCheckContext context) {

            Entity e = context.FromEntity;
            foreach(PinConnectionData propRef in e.EntityData.PinConnections) {
                CheckEntityReferenceId("Ping cannot point from '{0}' to '{1}'",
                                       propRef.ToEntity, context);
            }

        }

        static void CheckParent(BrickCheckContext context) {

            Entity e = context.FromEntity;
            CheckEntityRef("'{0}' cannot be child of '{1}'", e.Parent, context);

        }

        static void CheckProperties(IEnumerable<KeyValuePair<string, object>> validProperties,
                                    BrickCheckContext context) {

            foreach (var pair in validProperties) {

                var value = pair.Value;

                // The doubled braces survive this first format as placeholders for CheckEntityRef.
                // For example, key "Target" gives "Property 'Target' in '{0}' cannot point to
                // '{1}'".
                var scope = string.Format("Property '{0}' in '{{0}}' cannot point to '{{1}}'",
                                          pair.Key);

                context.Property = pair.Key;
                // A value is tried both as a single reference and as a collection of references.
                // The as-cast yields null for any other type, and both helpers return early on
                // null.
                CheckEntityReference(scope, value as EntityReference, context);
                CheckEntityReferences(scope, value as IEnumerable<EntityReference>, context);

            }

            // The property is cleared so that the later pin, alias and exposure checks report
            // issues without a property name.
            context.Property = null;

        }

        static void CheckEntityRef(string scope, Entity toEntity, BrickCheckContext context) {

            // ignore references to scene
            if (context.IsReferenceToValid(toEntity)) {
                return;
            }

            // When IsReferenceToValid returns false, both FromBrick and toBrick are non-null,
            // because it returns true whenever either one is null. For example, the message reads
            // "'A' cannot be child of 'B' - brick reference from X to Y required".
            BrickFile toBrick = context.MapEntityBrick(toEntity);
            var message = string.Format(scope, context.FromEntity.Name, toEntity.Name);
            message += string.Format(" - brick reference from {0} to {1} required",
                                     context.FromBrick.Name, toBrick.Name);

            var propertyLabel = context.FromEntity.GetPropertyDisplayName(context.Property);

            context.IssueFactory.Create(
                IssueType.InvalidEntityReferenceIssue, IssueSeverity.ERROR,
                context.FromEntity, toEntity, context.FromBrick, toBrick,
                NoFix.Instance, context.Property, propertyLabel, message);

            return;
        }

        static void CheckEntityReferenceId(string scope, EntityID toEntityId, BrickCheckContext context) {

            // Invalid IDs mark empty references and are skipped without an issue.
            if(toEntityId.IsInvalid) {
                return;
            }

            // An ID that resolves to an entity gets the normal reachability check. One that
            // resolves to nothing is reported as a WARNING, with no target entity or brick.
            Entity toEntity = context.Scene.FindEntity(toEntityId);
            if(toEntity != null) {
                CheckEntityRef(scope, toEntity, context);
            } else {

                var message = string.Format(scope, context.FromEntity.Name,
                                string.Format("unknown entity {0}", toEntityId));

                var propertyLabel = context.FromEntity.GetPropertyDisplayName(context.Property);

                context.IssueFactory.Create(
                    IssueType.ReferenceToUnknownEntityIssue, IssueSeverity.WARNING,
                    context.FromEntity, null, context.FromBrick, null,
                    NoFix.Instance, context.Property, propertyLabel, message);

            }

        }

        static void CheckEntityReference(string scope, EntityReference toEntityReference,
                                         BrickCheckContext context) {

            if (toEntityReference == null) {
                return;
            }

            CheckEntityReferenceId(scope, toEntityReference.entityID, context);

        }

        static void CheckEntityReferences(string scope, IEnumerable<EntityReference> toEntityReferences,
                                          BrickCheckContext context) {

            if (toEntityReferences == null) {
                return;
            }

            foreach (var entityReference in toEntityReferences) {
                CheckEntityReferenceId(scope, entityReference.entityID, context);
            }

        }

        /// <summary>
        /// The list is static and shared by every call, so any checker added to it runs for each
        /// non-scene entity in every validation.
        /// </summary>
        public static List<ISceneIssueEntityChecker> sceneIssueCheckers 
                                                    = new List<ISceneIssueEntityChecker>();

    }
}
