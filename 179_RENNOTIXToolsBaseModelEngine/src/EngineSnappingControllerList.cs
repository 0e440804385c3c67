using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.G2Utility;
using System.ComponentModel;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Base;
namespace RENNOTIX.ToolsBase.Model.Engine
{
    // IMPORTANT: Any types used in property operations must be statically registered in EngineMarshallingControllerList's constructor
    /// <summary>
    /// Provides engine operations relating to entity snapping over each connection
    /// </summary>
    public class EngineSnappingControllerList : ManagedStrictDisposable, IEngineSnappingController, IEngineSnappingControllerList, IEngineRemotePropertyHost, INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers are kept in a private field so the public RaisePropertyChanged can invoke them.
        /// </summary>
        private PropertyChangedEventHandler myPropertyChangedHandler;

        private readonly EngineControllerList list;

        private readonly EngineRemoteProperty<bool> positionSnappingEnabled;
        private readonly EngineRemoteProperty<uint> sourceSnapTypes;
        private readonly EngineRemoteProperty<uint> targetSnapTypes;
        private readonly EngineRemoteProperty<bool> useAxisConstraintsForSnapping;
        private readonly EngineRemoteProperty<bool> angleSnappingEnabled;
        private readonly EngineRemoteProperty<float> angleSnappingIncrement;

        internal EngineSnappingControllerList(EngineControllerList list)
        {
            this.list = list;

            // Each name string must match a public property of this class, because
            // RaisePropertyChanged asserts that by reflection. The fourth argument is the value
            // returned until a setter runs.
            positionSnappingEnabled = new EngineRemoteProperty<bool>(list, this, "PositionSnappingEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            // Source and target type sets start from different defaults, 7 and 287.
            sourceSnapTypes = new EngineRemoteProperty<uint>(list, this, "SourceSnapTypes", 7u, EngineRemotePropertyFlags.ActiveEngineOnly);
            targetSnapTypes = new EngineRemoteProperty<uint>(list, this, "TargetSnapTypes", 287u, EngineRemotePropertyFlags.ActiveEngineOnly);
            useAxisConstraintsForSnapping = new EngineRemoteProperty<bool>(list, this, "UseAxisConstraintsForSnapping", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            angleSnappingEnabled = new EngineRemoteProperty<bool>(list, this, "AngleSnappingEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            // The default of 5 already lies inside the 0 to 360 range the setter enforces.
            angleSnappingIncrement = new EngineRemoteProperty<float>(list, this, "AngleSnappingIncrement", 5.0f, EngineRemotePropertyFlags.ActiveEngineOnly);
        }

        /// <summary>
        /// Raised when any property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { myPropertyChangedHandler += value; }
            remove { myPropertyChangedHandler -= value; }
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">The name of the property whose value has changed</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // Ensure the implementation has this property
            G2Debug.Assert(this.GetType().GetProperty(propertyName) != null);

            // With no subscribers the notification is skipped.
            if (myPropertyChangedHandler != null)
            {
                myPropertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Toggles whether positional snapping is enabled or not
        /// </summary>
        public bool PositionSnappingEnabled
        {
            get
            {
                return positionSnappingEnabled.Value;
            }
            set
            {
                positionSnappingEnabled.Value = value;
            }
        }

        /// <summary>
        /// The types of geometry to allow snapping from
        /// </summary>
        public uint SourceSnapTypes
        {
            get
            {
                return sourceSnapTypes.Value;
            }
            set
            {
                // Any uint is stored unchecked, unlike the angle increment.
                sourceSnapTypes.Value = value;
            }
        }

        /// <summary>
        /// The types of geometry allowed for snapping to
        /// </summary>
        public uint TargetSnapTypes
        {
            get
            {
                return targetSnapTypes.Value;
            }
            set
            {
                targetSnapTypes.Value = value;
            }
        }

        /// <summary>
        /// Toggle viewport axis constraints when making snap calculations
        /// If enabled, locks potential snap source objects from moving in the axis direction
        /// </summary>
        public bool UseAxisConstraintsForSnapping
        {
            get
            {
                return useAxisConstraintsForSnapping.Value;
            }
            set
            {
                useAxisConstraintsForSnapping.Value = value;
            }
        }

        /// <summary>
        /// Toggles whether angle snapping is enabled or not
        /// </summary>
        public bool AngleSnappingEnabled
        {
            get
            {
                return angleSnappingEnabled.Value;
            }
            set
            {
                angleSnappingEnabled.Value = value;
            }
        }

        /// <summary>
        /// Angle to snap objects to
        /// </summary>
        public float AngleSnappingIncrement
        {
            get
            {
                return angleSnappingIncrement.Value;
            }
            set
            {
                // The value is clamped before it is stored, so the getter can differ from what was
                // set. 400 stores 360, -15 stores 0, and 22.5 stays 22.5. Zero is accepted.
                angleSnappingIncrement.Value = G2Math.Clamp(value, 0.0f, 360.0f);
            }
        }

        protected override void DisposeManagedResources()
        {
        }
    }
}
