/*
 * Holds a material graph as two node/connection sets, one for the pixel shader and one for the
 * vertex shader, and keeps them consistent while they are edited, loaded and upgraded. Each
 * connection carries a Guid Tag, and the connectors at both ends list that Guid in ConnectionGuid;
 * the add and remove methods update both sides so the link can be rebuilt from either. Load
 * patches the XML, deserializes it, repairs names, attaches the document's own PSIn/VSOut
 * templates, rebuilds pins and connection endpoints, runs version upgrades and finally prunes
 * connections that no connector refers to. Any edit sets the modified flag, which Save clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	[Serializable]
	public class MaterialDocument
	{
        /// <summary>
        /// Version written into loaded documents once their upgrades have run; Load compares the
        /// stored version against 0 and 1 to choose upgrades.
        /// </summary>
        public static int CURRENT_VERSION = 2;
        public static readonly string tessellatorTemplateName = "Tessellator";

		/// <summary>
		/// File the document was loaded from; null for a new document, which makes Name return
		/// "Untitled".
		/// </summary>
		private ResourceID m_FileID = null;

		private bool m_bModified = false;
        /// <summary>
        /// Only written through the GUILayout setter; nothing in this class reads it.
        /// </summary>
        private string m_sGUILayout = string.Empty;
        private bool m_bTessellation = false;
        /// <summary>
        /// Stays 0 when the XML has no version element, so such files are treated as the oldest
        /// format and get every upgrade in Load.
        /// </summary>
        private int m_iDocumentVersion = 0;

        /// <summary>
        /// Returns the first free name of the form template_NN, checking names in both the pixel
        /// and vertex shader node lists. The ID is formatted with at least two digits: for "Add"
        /// with "Add_01" taken, the loop tries "Add_01", finds it used, then returns "Add_02"; past
        /// 99 it gives "Add_100".
        /// </summary>
        public string NextInstanceName(string templateName)
        {
            int iID = 1;
            bool bConflict = true;
            while(bConflict)
            {
                string sTestName = string.Format("{0}_{1:00}", templateName, iID);
                bConflict = false;
                // Exact, case-sensitive comparison against each pixel shader node name.
                if(nodeElements.Find(delegate(INode node) { return node.Name == sTestName; }) != null )
                {
                    bConflict = true;
                }
                // The vertex shader list is searched only when the pixel shader list had no clash,
                // since one clash is enough to try the next ID.
                if( !bConflict &&
                    nodeElementsVS.Find(delegate(INode node) { return node.Name == sTestName; }) != null)
                {
                    bConflict = true;
                }
                if (bConflict)
                    iID++;
            }
            // Rebuilds the same string the loop last tested without conflict.
            return string.Format("{0}_{1:00}", templateName, iID);
        }

		/// <summary>
		/// Pixel shader connections; the unsuffixed lists are the pixel shader set and the VS lists
		/// the vertex shader set throughout this class.
		/// </summary>
		private List<NodeConnection> connectionElements = new List<NodeConnection>();
		private List<INode> nodeElements = new List<INode>();
		private List<NodeConnection> connectionElementsVS = new List<NodeConnection>();
		private List<INode> nodeElementsVS = new List<INode>();
        /// <summary>
        /// Pin names mirrored onto VSOut inputs and PSIn outputs by RebuildVertexShaderOutputPins;
        /// the list is only exposed read-only through VertexShaderOutputPinNames.
        /// </summary>
        private List<string> outputVSPins = new List<string>();

        /// <summary>
        /// Outputs given to a PSIn node when the vertex shader graph has no VSOut node.
        /// </summary>
        public string[] defaultVSPins = new string[] {  "Position", "VertexColor", "Normal", "Binormal", "Tangent", "TexCoords0", "TexBlendFactor" };

        /// <summary>
        /// Per-document template instance for the vertex shader output node; Load attaches it to
        /// every VSOut node, and RebuildVertexShaderOutputPins adds input connectors to it, so the
        /// added pins belong to this document only.
        /// </summary>
        private NodeTemplate m_nodeVSOut = new NodeTemplate
        (
            null,
            "VSOut",
            NodeTemplate.eNODETYPE.VS_OUTPUT,
            "IO",
            "Vertex Shader Output"
        )
        { GUIColor = Color.Yellow };

        /// <summary>
        /// Per-document template instance for the pixel shader input node, attached to PSIn nodes
        /// by Load and given output connectors by RebuildVertexShaderOutputPins.
        /// </summary>
        private NodeTemplate m_nodePSIn = new NodeTemplate
        (
            null,
            "PSIn",
            NodeTemplate.eNODETYPE.PS_INPUT,
            "IO",
            "Pixel Shader Input"
        )
        { GUIColor = Color.Yellow };

		public MaterialDocument()
		{
			m_bModified = false;
			m_sGUILayout = string.Empty;
            this.m_iDocumentVersion = 0;
		}
        public void AddPSNodeToDocument(INode node)
        {
            nodeElements.Add(node);
            m_bModified = true;
        }
		/// <summary>
		/// Besides storing the connection, records its Tag on both endpoint connectors;
		/// RebuildConnectionOwnership and RemoveInvalidConnections depend on those Guid lists
		/// matching the connection list. Adding the same connection twice stores it and its Guid
		/// twice.
		/// </summary>
		public void AddPSConnectionToDocument(NodeConnection con)
		{
			connectionElements.Add(con);
            con.From.ConnectionGuid.Add(con.Tag);
            con.To.ConnectionGuid.Add(con.Tag);
			m_bModified = true;
		}
        public void AddVSNodeToDocument(INode node)
        {
            nodeElementsVS.Add(node);
            m_bModified = true;
        }
        /// <summary>
        /// Vertex shader twin of AddPSConnectionToDocument, with the same Guid bookkeeping on both
        /// endpoints.
        /// </summary>
        public void AddVSConnectionToDocument(NodeConnection con)
        {
            connectionElementsVS.Add(con);
            con.From.ConnectionGuid.Add(con.Tag);
            con.To.ConnectionGuid.Add(con.Tag);
            m_bModified = true;
        }

        /// <summary>
        /// Routes a node to the list for the given shader type; any other type only trips the debug
        /// assert and the node is not added.
        /// </summary>
        public void AddNodeToDocument(ShaderType shaderType, INode node)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    AddVSNodeToDocument(node);
                    break;
                case ShaderType.PixelShader:
                    AddPSNodeToDocument(node);
                    break;
                default:
                    G2Debug.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Routes a connection to the list for the given shader type, registering its Guid on both
        /// ends; any other type only trips the debug assert.
        /// </summary>
        public void AddConnectionToDocument(ShaderType shaderType, NodeConnection con)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    AddVSConnectionToDocument(con);
                    break;
                case ShaderType.PixelShader:
                    AddPSConnectionToDocument(con);
                    break;
                default:
                    G2Debug.Assert(false);
                    break;
            }
        }

		/// <summary>
		/// Removes the node from whichever list holds it, then drops every connection whose
		/// endpoint is owned by that node, in both shader sets.
		/// </summary>
		public void RemoveNode( Node node )
		{
			if( nodeElements.Contains(node) )
				nodeElements.Remove( node );
			else if( nodeElementsVS.Contains(node) )
				nodeElementsVS.Remove( node );

			// Iterates over a copy because RemoveConnection removes items from the list being
			// scanned; Owner is compared by reference.
			foreach(NodeConnection conn in (new List<NodeConnection>(connectionElements)))
			{
				if( conn.From.Owner==node || conn.To.Owner==node )
				{
					RemoveConnection(conn);
				}
			}
			foreach(NodeConnection conn in (new List<NodeConnection>(connectionElementsVS)))
			{
				if( conn.From.Owner == node || conn.To.Owner == node )
				{
					RemoveConnection(conn);
				}
			}
			m_bModified = true;
		}
		/// <summary>
		/// Strips the connection's Guid from both endpoint connectors before dropping it from
		/// whichever list holds it; List.Remove takes out only the first copy of the Guid.
		/// </summary>
		public void RemoveConnection( NodeConnection con )
		{
            con.From.ConnectionGuid.Remove(con.Tag);
            con.To.ConnectionGuid.Remove(con.Tag);

			if( connectionElements.Contains(con))
				connectionElements.Remove( con );
			else if( connectionElementsVS.Contains(con))
				connectionElementsVS.Remove( con );
			m_bModified = true;
		}

		/// <summary>
		/// Finds the connection feeding an input by matching the owning node's Tag and Name and the
		/// connector template name rather than object identity, so it also finds connections whose
		/// endpoints are different objects describing the same connector. Pixel shader connections
		/// are searched before vertex shader ones and the first match wins; a null input gives
		/// null.
		/// </summary>
		public NodeConnection GetNodeConnectionFromNodeInputConnector( InputConnector input )
		{

			if( input != null )
			{
				List<NodeConnection>[] connections = new List<NodeConnection>[] { ConnectionElements, ConnectionElementsVS };
				foreach( List<NodeConnection> connection in connections )
				{
					foreach( NodeConnection conn in connection )
					{
						if( input.Owner.Tag == conn.To.Owner.Tag &&
							input.Owner.Name == conn.To.Owner.Name &&
							input.ConnectorTemplate.Name == conn.To.ConnectorTemplate.Name )
						{
							return conn;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Collects every connection leaving the given output, matched on the From side by owner
		/// Tag, owner Name and connector template name across both shader sets; a null output gives
		/// an empty list.
		/// </summary>
		public List<NodeConnection> GetNodeConnectionsFromNodeOutputConnector( OutputConnector output )
		{
			List<NodeConnection> conList = new List<NodeConnection>();

			if( output != null )
			{
				List<NodeConnection>[] connections = new List<NodeConnection>[] { ConnectionElements, ConnectionElementsVS };
				foreach( List<NodeConnection> connection in connections )
				{
					foreach( NodeConnection conn in connection )
					{
						if( output.Owner.Tag == conn.From.Owner.Tag &&
							output.Owner.Name == conn.From.Owner.Name &&
							output.ConnectorTemplate.Name == conn.From.ConnectorTemplate.Name )
						{
							conList.Add( conn );
						}
					}
				}
			}
			return conList;
		}

		/// <summary>
		/// Collects every connection arriving at the expose connector, matched on the To side with
		/// the same three keys as the input lookup; a null connector gives an empty list.
		/// </summary>
		public List<NodeConnection> GetNodeConnectionsFromNodeExposeConnector( ExposeConnector input )
		{
			List<NodeConnection> conList = new List<NodeConnection>();

			if( input != null )
			{
				List<NodeConnection>[] connections = new List<NodeConnection>[] { ConnectionElements, ConnectionElementsVS };
				foreach( List<NodeConnection> connection in connections )
				{
					foreach( NodeConnection conn in connection )
					{
						if( input.Owner.Tag == conn.To.Owner.Tag &&
							input.Owner.Name == conn.To.Owner.Name &&
							input.ConnectorTemplate.Name == conn.To.ConnectorTemplate.Name )
						{
							conList.Add( conn );
						}
					}
				}
			}
			return conList;
		}

		/// <summary>
		/// Returns the first connection leaving the reference connector, matched on the From side
		/// by owner Tag, owner Name and connector template name; a null connector gives null.
		/// </summary>
		public NodeConnection GetNodeConnectionFromNodeReferenceConnector( ReferenceConnector input )
		{
			if( input != null )
			{
				List<NodeConnection>[] connections = new List<NodeConnection>[] { ConnectionElements, ConnectionElementsVS };
				foreach( List<NodeConnection> connection in connections )
				{
					foreach( NodeConnection conn in connection )
					{
						if( input.Owner.Tag == conn.From.Owner.Tag &&
							input.Owner.Name == conn.From.Owner.Name &&
							input.ConnectorTemplate.Name == conn.From.ConnectorTemplate.Name )
						{
							return conn;
						}
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Makes the PSIn node's outputs match the VSOut node's inputs so data can pass from one
        /// shader stage to the next. It uses the first PSIn node in the pixel shader list and the
        /// first VSOut node in the vertex shader list, found by template name.
        /// </summary>
        public void RebuildVertexShaderOutputPins()
        {
            INode psIn = null;
            INode vsOut = null;

            foreach( INode node in NodeElements )
            {
                if (node.nodeTemplate != null && node.nodeTemplate.Name == "PSIn")
                {
                    psIn = node;
                    break;
                }
            }

            foreach( INode node in NodeElementsVS )
            {
                if (node.nodeTemplate != null && node.nodeTemplate.Name == "VSOut")
                {
                    vsOut = node;
                    break;
                }   
            }
            // With no PSIn node there is nothing to feed, so nothing changes.
            if( psIn != null )
            {
                if( vsOut != null )
                {
                    // Each pin name in VertexShaderOutputPinNames is added as a float4 input on
                    // VSOut and a float4 output on PSIn where missing, so calling this again adds
                    // nothing twice.
                    foreach( string output in VertexShaderOutputPinNames )
                    {
                        // Connectors are added to the node's template, not to the node itself.
                        if( vsOut.nodeTemplate.InputConnectors.Exists( delegate( NodeTemplate.Connector x ) { return x.Name == output; } ) == false )
                        {
                            NodeTemplate.Connector conn = new NodeTemplate.Connector(
                                vsOut.nodeTemplate,
                                output,
                                "float4",
                                "0,0,0,0",
                                "",
                                "",
                                "",
                                "Output to pixel shader",
                                "basic",
                                new List<string>()
                            );
                            vsOut.nodeTemplate.InputConnectors.Add(conn);
                        }
                        if( psIn.nodeTemplate.OutputConnectors.Exists( delegate( NodeTemplate.Connector x ) { return x.Name == output; } ) == false )
                        {
                            NodeTemplate.Connector conn = new NodeTemplate.Connector(
                                psIn.nodeTemplate,
                                output,
                                "float4",
                                "0,0,0,0",
                                "",
                                "",
                                "",
                                "Output from vertex shader",
                                "basic",
                                new List<string>()
                            );
                            psIn.nodeTemplate.OutputConnectors.Add(conn);
                        }
                    }
                }
                else
                {
                    // Without a VSOut node, PSIn still receives the fixed default pins so pixel
                    // shader graphs that read vertex data keep their outputs.
                    foreach (string output in defaultVSPins)
                    {
                        if (psIn.nodeTemplate.OutputConnectors.Exists(delegate(NodeTemplate.Connector x) { return x.Name == output; }) == false)
                        {
                            NodeTemplate.Connector conn = new NodeTemplate.Connector(
                                psIn.nodeTemplate,
                                output,
                                "float4",
                                "0,0,0,0",
                                "",
                                "",
                                "",
                                "Output from vertex shader",
                                "basic",
                                new List<string>()
                            );
                            psIn.nodeTemplate.OutputConnectors.Add(conn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points each connection's From and To at the actual connector objects held by the nodes,
        /// by finding the connector whose ConnectionGuid contains the connection's Tag. After
        /// deserialization the endpoints are separate objects, and later code such as
        /// UpgradeAbsolutionToPRO compares endpoints by reference, so this must run before it.
        /// </summary>
        public void RebuildConnectionOwnership()
        {
            // Index 0 pairs pixel shader nodes with pixel shader connections and index 1 pairs the
            // vertex shader sets, so connections are never matched across stages.
            List<List<INode>> nodeCollections = new List<List<INode>>()
            {
                nodeElements,
                nodeElementsVS
            };

            List<List<NodeConnection>> conCollections = new List<List<NodeConnection>>()
            {
                ConnectionElements,
                ConnectionElementsVS,
            };

            for(int ii=0; ii<nodeCollections.Count; ii++ )
            {
                // Every element must be a Node; the foreach cast throws otherwise.
                foreach (Node node in nodeCollections[ii])
                {
                    foreach (InputConnector con in node.inputConnectors)
                    {
                        foreach (NodeConnection ncon in conCollections[ii])
                        {
                            // If several connectors of the same kind hold one Tag, the last one
                            // scanned becomes the endpoint.
                            if ( con.ConnectionGuid.Contains(ncon.Tag) )
                            {
                                ncon.To = con as InputConnector;
                            }
                        }
                    }
                    foreach (OutputConnector con in node.outputConnectors)
                    {
                        foreach (NodeConnection ncon in conCollections[ii])
                        {
                            if (con.ConnectionGuid.Contains(ncon.Tag))
                            {
                                ncon.From = con as OutputConnector;
                            }
                        }
                    }
                    // Expose connectors act as connection targets and reference connectors as
                    // sources, mirroring input and output.
                    foreach (ExposeConnector con in node.exposeConnectors)
                    {
                        foreach (NodeConnection ncon in conCollections[ii])
                        {
                            if (con.ConnectionGuid.Contains(ncon.Tag))
                            {
                                ncon.To = con as ExposeConnector;
                            }
                        }
                    }
                    foreach (ReferenceConnector con in node.referenceConnectors)
                    {
                        foreach (NodeConnection ncon in conCollections[ii])
                        {
                            if (con.ConnectionGuid.Contains(ncon.Tag))
                            {
                                ncon.From = con as ReferenceConnector;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives duplicate node names a numeric suffix and reports whether any node was renamed.
        /// Names are collected across both shader sets in one set, so a vertex shader node named
        /// like an earlier pixel shader node is renamed too.
        /// </summary>
        public bool FixBrokenNodeNames()
        {
            bool changed = false;
            Set<String> names = new Set<string>();
            List<INode>[] nodeCollections = new List<INode>[] { nodeElements, nodeElementsVS };
            foreach (List<INode> nodeCollection in nodeCollections)
            {
                // Nodes are visited in list order, so the first holder of a name keeps it and
                // later ones are renamed.
                foreach (Node node in nodeCollection)
                {
                    // Ignore inputs
                    if (node.Name.Equals("input",StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    if (names.Contains(node.Name))
                    {
                        RenameBrokenNode(node, names);
                        changed = true;
                    }
                    // The new name is recorded so later nodes cannot take it.
                    names.Add(node.Name);
                }
            }
            return changed;
        }

        /// <summary>
        /// Appends _2, _3 and so on until the name is not in the set; the pre-increment makes the
        /// first try _2, so a second "Add" becomes "Add_2", or "Add_3" if "Add_2" was already seen.
        /// Names not yet seen are not checked.
        /// </summary>
        private static void RenameBrokenNode(INode node, Set<String> existingNames)
        {
            var name = node.Name;
            int suffix = 1;
            do
            {
                node.Name = name + "_" + (++suffix);
            }
            while (existingNames.Contains(node.Name));
        }

        /// <summary>
        /// Per shader type, keeps only connections whose Tag appears in some connector's Guid list,
        /// then trims every connector's Guid list to Guids that still have a connection. Example: a
        /// connection whose Guid no connector holds is dropped, and an input holding Guids A and B
        /// that both survive keeps only A.
        /// </summary>
        public void RemoveInvalidConnections()
        {
            foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
            {
                List<NodeConnection> connections = GetConnectionElements(shaderType);
                List<INode> nodes = GetNodeElements(shaderType);
                {
                    // Union of every Guid held by any connector of any node in this shader set.
                    HashSet<Guid> usedConnectionGuids = new HashSet<Guid>();

                    foreach (Node node in nodes)
                    {
                        foreach (InputConnector con in node.inputConnectors)
                        {
                            usedConnectionGuids.UnionWith(con.ConnectionGuid);
                        }
                        foreach (OutputConnector con in node.outputConnectors)
                        {
                            usedConnectionGuids.UnionWith(con.ConnectionGuid);
                        }
                        foreach (ReferenceConnector con in node.referenceConnectors)
                        {
                            usedConnectionGuids.UnionWith(con.ConnectionGuid);
                        }
                        foreach (ExposeConnector con in node.exposeConnectors)
                        {
                            usedConnectionGuids.UnionWith(con.ConnectionGuid);
                        }
                    }
                    // FindAll builds a new list, so the stored list is replaced rather than
                    // edited; any reference taken earlier to the old list no longer sees the
                    // document's connections.
                    connections = connections.FindAll( c => usedConnectionGuids.Contains(c.Tag) );
                }
                SetConnectionElements(shaderType, connections);

                foreach (INode node in nodes)
                {
                    Node n = (Node)node;
                    foreach (InputConnector con in n.inputConnectors)
                    {
                        // An input can take at most one connection, so only the first valid Guid
                        // is kept.
                        List<Guid> validGuids = new List<Guid>();
                        foreach( var guid in con.ConnectionGuid )
                        {
                            if (connections.Exists(c => c.Tag == guid))
                                validGuids.Add(guid);
                        }
                        // clear it
                        con.ConnectionGuid.Clear();
                        // restore a valid guid
                        if (validGuids.Count > 0)
                            con.ConnectionGuid.Add(validGuids[0]);
                    }
                    foreach (OutputConnector con in n.outputConnectors)
                    {
                        List<Guid> smallList = new List<Guid>();
                        foreach( var guid in con.ConnectionGuid )
                        {
                            if( connections.Exists( c => c.Tag == guid ) )
                                smallList.Add(guid);
                        }
                        // Outputs may feed several connections; only duplicates and dead Guids are
                        // removed.
                        con.ConnectionGuid = smallList.Distinct().ToList();
                    }
                    foreach (ReferenceConnector con in n.referenceConnectors)
                    {
                        List<Guid> smallList = new List<Guid>();
                        foreach( var guid in con.ConnectionGuid )
                        {
                            if( connections.Exists( c => c.Tag == guid ) )
                                smallList.Add(guid);
                        }
                        con.ConnectionGuid = smallList.Distinct().ToList();
                        // A reference connector is expected to have at most one connection after
                        // cleanup.
                        G2Debug.Assert(con.ConnectionGuid.Count <= 1 );
                    }
                    foreach (ExposeConnector con in n.exposeConnectors)
                    {
                        List<Guid> smallList = new List<Guid>();
                        foreach( var guid in con.ConnectionGuid )
                        {
                            if( connections.Exists( c => c.Tag == guid ) )
                                smallList.Add(guid);
                        }
                        con.ConnectionGuid = smallList.Distinct().ToList();
                    }
                }
            }
        }

		/// <summary>
		/// Reads a material file into a new document and brings it to CURRENT_VERSION; the steps
		/// run in a fixed order because later ones rely on names, templates and connection
		/// endpoints fixed by earlier ones. Throws SerializationException when a node name fails
		/// MaterialAttribute.IsNameValid.
		/// </summary>
		public static MaterialDocument Load(ResourceID fileID)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(MaterialDocument));
			MaterialDocument doc = null;

            Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(fileID, 100);
            MemoryStream postStream = new MemoryStream();
            {
                XmlDocument conversionDoc = new System.Xml.XmlDocument();
                // With no resolver, the XML parse does not fetch external resources.
                conversionDoc.XmlResolver = null;
                conversionDoc.Load(stream);
                stream.Close();
                // From/To elements with no attributes get an xsi:type naming the connector class,
                // so XmlSerializer creates OutputConnector for From and InputConnector for To
                // instead of the declared base type.
                foreach (XmlNode fromOrToNode in conversionDoc.SelectNodes("//NodeConnection/From | //NodeConnection/To"))
                {
                    if (fromOrToNode.Attributes.Count == 0)
                    {
                        XmlAttribute typeAttr = conversionDoc.CreateAttribute("xsi:type", "http://www.w3.org/2001/XMLSchema-instance");
                        typeAttr.Value = fromOrToNode.Name == "From" ? "OutputConnector" : "InputConnector";
                        fromOrToNode.Attributes.Append(typeAttr);
                    }
                }
                // The patched XML goes to a memory stream that is rewound so the serializer reads
                // from its start.
                conversionDoc.Save(postStream);
                postStream.Position = 0;
            }


			doc = (MaterialDocument)xmlSerializer.Deserialize(postStream);
			doc.FileID = fileID;

            // Names are made unique before validation and before any name-based lookup below.
            doc.FixBrokenNodeNames();

            foreach (Node n in doc.NodeElements)
            {
                // PSIn and VSOut nodes are bound to this document's own template objects, which
                // RebuildVertexShaderOutputPins then extends.
                if (n.sNodeTemplate == "PSIn")
                    n.nodeTemplate = doc.NodePSIn;
                if (!MaterialAttribute.IsNameValid(n.Name))
                    throw new SerializationException("The node name is invalid: " + n.Name);
            }

            foreach (Node n in doc.NodeElementsVS)
            {
                if (n.sNodeTemplate == "VSOut")
                    n.nodeTemplate = doc.NodeVSOut;
                if (!MaterialAttribute.IsNameValid(n.Name))
                    throw new SerializationException("The node name is invalid: " + n.Name);
            }

            // Needs the PSIn/VSOut templates bound above.
            doc.RebuildVertexShaderOutputPins();

            // Must come before the upgrades, which rewire connections by comparing endpoint
            // objects by reference.
            doc.RebuildConnectionOwnership();

            // Version 0 gets the template upgrade and then also the Fresnel fix below, since 0 is
            // also at most 1.
            if (doc.m_iDocumentVersion == 0)
            {
                doc.UpgradeAbsolutionToPRO();
            }
            
            if( doc.m_iDocumentVersion <= 1 )
            {
                // Fixes an old bug where fresel expected scalar
                // min/max, but pro uses vector
                foreach( var nodes in new List<INode>[] { doc.NodeElementsVS, doc.NodeElements })
                {
                    foreach( Node node in nodes )
                    {
                        if (node.sNodeTemplate == "Fresnel")
                        {
                            foreach (var con in node.inputConnectors)
                            {
                                if (con.Name == "Minimum" || con.Name == "Maximum")
                                {
                                    if (!String.IsNullOrEmpty(con.Value))
                                    {
                                        // Widens a scalar to three components: "0.5" becomes "0.5,
                                        // 0.5, 0.5"; empty or null values are left as they are.
                                        con.Value = con.Value + ", " + con.Value + ", " + con.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Stamped before the final cleanup so a later save records that the upgrades are done.
            doc.m_iDocumentVersion = CURRENT_VERSION;
            doc.RemoveInvalidConnections();
            return doc;
		}

		/// <summary>
		/// Only clears the modified flag; nothing is written here.
		/// </summary>
		public void Save()
		{
			m_bModified = false;
		}

		/// <summary>
		/// Clears the file reference, the modified flag and the pixel shader node and connection
		/// lists.
		/// </summary>
		public void Dispose()
		{
			m_FileID = null;
			m_bModified = false;
			nodeElements.Clear();
			connectionElements.Clear();
		}


		/// <summary>
		/// Not written to XML; Load sets it after deserializing.
		/// </summary>
		[XmlIgnore]
		public ResourceID FileID
		{
			get { return m_FileID; }
			set { m_FileID = value; }
		}

		public string Name
		{
			get
			{
				if (m_FileID == null)
					return "Untitled";

				return m_FileID.CharacteristicName;
			}
		}

		/// <summary>
		/// Public get and set let XmlSerializer write and read the pixel shader nodes.
		/// </summary>
		public List<INode> NodeElements
		{
			get { return nodeElements; }
			set { nodeElements = value; }
		}

		public List<INode> NodeElementsVS
		{
			get { return nodeElementsVS; }
			set { nodeElementsVS = value; }
		}

		/// <summary>
		/// Getter only; the serializer fills a read-only list property by adding to the list it
		/// returns.
		/// </summary>
		public List<NodeConnection> ConnectionElements
		{
			get { return connectionElements; }
		}

		public List<NodeConnection> ConnectionElementsVS
		{
			get { return connectionElementsVS; }
		}

        public List<string> VertexShaderOutputPinNames
        {
            get { return outputVSPins; }
        }

        public NodeTemplate NodeVSOut
        {
            get { return m_nodeVSOut; }
        }
        public NodeTemplate NodePSIn
        {
            get { return m_nodePSIn; }
        }

		/// <summary>
		/// Set by every add or remove method and by Tessellation; Save clears it.
		/// </summary>
		public bool Modified
		{
			get { return m_bModified; }
			set { m_bModified = value; }
		}

		public string GUILayout
		{
			set { m_sGUILayout = value; }
		}

		public string ObjectType
		{
			get { return "Mesh"; }
		}

		public string ObjectSubType
		{
			get { return "Standard"; }
		}

        /// <summary>
        /// Returns the live list for the shader type, so callers that edit it edit the document;
        /// any other type asserts and returns null.
        /// </summary>
        public List<NodeConnection> GetConnectionElements(ShaderType shaderType)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    return ConnectionElementsVS;
                case ShaderType.PixelShader:
                    return ConnectionElements;
                default:
                    G2Debug.Assert(false);
                    return null;
            }
        }

        /// <summary>
        /// Replaces the stored list object for the shader type rather than copying items into it.
        /// </summary>
        public void SetConnectionElements(ShaderType shaderType, List<NodeConnection> connections)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    connectionElementsVS = connections;
                    break;
                case ShaderType.PixelShader:
                    connectionElements = connections;
                    break;
                default:
                    G2Debug.Assert(false);
                    break;
            }
        }

        public List<INode> GetNodeElements(ShaderType shaderType)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    return NodeElementsVS;
                case ShaderType.PixelShader:
                    return NodeElements;
                default:
                    G2Debug.Assert(false);
                    return null;
            }
        }

        /// <summary>
        /// The parameter shadows the field, so the assignment goes through the properties.
        /// </summary>
        public void SetNodeElements(ShaderType shaderType, List<INode> nodeElements)
        {
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    NodeElementsVS = nodeElements;
                    break;
                case ShaderType.PixelShader:
                    NodeElements = nodeElements;
                    break;
                default:
                    G2Debug.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Sets the modified flag only when the value actually changes.
        /// </summary>
        public bool Tessellation
        {
            get { return m_bTessellation; }
            set 
            {
                if (m_bTessellation != value)
                {
                    m_bTessellation = value;
                    m_bModified = true;
                }
            }
        }

        public int DocumentVersion
        {
            get { return m_iDocumentVersion; }
            set { m_iDocumentVersion = value; }
        }

		/// <summary>
		/// Brings a node's connectors in line with its template: connectors whose names the
		/// template no longer has are removed together with their connections, then template
		/// connectors the node lacks are added. Existing connectors whose names still match are
		/// kept with their values and links.
		/// </summary>
		public void AutoUpdateNode(INode node)
		{
            NodeTemplate template = node.nodeTemplate;

			// Stale connectors are collected first so the node's lists are not changed while they
			// are enumerated.
			List<IConnector> remove = new List<IConnector>();
            foreach (InputConnector con in node.inputConnectors)
            {
				NodeTemplate.Connector out_con = template.GetInputConnectorFromName(con.Name);
				if (out_con == null)
					remove.Add(con);
            }
            foreach (OutputConnector con in node.outputConnectors)
            {
				NodeTemplate.Connector out_con = template.GetOutputConnectorFromName(con.Name);
				if (out_con == null)
					remove.Add(con);
			}
            foreach (ExposeConnector con in node.exposeConnectors)
            {
				NodeTemplate.Connector out_con = template.GetExposeConnectorFromName(con.Name);
				if (out_con == null)
					remove.Add(con);
			}
            foreach (ReferenceConnector con in node.referenceConnectors)
            {
				NodeTemplate.Connector out_con = template.GetReferenceConnectorFromName(con.Name);
				if (out_con == null)
					remove.Add(con);
			}

            {
                List<NodeConnection> removeConn = new List<NodeConnection>();
                // Connections are matched by Guid in both shader sets and removed only after the
                // loop, because RemoveConnection edits the ConnectionGuid lists being enumerated
                // here.
                foreach( IConnector conn in remove )
                {
                    foreach( Guid guid in conn.ConnectionGuid )
                    {
                        foreach (NodeConnection con in ConnectionElements)
                        {
                            if (con.Tag == guid)
                                removeConn.Add(con);
                        }
                        foreach (NodeConnection con in ConnectionElementsVS)
                        {
                            if (con.Tag == guid)
                                removeConn.Add(con);
                        }
                    }
                    // remove the conn from the node
                    if (conn is InputConnector)
                        node.inputConnectors.Remove(conn as InputConnector);
                    else if (conn is OutputConnector)
                        node.outputConnectors.Remove(conn as OutputConnector);
                    else if (conn is ExposeConnector)
                        node.exposeConnectors.Remove(conn as ExposeConnector);
                    else if (conn is ReferenceConnector)
                        node.referenceConnectors.Remove(conn as ReferenceConnector);
                    else
                        G2Debug.Assert(false);
                }
                // remove the conns from the doc
                foreach( NodeConnection con in removeConn )
                    RemoveConnection(con);
            }

            // New connectors are built from the template; the name test keeps this from adding
            // duplicates on repeated calls.
            foreach (NodeTemplate.Connector con in template.InputConnectors)
            {
                if (!node.inputConnectors.Exists((InputConnector c) => { return c.Name == con.Name; }))
                {
                    node.inputConnectors.Add(new InputConnector(node, con));
                }
            }
            foreach (NodeTemplate.Connector con in template.OutputConnectors)
            {
                if (!node.outputConnectors.Exists((OutputConnector c) => { return c.Name == con.Name; }))
                {
                    node.outputConnectors.Add(new OutputConnector(node, con));
                }
            }
            foreach (NodeTemplate.Connector con in template.ExposeConnectors)
            {
                if (!node.exposeConnectors.Exists((ExposeConnector c) => { return c.Name == con.Name; }))
                {
                    node.exposeConnectors.Add(new ExposeConnector(node, con));
                }
            }
            foreach (NodeTemplate.Connector con in template.ReferenceConnectors)
            {
                if (!node.referenceConnectors.Exists((ReferenceConnector c) => { return c.Name == con.Name; }))
                {
                    node.referenceConnectors.Add(new ReferenceConnector(node, con));
                }
            }
		}

        /// <summary>
        /// Describes how one legacy texture node splits into a texture node and a sampler node;
        /// each tuple maps an old connector name (Item1) on the legacy node to a connector name
        /// (Item2) on the new sampler.
        /// </summary>
        private struct TextureRemapInfo
        {
            public string toSamplerTemplateName;
            public string toTextureTemplateName;

            public List<Tuple<string, string>> inputRemapping;
            public List<Tuple<string, string>> outputRemapping;

            public TextureRemapInfo(string toSamplerTemplateName, string toTextureTemplateName, List<Tuple<string, string>> inputRemapping, List<Tuple<string, string>> outputRemapping)
            {
                this.toSamplerTemplateName = toSamplerTemplateName;
                this.toTextureTemplateName = toTextureTemplateName;

                this.inputRemapping = inputRemapping;
                this.outputRemapping = outputRemapping;
            }
        }

        /// <summary>
        /// Converts version 0 graphs to the current node set in each shader graph. Lighting nodes
        /// have SpecularIntensity renamed and widened; nodes in the direct table only change their
        /// template name; nodes in the texture table are replaced by a texture node and a sampler
        /// node with connections rewired; anything else must already have a template.
        /// </summary>
        public void UpgradeAbsolutionToPRO()
        {
            // Template renames applied to sNodeTemplate only; connectors and values stay as they
            // are.
            Dictionary<string, string> directUpdateDict = new Dictionary<string, string>()
            {
                { "Swizzlegather", "SwizzleGather" },
                { "Swizzlescatter", "SwizzleScatter" },
                { "min", "Min" },
                { "max", "Max" },
                { "saturate", "Saturate" },
                { "sign", "Sign" },
                { "TextureTransform", "Transform2D" },
                { "reflect", "Reflect" },
                { "noise", "Noise" },
                { "noiseNormals", "NoiseNormals" },
                { "TextureRotation", "Rotation2D" },
                { "TextureReflection", "Sampler2DReflection" },
                { "TextureRefraction", "Sampler2DRefraction" },
                { "TextureRefractionAberation", "Sampler2DRefractionAberation" }
            };
            // Legacy texture templates mapped to the sampler and texture templates that replace
            // them, with the connectors to carry over.
            Dictionary<string, TextureRemapInfo> complexUpdateDict = new Dictionary<string, TextureRemapInfo>()
            {
                { "Texture", new TextureRemapInfo( "Sampler", "Texture2D", 
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TextureAnisotropic", new TextureRemapInfo( "Sampler", "Texture2D",
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") },
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TexturePoint", new TextureRemapInfo( "Sampler", "Texture2D",
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") },
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TextureBorderBlack", new TextureRemapInfo( "Sampler", "Texture2D",
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") },
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TextureClamp", new TextureRemapInfo( "Sampler", "Texture2D",
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") },
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TextureBlendTwoSamples", new TextureRemapInfo( "Sampler2DBlendTwo", "Texture2D",
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords"), Tuple.Create("TexBlendFactor", "TexBlendFactor") },
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },

                { "TextureNormal", new TextureRemapInfo( "SamplerNormal", "Texture2DNormal", 
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords"), Tuple.Create("BumpScale", "BumpScale") }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Normal", "Normal") } ) },
                
                { "TextureNormalAnisotropic", new TextureRemapInfo( "SamplerNormal", "Texture2DNormal", 
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords"), Tuple.Create("BumpScale", "BumpScale") }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Normal", "Normal") } ) },
                
                { "TextureParallax", new TextureRemapInfo( "Sampler2DRelief", "Texture2DHeightMap", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("Scale", "Scale"),
                        Tuple.Create("Bias", "Bias"),
                        Tuple.Create("TexCoords", "TexCoords"),
                        Tuple.Create("Position", "Position"),
                        Tuple.Create("Normal", "Normal"),
                        Tuple.Create("Tangent", "Tangent"),
                        Tuple.Create("Binormal", "Binormal")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords"), } ) },
                
                { "TextureRelief", new TextureRemapInfo( "Sampler2DRelief", "Texture2DHeightMap", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("Scale", "Scale"),
                        Tuple.Create("Bias", "Bias"),
                        Tuple.Create("TexCoords", "TexCoords"),
                        Tuple.Create("Position", "Position"),
                        Tuple.Create("Normal", "Normal"),
                        Tuple.Create("Tangent", "Tangent"),
                        Tuple.Create("Binormal", "Binormal")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("TexCoords", "TexCoords") } ) },
                
                { "TextureSharpen", new TextureRemapInfo( "Sampler2DSharpen", "Texture2D", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("TexCoords", "TexCoords"),
                        Tuple.Create("Sharp", "Sharp"),
                        Tuple.Create("LOD", "LOD")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },
                
                { "TextureLOD", new TextureRemapInfo( "Sampler", "Texture2D", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("TexCoords", "TexCoords"),
                        Tuple.Create("LOD", "LOD")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },
                
                { "TextureCubeLod", new TextureRemapInfo( "Sampler", "TextureCube", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("TexCoords", "TexCoords"),
                        Tuple.Create("LOD", "LOD")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },
                
                { "TextureCubeHDR", new TextureRemapInfo( "SamplerHDR", "TextureCube", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("TexCoords", "TexCoords")
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color") } ) },
                
                { "TextureCube", new TextureRemapInfo( "Sampler", "TextureCube", 
                    new List<Tuple<string, string>>() { 
                        Tuple.Create("TexCoords", "TexCoords"),
                    }, 
                    new List<Tuple<string, string>>() { Tuple.Create("Color", "Color"), Tuple.Create("Alpha", "Alpha")} ) },
                
            };
            foreach (ShaderType shaderType in Enum.GetValues(typeof(ShaderType)))
            {
                // Works on a copy because this loop adds and removes nodes in the live list.
                List<INode> nodeElements = new List<INode>(GetNodeElements(shaderType));
                foreach (Node node in nodeElements)
                {
                    if( node.sNodeTemplate== "Lighting" )
                    {
                        foreach (InputConnector conn in node.inputConnectors)
                        {
                            if (conn.Name == "SpecularIntensity")
                            {
                                conn.Name = "SpecularColor";
                                // "0.3" becomes "0.3,0.3,0.3"; a null value stays null.
                                if( conn.Value != null )
                                    conn.Value = conn.Value + "," + conn.Value + "," + conn.Value;
                            }
                        }
                    }
                    else
                    {
                        if (directUpdateDict.ContainsKey(node.sNodeTemplate))
                        {
                            node.sNodeTemplate = directUpdateDict[node.sNodeTemplate];
                        }
                        else if (complexUpdateDict.ContainsKey(node.sNodeTemplate))
                        {
                            TextureRemapInfo remapInfo = complexUpdateDict[node.sNodeTemplate];
                            NodeTemplate samplerTemplate = NodeTemplateCollection.Instance.GetNodeTemplate(remapInfo.toSamplerTemplateName);
                            NodeTemplate textureTemplate = NodeTemplateCollection.Instance.GetNodeTemplate(remapInfo.toTextureTemplateName);

                            {
                                // The texture node reuses the old node's name, position shifted by
                                // -100 in Y, and default texture; the sampler takes the old
                                // position and the name plus "_Sampler", so node "Tex" yields
                                // "Tex" and "Tex_Sampler". Both names exist twice until RemoveNode
                                // runs.
                                Node newNode = new Node(textureTemplate, node.Name);
                                newNode.Position = new PointD(node.Position.X, node.Position.Y - 100);
                                newNode.sDefaultTexture = node.sDefaultTexture;
                                Node newSampler = new Node(samplerTemplate, node.Name + "_Sampler");
                                newSampler.Position = new PointD(node.Position.X, node.Position.Y);

                                AddNodeToDocument(shaderType, newNode);
                                AddNodeToDocument(shaderType, newSampler);

                                // form a connection from the sampler reference to the textures expose
                                IConnector samplerOut = newSampler.GetReferenceConnectorFromName("Texture");
                                IConnector textureIn = newNode.GetExposeConnectorFromName("Texture");
                                // The sampler's "Texture" reference links to the texture node's
                                // "Texture" expose connector, with a fresh Guid recorded on both
                                // ends.
                                AddConnectionToDocument(shaderType, new NodeConnection(samplerOut, textureIn) { Tag = Guid.NewGuid() });

                                foreach (Tuple<string, string> pair in remapInfo.inputRemapping)
                                {
                                    InputConnector inConnector = node.inputConnectors.Find( con => con.Name == pair.Item1 );
                                    InputConnector newInConnector = newSampler.GetInputConnectorFromName( pair.Item2 );
                                    
                                    newInConnector.IsExposed = inConnector.IsExposed;
                                    newInConnector.IsExposedUnrolled = inConnector.IsExposedUnrolled;
                                    // Exposure flags and the constant value move from the old
                                    // input to the matching sampler input.
                                    newInConnector.Value = inConnector.Value;

                                    // find any connections to the old input and rewire them to the new input
                                    List<NodeConnection> connections = new List<NodeConnection>(GetConnectionElements(shaderType));
                                    foreach (NodeConnection oldCon in connections)
                                    {
                                        // Reference equality on the endpoint needs
                                        // RebuildConnectionOwnership to have run; the loop walks a
                                        // snapshot because it removes and adds connections.
                                        if (oldCon.To == inConnector && oldCon.From != null)
                                        {
                                            RemoveConnection(oldCon);
                                            AddConnectionToDocument(shaderType, new NodeConnection(oldCon.From, newInConnector) { Tag = Guid.NewGuid() });
                                        }
                                    }
                                }
                                foreach (Tuple<string, string> pair in remapInfo.outputRemapping)
                                {
                                    OutputConnector outConnector = node.outputConnectors.Find(con => con.Name == pair.Item1);
                                    OutputConnector newOutConnector = newSampler.GetOutputConnectorFromName(pair.Item2);

                                    // Only the output's value is copied before its connections are
                                    // moved to the sampler output.
                                    newOutConnector.Value = outConnector.Value;

                                    // find any connections from the old output and rewire them to the new output
                                    List<NodeConnection> connections = new List<NodeConnection>(GetConnectionElements(shaderType));
                                    foreach (NodeConnection oldCon in connections)
                                    {
                                        if (oldCon.From == outConnector && oldCon.To != null )
                                        {
                                            RemoveConnection(oldCon);
                                            AddConnectionToDocument(shaderType, new NodeConnection(newOutConnector, oldCon.To) { Tag = Guid.NewGuid() });
                                        }
                                    }
                                }

                                // Removing the old node also drops any of its connections that
                                // were not rewired above.
                                RemoveNode(node);
                            }
                        }
                        else
                        {
                            // Shows an error dialog when the template name has no definition
                            // loaded, then asserts.
                            if( node.nodeTemplate == null )
                                MessageBox.Show("Unknown node type '" + node.sNodeTemplate + "'. nodelist.xml doesn't contain a definition or it is corrupt.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            G2Debug.Assert(node.nodeTemplate != null);
                        }
                    }
                }
            }
        }
	}
}
