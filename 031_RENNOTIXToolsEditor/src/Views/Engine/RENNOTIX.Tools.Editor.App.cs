/*
 * Supplies engine-viewport editor support: dropdown choices for property-grid entries, scene-level
 * engine settings and a viewport event payload. The converter resolves its choices from the
 * ViewportController held in the edited PropertyBag's Tag. The settings class copies the camera
 * transform and two postfilter references between itself and an EngineControllerList, storing each
 * reference as text in "id" or "id,exposed" form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.Engine;

namespace RENNOTIX.Tools.Editor.Views.Engine {

    internal sealed class MultipleChoiceTypeConverter : StringConverter {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
        }
        /// <summary>
        /// Looks up the mapping by the property's own name and offers its display names as the
        /// choices; Instance must be a PropertyBag whose Tag is a ViewportController, or the casts
        /// throw.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            var propertyBag = (PropertyBag)context.Instance;
            var propertyDescriptor = context.PropertyDescriptor;

            var viewportController = (ViewportController)propertyBag.Tag;
            var viewportRuntimeParameterMapping = viewportController.ViewportRuntimeParameterMappings.GetMapping(propertyDescriptor.Name);

            return new TypeConverter.StandardValuesCollection((ICollection)viewportRuntimeParameterMapping.OptionDisplayNames);
        }
    }

    public class SceneSpecificEngineControllerSettings {
        public void ApplyToEngineControllers(EngineControllerList engines) {
            engines.Camera.DefaultCameraWorldTransform = DefaultCameraWorldTransform;
            // Empty means no postfilter was stored, so the engine's current one is left unchanged
            // rather than cleared.
            if (!string.IsNullOrEmpty(ActivePostfilterWhileStopped)) {
                EntityReference activePostfilterStopped = EntityRefFromString(ActivePostfilterWhileStopped);
                engines.ActivePostfilterWhileStopped = activePostfilterStopped;
            }
            if (!string.IsNullOrEmpty(ActivePostfilterWhileNotStopped)) {
                EntityReference activePostfilterWhileNotStopped = EntityRefFromString(ActivePostfilterWhileNotStopped);
                engines.ActivePostfilterWhileNotStopped = activePostfilterWhileNotStopped;
            }
        }
        public void RetrieveFromEngineControllers(EngineControllerList engines) {
            DefaultCameraWorldTransform = engines.Camera.DefaultCameraWorldTransform;
            ActivePostfilterWhileStopped = EntityRefToString(engines.ActivePostfilterWhileStopped);
            ActivePostfilterWhileNotStopped = EntityRefToString(engines.ActivePostfilterWhileNotStopped);
        }

        private static EntityReference EntityRefFromString(string s) {
            // Exactly two tokens split into an ID and an exposed entity, so "abc,cam" gives ID
            // "abc" and exposed "cam"; "abc,a,b" has three tokens and is passed whole as the ID.
            var tokens = s.Split(',');
            if (tokens.Length == 2) {
                return new EntityReference(new EntityID(tokens[0]), tokens[1]);
            } else {
                return new EntityReference(new EntityID(s));
            }
        }

        private static string EntityRefToString(EntityReference r) {
            // Writes the form EntityRefFromString reads back.
            if (r.exposedEntity != null && r.exposedEntity != "") {
                return r.entityID.ToString() + "," + r.exposedEntity;
            } else {
                return r.entityID.ToString();
            }
        }

        /// <summary>
        /// Defaults used until RetrieveFromEngineControllers overwrites them.
        /// </summary>
        public Matrix43 DefaultCameraWorldTransform = EngineHelpers.DEFAULT_CAMERA_INITIAL_TRANSFORM;
        public string ActivePostfilterWhileStopped = "";
        public string ActivePostfilterWhileNotStopped = "";
    }

    public class ViewportEventArgs : EventArgs {
        /// <summary>
        /// The settings object is kept as given and exposed read-only.
        /// </summary>
        public ViewportEventArgs(ViewportSettings settings) {
            m_settings = settings;
        }
        public ViewportSettings Settings {
            get { return m_settings; }
        }
        private readonly ViewportSettings m_settings;
    }
}
