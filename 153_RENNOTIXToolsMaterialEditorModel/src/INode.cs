/*
 * Nodes of the material graph hold four lists of connectors, one per kind. They also carry display
 * data (name, caption, position, comment and a Guid tag) and an event that InputConnector raises
 * when an exposure flag changes. In this base class nodeTemplate always returns null and ignores
 * assignment, so connectors can resolve templates only on a subclass that overrides it. Lookups by
 * name compare against each connector's template name, so a connector without a template is never
 * found. After loading or undo/redo, RebuildConnectorOwnership must run before connectors can
 * resolve anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System.Xml.Serialization;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    [XmlInclude(typeof(Node))]
    public abstract class INode
    {
        /// <summary>
        /// The field starts empty rather than null, so the getter falls back to Name only after
        /// null has been assigned.
        /// </summary>
        private string displayName = String.Empty;
        public event NodePropertyChangedEventHandler NodePropertyValueChanged;
        public float UserInterfacePriority = 10;
        public bool ShowInUserInterface = true;

        public virtual bool IsCopyable()
        {
            return true;
        }
        /// <summary>
        /// When the field is null, the getter copies Name into it and keeps that copy. Example:
        /// after DisplayName = null with Name "Add" it returns "Add", and later renames of Name no
        /// longer show.
        /// </summary>
        public string DisplayName
        {
            set
            {
                displayName = value;
            }
            get
            {
                return displayName != null ? displayName : (displayName = Name);
            }
        }
        public string Name
        { get; set; }
        /// <summary>
        /// Example: with BasicView true and DisplayName "Add" the caption is "/\ Add". With
        /// BasicView false it is "\/ Add".
        /// </summary>
        public string Caption
        {
            get
            {
                return (BasicView ? "/\\ " : "\\/ ") + DisplayName;
            }
        }
        public PointD Position
        { get; set; }
        public Guid Tag
        { get; set; }
        public bool BasicView
        { get; set; }
        public string Comment
        { get; set; }
        [XmlIgnore]
        public bool IsDeletable
        {
            // The cast means that calling this on an INode that is not a Node throws
            // InvalidCastException.
            get
            {
                return ((Node)this).sNodeTemplate != "Rasterizer"; //Those things you can't delete
            }
        }
        [XmlIgnore]
        virtual public NodeTemplate nodeTemplate
        { 
            get { return null; }
            set { }
        }

        /// <summary>
        /// Matching uses the template name, not the connector's Name property. The first match
        /// wins, and null means no match.
        /// </summary>
        public InputConnector GetInputConnectorFromName(String name)
        {
            return
              inputConnectors.FirstOrDefault(connector => connector.ConnectorTemplate != null && connector.ConnectorTemplate.Name == name);
        }
        public OutputConnector GetOutputConnectorFromName(String name)
        {
            return
              outputConnectors.FirstOrDefault(connector => connector.ConnectorTemplate != null && connector.ConnectorTemplate.Name == name);
        }
        public ExposeConnector GetExposeConnectorFromName(String name)
        {
            return
              exposeConnectors.FirstOrDefault(connector => connector.ConnectorTemplate != null && connector.ConnectorTemplate.Name == name);
        }
        public ReferenceConnector GetReferenceConnectorFromName(String name)
        {
            return
              referenceConnectors.FirstOrDefault(connector => connector.ConnectorTemplate != null && connector.ConnectorTemplate.Name == name);
        }
        /// <summary>
        /// Any value outside the four enum members reaches the assert and returns null.
        /// </summary>
        public IConnector GetConnectorFromName(IConnector.Type type, String name)
        {
            switch (type)
            {
                case IConnector.Type.Expose:
                    return GetExposeConnectorFromName(name);
                case IConnector.Type.Input:
                    return GetInputConnectorFromName(name);
                case IConnector.Type.Output:
                    return GetOutputConnectorFromName(name);
                case IConnector.Type.Reference:
                    return GetReferenceConnectorFromName(name);
            }
            G2Debug.Assert(false);
            return null;
        }

        [Serializable]
        public sealed class InputConnectors : List<InputConnector> { }
        [Serializable]
        public sealed class OutputConnectors : List<OutputConnector> { }
        [Serializable]
        public sealed class ExposeConnectors : List<ExposeConnector> { }
        [Serializable]
        public sealed class ReferenceConnectors : List<ReferenceConnector> { }

        public InputConnectors inputConnectors;
        public OutputConnectors outputConnectors;
        public ExposeConnectors exposeConnectors;
        public ReferenceConnectors referenceConnectors;

        /// <summary>
        /// Used by the serializer. BasicView stays false and displayName stays empty, so
        /// DisplayName returns "" rather than Name until it is set.
        /// </summary>
        protected INode()
        {
            Comment = string.Empty;
            Position = PointD.Empty;
            Name = string.Empty;

            inputConnectors = new InputConnectors();
            outputConnectors = new OutputConnectors();
            exposeConnectors = new ExposeConnectors();
            referenceConnectors = new ReferenceConnectors();
        }
        /// <summary>
        /// Here both names start equal and the node begins in basic view.
        /// </summary>
        protected INode(String /*TypeName*/ name)
        {
            Comment = string.Empty;
            Position = PointD.Empty;
            Name = name;
            displayName = name;
            BasicView = true;

            inputConnectors = new InputConnectors();
            outputConnectors = new OutputConnectors();
            exposeConnectors = new ExposeConnectors();
            referenceConnectors = new ReferenceConnectors();
        }

        /// <summary>
        /// Updates the connector ownership.
        /// For those users who re-built their graph via undo/redo or load, we need to 
        /// reconstruct the owner-relationships inside the connectors (which is not serialized).
        /// </summary>
        public void RebuildConnectorOwnership()
        {
            // Input connectors also get their UI name filled in. This has to follow the Owner
            // assignment, and it needs nodeTemplate to be resolvable at that point.
            foreach (InputConnector connector in inputConnectors)
            {
                connector.Owner = this;
                connector.UpdateUserInterfaceName();
            }
            foreach (OutputConnector connector in outputConnectors) { connector.Owner = this; }
            foreach (ExposeConnector connector in exposeConnectors) { connector.Owner = this; }
            foreach (ReferenceConnector connector in referenceConnectors) { connector.Owner = this; }
        }
        /// <summary>
        /// The event is raised only when someone subscribes. It is called from the InputConnector
        /// exposure setters.
        /// </summary>
        public void NotifyNodePropertyValueChanged(InputConnector connector)
        {
            if (NodePropertyValueChanged != null)
            {
                NodePropertyValueChanged(connector);
            }
        }
    }
}
