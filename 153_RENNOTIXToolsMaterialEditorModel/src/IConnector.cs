/*
 * Connectors are the typed ports of a node. The abstract base holds a name, an optional string
 * value, a list of connection Guids and a fixed kind. It finds its template by asking the owner's
 * node template for that kind and name. The template cache is NonSerialized and Owner is
 * XmlIgnore, so a loaded connector must get its Owner back before the template, the possible
 * values, the value type or the default value can resolve. InputConnector adds UI naming, a
 * priority and two exposure flags that notify the owner when they change. The other three
 * subclasses only fix the kind.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using System.Xml.Serialization;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [System.Serializable]
    public abstract class IConnector
    {
        /// <summary>
        /// Cached template. It stays null until it is resolved, and once it is set it is kept even
        /// if Owner changes later.
        /// </summary>
        [NonSerialized]
        private NodeTemplate.Connector connector;
        /// <summary>
        /// This is the nested enum declared below, not System.Type, because inside this class the
        /// nested name hides the system type.
        /// </summary>
        private readonly Type type;

        [XmlIgnore]
        public INode Owner
        { get; set; }

        /// <summary>
        /// The lookup runs only when Owner and its nodeTemplate are both set and nothing is cached
        /// yet. A lookup that returns null is tried again on the next read.
        /// </summary>
        public NodeTemplate.Connector ConnectorTemplate
        {
            get
            {
                if (Owner != null && Owner.nodeTemplate != null && connector == null)
                {
                    connector = Owner.nodeTemplate.GetConnectorFromName(type, Name);
                }
                return connector;
            }
        }

        public List<string> PossibleValues
        {
            get
            {
                if (ConnectorTemplate == null) return null;
                return ConnectorTemplate.PossibleValues;
            }
        }
        public string Value { get; set; }
        /// <summary>
        /// An explicit Value wins. Otherwise the template default is returned but not stored. For
        /// example, with Value null and DefaultValue "0.5" the result is "0.5" and Value stays
        /// null. With no template the result is the empty string.
        /// </summary>
        public string GetValue()
        {
            String value = Value;
            if (value == null)
            {
                if (ConnectorTemplate == null)
                    return String.Empty;

                value = ConnectorTemplate.DefaultValue;
            }
            return value;
        }
        public Type ConnectorType
        { get { return type; } }

        public string ValueType
        {
            get 
            {
                // "Undefined" is returned as a fallback whenever the template cannot be resolved.
                if (ConnectorTemplate == null) return "Undefined";

                return ConnectorTemplate.Type; 
            }
        }
        public string Name
        { get; set; }

        public List<Guid> ConnectionGuid
        { get; set; }

        public enum Type
        {
            Input,
            Output,
            Expose,
            Reference
        }


        /// <summary>
        /// Used when deserializing. Name, Owner and the template come later from the serializer and
        /// from INode.RebuildConnectorOwnership.
        /// </summary>
        public IConnector(Type type)
        {
            this.type = type;

            ConnectionGuid = new List<Guid>();
        }
        /// <summary>
        /// The connector argument must not be null, because Name is read from it. It is cached
        /// directly, so no lookup is needed later.
        /// </summary>
        public IConnector(INode owner, NodeTemplate.Connector connector, Type type)
        {
            this.Owner = owner;

            this.connector = connector;
            this.type = type;
            Name = connector.Name;

            ConnectionGuid = new List<Guid>();
        }
    }

    // ----------------------
    // --- INPUT Connector ---
    // ----------------------

    [System.Serializable]
    public sealed class InputConnector : IConnector
    {
        public float UserInterfacePriority;
        public string UserInterfaceName;

        private bool isExposed;
        private bool isExposedUnrolled;

        public InputConnector() : base(Type.Input)
        {
            isExposed = false;
            UserInterfaceName = null;  //default name is assigned when hooked in.
            UserInterfacePriority = 10;
        }

        /// <summary>
        /// UpdateUserInterfaceName runs here, so owner must be non-null and the template must be
        /// given at construction.
        /// </summary>
        public InputConnector(INode owner, NodeTemplate.Connector connector)
          : base(owner, connector, Type.Input)
        {
            isExposed = false;
            UserInterfacePriority = 10;
            UpdateUserInterfaceName();
        }

        /// <summary>
        /// The name is filled in only while it is null, so a name that was set or deserialized
        /// survives. In that case Owner and ConnectorTemplate must both be non-null. Example: owner
        /// "Mix1" and template "Color" give "Mix1_Color".
        /// </summary>
        public void UpdateUserInterfaceName()
        {
            if (UserInterfaceName == null)
            {
                UserInterfaceName = Owner.Name + "_" + ConnectorTemplate.Name;
            }
        }
        /// <summary>
        /// Turning exposure on stores the current default into Value, so the exposed value becomes
        /// explicit. Listeners hear about the change only when both the owner and the template are
        /// known.
        /// </summary>
        public bool IsExposed
        {
            get { return isExposed; }
            set
            {
                if (isExposed != value)
                {
                    isExposed = value;
                    if (isExposed && Value == null && ConnectorTemplate != null)
                    {
                        Value = GetValue();
                    }
                    if (Owner != null && ConnectorTemplate != null)
                    {
                        Owner.NotifyNodePropertyValueChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// This works like IsExposed but is tracked separately; setting one does not change the
        /// other.
        /// </summary>
        public bool IsExposedUnrolled
        {
            get { return isExposedUnrolled; }
            set
            {
                if (isExposedUnrolled != value)
                {
                    isExposedUnrolled = value;
                    if (isExposedUnrolled && Value == null && ConnectorTemplate != null)
                    {
                        Value = GetValue();
                    }

                    if (Owner != null && ConnectorTemplate != null)
                    {
                        Owner.NotifyNodePropertyValueChanged(this);
                    }
                }
            }
        }
    }

    // ----------------------
    // --- OUTPUT Connector ---
    // ----------------------

    [System.Serializable]
    public sealed class OutputConnector : IConnector
    {
        public OutputConnector()
          : base(Type.Output)
        {
        }
        public OutputConnector(INode owner, NodeTemplate.Connector connector)
          : base(owner, connector, Type.Output)
        {
        }
    }


    // ----------------------
    // --- EXPOSE Connector ---
    // ----------------------

    [System.Serializable]
    public sealed class ExposeConnector : IConnector
    {
        public ExposeConnector()
          : base(Type.Expose)
        {
        }
        public ExposeConnector(INode owner, NodeTemplate.Connector connector)
          : base(owner, connector, Type.Expose)
        {
        }
    }


    // ------------------------
    // --- REFERENCE Connector ---
    // ------------------------

    [System.Serializable]
    public sealed class ReferenceConnector : IConnector
    {
        public ReferenceConnector()
          : base(Type.Reference)
        {
        }
        public ReferenceConnector(INode owner, NodeTemplate.Connector connector)
          : base(owner, connector, Type.Reference)
        {
        }
    }


}
