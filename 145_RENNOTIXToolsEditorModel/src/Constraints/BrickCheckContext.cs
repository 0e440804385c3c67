namespace RENNOTIX.Tools.Editor.Model.Constraints {

    using System.Collections.Generic;

    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.Editor.Model.Issues;

    /// <summary>
    /// Represents the context for abstract brick checking for given entity. May hold
    ///  templated brick configuration for checking, for example check how entities 
    ///  will be distributed after changes to be done (like unloading bricks).
    /// Holds references to objects to be used while checking.
    /// </summary>
    internal class BrickCheckContext {

        // ----------------------------------------------
        // properties
        // ----------------------------------------------

        /// <summary>
        /// Gets or sets the scene into which the entities are put.
        /// </summary>
        public Scene Scene { get; set; }

        /// <summary>
        /// Maps entities of the scene to bricks. May contain hypothetical data.
        /// This map replaces the current contents of EntityFile.Entities which
        ///  needs to be queried when calling BrickFile.
        /// </summary>
        public IDictionary<Entity, BrickFile> EntityBrickMap { get; set; }

        /// <summary>
        /// Graph which represents abstract scene reference layout. It is expected
        ///  to contain necessary inclusions which generally will need keeping track
        ///  of bricks which are about to be added or removed abstractly during
        ///  constraint checking.
        /// </summary>
        public BrickGraph BrickGraph { get; set; }

        /// <summary>
        /// The entity whose references are checked.
        /// </summary>
        public Entity FromEntity { get; set; }

        /// <summary>
        /// The brick containing the FromEntity. 
        /// </summary>
        public BrickFile FromBrick { get; set; }

        /// <summary>
        /// For reporting issues to UI.
        /// </summary>
        public IIssueFactory IssueFactory { get; set; }

        /// <summary>
        /// Stores the name of the property being checked / processed.
        /// Used in CheckProperty and to store the type of report which will happen
        ///  on an encountered issue.
        /// Supposed to be updated while processing entity data.
        /// </summary>
        public string Property { get; set; }

        // ----------------------------------------------
        // methods
        // ----------------------------------------------

        /// <summary>
        /// Maps an entity of the scene to Brick. Uses whatever is set in EntityBrickMap,
        ///  finally checks EntityFile.Entities (through BrickFile.ContainingBrickFile).
        /// If no brick found, then the entity belongs to the scene.
        /// </summary>
        public BrickFile MapEntityBrick(Entity entity) {
            BrickFile brick;
            // A hypothetical placement in EntityBrickMap wins over the entity's real brick. With
            // no map, or no entry for this entity, the brick actually containing it is used, which
            // may be null for scene entities.
            if (EntityBrickMap == null || !EntityBrickMap.TryGetValue(entity, out brick)) {
                brick = entity.ContainingBrickFile;
            }
            return brick;
        }

        /// <summary>
        /// Decides whether the given entities as reference target would lead to
        ///  inconsistencies because of brick graph indirections. For this it asks
        ///  the BrickGraph.
        /// </summary>
        public bool IsReferenceToValid(Entity toEntity) {

            // When the source entity has no brick it belongs to the scene itself, and every
            // reference from it is accepted.
            if (FromBrick == null) {
                return true;
            }

            // The scene is reachable from every brick, so a reference to it never needs a brick
            // reference.
            if (toEntity is Scene) {
                return true;
            }

            BrickFile toBrick = MapEntityBrick(toEntity);
            if (toBrick == null) {
                return true;
            }

            // BrickGraph must be set before this is called. Reachability is answered by the graph
            // and not by the bricks, so hypothetical removals made on the graph are taken into
            // account.
            return BrickGraph.IsReachable(FromBrick, toBrick);

        }

    }

}
