/*
 * Holds the two snapping flags and the transformation mode as public fields, and copies them to or
 * from an EngineControllerList. Retrieve reads the engines' current state, and Apply pushes the
 * stored values back. Until Retrieve runs, both flags are off and the mode is Global.
 */
using RENNOTIX.ToolsBase.Model.Engine;

namespace RENNOTIX.Tools.Editor.Views.Engine {

    /// <summary>
    /// The engine view's manipulation settings kept in the user settings between sessions
    /// (the scene-independent counterpart of SceneSpecificEngineControllerSettings).
    /// </summary>
    public class EngineControllerSettings {
        /// <summary>
        /// Only these three values are written; any other snapping state on the engines is left as
        /// it is.
        /// </summary>
        public void ApplyToEngineControllers(EngineControllerList engines) {
            engines.Snapping.PositionSnappingEnabled = PositionSnappingEnabled;
            engines.Snapping.AngleSnappingEnabled = AngleSnappingEnabled;
            engines.TransformationMode = TransformationMode;
        }
        public void RetrieveFromEngineControllers(EngineControllerList engines) {
            PositionSnappingEnabled = engines.Snapping.PositionSnappingEnabled;
            AngleSnappingEnabled = engines.Snapping.AngleSnappingEnabled;
            TransformationMode = engines.TransformationMode;
        }

        public bool PositionSnappingEnabled = false;
        public bool AngleSnappingEnabled = false;
        public TransformationMode TransformationMode = TransformationMode.Global;
    }
}
