using System;
using System.Collections.ObjectModel;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Windows.Controls
{
    /// <summary>
    /// An input pin signalled on an engine entity, with its parameter.
    /// </summary>
    public class PinSignalEventData : EventArgs
    {
        public PinSignalEventData(string name, object parameter)
        {
            Name = name;
            Parameter = parameter;
        }

        public string Name { get; private set; }
        public object Parameter { get; private set; }
    }

    public delegate void PinSignalEventHandler(EngineViewItem sender, PinSignalEventData e);

    /// <summary>
    /// The engine's D3D surface shown by the engine view.
    /// </summary>
    public struct SurfaceDesc
    {
        public long Handle;
        public uint Width;
        public uint Height;
    }

    /// <summary>
    /// An entity the engine view creates in the engine: its id, name, entity type and properties.
    /// </summary>
    public class EngineViewItem
    {
        private EntityID _id;
        private string _name;
        private ResourceID _typeId;
        private ObservableCollection<EngineViewItemProperty> _properties = new ObservableCollection<EngineViewItemProperty>();

        public EngineViewItem(EntityID id, string name, ResourceID typeId)
        {
            _id = id;
            _name = name;
            _typeId = typeId;
        }

        /// <summary>
        /// Raised by SignalInputPin; the engine view passes it on to the engine.
        /// </summary>
        public event PinSignalEventHandler PinSignal;

        public EntityID Id { get { return _id; } }
        public string Name { get { return _name; } }
        public ResourceID TypeId { get { return _typeId; } }
        public ObservableCollection<EngineViewItemProperty> Properties { get { return _properties; } }

        public void SignalInputPin(string name, object parameter)
        {
            if (PinSignal != null)
                PinSignal(this, new PinSignalEventData(name, parameter));
        }
    }
}
