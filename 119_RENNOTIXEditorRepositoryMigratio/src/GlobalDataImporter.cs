/*
 * Reads the global data brick from an editor entity document and syncs the outfit, item, firearm
 * and firearm-configuration entities under it with a repository service. Four extractors walk the
 * brick, check repository ids and report problems in MappingIssues. GetDifferences runs all four
 * extractors and logs their issues. It asks each of four static Syncer instances for differences
 * only where extraction succeeded. GetImportInformation turns those differences into view models
 * without touching the repository, while SynchRepositoryWithGlobalDataBrick first checks that the
 * repository is saveable, then applies the changes and saves. The syncers are shared static state
 * that every call reuses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using RENNOTIX.Editor.RepositoryMigration.Models;
using RENNOTIX.Editor.RepositoryMigration.ViewModels;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Editor.RepositoryMigration
{
    /// <summary>
    /// Holds only static members, so callers use the two public methods directly and every call
    /// shares the same four syncer definitions.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needed for worker.")]
    public class GlobalDataImporter
    {
        /// <summary>
        /// Syncer for item descriptors. Its second argument is m_sId, the same property the
        /// extractors read as the repository id. Most property entries pass m_rConfig as an extra
        /// argument; the title, common name, tag and m_Resource entries do not. The common-name
        /// entry also passes an empty list and m_Title. This field must stay declared above
        /// FirearmSyncer, because static field initializers run in text order and FirearmSyncer
        /// takes this instance as an argument; moved below, it would receive null.
        /// </summary>
        private static readonly Syncer ItemSyncer =
            new Syncer("Item", "m_sId", "CommonName",
                       new List<PropertySyncer>
                       {
                           new StringSyncer("m_Title", "Title"),
                           new StringSyncer("m_sCommonName", "CommonName", Enumerable.Empty<string>(), "m_Title"),
                           new TagSyncer(new[] { "Item", "Global Data Import" }, "Items"),
                           new ValueSyncer<bool>("m_rEnablePickupOnRelease", "EnablePickUpOnRelease", "m_rConfig"),
                           new ValueSyncer<bool>("m_bNeverInvestigateDistractions", "NeverInvestigateDistractions", "m_rConfig"),
                           new ValueSyncer<bool>("m_bCanBeDropped", "CanBeDropped", "m_rConfig"),
                           new ValueSyncer<bool>("m_bUseFakePutDownPhysics", "UseFakePutDownPhysics", "m_rConfig"),
                           new ValueSyncer<bool>("m_bAIPerceptibleOnRelease", "AIPerceptibleOnRelease", "m_rConfig"),
                           new ValueSyncer<bool>("m_bSpawnKinematic", "SpawnKinematic", "m_rConfig"),
                           new ValueSyncer<bool>("m_bKinematicWhileCarried", "KinematicWhileCarried", "m_rConfig"),
                           new ValueSyncer<bool>("m_bDetectShots", "DetectShots", "m_rConfig"),
                           new ValueSyncer<bool>("m_bHitmanCanConceal", "HitmanCanConceal", "m_rConfig"),
                           new ValueSyncer<bool>("m_bIsCoin", "IsCoin", "m_rConfig"),
                           new ValueSyncer<Guid>("m_SupportItemID", "SupportItem", "m_rConfig"),
                           new ValueSyncer<float>("m_fUnconsciousTimeOnThrow", "UnconsciousTimeOnThrow", "m_rConfig"),
                           new ValueSyncer<float>("m_fRagdollImpactForce", "RagdollImpactForce", "m_rConfig"),
                           new ValueSyncer<float>("m_fRagdollImpactUpKick", "RagdollImpactUpkick", "m_rConfig"),
                           new ValueSyncer<float>("m_fItemImpactForce", "ItemImpactForce", "m_rConfig"),
                           new ValueSyncer<float>("m_fItemImpactUpKick", "ItemImpactUpkick", "m_rConfig"),
                           new EnumSyncer("m_ePlaceable", "PlaceableType", "m_rConfig"),
                           new EnumSyncer("m_ItemType", "ItemType", "m_rConfig"),
                           new EnumSyncer("m_ItemSize", "ItemSize", "m_rConfig"),
                           new ResourceSyncer("m_pHUDIcon", "HudIcon", "m_rConfig"),
                           new ResourceSyncer("m_Resource", "Runtime"),
                           new EnumSyncer("m_eMainAnimSetType", "MainAnimSetType", "m_rConfig"),
                           new EnumSyncer("m_eCarryAnimSetType", "CarryAnimSetType", "m_rConfig"),
                           new EnumSyncer("m_ItemHands", "ItemHands", "m_rConfig"),
                           new EnumSyncer("m_ItemHandsCoverAnimLayer", "ItemHandsCoverAnimLayer", "m_rConfig"),
                           new EnumSyncer("m_HolsterAbility", "HolsterAbility", "m_rConfig"),
                           new EnumSyncer("m_EquipAbility", "EquipAbility", "m_rConfig"),
                           new EnumSyncer("m_ThrowType", "ThrowType", "m_rConfig")
                       }, null, true);

        /// <summary>
        /// Syncer for firearm descriptors. It passes ItemSyncer where the other syncers pass null.
        /// Most entries pass m_HeroConfig as an extra argument. The three Guid entries each read
        /// m_sId and pass a two-element name list instead, starting with m_HeroConfig and then
        /// naming the primary, secondary or actor configuration.
        /// </summary>
        private static readonly Syncer FirearmSyncer =
            new Syncer("Firearm", "m_sId", "CommonName",
                       new List<PropertySyncer>
                       {
                           new ValueSyncer<int>("m_nModelScopeSelection", "ModelScopeSelection", "m_HeroConfig"),
                           new ValueSyncer<int>("m_nModelMuzzleExtensionSelection", "ModelMuzzleExtensionSelection", "m_HeroConfig"),
                           new ValueSyncer<int>("m_nEffectFlashSelection", "EffectFlashSelection", "m_HeroConfig"),
                           new ValueSyncer<int>("m_nEffectSmokeSelection", "EffectSmokeSelection", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioWeaponClass", "AudioWeaponClass", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioWeaponFamily", "AudioWeaponFamily", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioFireType", "AudioFireType", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioHeadType", "AudioHeadType", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioTailType", "AudioTailType", "m_HeroConfig"),
                           new EnumSyncer("m_nAudioImpactType", "AudioImpactType", "m_HeroConfig"),
                           new ValueSyncer<int>("m_nAudioHighPassFilter", "AudioHighPassFilter", "m_HeroConfig"),
                           new ValueSyncer<int>("m_nAudioLowPassFilter", "AudioLowPassFilter", "m_HeroConfig"),
                           new ValueSyncer<Guid>("m_sId", "PrimaryConfiguration", new List<string>{"m_HeroConfig", "m_HeroPrimaryConfig"}),
                           new ValueSyncer<Guid>("m_sId", "SecondaryConfiguration", new List<string>{"m_HeroConfig", "m_HeroSecondaryConfig"}),
                           new ValueSyncer<Guid>("m_sId", "ActorConfiguration", new List<string>{"m_HeroConfig", "m_ActorPrimaryConfig"}),
                           new IntArraySyncer("m_aModelBodyPartSelections", "ModelBodyPartSelections", "m_HeroConfig"),
                       }, ItemSyncer, true);

        /// <summary>
        /// Syncer for outfit descriptors with three entries. Its tag entry passes Outfits, the same
        /// text as Configuration.OUTFIT_ENTITY_NAME, where the item syncer passes Items.
        /// </summary>
        private static readonly Syncer OutfitSyncer =
            new Syncer("Outfit", "m_sId", "CommonName",
                       new List<PropertySyncer>
                       {
                           new ValueSyncer<bool>("m_bHeroDisguiseAvailable", "HeroDisguiseAvailable"),
                           new StringSyncer("m_sCommonName", "CommonName"),
                           new TagSyncer(new[] { "Outfit", "Global Data Import" }, "Outfits"),
                       }, null, true);

        /// <summary>
        /// Syncer for firearm configuration entities. Unlike the other three it passes null instead
        /// of CommonName and false as its last argument. None of its entries pass an extra
        /// argument. Its entities come from ExtractFirearmConfigsFromGlobalDataBrick, which does no
        /// id checks, so any matching entity reaches this syncer.
        /// </summary>
        private static readonly Syncer FirearmConfigSyncer = new Syncer("FirearmConfig", "m_sId", null, new List<PropertySyncer>
                                                                                                        {
                                                                                                            new ValueSyncer<bool>("m_bSilenced", "Silenced"),
                                                                                                            new ValueSyncer<float>("m_fCrosshairOffset", "CrosshairOffset"),
                                                                                                            new ValueSyncer<float>("m_fCrosshairModifierVisualOffset", "CrosshairModifierVisualOffset"),
                                                                                                            new ValueSyncer<float>("m_fCrosshairScale", "CrosshairScale"),
                                                                                                            new EnumSyncer("m_eAmmoType", "AmmoType"),
                                                                                                            new ValueSyncer<float>("m_fInitialMagazines", "InitialMagazines"),
                                                                                                            new ValueSyncer<int>("m_iBulletsPerMagazine", "BulletsPerMagazine"),
                                                                                                            new ValueSyncer<int>("m_iAmmoSucking", "AmmoSucking"),
                                                                                                            new ValueSyncer<float>("m_fReloadFactor", "ReloadFactor"),
                                                                                                            new ValueSyncer<int>("m_iShotsPerMinute", "ShotsPerMinute"),
                                                                                                            new ValueSyncer<int>("m_nProjectilesPerShot", "ProjectilesPerShot"),
                                                                                                            new ValueSyncer<bool>("m_bHitmanAutoreload", "HitmanAutoreload"),
                                                                                                            new ValueSyncer<bool>("m_bFullAutoOperation", "FullAutoOperation"),
                                                                                                            new ValueSyncer<bool>("m_bAllowPrecisionShot", "AllowPrecisionShot"),
                                                                                                            new ValueSyncer<float>("m_fPrecisionMinDegree", "PrecisionMinDegree"),
                                                                                                            new ValueSyncer<float>("m_fPrecisionMaxDegree", "PrecisionMaxDegree"),
                                                                                                            new ValueSyncer<int>("m_iPrecisionNumBullets", "PrecisionNumBullets"),
                                                                                                            new ValueSyncer<float>("m_fPrecisionRecoverySpeed", "PrecisionRecoverySpeed"),
                                                                                                            new ValueSyncer<float>("m_fPrecisionRecoveryDelay", "PrecisionRecoveryDelay"),
                                                                                                            new ValueSyncer<float>("m_fOTSCamPrecisionModifier", "OTSCamPrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fStandNotMovingPrecisionModifier", "StandNotMovingPrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fStandMovingPrecisionModifier", "StandMovingPrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fSneakNotMovingPrecisionModifier", "SneakNotMovingPrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fSneakMovingPrecisionModifier", "SneakMovingPrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fBlindfirePrecisionModifier", "BlindfirePrecisionModifier"),
                                                                                                            new ValueSyncer<float>("m_fScopeModePrecisionDegree", "ScopeModePrecisionDegree"),
                                                                                                            new ValueSyncer<float>("m_fPrecisionShotMultiplier", "PrecisionShotMultiplier"),
                                                                                                            new ValueSyncer<float>("m_fScopeFOV", "ScopeFOV"),
                                                                                                            new Vector2ArraySyncer("m_aScopeZoom", "ScopeZoom"),
                                                                                                            new ValueSyncer<Vector3>("m_vBobbingAngleX", "BobbingAngleX"),
                                                                                                            new ValueSyncer<Vector3>("m_vBobbingAngleY", "BobbingAngleY"),
                                                                                                            new ValueSyncer<Vector3>("m_vBobbingFrequencyX", "BobbingFrequencyX"),
                                                                                                            new ValueSyncer<Vector3>("m_vBobbingFrequencyY", "BobbingFrequencyY"),
                                                                                                            new ValueSyncer<float>("m_fPulseIncreaseOnShooting", "PulseIncreaseOnShooting"),
                                                                                                            new ValueSyncer<float>("m_fDragCorrectionFraction", "DragCorrectionFraction"),
                                                                                                            new ValueSyncer<float>("m_fDragCorrectionTime", "DragCorrectionTime"),
                                                                                                            new ValueSyncer<Vector2>("m_vDragAngles", "DragAngles"),
                                                                                                            new ValueSyncer<float>("m_fZRecoilDistance", "ZRecoilDistance"),
                                                                                                            new ValueSyncer<float>("m_fZRecoilTime", "ZRecoilTime"),
                                                                                                            new ValueSyncer<float>("m_fCounterRotationFactor", "CounterRotationFactor"),
                                                                                                            new ValueSyncer<float>("m_fRecoilX", "RecoilX"),
                                                                                                            new ValueSyncer<float>("m_fRecoilZ", "RecoilZ"),
                                                                                                            new ValueSyncer<float>("m_fRecoilVertialRange", "RecoilVertialRange"),
                                                                                                            new ValueSyncer<float>("m_fRecoilHorizontalRange", "RecoilHorizontalRange"),
                                                                                                            new ValueSyncer<float>("m_fRecoilDelay", "RecoilDelay"),
                                                                                                            new ValueSyncer<float>("m_fRecoilRecoveryTime", "RecoilRecoveryTime"),
                                                                                                            new ValueSyncer<float>("m_fRecoilRecoveryFraction", "RecoilRecoveryFraction"),
                                                                                                            new ValueSyncer<float>("m_fRecoilEaseTime", "RecoilEaseTime"),
                                                                                                            new ValueSyncer<float>("m_fRecoilMax", "RecoilMax"),
                                                                                                            new ValueSyncer<float>("m_fMaxRange", "MaxRange"),
                                                                                                            new ValueSyncer<float>("m_fRangeClose", "RangeClose"),
                                                                                                            new ValueSyncer<float>("m_fRangeNear", "RangeNear"),
                                                                                                            new ValueSyncer<float>("m_fRangeMedium", "RangeMedium"),
                                                                                                            new ValueSyncer<float>("m_fRangeFar", "RangeFar"),
                                                                                                            new EnumSyncer("m_eBurstPattern", "BurstPattern"),
                                                                                                            new ValueSyncer<float>("m_fBurstRandomizationFactor", "BurstRandomizationFactor"),
                                                                                                            new ValueSyncer<float>("m_fBurstAngleH", "BurstAngleH"),
                                                                                                            new ValueSyncer<float>("m_fBurstAngleV", "BurstAngleV"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierFace", "BodyPartModifierFace"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierHead", "BodyPartModifierHead"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierHand", "BodyPartModifierHand"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierArm", "BodyPartModifierArm"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierLeg", "BodyPartModifierLeg"),
                                                                                                            new ValueSyncer<float>("m_fBodyPartModifierTorso", "BodyPartModifierTorso"),
                                                                                                            new ValueSyncer<float>("m_fDamageClose", "DamageClose"),
                                                                                                            new ValueSyncer<float>("m_fDamageNear", "DamageNear"),
                                                                                                            new ValueSyncer<float>("m_fDamageMedium", "DamageMedium"),
                                                                                                            new ValueSyncer<float>("m_fDamageFar", "DamageFar"),
                                                                                                            new ValueSyncer<bool>("m_bPiercing", "Piercing"),
                                                                                                            new ValueSyncer<float>("m_fImpactForce", "ImpactForce"),
                                                                                                            new ValueSyncer<float>("m_fRagdollImpactForce", "RagdollImpactForce"),
                                                                                                            new ValueSyncer<float>("m_fRagdollImpactUpKick", "RagdollImpactUpKick"),
                                                                                                            new ValueSyncer<float>("m_fHealthPercentToFall", "HealthPercentToFall"),
                                                                                                            new ValueSyncer<float>("m_fHealthPercentTimeout", "HealthPercentTimeout"),
                                                                                                            new ValueSyncer<uint>("m_fHitsNumberToFall", "HitsNumberToFall"),
                                                                                                            new ValueSyncer<float>("m_fHitsNumberTimeout", "HitsNumberTimeout"),
                                                                                                            new ValueSyncer<bool>("m_bPacifyTarget", "PacifyTarget"),
                                                                                                            new ValueSyncer<float>("m_fUnconsciousTime", "UnconsciousTime"),
                                                                                                            new ResourceSyncer("m_pImpactEffect", "ImpactEffect"),
                                                                                                            new ResourceSyncer("m_pDeathImpactEffect", "DeathImpactEffect"),
                                                                                                            new ValueSyncer<bool>("m_bArmorPiercing", "ArmorPiercing"),
                                                                                                            new ValueSyncer<float>("m_fMuzzleVelocity", "MuzzleVelocity"),
                                                                                                            new ValueSyncer<float>("m_fMuzzleEnergy", "MuzzleEnergy"),
                                                                                                            new ValueSyncer<bool>("m_bPointShootingAllowed", "PointShootingAllowed"),
                                                                                                            new ValueSyncer<int>("m_nPointShootingMaxTags", "PointShootingMaxTags"),
                                                                                                            new ValueSyncer<float>("m_fPointShootingTagTime", "PointShootingTagTime"),
                                                                                                            new ValueSyncer<float>("m_fPointShootingCoolDownTime", "PointShootingCoolDownTime")
                                                                                                        }, null, false);

        /// <summary>
        /// Names and type ids that the extractors use to find the brick, its child groups and the
        /// descriptor entities inside them.
        /// </summary>
        public static class Configuration
        {
            /// <summary>
            /// Child of the brick whose subtree ExtractOutfitsFromGlobalDataBrick walks.
            /// </summary>
            public const string OUTFIT_ENTITY_NAME = "Outfits";
            /// <summary>
            /// Child of the brick whose subtree the item, firearm and firearm-config extractors all
            /// walk; they tell entities apart only by TypeResource.
            /// </summary>
            public const string ITEM_ENTITY_NAME = "Items";
            /// <summary>
            /// Looked up with FindEntityByName from the document's scene entity by every extractor;
            /// if it is absent, each extractor fails.
            /// </summary>
            public const string GLOBAL_DATABRICK_NAME = "[GlobalData.brick]";
            /// <summary>
            /// Compared with TypeResource to select item descriptors in ExtractItemsFromGlobalData.
            /// </summary>
            public static readonly ResourceID CONTENTDESCRIPTOR_ENTITYTYPE = new ResourceID("[modules:/game.contentkit.moduleinfo?zcontentdescriptor.class].entitytype");
            /// <summary>
            /// Compared with TypeResource to select firearm descriptors in
            /// ExtractFirearmsFromGlobalData.
            /// </summary>
            public static readonly ResourceID WEAPONDESCRIPTOR_ENTITYTYPE = new ResourceID("[modules:/hitman5.moduleinfo?ZFirearmContentDescriptor.class].entitytype");
            /// <summary>
            /// Compared with TypeResource to select outfit descriptors in
            /// ExtractOutfitsFromGlobalDataBrick.
            /// </summary>
            public static readonly ResourceID OUTFITDESCRIPTOR_ENTITYTYPE = new ResourceID("[modules:/hitman5.moduleinfo?ZGlobalOutfitKit.class].entitytype");
            /// <summary>
            /// Compared with TypeResource to select firearm configurations in
            /// ExtractFirearmConfigsFromGlobalDataBrick.
            /// </summary>
            public static readonly ResourceID FIREARMCONFIG_ENTITYTYPE = new ResourceID("[modules:/game.item.moduleinfo?ZFirearmConfiguration.class].entitytype");
        }

        /// <summary>
        /// Builds a preview of what a sync would do without changing the repository. It returns
        /// import view models plus the extraction issues that GetDifferences collected. The same
        /// extraction and logging run as in a real sync, so calling this also writes mapping issues
        /// to the trace.
        /// </summary>
        public static Tuple<IEnumerable<ImportActionViewModel>, IEnumerable<ExtractingIssueViewModel>> GetImportInformation(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument,
                                                                                                                           IRepositoryService repositoryService)
        {
            // View models are appended group by group, so the result lists outfits first, then
            // items, firearms and firearm configurations.
            var viewmodels = new List<ImportActionViewModel>();

            // Item1 to Item4 of the tuple hold outfits, items, firearms and firearm
            // configurations, in the order GetDifferences builds it. Each is empty if that group's
            // extraction failed.
            var differences = GetDifferences(mainDocument, repositoryService);
            var outfitsDifferences = differences.Item1;
            viewmodels.AddRange(OutfitSyncer.GenerateImportActionViewModels(outfitsDifferences));
            var itemsDifferences = differences.Item2;
            viewmodels.AddRange(ItemSyncer.GenerateImportActionViewModels(itemsDifferences));
            var firearmsDifferences = differences.Item3;
            viewmodels.AddRange(FirearmSyncer.GenerateImportActionViewModels(firearmsDifferences));
            var firearmConfigDifferences = differences.Item4;
            viewmodels.AddRange(FirearmConfigSyncer.GenerateImportActionViewModels(firearmConfigDifferences));

            // Item5 holds view models built only from the item and outfit extraction results;
            // firearm and firearm-config issues reach the trace log but not this list.
            var issues = differences.Item5;

            return new Tuple<IEnumerable<ImportActionViewModel>, IEnumerable<ExtractingIssueViewModel>>(viewmodels, issues);
        }

        /// <summary>
        /// Applies the differences between the global data brick and the repository, then saves the
        /// repository. Steps run in this order: check that the repository can be saved, compute the
        /// differences, stop if there are none, apply each syncer's changes, save. Only a failed
        /// save is traced here; a failed saveability check returns silently.
        /// </summary>
        public static void SynchRepositoryWithGlobalDataBrick(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument, IRepositoryService repositoryService)
        {
            // Checked before any work, so nothing is computed or changed when the repository
            // cannot be written.
            var saveReadyResult = repositoryService.EnsureSaveable();
            if (!saveReadyResult.HasSucceeded)
            {
                return;
            }

            var viewmodels = new List<ImportActionViewModel>();

            // Same extraction as GetImportInformation, so mapping issues are logged again on every
            // sync.
            var differences = GetDifferences(mainDocument, repositoryService);
            var outfitsDifferences = differences.Item1;
            viewmodels.AddRange(OutfitSyncer.GenerateImportActionViewModels(outfitsDifferences));
            var itemsDifferences = differences.Item2;
            viewmodels.AddRange(ItemSyncer.GenerateImportActionViewModels(itemsDifferences));
            var firearmsDifferences = differences.Item3;
            viewmodels.AddRange(FirearmSyncer.GenerateImportActionViewModels(firearmsDifferences));
            var firearmConfigDifferences = differences.Item4;
            viewmodels.AddRange(FirearmConfigSyncer.GenerateImportActionViewModels(firearmConfigDifferences));

            // All four groups must be empty to skip. For example, one changed outfit and no other
            // changes still leads to the apply-and-save path, while no changes at all return
            // without calling SaveRepository.
            if (!itemsDifferences.HasDifferences() && !outfitsDifferences.HasDifferences() && !firearmsDifferences.HasDifferences() && !firearmConfigDifferences.HasDifferences())
            {
                return;
            }

            // Changes are applied item, outfit, firearm, then firearm config. This differs from
            // the order of the view models. Each syncer gets only the differences it produced
            // itself in GetDifferences.
            ItemSyncer.PerformChanges(repositoryService, itemsDifferences);
            OutfitSyncer.PerformChanges(repositoryService, outfitsDifferences);
            FirearmSyncer.PerformChanges(repositoryService, firearmsDifferences);
            FirearmConfigSyncer.PerformChanges(repositoryService, firearmConfigDifferences);

            // One save after all four groups are applied. Nothing here reverts changes already
            // made in memory if the save fails.
            var saveRepositoryResult = repositoryService.SaveRepository();
            if (saveRepositoryResult.HasFailed)
            {
                // The failure is only traced; the caller gets no return value telling it the save
                // failed.
                TraceSink.TraceError("RepositoryView", "Repository could not be saved to disk.");
                return;
            }

            return;
        }

        /// <summary>
        /// Writes one trace error for the general message if there is one, one per duplicate id and
        /// one per entity without a valid id. An empty MappingIssues produces no output.
        /// </summary>
        private static void LogMappingIssues(MappingIssues issues)
        {
            if (!issues.ErrorMessage.IsNullOrEmpty())
            {
                TraceSink.TraceError("GlobalDataBrick Import", issues.ErrorMessage);
            }

            foreach (var entityWithDuplicateId in issues.DuplicateRepositoryIds)
            {
                // Key is the entity that was rejected and Value is the id it shares with an
                // earlier accepted entity.
                TraceSink.TraceError("GlobalDataBrick Import", "Entity at path {0} has a duplicate repository id (m_sId) {1}.", entityWithDuplicateId.Key.Path, entityWithDuplicateId.Value);
            }

            foreach (var entityWithInvalidId in issues.EntitiesWithMissingRepositoryIDs)
            {
                TraceSink.TraceError("GlobalDataBrick Import", "Entity at path {0} has invalid repository id property.", entityWithInvalidId.Path);
            }
        }

        /// <summary>
        /// Collects outfit descriptor entities from the Outfits child of the global data brick.
        /// Unlike the item and firearm extractors, it still succeeds when some entities lack an id.
        /// Those entities are only reported in the issues and left out of the payload.
        /// </summary>
        private static Result<IEnumerable<Entity>, MappingIssues> ExtractOutfitsFromGlobalDataBrick(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument)
        {
            var outfitEntities = new List<Entity>();
            var issues = new MappingIssues();

            // The search starts from the scene entity of the given document, so the brick must be
            // part of the loaded scene.
            var globalDataBrick = mainDocument.SceneEntity.FindEntityByName(Configuration.GLOBAL_DATABRICK_NAME);
            if (globalDataBrick == null)
            {
                // A missing brick fails with an empty payload, and GetDifferences then leaves the
                // outfit differences empty.
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No global data brick present. Can't import items and outfits. Load a scene which contains the global data brick.";
                return Result.Failure(issues);
            }

            var outfitsEntity = globalDataBrick.FindChildByName(Configuration.OUTFIT_ENTITY_NAME);
            if (outfitsEntity == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No outfits entity found in global data brick.";
                return Result.Failure(issues);
            }

            // Only the direct children of Outfits start a walk, and each is searched through its
            // ChildrenRecursive.
            IEnumerable<Entity> childs = outfitsEntity.Children;

            // Tracks ids accepted so far within this call only. Ids are not compared across
            // outfits, items and firearms.
            var repositoryIdMap = new Set<Guid>();

            foreach (var entity in childs)
            {
                foreach (var child in entity.ChildrenRecursive)
                {
                    if (child.TypeResource == Configuration.OUTFITDESCRIPTOR_ENTITYTYPE)
                    {
                        // Example: three outfits with ids A, A and Guid.Empty. The first A is
                        // accepted, the second is recorded as a duplicate and the empty one as
                        // missing. The payload holds one entity and the result still succeeds.
                        Guid? repCm = child.GetGuidEntityProperty("m_sId");
                        // Both an absent property and Guid.Empty count as a missing id, so such
                        // entities never reach the syncer.
                        if (!repCm.HasValue || repCm.Value == Guid.Empty)
                        {
                            issues.EntitiesWithMissingRepositoryIDs.Add(child);
                        }
                        else if (repositoryIdMap.Contains(repCm.Value))
                        {
                            issues.DuplicateRepositoryIds.Add(child, repCm.Value);
                        }
                        else
                        {
                            repositoryIdMap.Add(repCm.Value);
                            outfitEntities.Add(child);
                        }
                    }
                }
            }

            // Success is returned even when the issue lists are non-empty; callers read the issues
            // from Information.
            return Result.Success<IEnumerable<Entity>, MappingIssues>(outfitEntities, issues);
        }

        /// <summary>
        /// Collects firearm configuration entities from the Items child of the brick. Only the type
        /// is checked: no id is read and no duplicate check is made. Once the brick and Items child
        /// exist, it always succeeds.
        /// </summary>
        private static Result<IEnumerable<Entity>, MappingIssues> ExtractFirearmConfigsFromGlobalDataBrick(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument)
        {
            var firearmConfigEntities = new List<Entity>();
            var issues = new MappingIssues();

            var globalDataBrick = mainDocument.SceneEntity.FindEntityByName(Configuration.GLOBAL_DATABRICK_NAME);
            if (globalDataBrick == null)
            {
                // The message is the same text the other extractors use, so a missing brick is
                // logged once per extractor.
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No global data brick present. Can't import items and outfits. Load a scene which contains the global data brick.";
                return Result.Failure(issues);
            }

            var itemsEntity = globalDataBrick.FindChildByName(Configuration.ITEM_ENTITY_NAME);
            if (itemsEntity == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No items entity found in global data brick.";
                return Result.Failure(issues);
            }

            IEnumerable<Entity> childs = itemsEntity.Children;

            foreach (var entity in childs)
            {
                foreach (var child in entity.ChildrenRecursive)
                {
                    // Matching is by type alone, so every firearm configuration anywhere under the
                    // Items subtree is added, however deep it is nested.
                    if (child.TypeResource == Configuration.FIREARMCONFIG_ENTITYTYPE)
                    {
                        firearmConfigEntities.Add(child);
                    }
                }
            }

            return Result.Success<IEnumerable<Entity>, MappingIssues>(firearmConfigEntities, issues);
        }

        /// <summary>
        /// Collects firearm descriptor entities from the Items child of the brick, with the same id
        /// and duplicate rules as the outfit extractor. It fails if any entity lacks an id.
        /// </summary>
        private static Result<IEnumerable<Entity>, MappingIssues> ExtractFirearmsFromGlobalData(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument)
        {
            var firearmEntities = new List<Entity>();
            var issues = new MappingIssues();

            var globalDataBrick = mainDocument.SceneEntity.FindEntityByName(Configuration.GLOBAL_DATABRICK_NAME);
            if (globalDataBrick == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No global data brick present. Can't import items and outfits. Load a scene which contains the global data brick.";
                return Result.Failure(issues);
            }

            var itemsEntity = globalDataBrick.FindChildByName(Configuration.ITEM_ENTITY_NAME);
            if (itemsEntity == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No items entity found in global data brick.";
                return Result.Failure(issues);
            }

            IEnumerable<Entity> childs = itemsEntity.Children;

            var repositoryIdMap = new Set<Guid>();

            foreach (var entity in childs)
            {
                foreach (var child in entity.ChildrenRecursive)
                {
                    // Firearm descriptors share the Items subtree with item descriptors and are
                    // told apart only by this type id.
                    if (child.TypeResource == Configuration.WEAPONDESCRIPTOR_ENTITYTYPE)
                    {
                        Guid? repCm = child.GetGuidEntityProperty("m_sId");
                        if (!repCm.HasValue || repCm.Value == Guid.Empty)
                        {
                            issues.EntitiesWithMissingRepositoryIDs.Add(child);
                        }
                        else if (repositoryIdMap.Contains(repCm.Value))
                        {
                            // Duplicates alone do not fail the extraction; the first entity with
                            // an id is kept and the rest are only reported.
                            issues.DuplicateRepositoryIds.Add(child, repCm.Value);
                        }
                        else
                        {
                            repositoryIdMap.Add(repCm.Value);
                            firearmEntities.Add(child);
                        }
                    }
                }
            }

            // One entity without a valid id fails the whole firearm group. Example: ten firearms
            // with one empty id give no firearm differences at all, though the nine valid ones
            // were collected. Their payload is dropped and the issues are still logged.
            if (issues.EntitiesWithMissingRepositoryIDs.Any())
            {
                return Result.Failure(issues);
            }

            return Result.Success<IEnumerable<Entity>, MappingIssues>(firearmEntities, issues);
        }

        /// <summary>
        /// Collects item descriptor entities from the Items child of the brick, with the same rules
        /// as the firearm extractor, but matched by the content-descriptor type.
        /// </summary>
        private static Result<IEnumerable<Entity>, MappingIssues> ExtractItemsFromGlobalData(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument)
        {
            var itemEntities = new List<Entity>();
            var issues = new MappingIssues();

            var globalDataBrick = mainDocument.SceneEntity.FindEntityByName(Configuration.GLOBAL_DATABRICK_NAME);
            if (globalDataBrick == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No global data brick present. Can't import items and outfits. Load a scene which contains the global data brick.";
                return Result.Failure(issues);
            }

            var itemsEntity = globalDataBrick.FindChildByName(Configuration.ITEM_ENTITY_NAME);
            if (itemsEntity == null)
            {
                issues.ErrorMessage = "Importing global data brick into repository. FAILED: No items entity found in global data brick.";
                return Result.Failure(issues);
            }

            IEnumerable<Entity> childs = itemsEntity.Children;

            // Separate from the firearm extractor's set, so an item and a firearm with the same id
            // are not reported as duplicates of each other.
            var repositoryIdMap = new Set<Guid>();

            foreach (var entity in childs)
            {
                foreach (var child in entity.ChildrenRecursive)
                {
                    if (child.TypeResource == Configuration.CONTENTDESCRIPTOR_ENTITYTYPE)
                    {
                        Guid? repCm = child.GetGuidEntityProperty("m_sId");
                        if (!repCm.HasValue || repCm.Value == Guid.Empty)
                        {
                            issues.EntitiesWithMissingRepositoryIDs.Add(child);
                        }
                        else if (repositoryIdMap.Contains(repCm.Value))
                        {
                            issues.DuplicateRepositoryIds.Add(child, repCm.Value);
                        }
                        else
                        {
                            repositoryIdMap.Add(repCm.Value);
                            itemEntities.Add(child);
                        }
                    }
                }
            }

            // As for firearms, any missing id fails the item group, and GetDifferences then leaves
            // the item differences empty while still logging the issues.
            if (issues.EntitiesWithMissingRepositoryIDs.Any())
            {
                return Result.Failure(issues);
            }

            return Result.Success<IEnumerable<Entity>, MappingIssues>(itemEntities, issues);
        }

        /// <summary>
        /// Runs all four extractors, asks each syncer for differences only where its extraction
        /// succeeded, and logs each group's mapping issues. It returns outfits, items, firearms,
        /// firearm configs and item/outfit issue view models, in that order.
        /// </summary>
        private static Tuple<Differences<Entity>, Differences<Entity>, Differences<Entity>, Differences<Entity>, IEnumerable<ExtractingIssueViewModel>> GetDifferences(RENNOTIX.Tools.Editor.Workspace.EntityDocument mainDocument,
                                                                                                                                                                  IRepositoryService repositoryService)
        {
            // Each extractor searches for the brick again, so a missing brick gives four failures
            // and four identical error traces.
            Result<IEnumerable<Entity>, MappingIssues> outfitEntitiesResult = ExtractOutfitsFromGlobalDataBrick(mainDocument);
            Result<IEnumerable<Entity>, MappingIssues> itemEntitiesResult = ExtractItemsFromGlobalData(mainDocument);
            Result<IEnumerable<Entity>, MappingIssues> firearmEntitiesResult = ExtractFirearmsFromGlobalData(mainDocument);
            Result<IEnumerable<Entity>, MappingIssues> firearmConfigEntitiesResult = ExtractFirearmConfigsFromGlobalDataBrick(mainDocument);

            // Information is read whether or not the extraction succeeded, so failure messages and
            // id issues of items and outfits show up in the view models.
            var issueViewModels = ExtractingIssueViewModel.CreateFromIssues(itemEntitiesResult.Information, outfitEntitiesResult.Information);

            // Starts empty so a failed extraction yields an empty Differences rather than null,
            // which lets callers call HasDifferences and PerformChanges without checks.
            Differences<Entity> firearmDifferencesDictionary = new Differences<Entity>();
            if (firearmEntitiesResult.HasSucceeded)
            {
                IEnumerable<Entity> firearms = firearmEntitiesResult.Payload;
                firearmDifferencesDictionary = FirearmSyncer.GetDifferences(repositoryService, firearms);
            }

            // Logged after the success check and whatever the outcome, so issues are reported even
            // when the group is skipped.
            LogMappingIssues(firearmEntitiesResult.Information);

            Differences<Entity> itemDifferencesDictionary = new Differences<Entity>();
            if (itemEntitiesResult.HasSucceeded)
            {
                IEnumerable<Entity> items = itemEntitiesResult.Payload;
                itemDifferencesDictionary = ItemSyncer.GetDifferences(repositoryService, items);
            }

            LogMappingIssues(itemEntitiesResult.Information);

            Differences<Entity> outfitDifferencesDictionary = new Differences<Entity>();
            if (outfitEntitiesResult.HasSucceeded)
            {
                IEnumerable<Entity> outfitEntities = outfitEntitiesResult.Payload;
                outfitDifferencesDictionary = OutfitSyncer.GetDifferences(repositoryService, outfitEntities);
            }

            LogMappingIssues(outfitEntitiesResult.Information);

            Differences<Entity> firearmConfigDifferencesDictionary = new Differences<Entity>();
            if (firearmConfigEntitiesResult.HasSucceeded)
            {
                IEnumerable<Entity> firearmConfigEntities = firearmConfigEntitiesResult.Payload;
                firearmConfigDifferencesDictionary = FirearmConfigSyncer.GetDifferences(repositoryService, firearmConfigEntities);
            }

            LogMappingIssues(firearmConfigEntitiesResult.Information);

            // The tuple order is outfits, items, firearms, firearm configs, then issues; both
            // public methods read Item1 to Item5 by position, so reordering here changes which
            // syncer gets which differences.
            return new Tuple<Differences<Entity>, Differences<Entity>, Differences<Entity>, Differences<Entity>, IEnumerable<ExtractingIssueViewModel>>(outfitDifferencesDictionary,
                                                                                                                                                        itemDifferencesDictionary,
                                                                                                                                                        firearmDifferencesDictionary,
                                                                                                                                                        firearmConfigDifferencesDictionary,
                                                                                                                                                        issueViewModels);
        }
    }
}
