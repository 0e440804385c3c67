using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// User options of the engine connection and the engine camera, shared by every engine controller.
    /// The editor stores them through its settings registry.
    /// </summary>
    public sealed class EngineUserOptions : Singleton<EngineUserOptions>
    {
        private EngineUserOptions()
        {
            G2CameraMode = new ObservableProperty<G2CameraMode>(Engine.G2CameraMode.Fly);
            CameraControlType = new ObservableProperty<CameraControlType>(Engine.CameraControlType.G2);
            ZoomToPivotDistance = new ObservableProperty<float>(0.0f);
        }

        /// <summary>
        /// Claims a console target automatically, by force when another user holds it.
        /// </summary>
        [Category("Engine")]
        public bool SmartConnect { get; set; }

        /// <summary>
        /// Tells a console engine this machine's address on the console's subnet.
        /// </summary>
        [Category("Engine")]
        public bool AutodetectHostAddress { get; set; }

        /// <summary>
        /// Moves the camera to the selected entities whenever the selection changes.
        /// </summary>
        [Category("Engine")]
        public bool AutoZoomSelection { get; set; }

        [Browsable(false)]
        public ObservableProperty<G2CameraMode> G2CameraMode { get; private set; }

        [Browsable(false)]
        public ObservableProperty<CameraControlType> CameraControlType { get; private set; }

        [Browsable(false)]
        public ObservableProperty<float> ZoomToPivotDistance { get; private set; }
    }
}
