/*
 * Defines the base node of the debugger's graph model and the two-pass XML reading that all node
 * kinds share. DeserializeNodesRecursive builds the tree: it creates children through the context
 * by TypeName, links each child to its parent and registers nodes in the context's ID map.
 * DeserializeConnections must run afterwards, because it resolves input pins by looking up IDs in
 * that map. Subclasses override SetStateParameters to take live values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{

    [ModelNode("NODE_UNKNOWN_TYPE_ID")]
    public class Node
    {
        /// <summary>
        /// All bits set (4294967295); used to mark an unset or unconnected ID.
        /// </summary>
        public const uint INVALID_ID = 0xffffffff;
        public string Name { get; set; }
		public uint ID { get; set; }
		/// <summary>
		/// Null for the root. UpdateNodeStates walks these links upward to set Activated.
		/// </summary>
		public Node ParentNode { get; internal set; }
		public List<Pin> NodeInputs { get; internal set; }
		public List<Pin> ParameterInputs { get; internal set; }
		public List<Node> ChildNodes { get; internal set; }
		/// <summary>
		/// Set by AnimationGraph.UpdateNodeStates on each active node and all of its ancestors.
		/// </summary>
		public bool Activated { get; set; }

		public Node()
		{
			this.ChildNodes = new List<Node>();
			this.NodeInputs = new List<Pin>();
			this.ParameterInputs = new List<Pin>();

			this.ParentNode = null;
			this.Activated = false;
		}

        public virtual void DeserializeNodesRecursive(XmlNode xmlNode, SerializationContext context)
        {
            // get name
            XmlAttribute attrName = xmlNode.Attributes["Name"];
            if (attrName != null)
            {
                Name = attrName.Value;
            }

            // initialize id
            XmlAttribute attrId = xmlNode.Attributes["ID"];
            if (attrId != null)
            {
                // Convert.ToUInt32 throws on a non-numeric ID, unlike the TryParse used when
                // reading inputs.
                uint id = System.Convert.ToUInt32(attrId.Value);
                // The first node read with a given ID is kept in the map; a later duplicate still
                // gets the ID but isn't registered.
                if (!context.nodeIds.ContainsKey(id))
                {
                    context.nodeIds[id] = this;
                }
                ID = id;
            }

            // find all child nodes...
            System.Xml.XmlNodeList xmlNodeList = xmlNode.SelectNodes("Node[@TypeName]");
            // Only direct child Node elements that have a TypeName are built. They are added in
            // document order, and each is read depth first before its next sibling.
            foreach (System.Xml.XmlNode childXmlNode in xmlNodeList)
            {
                Node childNode = context.CreateNode(childXmlNode.Attributes["TypeName"].Value);
                G2Debug.Assert(childNode != null);

                // add to graph
                ChildNodes.Add(childNode);
                childNode.ParentNode = this;

                // serialize the child
                childNode.DeserializeNodesRecursive(childXmlNode, context);
            }
        }

        public virtual void DeserializeConnections(System.Xml.XmlNode xmlNode, SerializationContext context)
        {
            // find all of the input nodes
            int inputIndex = 0;
            int parameterIndex = 0;
            // Unnamed animation inputs are numbered by a counter that advances only for them. For
            // example, inputs named A, unnamed and unnamed become "A", "In 0" and "In 1". IDs that
            // fail to parse are skipped without advancing the counter.
            System.Xml.XmlNodeList xmlInputNodeList = xmlNode.SelectNodes("Input[@ID][@Type='Animation']");
            foreach (System.Xml.XmlNode xmlInputNode in xmlInputNodeList)
            {
                uint id = INVALID_ID;
                if (UInt32.TryParse(xmlInputNode.Attributes["ID"].Value, out id))
                {
                    G2Debug.Assert(id != INVALID_ID);

                    // initialize the name
                    XmlAttribute attrName = xmlInputNode.Attributes["Name"];
                    string name = ((attrName != null) ? attrName.Value : "In " + inputIndex++);

                    // find the node... it should be contained in the dictionary
                    G2Debug.Assert(context.nodeIds.ContainsKey(id));

                    // add it...
                    NodeInputs.Add(new Pin() { Name = name, Node = context.nodeIds[id] });
                }
            }

            // find all of the input nodes
            System.Xml.XmlNodeList xmlCpInputNodeList = xmlNode.SelectNodes("Input[@ID][@Type='Parameter']");
            foreach (System.Xml.XmlNode xmlInputNode in xmlCpInputNodeList)
            {
                uint id = INVALID_ID;
                // Unlike animation inputs, a parameter input may carry INVALID_ID, which gives a
                // pin with a null Node for an unconnected parameter. Any other ID must be in the
                // map, or the indexer throws.
                if (UInt32.TryParse(xmlInputNode.Attributes["ID"].Value, out id))
                {
                    // get the name
                    XmlAttribute attrName = xmlInputNode.Attributes["Name"];

                    // get the name...
                    string name = (attrName != null) ? attrName.Value : "CP " + parameterIndex++;

                    // find the node... it should be contained in the dictionary
                    Node containingNode = (id != INVALID_ID) ? context.nodeIds[id] : null;

                    // add it...
                    ParameterInputs.Add(new Pin() { Name = name, Node = containingNode });
                }
            }

            // deserialize the children's inputs

            // find all of the input nodes
            System.Xml.XmlNodeList xmlChildNodeList = xmlNode.SelectNodes("Node[@ID]");
            // The recursion reaches each child through the ID map, so a child without an ID
            // attribute, along with its subtree, gets no connections.
            foreach (System.Xml.XmlNode childXmlNode in xmlChildNodeList)
            {
                uint id = INVALID_ID;
                if (UInt32.TryParse(childXmlNode.Attributes["ID"].Value, out id))
                {
                    G2Debug.Assert(id != INVALID_ID);

                    // find the node...
                    G2Debug.Assert(context.nodeIds.ContainsKey(id));
                    Node childNode = context.nodeIds[id];

                    // serialize the child
                    childNode.DeserializeConnections(childXmlNode, context);
                }
            }
        }

        /// <summary>
        /// Does nothing by default. Subclasses that hold live values override it, and
        /// UpdateNodeStates calls it with each active node's decoded floats.
        /// </summary>
        public virtual void SetStateParameters(float[] parameters)
        {
        }

        /// <summary>
        /// An input slot: its display name and its source node, which is null for an unconnected
        /// parameter.
        /// </summary>
        public class Pin
        {
            public string Name;
            public Node Node;
        }

    }

}
