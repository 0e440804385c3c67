/*
 * Gathers the names and ResourceID values the animation tooling works with. A few plain strings
 * cover entity names, file extensions and a property key. The rest are identifiers for animation
 * graph, state machine, blend, condition and rig classes. Several graph classes appear twice, once
 * with the pc_typeinfo suffix and once with entitytype, and callers must use the form that matches
 * what they look up. Two entries at the end are plain asset paths without the bracketed class
 * form. The type initializer sets all fields, in the order written, no later than their first use.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeAnimation
    {
        /// <summary>
        /// Declared static readonly rather than const, so callers read the value at run time and
        /// cannot use it as a switch case label or attribute argument.
        /// </summary>
        public static readonly string ConditionsEntityName = "Conditions";
        /// <summary>
        /// Holds the extension with no leading dot, as does RigExtension below.
        /// </summary>
        public static readonly string TakeExtension = "take";
        public static readonly string RigExtension = "rig";

        /// <summary>
        /// A plain string, not a ResourceID, unlike the type entries that follow.
        /// </summary>
        public static readonly string PropertyID = "m_propertyID";

        /// <summary>
        /// Refers to the control params entity class, with the entitytype suffix.
        /// </summary>
        public static readonly ResourceID DefaultDataEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZControlParamsEntity.class].entitytype");
       

        /// <summary>
        /// IBoneAnimator comes from the runtime animation module, while the pc_typeinfo entries
        /// that follow come from the animation graph module.
        /// </summary>
        public static readonly ResourceID IBoneAnimatorID = new ResourceID("[modules:/runtime.animation.moduleinfo?IBoneAnimator.class].pc_typeinfo");
        public static readonly ResourceID AnimationBlendTreeID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimBlendTreeEntity.class].pc_typeinfo");
        public static readonly ResourceID AnimationGraphID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimGraphEntity.class].pc_typeinfo");
        public static readonly ResourceID AnimationStateMachineID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZStateMachineEntity.class].pc_typeinfo");
        public static readonly ResourceID AnimNodeBaseID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimNodeBaseEntity.class].pc_typeinfo");
        public static readonly ResourceID ParametricBlendNodeID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZParametricBlendEntity.class].pc_typeinfo");
        public static readonly ResourceID ConditionBaseEntityID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZConditionBaseEntity.class].pc_typeinfo");
        /// <summary>
        /// The control parameter entries point at the meta parameter class, both here and in
        /// AnimationControlParameterEntityType below.
        /// </summary>
        public static readonly ResourceID ControlParamEntityID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZMetaParameterEntity.class].pc_typeinfo");
        public static readonly ResourceID TransitionBaseEntityID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZTransitionEntity.class].pc_typeinfo");
        public static readonly ResourceID ValueBaseEntityID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZValueBaseEntity.class].pc_typeinfo");
        public static readonly ResourceID TransientStateID = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZTransientStateEntity.class].pc_typeinfo");


        /// <summary>
        /// The entitytype block starts here; several entries pair with a pc_typeinfo entry above
        /// for the same class, for example ZAnimGraphEntity with AnimationGraphID.
        /// </summary>
        public static readonly ResourceID AnimGraphBoneAnimatorEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimGraphBoneAnimatorEntity.class].entitytype");
        public static readonly ResourceID AnimationGraphEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimGraphEntity.class].entitytype");
        public static readonly ResourceID AnimationStateMachineEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZStateMachineEntity.class].entitytype");
        public static readonly ResourceID AnimationBlendTreeEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimBlendTreeEntity.class].entitytype");
        public static readonly ResourceID AnimationRootNodeType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZAnimRootNodeEntity.class].entitytype");
        public static readonly ResourceID AnimationSourceEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZMetaAnimSourceEntity.class].entitytype");


        public static readonly ResourceID ValueBaseEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZValueBaseEntity.class].entitytype");
        
        public static readonly ResourceID AnimationControlParameterEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZMetaParameterEntity.class].entitytype");
        public static readonly ResourceID MetaConditionEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZMetaConditionEntity.class].entitytype");
        public static readonly ResourceID TransientStateEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZTransientStateEntity.class].entitytype");
        public static readonly ResourceID ChildGraphNodeEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZChildGraphNodeEntity.class].entitytype");
        public static readonly ResourceID ParametricBlendNodeEntityType = new ResourceID("[modules:/runtime.animationgraph.moduleinfo?ZParametricBlendEntity.class].entitytype");

        public static readonly ResourceID RigCapsuleEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZRigCapsule.class].entitytype");
        public static readonly ResourceID RigBoxEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZRigBox.class].entitytype");
        public static readonly ResourceID RigConstraintEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZRigConstraint.class].entitytype");
        public static readonly ResourceID RigBoneMirrorEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZBoneMirrorInfo.class].entitytype");
        /// <summary>
        /// The only rig entry with pc_typeinfo; it names a nested mirror axis enum inside
        /// ZBoneMirrorInfo, written as ZBoneMirrorInfo.EBoneInfoMirrorAxis before .class.
        /// </summary>
        public static readonly ResourceID RigBoneMirrorAxisEnumType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZBoneMirrorInfo.EBoneInfoMirrorAxis.class].pc_typeinfo");

        /// <summary>
        /// These two come from an assembly metatypedef file and use the metaclass form instead of a
        /// module class; they differ only in their suffix.
        /// </summary>
        public static readonly ResourceID RigDataEntityType = new ResourceID("[assembly:/_g2_assets/metatypes/rigdatadefinition.metatypedef?ZMetaRigData.metaclass].entitytype");
        public static readonly ResourceID RigDataTypeInfo = new ResourceID("[assembly:/_g2_assets/metatypes/rigdatadefinition.metatypedef?ZMetaRigData.metaclass].pc_typeinfo");

        public static readonly ResourceID RigBoneConstraintEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZBoneConstraintInfo.class].entitytype");
        public static readonly ResourceID RigBoneSpringEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZBoneSpringInfo.class].entitytype");
        public static readonly ResourceID RigBoneCollarEntityType = new ResourceID("[modules:/runtime.animation.moduleinfo?ZBoneCollarInfo.class].entitytype");

        /// <summary>
        /// Plain asset paths with no brackets and no suffix, unlike the other ResourceID entries
        /// here; both sit in the same templates folder.
        /// </summary>
        public static readonly ResourceID MetaAnimationRig = new ResourceID("assembly:/_g2_assets/templates/AnimationRigConcatenation.metanimrig");
        public static readonly ResourceID MetaRigData = new ResourceID("assembly:/_g2_assets/templates/RigDataConcatenation.metarigdata");
    }
}
