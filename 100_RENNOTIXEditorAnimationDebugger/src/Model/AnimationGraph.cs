/*
 * Builds a debugger model of an animation graph from an XML document, then applies live activity
 * data to it. Create checks for a Root element, and the private constructor reads the XML in two
 * passes. The first pass builds the node tree and registers each node by ID. The second wires up
 * inputs through that ID map, which then becomes Nodes. UpdateNodeStates decodes a base64 list of
 * active nodes and compares it with the previous list; when they differ it flips Activated flags
 * along parent chains, pushes parameters into nodes and raises NodeStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
    public class AnimationGraph : Node
    {
        /// <summary>
        /// Raised at most once per UpdateNodeStates call, and only when the active-node list
        /// differs from the previous one.
        /// </summary>
        public event NodeStateChangedEventHandler NodeStateChanged;

        /// <summary>
        /// Maps node IDs to nodes. After construction this is the map filled while reading the XML,
        /// and UpdateNodeStates resolves the IDs it receives here.
        /// </summary>
        public Dictionary<uint, Node> Nodes
        {
            get { return _dictionary; }
            internal set { _dictionary = value; }
        }

        /// <summary>
        /// Stays null unless the root element carries a Hash attribute of exactly 32 characters.
        /// </summary>
        public byte[] Hash
        {
            get { return _hash; }
        }

        /// <summary>
        /// Request IDs mapped to names, read from the Requests/Request elements under the root.
        /// </summary>
        public Dictionary<uint, string> Requests
        {
            get { return _requests; }
        }

        public static AnimationGraph Create(System.Xml.XmlDocument doc)
        {
            // FirstChild is the first node of any kind, so a document that starts with an XML
            // declaration or a comment yields null here. So does a root element with any name
            // other than Root.
            System.Xml.XmlNode xmlRoot = doc.FirstChild;
            return (xmlRoot != null && xmlRoot.Name == "Root") ?
                new AnimationGraph(xmlRoot) : null;
        }

        public override void DeserializeNodesRecursive(System.Xml.XmlNode xmlNode, SerializationContext context)
        {
            // get the hash from the root node
            System.Xml.XmlAttribute attrHash = xmlNode.Attributes["Hash"];
            // Needs exactly 32 hex digits, two per byte of the 16-byte hash; any other length
            // leaves _hash null.
            if (attrHash != null && attrHash.Value.Length == 2 * 16)
            {
                _hash = new byte[16];

                for (int i = 0; i < 16; i++)
                {
                    // Each pair is parsed as base 16, so the digits "1f" at positions 0 and 1
                    // become byte 31 at index 0. A non-hex pair makes Convert.ToByte throw, which
                    // aborts graph creation.
                    _hash[i] = System.Convert.ToByte(attrHash.Value.Substring(i * 2, 2), 16);
                }
            }
            // Set before the base call, which overwrites it when the root has a Name attribute, so
            // "Root" is only the fallback.
            Name = "Root";

            // populate the request map
            System.Xml.XmlNodeList xmlRequestList = xmlNode.SelectNodes("Requests/Request[@Name][@ID]");
            foreach (System.Xml.XmlNode xmlRequest in xmlRequestList)
            {
                uint id = INVALID_ID;
                // The XPath selects only requests that carry both Name and ID. IDs that don't
                // parse as uint are skipped, and a repeated ID keeps the last name.
                if (UInt32.TryParse(xmlRequest.Attributes["ID"].Value, out id))
                {
                    _requests[id] = xmlRequest.Attributes["Name"].Value;
                }
            }

            // deserialize normally...
            base.DeserializeNodesRecursive(xmlNode, context);
        }

        /// <summary>
        /// Returns true only when the decoded list differs from the previous call's list in order,
        /// IDs or parameter values. A null ActiveNodesBase64 counts as no active nodes.
        /// </summary>
        public bool UpdateNodeStates(AnimationGraphData data)
        {
            bool changed = false;

            List<NodeState> newNodes = new List<NodeState>();
            if (data.ActiveNodesBase64 != null)
            {
                // Invalid base64 makes FromBase64String throw FormatException.
                Byte[] activeNodesBytes = System.Convert.FromBase64String(data.ActiveNodesBase64);
                using (MemoryStream ms = new MemoryStream(activeNodesBytes))
                {
                    BinaryReader br = new BinaryReader(ms);
                    // Each record is a UInt16 node ID, a UInt16 count, then that many floats, read
                    // little-endian by BinaryReader. For example, ID 5 with 2 parameters takes 2 +
                    // 2 + 8 = 12 bytes. A record cut short makes the reader throw
                    // EndOfStreamException.
                    while (ms.Position < ms.Length)
                    {
                        UInt16 id = br.ReadUInt16();
                        UInt16 numStates = br.ReadUInt16();
                        float[] stateArray = new float[numStates];
                        for (UInt16 i = 0; i < numStates; ++i)
                        {
                            stateArray[i] = br.ReadSingle();
                        }
                        newNodes.Add(new NodeState() { ID = id, Parameters = stateArray });
                    }
                }
            }

            // Determine whether the node states have changed
            if (!SequenceEqual(_currentNodeStates, newNodes))
            {
                // Something has changed; work out what...
                changed = true;

                // Deactivate all of the old active nodes
                if (_currentNodeStates != null)
                {
                    // All old nodes and their ancestors are cleared before any new ones are set.
                    // This way an ancestor shared by an old and a new node ends up active; doing
                    // it in the reverse order would switch it off.
                    foreach (uint id in _currentNodeStates.Select(e => e.ID))
	                {
                        // The dictionary indexer throws KeyNotFoundException for an ID that isn't
                        // in Nodes; the lookup of new IDs below behaves the same way.
                        Node node = this.Nodes[id];
                        do
                        {
                            node.Activated = false;
                            node = node.ParentNode;
                        }
                        while (node != null);
	                }
                }

                // Activate all of the new active nodes and set their parameters
                foreach (NodeState newState in newNodes)
                {
                    Node node = Nodes[newState.ID];

                    // set the parameters
                    node.SetStateParameters(newState.Parameters);

                    // activate it and its ancestors
                    do
                    {
                        // The walk climbs all the way to the root, so the root and every ancestor
                        // of an active node are marked active.
                        node.Activated = true;
                        node = node.ParentNode;
                    }
                    while (node != null);
                }

                // update the node list
                _currentNodeStates = newNodes;
            }

            // notify event listeners if necessary
            if (changed && NodeStateChanged != null)
            {
                NodeStateChanged(this, new NodeStateChangedEventArgs());
            }

            return changed;
        }

        private byte[] _hash;
		/// <summary>
		/// Starts empty rather than null, so a first update with no active nodes compares equal and
		/// reports no change.
		/// </summary>
		private List<NodeState> _currentNodeStates = new List<NodeState>();
        private Dictionary<uint, Node> _dictionary = new Dictionary<uint, Node>();
        private Dictionary<uint, string> _requests = new Dictionary<uint, string>();

        private AnimationGraph(System.Xml.XmlNode xmlRoot)
        {
            // The context collects the ID map that both passes share.
            SerializationContext context = new SerializationContext();

            DeserializeNodesRecursive(xmlRoot, context);
            // Must run after the node pass, because connections look up their source nodes by ID
            // in the map that pass fills, including nodes that appear later in the XML.
            DeserializeConnections(xmlRoot, context);

            // Replaces the empty dictionary created by the field initializer.
            Nodes = context.nodeIds;
        }

        /// <summary>
        /// Wraps Enumerable.SequenceEqual so that two nulls match and a single null never does.
        /// Elements are compared in order using NodeState.Equals.
        /// </summary>
        private bool SequenceEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null && second == null)
            {
                return true; // agreed
            }
            else if (first == null)
            {
                return false; // first is null and second isn't...
            }
            else if (second == null)
            {
                return false; // second is null and first isn't...
            }
            else
            {
                return first.SequenceEqual(second);
            }
        }

        /// <summary>
        /// One decoded record: a node ID and its parameter values.
        /// </summary>
        public class NodeState : IEquatable<NodeState>
        {
            public uint ID;
            public float[] Parameters;
            /// <summary>
            /// Two states are equal when their IDs match and their parameter arrays are either the
            /// same array or both non-null with equal elements in the same order. For example,
            /// {1.0, 2.0} equals {1.0, 2.0} but not {2.0, 1.0}.
            /// </summary>
            public bool Equals(NodeState other)
            {
                if (Object.ReferenceEquals(other, null))
                {
                    return false;
                }
                if (Object.ReferenceEquals(this, other))
                {
                    return true;
                }
                
                if (!this.ID.Equals(other.ID)) // fast check
                {
                    return false;
                }

                if (Object.ReferenceEquals(this.Parameters, other.Parameters))
                {
                    return true;
                }
                else
                {
                    return this.Parameters != null &&
                        other.Parameters != null &&
                        this.Parameters.SequenceEqual(other.Parameters);
                }
            }

            public override int GetHashCode()
            {
                return this.ID.GetHashCode() ^ (this.Parameters == null ? 0 : this.Parameters.GetHashCode());
            }
        }
    }

}
