namespace RENNOTIX.Tools.Editor.Model.Issues {
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so GenericSceneIssue is 0 and
    /// ReferenceToUnknownEntityIssue is 2; inserting or reordering members shifts every later
    /// value.
    /// </summary>
    public enum IssueType {
        GenericSceneIssue, InvalidEntityReferenceIssue, ReferenceToUnknownEntityIssue,
        ObsoletePropertyIssue, CyclicDependencyIssue, TypeNotAssignableIssue, PropertyOverrideIssue,
        ItemSpawnerTokenIssue, StashPointClothBundleIssue, HeroItemConditionIssue,
        OutfitKitAvailableWeaponTokenIssue, ItemGrabberTokenIssue, TokenIdIssue, ActorItemIssue,
        OutfitKitAllowedWeaponIssue, ActorInventoryIssue, ActorOutfitTokenIssue,
        ActorInventoryToken, ActorItemConditionNoKey, DeprecatedActorTemplate, EntityPropertyDataInvalid,
        TokenForEntityNeverSpawned, DeprecatedConstruct, ItemSpawnerFoundWithOldToken,
        /// <summary>
        /// Authoring_StashPoint_MissingClothBundleSpawn is 26, so adding members after it leaves
        /// all earlier values unchanged.
        /// </summary>
        Authoring_GlobalOutfitKitWithWeaponToken, Authoring_StashPoint_MissingClothBundleSpawn
    }
}
