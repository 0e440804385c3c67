/*
 * Collects ResourceID values for game-side entity classes, grouped as cover, cartography, pickup
 * and economy types. Each field is built from a bracketed string: a module or asset path, then a
 * class after the question mark, then a suffix after the closing bracket. Most here end in
 * entitytype and one ends in pc_typeinfo. The type initializer sets the fields in the order
 * written, no later than the first use of any of them.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class GameMainEntities
    {
        /// <summary>
        /// Unlike the other cover entries, this one points at an assembly template path rather than
        /// a module class, so its inner part names an entitytemplate file.
        /// </summary>
        public static readonly ResourceID COVERNODE_TYPE_RESOURCE      = new ResourceID("[assembly:/objects/meta_objects/covernode/covernode.template?/covernode.entitytemplate].entitytype");
        public static readonly ResourceID COVERCHAIN_TYPE_RESOURCE     = new ResourceID("[modules:/game.cover.moduleinfo?ZCoverChainEntity.class].entitytype");
        public static readonly ResourceID COVERDEBUGGER_TYPE_RESOURCE  = new ResourceID("[modules:/game.tool.editorserver.moduleinfo?ZCoverDebuggerEntity.class].entitytype");
        public static readonly ResourceID COVERMANAGER_TYPE_RESOURCE   = new ResourceID("[modules:/game.cover.moduleinfo?ZCoverManagerEntity.class].entitytype");
        public static readonly ResourceID COVERCONFIG_TYPE_RESOURCE    = new ResourceID("[modules:/game.cover.moduleinfo?zcoverconfigentity.class].entitytype");

        // cartography
        public static readonly ResourceID CARTOGRAPHYMARKER_TYPE_RESOURCE        = new ResourceID("[modules:/game.main.moduleinfo?ZCartographyMarker.class].entitytype");
        public static readonly ResourceID CARTOGRAPHYMARKERCHAIN_TYPE_RESOURCE   = new ResourceID("[modules:/game.main.moduleinfo?ZCartographyMarkerChain.class].entitytype");
        public static readonly ResourceID CARTOGRAPHYMAP_TYPE_RESOURCE           = new ResourceID("[modules:/game.main.moduleinfo?ZCartographyMap.class].entitytype");
        public static readonly ResourceID CARTOGRAPHYSCENE_TYPE_RESOURCE         = new ResourceID("[modules:/game.main.moduleinfo?ZCartographyScene.class].entitytype");

        // pickups
        public static readonly ResourceID PickupSpawnerType                      = new ResourceID("[modules:/game.main.moduleinfo?ZPickupSpawner.class].entitytype");
        /// <summary>
        /// Ends in pc_typeinfo rather than entitytype, so it identifies the inventory proxy's type
        /// information, not an entity type.
        /// </summary>
        public static readonly ResourceID InventoryItemProxyID                   = new ResourceID("[modules:/game.main.moduleinfo?ZInventoryItemProxy.class].pc_typeinfo");
        public static readonly ResourceID InventoryItemAttributesProxyType       = new ResourceID("[modules:/game.main.moduleinfo?ZInventoryItemAttributesProxy.class].entitytype");

        // economy
        public static readonly ResourceID EconomyProfileType = new ResourceID("[modules:/game.main.moduleinfo?ZEconomyProfile.class].entitytype");
    }
}
