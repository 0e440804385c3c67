/*
 * Maps entity type names to functions that build graph element customizations. The private
 * constructor fills the table once. GetCustomization looks up a type name, lets the data first
 * re-point its entity to an exposed interface of that type, and then invokes the stored function.
 * Unknown names return null. RegisterCustomization refuses a name that is already present, so the
 * first function registered under a name is the one that stays.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public sealed class ElementGadgetCustomizationFactory : Singleton<ElementGadgetCustomizationFactory>
    {
        /// <summary>
        /// Return values of these calls are discarded. If a name appeared twice here, the second
        /// registration would be silently dropped.
        /// </summary>
        private ElementGadgetCustomizationFactory() 
        {
            // container entities
            RegisterCustomization("ZStateProxyEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZStateProxyEntity(data); });
            RegisterCustomization("ZStateEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZStateEntity(data); });

            RegisterCustomization("ZValueBool_Operation", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZValueBool_Operation(data); });
            RegisterCustomization("ZValueInt_Evaluation", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZValueInt_Evaluation(data); });
            RegisterCustomization("ZValueFloat", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZValueFloat(data); });
            RegisterCustomization("ZValueInt", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZValueInt(data); });
            RegisterCustomization("ZValueVector3", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZValueVector3(data); });

            RegisterCustomization("ZDramaActorEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZDramaActorEntity(data); });

            // The volume trigger listener has its own class. It reads m_bEnabled and
            // m_bDebugTriggerState rather than a single bool property.
            RegisterCustomization("ZVolumeTriggerListenerEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZVolumeTriggerListenerEntity(data); });
            RegisterCustomization("ZActorTensionEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZActorTensionEntity(data); });
            RegisterCustomization("ZTimerEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZTimerEntity(data); });
            // ZConditionalTimerEntity is a separate key but builds the same customization class as
            // ZTimerEntity.
            RegisterCustomization("ZConditionalTimerEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZTimerEntity(data); });
            RegisterCustomization("ZRandomTimerEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZRandomTimerEntity(data); });
            RegisterCustomization("ZActorItemAction", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZActorItemAction(data); });
            RegisterCustomization("ZAccessoryItemProxy", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZAccessoryItemProxy(data); });
            RegisterCustomization("ZTrackConnectorEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZTrackConnectorEntity(data); });
            RegisterCustomization("ZSpatialRangeCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZSpatialRangeCondition(data); });

            RegisterCustomization("ZSmuggleSituationEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZSmuggleSituationEntity(data); });
            RegisterCustomization("ZEscortSituationEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZEscortSituationEntity(data); });
            RegisterCustomization("ZSpeakEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZSpeakEntity(data); });
            RegisterCustomization("ZBehaviorTransition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_ZBehaviorTransition(data); });

            // condition entities
            RegisterCustomization("ZValueBool", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });

            RegisterCustomization("ZInvertedCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });

            RegisterCustomization("ZActorCanSeeCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActorAccessoryItemCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActorItemCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActorKeywordCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActorVariationCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZBodyDumpCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZHeroItemCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZKeywordCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZTriggeredCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            // This is the only condition in the table that reads m_bActive instead of m_bValue.
            RegisterCustomization("ZContractGameChangerCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bActive"); });

            RegisterCustomization("ZActBehaviorStateCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActBehaviorApproachDistanceStateCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZConditionListEntity", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZApproachCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
            RegisterCustomization("ZActStateCondition", (ElementGadgetCustomizationData data) => { return new ElementCustomization_SingleBoolStateVisualizer(data, "m_bValue"); });
        }

        public IElementGadgetCustomization GetCustomization(string entityType, ElementGadgetCustomizationData data)
        {
            // Types without a registered function get no customization, and callers receive null.
            if (IsContained(entityType))
            {
                // The entity type name doubles as the exposed interface type to look for, and the
                // result is ignored. It must run before the constructor, because constructors such
                // as the volume listener's subscribe to data.Entity right away. If resolution
                // fails, they see the source entity.
                data.TryResolvingAsExposedInterface(entityType);
                // Each call invokes the stored function, which in every registration above builds
                // a new customization instance.
                return this.elementGadgetCustomizationConstructors[entityType](data); // means instantiate
            }
            return null;
        }

        /// <summary>
        /// Returns true when the name was added and false when it was already present. In that case
        /// the existing function is kept. A null name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public bool RegisterCustomization(string entityType, Func<ElementGadgetCustomizationData, IElementGadgetCustomization> customization)
        {
            if (!IsContained(entityType))
            {
                this.elementGadgetCustomizationConstructors.Add(entityType, customization);
                return true;
            }
            return false;
        }

        private bool IsContained(string entityType)
        {
            return this.elementGadgetCustomizationConstructors.ContainsKey(entityType);
        }

        /// <summary>
        /// The dictionary uses the default string comparer, so type names must match exactly,
        /// including case.
        /// </summary>
        private readonly Dictionary<string, Func<ElementGadgetCustomizationData, IElementGadgetCustomization>> elementGadgetCustomizationConstructors = new Dictionary<string, Func<ElementGadgetCustomizationData, IElementGadgetCustomization>>();
    }
}
