/*
 * Undoable editing commands for a pixel-shader and vertex-shader node graph. Each Execute changes
 * the document model reached through Binder.Document and the matching on-screen GraphControl, then
 * returns another command that reverses the change, so undo and redo are chains of Execute calls.
 * Model and view are linked through Tag properties: a visual pin connection's Tag holds its
 * NodeConnection, and an element's Tag holds its node, which is how deletes find what to remove on
 * screen. Add, paste and undelete commands return DeleteNodes or DeleteConnection, and the deletes
 * return UnDeleteNode or UnDeleteConnection. Move, rename, property and exposure commands return
 * another instance of themselves holding the previous value. CutNodes and PasteNodes pass nodes
 * through the clipboard as NodeCopyPasteData text.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands
{
    using GraphControl = RENNOTIX.Tools.GraphControl.GraphControl;

    
    /// <summary>
    /// Base for every graph command; it keeps the GraphBinder that gives access to the document,
    /// both graph controls and the selection. All subclasses pass the same command name to Command.
    /// </summary>
    public abstract class GraphCommand : Command
    {
        GraphBinder binder;

        public GraphCommand(GraphBinder binder)
            : base("AGraphCommand")      
        {
            this.binder = binder;
        }
        public GraphBinder Binder
        {
            get { return binder; }
        }
    }

    /// <summary>
    /// Turns a pin connection already drawn in the graph control into a model NodeConnection and
    /// records it in the document.
    /// </summary>
    public class AddConnection : GraphCommand
    {
        readonly IPinConnection connection;
        readonly ShaderType shaderType;

        public AddConnection(GraphBinder binder, IPinConnection connection, ShaderType shaderType) : base(binder)
        {
            this.connection = connection;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            // Pin ends are matched to model connectors by caption. The source is looked up as an
            // output and then as a reference connector, and the target as an input and then as an
            // expose connector, matching the four kinds of connector a node has.
            Node from = connection.From.Element.Tag as Node;
            Node to = connection.To.Element.Tag as Node;
            IConnector fromConnector = from.GetConnectorFromName(IConnector.Type.Output, connection.From.Caption);
            if(fromConnector == null) {
                fromConnector = from.GetConnectorFromName(IConnector.Type.Reference, connection.From.Caption);
            }
            IConnector toConnector = to.GetConnectorFromName(IConnector.Type.Input, connection.To.Caption);
            if(toConnector == null) {
                toConnector = to.GetConnectorFromName(IConnector.Type.Expose, connection.To.Caption);
            }
            NodeConnection nc = new NodeConnection(fromConnector, toConnector);
            // The two Tags link model and view: the pin connection points at the model connection
            // so DeleteConnection can find it with FindPinConnectionFromTag, and the model
            // connection gets a fresh Guid.
            connection.Tag = nc;
            nc.Tag = Guid.NewGuid();
            // Only pixel and vertex shader types put the connection into the document; for any
            // other type it is tagged but not stored.
            if(shaderType == ShaderType.PixelShader) {
                Binder.Document.AddPSConnectionToDocument(nc);
            } else if (shaderType == ShaderType.VertexShader) {
                Binder.Document.AddVSConnectionToDocument(nc);
            }
            // The inverse removes this same NodeConnection instance.
            return new DeleteConnection(Binder, nc, shaderType);
        }
    }
    
    /// <summary>
    /// Adds one node to the graph and to the document for the given shader type.
    /// </summary>
    public class AddNode : GraphCommand
    {
        INode node;
        ShaderType shaderType;
        
        public AddNode(GraphBinder binder, INode node, ShaderType shaderType) : base(binder)
        {
            this.node = node;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            Command command = null;

            // The node is passed by ref, so AddNodeToGraph may replace the instance; the list and
            // the document receive whatever instance the field holds afterwards.
            Binder.AddNodeToGraph(ref node, shaderType);
            List<INode> addedNodes = new List<INode>();
            addedNodes.Add(node);
            // For a shader type other than vertex or pixel, nothing is added to the document and
            // null is returned as the inverse.
            switch (shaderType)
            {
                case ShaderType.VertexShader:
                    Binder.Document.AddVSNodeToDocument(node);
                    command = new DeleteNodes(Binder, addedNodes, ShaderType.VertexShader);
                    break;
                case ShaderType.PixelShader:
                    Binder.Document.AddPSNodeToDocument(node);
                    command = new DeleteNodes(Binder, addedNodes, ShaderType.PixelShader);
                    break;
            }

            return command;
        }
    }

    /// <summary>
    /// Copies nodes to the clipboard as text and then deletes them.
    /// </summary>
    public class CutNodes : GraphCommand
    {
        List<INode> nodes;
        ShaderType shaderType;
        public CutNodes(GraphBinder binder, List<INode> nodes, ShaderType shaderType) : base(binder)
        {
            this.nodes = nodes;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            // The nodes are serialized with ToString; PasteNodes parses the same text back through
            // the string constructor.
            NodeCopyPasteData ncpd = new NodeCopyPasteData(nodes);

            // If the clipboard write fails, the nodes stay untouched and a do-nothing "NOP"
            // command is returned, so the caller still gets a non-null inverse.
            if (!ClipboardUtil.SafeSetText(Binder.Graph, ncpd.ToString()))
            {
                MessageBox.Show("Could not copy the node to clipboard. Aborting cut.");
                return new DelegateCommand("NOP", delegate { }, delegate { });
            }
            
            // Deletion is delegated to DeleteNodes, whose UnDeleteNode becomes the undo of the
            // cut; undoing restores the nodes but leaves the text on the clipboard.
            DeleteNodes deleteNodes = new DeleteNodes(Binder, nodes, shaderType);
            return deleteNodes.Execute();
        }
    }

    /// <summary>
    /// Removes one connection from the document and from the graph control for its shader type.
    /// </summary>
    public class DeleteConnection : GraphCommand
    {
        readonly NodeConnection connectionModel;
        readonly ShaderType shaderType;

        public DeleteConnection(GraphBinder binder, NodeConnection connection, ShaderType shaderType) : base(binder)
        {
            this.connectionModel = connection;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            // The model is changed first; the visual connection is found by its Tag, which
            // AddConnection, UnDeleteConnection and UnDeleteNode set to this NodeConnection. If no
            // visual connection carries that tag, only the model changes.
            Binder.Document.RemoveConnection(connectionModel);
            
            GraphControl gc = Binder.GetGraph(shaderType);
            if(gc.FindPinConnectionFromTag(connectionModel) != null)
                gc.RemovePinConnection(gc.FindPinConnectionFromTag(connectionModel));

            // The inverse re-adds the same instance, so its From and To connectors are kept as
            // they were.
            UnDeleteConnection undel = new UnDeleteConnection(Binder, connectionModel, shaderType);
            return undel;
        }
    }

    /// <summary>
    /// Deletes nodes together with every connection attached to any of their connectors,
    /// remembering those connections for undo.
    /// </summary>
    public class DeleteNodes : GraphCommand
    {
        List<INode> nodes;
        ShaderType shaderType;
        public DeleteNodes(GraphBinder binder, List<INode> nodes, ShaderType shaderType)
            : base(binder)
        {
            this.nodes = nodes;
            this.shaderType = shaderType;
        }
        public override Command Execute()
        {
            // Only PixelShader selects Graph; any other shader type, vertex included, works on
            // GraphVS.
            GraphControl gc = null;
            if (shaderType == ShaderType.PixelShader)
                gc = Binder.Graph;
            else
                gc = Binder.GraphVS;

            // Every removed connection is collected here so UnDeleteNode can rebuild it after the
            // nodes are restored.
            List<NodeConnection> deletedConnections = new List<NodeConnection>();

            foreach (INode node in nodes)
            {
                // Input and reference connectors are looked up as a single connection that may be
                // null, while output and expose connectors return a list, since one source can
                // feed several targets.
                foreach (InputConnector input in node.inputConnectors)
                {
                    NodeConnection nc = Binder.Document.GetNodeConnectionFromNodeInputConnector(input);
                    if(nc != null)
                    {
                        deletedConnections.Add(nc);
                        Binder.Document.RemoveConnection(nc);
                        if(gc.FindPinConnectionFromTag(nc) != null)
                            gc.RemovePinConnection(gc.FindPinConnectionFromTag(nc));
                    }
                }

                foreach (OutputConnector output in node.outputConnectors)
                {
                    List<NodeConnection> connections = Binder.Document.GetNodeConnectionsFromNodeOutputConnector(output);

                    foreach (NodeConnection nc in connections)
                    {
                        deletedConnections.Add(nc);
                        Binder.Document.RemoveConnection(nc);
                        if (gc.FindPinConnectionFromTag(nc) != null)
                            gc.RemovePinConnection(gc.FindPinConnectionFromTag(nc));
                    }
                }

                foreach (ExposeConnector output in node.exposeConnectors)
                {
                    List<NodeConnection> connections = Binder.Document.GetNodeConnectionsFromNodeExposeConnector(output);

                    foreach (NodeConnection nc in connections)
                    {
                        deletedConnections.Add(nc);
                        Binder.Document.RemoveConnection(nc);
                        if (gc.FindPinConnectionFromTag(nc) != null)
                            gc.RemovePinConnection(gc.FindPinConnectionFromTag(nc));
                    }
                }

                foreach (ReferenceConnector refe in node.referenceConnectors)
                {
                    NodeConnection nc = Binder.Document.GetNodeConnectionFromNodeReferenceConnector(refe);
                    if(nc != null)
                    {
                        deletedConnections.Add(nc);
                        Binder.Document.RemoveConnection(nc);
                        if (gc.FindPinConnectionFromTag(nc) != null)
                            gc.RemovePinConnection(gc.FindPinConnectionFromTag(nc));
                    }
                }
                
                // The element is found through its Tag, which holds the node, and the model node
                // is removed through a cast to Node.
                IElement elem = gc.FindElementFromTag(node);

                gc.RemoveElement(elem);
                Binder.Document.RemoveNode(node as Node);
                // A deleted element that was selected is dropped from the binder's selection, and
                // both graph controls have their selection cleared.
                if (Binder.SelectedElements.Contains(elem))
                {
                    Binder.SelectedElements.Remove(elem);
                    Binder.Graph.SelectElement(null, false, false);
                    Binder.GraphVS.SelectElement(null, false, false);
                }
            }

            return new UnDeleteNode(Binder, nodes, deletedConnections, shaderType);
        }
    }

    /// <summary>
    /// Sets node positions in the model and, when modifyGraph is true, moves their on-screen
    /// elements too.
    /// </summary>
    public class MoveNodes : GraphCommand
    {
        List<PointD> positions;
        bool modifyGraph;
        List<INode> nodes;
        ShaderType shaderType;

        public MoveNodes(GraphBinder binder, List<INode> nodes, List<PointD> positions, ShaderType shaderType, bool modifyGraph) : base(binder)
        {
            // nodes and positions are parallel lists: positions[i] is the new position for
            // nodes[i].
            G2Debug.Assert(nodes.Count == positions.Count);
            
            this.nodes = nodes;
            this.shaderType = shaderType;
            this.modifyGraph = modifyGraph;
            this.positions = positions; // New positions
        }

        public override Command Execute()
        {
            // Old positions are captured in the same order, so the inverse can reuse the nodes
            // list unchanged.
            List<PointD> currentPositions = new List<PointD>();

            // Store previous positions in model, and update to new ones
            for (int i = 0; i < nodes.Count; i++) {
                INode node = nodes[i];
                PointD gridPos = this.positions[i];
                currentPositions.Add(node.Position);
                node.Position = gridPos;

                // If we need to modify the graph directly
                if (modifyGraph)
                {
					IElement element = Binder.GetGraph(shaderType).FindElementFromTag(node);
                    if (element != null)
                        element.LocalPosition = gridPos;
                }
            }

            return new MoveNodes(Binder, nodes, currentPositions, shaderType, true);
        }
    }

    /// <summary>
    /// Rebuilds the clipboard's nodes and the connections between them in the graph for the given
    /// shader type.
    /// </summary>
    public class PasteNodes : GraphCommand
    {
        ShaderType shaderType;

        public PasteNodes(GraphBinder binder, ShaderType shaderType) : base(binder)
        {
            this.shaderType = shaderType;
        }

        /// <summary>
        /// True only when the clipboard text parses into at least one node; the clipboard is always
        /// read through the pixel graph control.
        /// </summary>
        static public bool CanPaste(GraphBinder binder)
        {
            string nodeDataText = ClipboardUtil.SafeGetData(binder.Graph, DataFormats.Text.ToString()) as string;
            if (nodeDataText != null)
            {
                NodeCopyPasteData ncpd = new NodeCopyPasteData(nodeDataText);
                return ncpd.Nodes != null && ncpd.Nodes.Count > 0;
            }
            return false;
        }

        public override Command Execute()
        {
            string nodeDataText = ClipboardUtil.SafeGetData(Binder.Graph, DataFormats.Text.ToString()) as string;

            if (nodeDataText != null)
            {
                NodeCopyPasteData ncpd = new NodeCopyPasteData(nodeDataText);

                // Connections are rebuilt by Guid: each connector lists the Guids of its
                // connections, and input and expose connectors fill the To end while output and
                // reference connectors fill the From end. Example: an output and an input both
                // listing Guid g give one NodeConnection with both ends set.
                Dictionary<Guid, NodeConnection> connDict = new Dictionary<Guid, NodeConnection>();
                foreach (INode node in ncpd.Nodes)
                {
                    foreach (InputConnector connector in node.inputConnectors)
                    {
                        foreach (Guid conn in connector.ConnectionGuid)
                        {
                            if (!connDict.ContainsKey(conn))
                                connDict[conn] = new NodeConnection();
                            connDict[conn].To = connector;
                        }
                    }
                    foreach (OutputConnector connector in node.outputConnectors)
                    {
                        foreach (Guid conn in connector.ConnectionGuid)
                        {
                            if (!connDict.ContainsKey(conn))
                                connDict[conn] = new NodeConnection();
                            connDict[conn].From = connector;
                        }
                    }
                    foreach (ExposeConnector connector in node.exposeConnectors)
                    {
                        foreach (Guid conn in connector.ConnectionGuid)
                        {
                            if (!connDict.ContainsKey(conn))
                                connDict[conn] = new NodeConnection();
                            connDict[conn].To = connector;
                        }
                    }
                    foreach (ReferenceConnector connector in node.referenceConnectors)
                    {
                        foreach (Guid conn in connector.ConnectionGuid)
                        {
                            if (!connDict.ContainsKey(conn))
                                connDict[conn] = new NodeConnection();
                            connDict[conn].From = connector;
                        }
                    }

                    // Each pasted node gets a fresh instance name from its template and is offset
                    // by 20 on both axes, so a node copied at (100,50) appears at (120,70).
                    node.Name = Binder.Document.NextInstanceName(node.nodeTemplate.Name);
                    node.Position = new PointD(node.Position.X + 20, node.Position.Y + 20);
                    switch (shaderType)
                    {
                        case ShaderType.VertexShader:
                            Binder.Document.AddVSNodeToDocument(node);
                            break;
                        case ShaderType.PixelShader:
                            Binder.Document.AddPSNodeToDocument(node);
                            break;
					}
                    // All nodes are added and loaded before any connection is, so both end nodes
                    // exist when LoadConnection runs below.
                    Binder.LoadNode(node, shaderType);
                }

                foreach (KeyValuePair<Guid, NodeConnection> kv in connDict)
                {
                    NodeConnection conn = kv.Value;
                    // The connection keeps its clipboard Guid as its Tag.
                    conn.Tag = kv.Key;

                    switch (shaderType)
                    {
                        case ShaderType.VertexShader:
                            Binder.Document.AddVSConnectionToDocument(conn);
                            break;
                        case ShaderType.PixelShader:
                            Binder.Document.AddPSConnectionToDocument(conn);
                            break;
                    }
                    Binder.LoadConnection(conn, shaderType);
                }

                // The pasted elements become the selection both in the graph control and in the
                // binder.
                List<IElement> elements = new List<IElement>();
                foreach (INode node in ncpd.Nodes)
                {
                    elements.Add(Binder.GetGraph(shaderType).FindElementFromTag(node));
                }
                GraphControl gc = Binder.GetGraph(shaderType);
                gc.SetSelection(elements);
                Binder.SelectedElements = elements;

                // The inverse deletes the pasted nodes; with no text on the clipboard, null is
                // returned below and nothing changes.
                return new DeleteNodes(Binder, ncpd.Nodes, shaderType);
            }

            return null;
        }
    }
    
    /// <summary>
    /// Changes a node's display name and the name shown in its element header.
    /// </summary>
    public class RenameNode : GraphCommand
    {
        ShaderType shaderType;
        INode node;
        string name;

        public RenameNode(GraphBinder binder, INode node, string name, ShaderType shaderType) : base(binder)
        {
            this.node = node;
            this.name = name;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            string oldValue = node.DisplayName;
            node.DisplayName = this.name;
            GraphControl gc = Binder.GetGraph(shaderType);
            // Everything in the header up to the first space is kept and the rest is replaced.
            // Example: "Multiply Old" renamed to "Tint" becomes "Multiply Tint"; a header with no
            // space, such as "Multiply", also becomes "Multiply Tint".
            gc.FindElementFromTag(node).Header = gc.FindElementFromTag(node).Header.Split(new char[] { ' ' }, 2)[0] + " " + this.name;
            Binder.Document.Modified = true;
            // The inverse holds the previous display name.
            return new RenameNode(Binder, node, oldValue, shaderType);
        }
    }

    /// <summary>
    /// Sets the value of one input connector of a node.
    /// </summary>
    public class SetProperty : GraphCommand
    {
        INode node;
        InputConnector connector;
        string value;

        public SetProperty(GraphBinder binder, INode node, InputConnector connector, string value)
            : base(binder)
        {
            this.node = node;
            this.connector = connector;
            this.value = value;
        }

        public override Command Execute()
        {
            // The old value is read before the change. The loop assigns only when the connector is
            // among the node's inputConnectors; if it is not, nothing changes, yet the document is
            // still marked modified and an inverse is returned.
            string oldValue = connector.GetValue();
            foreach (InputConnector c in node.inputConnectors)
            {
                if (c == connector)
                {
                    c.Value = value;
                    break;
                }
            }

            Binder.Document.Modified = true;
            return new SetProperty(Binder, node, connector, oldValue);
        }
    }

    /// <summary>
    /// Switches whether an input pin is exposed, recording whether it is exposed unrolled, and
    /// colours the pin to match.
    /// </summary>
    public class TogglePinExposure : GraphCommand
    {
        Node inputOwner;
        string caption;
        bool exposeUnrolled;

        /// <summary>
        /// Only the owning node and the pin caption are kept; the connector and the pin are looked
        /// up again on every Execute.
        /// </summary>
        public TogglePinExposure(GraphBinder binder, IPin pin, bool exposeUnrolled) : base(binder)            
        {
            inputOwner = pin.Element.Tag as Node;
            caption = pin.Caption;
            this.exposeUnrolled = exposeUnrolled;
        }

        public override Command Execute()
        {
            InputConnector inputConnector = inputOwner.GetInputConnectorFromName(caption);
            // The element is looked up in the pixel graph and then the vertex graph; if neither
            // holds it, null is returned and nothing changes.
            IElement pe = Binder.Graph.FindElementFromTag(inputOwner);
            if(pe == null)
                pe = Binder.GraphVS.FindElementFromTag(inputOwner);
            if (pe == null)
                return null;
            // Input pins sit on the left placement, so the pin is found there by caption.
            IPin pin = pe.GetPinFromDisplayName(Placement.Left, caption);

            // Exposure is flipped. Once exposed, the unrolled flag is set and the pin turns brown
            // when unrolled or green when not; once unexposed it turns white. The inverse carries
            // the same flag, so executing it flips the exposure back.
            if (inputConnector != null)
            {
                inputConnector.IsExposed = !inputConnector.IsExposed;
                if(inputConnector.IsExposed)
                {
                    inputConnector.IsExposedUnrolled = exposeUnrolled;
                    if (exposeUnrolled)
                        pin.InnerColor = Color.Brown;
                    else
                        pin.InnerColor = Color.Green;
                }
                else
                {
                    pin.InnerColor = Color.White;
                }
            }

            // Notify listeners that the connector has been changed (i.e. toggled expose)
            inputOwner.NotifyNodePropertyValueChanged(inputConnector);

            Binder.Document.Modified = true;
            return new TogglePinExposure(Binder, pin, exposeUnrolled);
        }
    }

    /// <summary>
    /// Puts a deleted connection back into the document and redraws it between the pins of its two
    /// end nodes.
    /// </summary>
    public class UnDeleteConnection : GraphCommand
    {
        readonly NodeConnection connection;
        readonly ShaderType shaderType;
        
        public UnDeleteConnection(GraphBinder binder, NodeConnection connection, ShaderType shaderType)
            : base(binder)
        {
            this.connection = connection;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            if(shaderType == ShaderType.PixelShader)
            {
                Binder.Document.AddPSConnectionToDocument(connection);

                // Pins are found by each connector's owner element and name, with the placement
                // derived from the connector type; the new pin connection is tagged with the model
                // connection so a later DeleteConnection can find it.
                IPin fromPin = Binder.Graph.FindElementFromTag(connection.From.Owner).GetPinFromDisplayName(Binder.ConnectorTypeToPlacement(connection.From.ConnectorType), connection.From.Name);
                IPin toPin = Binder.Graph.FindElementFromTag(connection.To.Owner).GetPinFromDisplayName(Binder.ConnectorTypeToPlacement(connection.To.ConnectorType), connection.To.Name);
                IPinConnection pinConnection = Binder.Graph.CreatePinConnection(fromPin, toPin);
                pinConnection.Tag = connection;
                return new DeleteConnection(Binder, connection, ShaderType.PixelShader);
            }
            else if(shaderType == ShaderType.VertexShader)
            {
                Binder.Document.AddVSConnectionToDocument(connection);

                IPin fromPin = Binder.GraphVS.FindElementFromTag(connection.From.Owner).GetPinFromDisplayName(Binder.ConnectorTypeToPlacement(connection.From.ConnectorType), connection.From.Name);
                IPin toPin = Binder.GraphVS.FindElementFromTag(connection.To.Owner).GetPinFromDisplayName(Binder.ConnectorTypeToPlacement(connection.To.ConnectorType), connection.To.Name);
                IPinConnection pinConnection = Binder.GraphVS.CreatePinConnection(fromPin, toPin);
                pinConnection.Tag = connection;
                return new DeleteConnection(Binder, connection, ShaderType.VertexShader); 
            }
            // Any shader type other than pixel or vertex changes nothing and returns null.
            return null;
        }
    }

    /// <summary>
    /// Restores deleted nodes as new elements and then reconnects the saved connections.
    /// </summary>
    public sealed class UnDeleteNode : GraphCommand
    {
        readonly List<INode> nodes;
        readonly List<NodeConnection> connections;
        readonly ShaderType shaderType;

        public UnDeleteNode(GraphBinder binder, List<INode> nodes, List<NodeConnection> connections, ShaderType shaderType) : base(binder)
        {
            this.nodes = nodes;
            this.connections = connections;
            this.shaderType = shaderType;
        }

        public override Command Execute()
        {
            GraphControl gc = Binder.GetGraph(shaderType);

            foreach (INode node in nodes)
            {
                // Nodes go straight into the document's node lists for the shader type; any other
                // type returns null at the first node, before an element is created.
                switch (shaderType)
                {
                    case ShaderType.PixelShader:
                        Binder.Document.NodeElements.Add(node);
                        break;
                    case ShaderType.VertexShader:
                        Binder.Document.NodeElementsVS.Add(node);
                        break;
                    default:
                        return null;
                }

                // Pins are created in the same placements that connections are later resolved
                // against: inputs on the left, outputs on the right, exposes at the top and references
                // at the bottom.
                IElement newElement = gc.CreateElement(null);
                newElement.EntityTypeHeader = string.Empty;
                newElement.Header = node.Caption;
                NodeTemplate nt = node.nodeTemplate;
                // A node without a template traces an error and returns null, which stops the
                // restore at that node.
                if (nt == null)
                {
                    RENNOTIX.Tools.Trace.TraceSink.TraceError("Shader Editor", "Error in AddNode, nodeTemplate is null");
                    return null;
                }
                foreach (NodeTemplate.Connector input in nt.InputConnectors)
                {
                    newElement.CreatePin(Placement.Left, input.Name);
                }
                foreach (NodeTemplate.Connector output in nt.OutputConnectors)
                {
                    newElement.CreatePin(Placement.Right, output.Name);
                }
                foreach (NodeTemplate.Connector output in nt.ExposeConnectors)
                {
                    newElement.CreatePin(Placement.Top, output.Name);
                }
                foreach (NodeTemplate.Connector b in nt.ReferenceConnectors)
                {
                    newElement.CreatePin(Placement.Bottom, b.Name);
                }

                // The element is passed by ref, so ColorElementFromType may replace it before the
                // tags are set.
                GraphBinder.ColorElementFromType(ref newElement, nt);
                newElement.Tag = node;
                // The node gets a fresh Guid tag, and the element takes its position from the
                // model.
                node.Tag = Guid.NewGuid();
                newElement.LocalPosition = node.Position;
            }

            // Connections are restored only after every node has an element. The source pin is
            // searched on the right and then the bottom, the target on the left and then the top.
            foreach (NodeConnection nodeConnection in connections)
            {
                IPin fromPin = gc.FindElementFromTag(nodeConnection.From.Owner).GetPinFromDisplayName(Placement.Right, nodeConnection.From.Name);
                if (fromPin == null)
                    fromPin = gc.FindElementFromTag(nodeConnection.From.Owner).GetPinFromDisplayName(Placement.Bottom, nodeConnection.From.Name);
                IPin toPin = gc.FindElementFromTag(nodeConnection.To.Owner).GetPinFromDisplayName(Placement.Left, nodeConnection.To.Name);
                if (toPin == null)
                    toPin = gc.FindElementFromTag(nodeConnection.To.Owner).GetPinFromDisplayName(Placement.Top, nodeConnection.To.Name);
                IPinConnection pinConnection = gc.CreatePinConnection(fromPin, toPin);
                pinConnection.Tag = nodeConnection;
                switch (shaderType)
                {
                    case ShaderType.PixelShader:
                        Binder.Document.AddPSConnectionToDocument(nodeConnection);
                        break;
                    case ShaderType.VertexShader:
                        Binder.Document.AddVSConnectionToDocument(nodeConnection);
                        break;
                }
            }

            // The inverse deletes the same nodes again, removing the restored connections with
            // them.
            return new DeleteNodes(Binder, nodes, shaderType);
        }
    }
}
