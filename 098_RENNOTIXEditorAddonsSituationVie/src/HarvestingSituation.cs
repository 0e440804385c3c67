/*
 * Mirrors two boolean live-debug properties of one entity into isRunning and isEnabled, and raises
 * ActiveChanged whenever either value flips. SubscribeToLiveUpdate registers the update handler
 * with the shared LiveDebugManager and runs it once right away. UnsubscribeFromLiveUpdate removes
 * that same handler for targetEntity.
 */
using System;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Addons.SituationView {
    internal class HarvestingSituation {
        public delegate void ActiveChangedHandler();

        public event ActiveChangedHandler ActiveChanged;

        /// <summary>
        /// Both the subscribe and unsubscribe calls pass this entity, so it should hold the same
        /// entity when unsubscribing as it did when subscribing.
        /// </summary>
        public Entity targetEntity;

        public bool isRunning;
        public bool isEnabled;

        ///////////////////////////////////////////////////////////////////////////////////////////////////
        public HarvestingSituation(Entity targetEntity) {
            this.targetEntity = targetEntity;

            // Both flags start false, so the first update raises ActiveChanged only if a live
            // value reads true.
            isRunning = false;
            isEnabled = false;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////
        public void SubscribeToLiveUpdate() {
            Singleton<LiveDebugManager>.Instance.Subscribe(targetEntity, UpdateEntityEventHandler);
            // Runs the handler once so the flags reflect current values without waiting for the
            // next live update.
            UpdateEntityEventHandler(targetEntity);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////
        public void UnsubscribeFromLiveUpdate() {
            Singleton<LiveDebugManager>.Instance.Unsubscribe(targetEntity, UpdateEntityEventHandler);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////
        void UpdateEntityEventHandler(Entity entity) {
            bool isRaiseActiveChanged = false;

            // A null value leaves the flag as it is. A non-null value is cast to bool, so a value
            // of any other type throws.
            object liveValue = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsRunning");
            if(liveValue != null) {
                if(isRunning != (bool)liveValue) {
                    isRunning = (bool)liveValue;
                    isRaiseActiveChanged = true;
                }
            }

            liveValue = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsEnabled");
            if(liveValue != null) {
                if (isEnabled != (bool)liveValue) {
                    isEnabled = (bool)liveValue;
                    isRaiseActiveChanged = true;
                }
            }

            // Raises a single event per update, even when both flags changed.
            if (isRaiseActiveChanged) {
                RaiseActiveChanged();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////
        void RaiseActiveChanged() {
            // Skips raising the event when no handler is attached.
            if(ActiveChanged != null) {
                ActiveChanged();
            }
        }
    }
}
