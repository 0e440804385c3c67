/*
 * Holds a material graph split into a vertex-shader document and a pixel-shader document, along
 * with the file identity and a modified flag. Each shader document is a list of nodes plus the
 * connections between their connectors, and each keeps its own modified flag. The outer Modified
 * property ORs those two flags with the document's own flag, and Save clears all three. A
 * connection is tied to its connectors in two ways: through its From/To references and through its
 * Tag, which is stored in each endpoint's ConnectionGuid list. AddConnectionToDocument and
 * RemoveConnection keep both in step, and RebuildConnectionOwnership restores the references from
 * the tags.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    public class MaterialDocument2
    {
        /// <summary>
        /// Null until assigned; Name falls back to "Untitled" while it is null, and Dispose sets it
        /// back to null.
        /// </summary>
        private ResourceID m_FileID;
        private VertexShaderDocument m_VertexShader = new VertexShaderDocument();
        private PixelShaderDocument m_PixelShader = new PixelShaderDocument();
        /// <summary>
        /// Covers only document-level changes; node and connection edits set the shader documents'
        /// own flags instead.
        /// </summary>
        private bool m_bModified;
        private string m_sGUILayout;

        public MaterialDocument2()
        {
            m_bModified = false;
            m_sGUILayout = string.Empty;
        }

        /// <summary>
        /// Upgrades a version-1 document by moving its nodes and connections into the pixel-shader
        /// document, while the vertex-shader document stays empty. AddRange bypasses
        /// AddNodeToDocument and AddConnectionToDocument, so no flag is set and the result reads as
        /// unmodified. The endpoints' ConnectionGuid lists are not touched here either.
        /// </summary>
        public static MaterialDocument2 FromVersion1(MaterialDocument md)
        {
            var md2 = new MaterialDocument2();

            md2.PixelShader.NodeElements.AddRange(md.NodeElements);
            md2.PixelShader.ConnectionElements.AddRange(md.ConnectionElements);

            return md2;
        }

        /// <summary>
        /// Resets the document flag and both shader flags, so Modified reads false until the next
        /// edit.
        /// </summary>
        public void Save()
        {
            m_bModified = false;
            m_VertexShader.Modified = false;
            m_PixelShader.Modified = false;
        }

        /// <summary>
        /// Clears the file identity, so Name reverts to "Untitled", and resets the document-level
        /// flag.
        /// </summary>
        public void Dispose()
        {
            m_FileID = null;
            m_bModified = false;
        }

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

        public bool Modified
        {
            // True if any of the three flags is set. The setter writes only the document flag, so
            // setting false still reports pending shader edits; Save clears all three.
            get { return m_bModified || m_VertexShader.Modified || m_PixelShader.Modified; }
            set { m_bModified = value; }
        }

        public PixelShaderDocument PixelShader => m_PixelShader;

        public VertexShaderDocument VertexShader => m_VertexShader;

        public string GUILayout
        {
            set { m_sGUILayout = value; }
        }

        /// <summary>
        /// Node graph for one shader stage. Adding or removing a node or connection through its
        /// methods sets Modified; changing NodeElements or ConnectionElements directly does not.
        /// </summary>
        [Serializable]
        public class VertexShaderDocument
        {
            /// <summary>
            /// The list object itself is fixed, but its contents can be changed through
            /// ConnectionElements.
            /// </summary>
            private readonly List<NodeConnection> connectionElements = new List<NodeConnection>();

            private List<INode> nodeElements = new List<INode>();

            private bool m_bModified;

            /// <summary>
            /// Finds the lowest free instance name of the form template_NN, counting from 1 and
            /// padding to at least two digits. With nodes "Tex_01" and "Tex_02", the first two
            /// passes hit a match and the third returns "Tex_03"; from 100 on the number has three
            /// digits. Each pass rescans every node, and names are compared exactly.
            /// </summary>
            public string NextInstanceName(string templateName)
            {
                var instNr = 1;
                var tryAgain = true;
                while (tryAgain)
                {
                    var instName = string.Format("{0}_{1:00}", templateName, instNr);

                    tryAgain = false;
                    foreach (var iNode in nodeElements)
                        if (iNode.Name == instName)
                        {
                            tryAgain = true;
                            break;
                        }

                    if (tryAgain)
                        instNr++;
                }
                return string.Format("{0}_{1:00}", templateName, instNr);
            }

            public void AddNodeToDocument(INode node)
            {
                nodeElements.Add(node);
                m_bModified = true;
            }

            /// <summary>
            /// Only the node is removed; connections attached to its connectors stay in
            /// ConnectionElements and in the connectors' ConnectionGuid lists.
            /// </summary>
            public void RemoveNode(Node node)
            {
                nodeElements.Remove(node);
                m_bModified = true;
            }

            /// <summary>
            /// Re-points each connection's To and From at the connectors whose ConnectionGuid list
            /// contains the connection's Tag, scanning every input and output of every node. Each
            /// element of nodeElements must be a Node, because the foreach casts it. If several
            /// connectors hold the same tag, the last one visited wins; a connection whose tag no
            /// connector holds keeps its old references.
            /// </summary>
            public void RebuildConnectionOwnership()
            {
                foreach (Node n in nodeElements)
                {
                    foreach (InputConnector input in n.inputConnectors)
                    {
                        foreach (NodeConnection conn in ConnectionElements)
                        {
                            if (input.ConnectionGuid.Contains(conn.Tag))
                            {
                                conn.To = input;
                            }
                        }
                    }

                    foreach (OutputConnector output in n.outputConnectors)
                    {
                        foreach (NodeConnection conn in ConnectionElements)
                        {
                            if (output.ConnectionGuid.Contains(conn.Tag))
                            {
                                conn.From = output;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The connection's From and To must already be set, since both receive its Tag; the
            /// tag is what later lets RebuildConnectionOwnership find the endpoints again.
            /// </summary>
            public void AddConnectionToDocument(NodeConnection con)
            {
                connectionElements.Add(con);
                con.From.ConnectionGuid.Add(con.Tag);
                con.To.ConnectionGuid.Add(con.Tag);
                m_bModified = true;
            }

            /// <summary>
            /// Reverses AddConnectionToDocument: the Tag is taken off both endpoints, then the
            /// connection leaves the list.
            /// </summary>
            public void RemoveConnection(NodeConnection con)
            {
                con.From.ConnectionGuid.Remove(con.Tag);
                con.To.ConnectionGuid.Remove(con.Tag);
                connectionElements.Remove(con);
                m_bModified = true;
            }

            /// <summary>
            /// Matches by value, not by reference: a connection counts when its To endpoint has an
            /// owner with the same Tag and Name and a connector template with the same Name as the
            /// input. The first match is returned; a null input or no match gives null.
            /// </summary>
            public NodeConnection GetNodeConnectionFromNodeInputConnector(InputConnector input)
            {
                if (input != null)
                    foreach (var c in ConnectionElements)
                        if (input.Owner.Tag == c.To.Owner.Tag &&
                            input.Owner.Name == c.To.Owner.Name &&
                            input.ConnectorTemplate.Name == c.To.ConnectorTemplate.Name)
                            return c;
                return null;
            }

            /// <summary>
            /// Same matching as the input version, applied to the From endpoint.
            /// </summary>
            public NodeConnection GetNodeConnectionFromNodeOutputConnector(OutputConnector output)
            {
                if (output != null)
                    foreach (var c in ConnectionElements)
                        if (output.Owner.Tag == c.From.Owner.Tag &&
                            output.Owner.Name == c.From.Owner.Name &&
                            output.ConnectorTemplate.Name == c.From.ConnectorTemplate.Name)
                            return c;
                return null;
            }

            /// <summary>
            /// The setter swaps the whole list without touching Modified or any connector tags.
            /// </summary>
            public List<INode> NodeElements
            {
                get { return nodeElements; }
                set { nodeElements = value; }
            }

            public List<NodeConnection> ConnectionElements => connectionElements;

            public bool Modified
            {
                get { return m_bModified; }
                set { m_bModified = value; }
            }
        }

        /// <summary>
        /// Same logic and rules as VertexShaderDocument, kept as a separate type for the pixel
        /// stage.
        /// </summary>
        [Serializable]
        public class PixelShaderDocument
        {
            private readonly List<NodeConnection> connectionElements = new List<NodeConnection>();

            private List<INode> nodeElements = new List<INode>();

            private bool m_bModified;

            /// <summary>
            /// Same naming scheme as the vertex version: the first template_NN, starting at 01,
            /// that no node here uses.
            /// </summary>
            public string NextInstanceName(string templateName)
            {
                var instNr = 1;
                var tryAgain = true;
                while (tryAgain)
                {
                    var instName = string.Format("{0}_{1:00}", templateName, instNr);

                    tryAgain = false;
                    foreach (var iNode in nodeElements)
                        if (iNode.Name == instName)
                        {
                            tryAgain = true;
                            break;
                        }

                    if (tryAgain)
                        instNr++;
                }
                return string.Format("{0}_{1:00}", templateName, instNr);
            }

            public void AddNodeToDocument(INode node)
            {
                nodeElements.Add(node);
                m_bModified = true;
            }

            public void RemoveNode(Node node)
            {
                nodeElements.Remove(node);
                m_bModified = true;
            }

            /// <summary>
            /// Restores From and To from the Tags as in the vertex version; every element must be a
            /// Node.
            /// </summary>
            public void RebuildConnectionOwnership()
            {
                foreach (Node n in nodeElements)
                {
                    foreach (InputConnector input in n.inputConnectors)
                    {
                        foreach (NodeConnection conn in ConnectionElements)
                        {
                            if (input.ConnectionGuid.Contains(conn.Tag))
                            {
                                conn.To = input;
                            }
                        }
                    }

                    foreach (OutputConnector output in n.outputConnectors)
                    {
                        foreach (NodeConnection conn in ConnectionElements)
                        {
                            if (output.ConnectionGuid.Contains(conn.Tag))
                            {
                                conn.From = output;
                            }
                        }
                    }
                }
            }

            public void AddConnectionToDocument(NodeConnection con)
            {
                connectionElements.Add(con);
                con.From.ConnectionGuid.Add(con.Tag);
                con.To.ConnectionGuid.Add(con.Tag);
                m_bModified = true;
            }

            public void RemoveConnection(NodeConnection con)
            {
                con.From.ConnectionGuid.Remove(con.Tag);
                con.To.ConnectionGuid.Remove(con.Tag);
                connectionElements.Remove(con);
                m_bModified = true;
            }

            /// <summary>
            /// Returns the first connection whose To endpoint matches the input by owner Tag, owner
            /// Name and template Name, or null otherwise.
            /// </summary>
            public NodeConnection GetNodeConnectionFromNodeInputConnector(InputConnector input)
            {
                if (input != null)
                    foreach (var c in ConnectionElements)
                        if (input.Owner.Tag == c.To.Owner.Tag &&
                            input.Owner.Name == c.To.Owner.Name &&
                            input.ConnectorTemplate.Name == c.To.ConnectorTemplate.Name)
                            return c;
                return null;
            }

            public NodeConnection GetNodeConnectionFromNodeOutputConnector(OutputConnector output)
            {
                if (output != null)
                    foreach (var c in ConnectionElements)
                        if (output.Owner.Tag == c.From.Owner.Tag &&
                            output.Owner.Name == c.From.Owner.Name &&
                            output.ConnectorTemplate.Name == c.From.ConnectorTemplate.Name)
                            return c;
                return null;
            }

            public List<INode> NodeElements
            {
                get { return nodeElements; }
                set { nodeElements = value; }
            }

            public List<NodeConnection> ConnectionElements => connectionElements;

            public bool Modified
            {
                get { return m_bModified; }
                set { m_bModified = value; }
            }
        }
    }
}
