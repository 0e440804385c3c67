/*
 * Connects a material document to two node-graph controls, one for the vertex shader and one for
 * the pixel shader. It turns the document's nodes and connections into graph elements, pins and
 * pin connections, and sends user edits back to the model as command objects. Bind must run first:
 * it stores both controls, gives each one a handler that knows its shader type, subscribes the
 * handlers, and builds the two context menus for the VSOut node. NewDocument or SetDocument then
 * load the model in a fixed order. That order is: pick the special PSIn and VSOut nodes, load the
 * pixel part and then the vertex part, add the required vertex-output pins, and prune connectors
 * that their templates no longer define. Document, nodePSIn, nodeVSOut, and the node and pin
 * captured on a right click are state shared between the loaders, the menu handlers and the nested
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.G2Utility;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
	/// <summary>
	/// Owns the two graph controls, the current document, the two special nodes and the right-click
	/// state that both nested handlers read and write.
	/// </summary>
	public sealed class GraphBinder
	{
		public GraphBinder()
		{
			// Starts empty. The Delete key handler reads this list, so whoever updates the
			// selection has to keep it current.
			SelectedElements = new List<IElement>();
		}

		/// <summary>
		/// The parameter order is vertex graph first, while the pixel graph is stored in Graph and
		/// the vertex graph in GraphVS. Drag-over, validation and tooltip handlers are binder
		/// methods that both graphs share. The other handlers come from the per-graph handler, so
		/// each one knows its shader type.
		/// </summary>
		public void Bind(GraphControl.GraphControl graphVS, GraphControl.GraphControl graphPS)
		{
			Graph = graphPS;
			GraphVS = graphVS;

			eventHandlerVS = new VSGraphEventHandler(GraphVS, this);
			eventHandlerPS = new PSGraphEventHandler(Graph, this);

			Graph.ConnectionCreated += eventHandlerPS.theGraph_ConnectionCreated;
			Graph.ConnectionDeleted += eventHandlerPS.theGraph_ConnectionDeleted;
			Graph.ConnectionEndPointModified += eventHandlerPS.theGraph_ConnectionEndPointModified;
			Graph.ElementDragOver += theGraph_ElementDragOver;
			Graph.ElementDrop += eventHandlerPS.theGraph_ElementDrop;
			// Assigned with "=" rather than subscribed, so it replaces any delegate the control
			// already held. The other hooks are added with "+=".
			Graph.ValidateConnectionBegin = theGraph_ValidateConnectionBegin;
			Graph.ValidateConnectionEnd += theGraph_ValidateConnectionEnd;
			Graph.ElementsMoved += eventHandlerPS.theGraph_ElementsMoved;
			Graph.LeftMouseDoubleClicked += eventHandlerPS.theGraph_LeftMouseDoubleClicked;
			Graph.KeyDownEvent += eventHandlerPS.theGraph_KeyDownEvent;
			Graph.RightMouseClicked += eventHandlerPS.theGraph_RightMouseClicked;
			Graph.ToolTipRequested += theGraph_ToolTipRequested;

			GraphVS.ConnectionCreated += eventHandlerVS.theGraph_ConnectionCreated;
			GraphVS.ConnectionDeleted += eventHandlerVS.theGraph_ConnectionDeleted;
			GraphVS.ConnectionEndPointModified += eventHandlerVS.theGraph_ConnectionEndPointModified;
			GraphVS.ElementDragOver += theGraph_ElementDragOver;
			GraphVS.ElementDrop += eventHandlerVS.theGraph_ElementDrop;
			GraphVS.ValidateConnectionBegin = theGraph_ValidateConnectionBegin;
			GraphVS.ValidateConnectionEnd += theGraph_ValidateConnectionEnd;
			GraphVS.ElementsMoved += eventHandlerVS.theGraph_ElementsMoved;
			GraphVS.LeftMouseDoubleClicked += eventHandlerVS.theGraph_LeftMouseDoubleClicked;
			GraphVS.KeyDownEvent += eventHandlerVS.theGraph_KeyDownEvent;
			GraphVS.RightMouseClicked += eventHandlerVS.theGraph_RightMouseClicked;
			GraphVS.ToolTipRequested += theGraph_ToolTipRequested;

			// Only VSGraphEventHandler shows these menus. The main menu opens on the VSOut node
			// body and adds a pin; the pin menu opens on a VSOut left pin and renames it.
			pixelShaderOutMainContextMenu = new ContextMenuStrip();
			var addPinItem = new ToolStripMenuItem("Add pin");
			addPinItem.Click += menuItemAddPin_Click;
			pixelShaderOutMainContextMenu.Items.Add(addPinItem);

			pixelShaderOutPinContextMenu = new ContextMenuStrip();
			var renamePinItem = new ToolStripMenuItem("Rename pin");
			renamePinItem.Click += menuItemRenamePin_Click;
			pixelShaderOutPinContextMenu.Items.Add(renamePinItem);
		}

		/// <summary>
		/// Renames a vertex-output pin everywhere its name is stored: the
		/// VertexShaderOutputPinNames list, the PSIn output connector, its template connector and
		/// its right pin caption, and then the same three on the VSOut input side. mouseOverPin and
		/// mouseOverNode must already hold the values set by the VS right-click handler.
		/// </summary>
		private void menuItemRenamePin_Click(object sender, EventArgs e)
		{
			var dlg = new RenameDialog();
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// The old name is the caption of the pin that was right-clicked. Every later
				// lookup goes by this name, so it is read before anything is renamed.
				string s = mouseOverPin.Caption;
				// Uniqueness is checked only against the output-pin name list. Typing the current
				// name is also rejected, because that name is already in the list.
				if (Document.VertexShaderOutputPinNames.Any(st => st == dlg.RenameName))
				{
					MessageBox.Show("There is already a pin with that name. Please choose a unique name.");
				}
				else
				{
					// Only the first entry equal to the old name is replaced. For example, with
					// the list ["Position", "Input_3"], renaming "Input_3" to "Fog" changes only
					// index 1.
					for (int i = 0; i < Document.VertexShaderOutputPinNames.Count; ++i)
					{
						if (Document.VertexShaderOutputPinNames[i] == s)
						{
							Document.VertexShaderOutputPinNames[i] = dlg.RenameName;
							break;
						}
					}

					// The loop visits only nodePSIn. The connector instance, its template
					// connector and the graph pin each hold the name separately, so all three are
					// set.
					foreach (var n in new[] { nodePSIn })
					{
						var output = n.GetOutputConnectorFromName(s);
						output.Name = dlg.RenameName;
						n.nodeTemplate.GetOutputConnectorFromName(s).Name = dlg.RenameName;
						Graph.FindElementFromTag(n).GetPinFromDisplayName(Placement.Right , s).Caption = dlg.RenameName;
					}

					// mouseOverNode is the VSOut node here, and its left pin with the old caption
					// is the matching input.
					var input = mouseOverNode.GetInputConnectorFromName(s);
					input.Name = dlg.RenameName;
					mouseOverNode.nodeTemplate.GetInputConnectorFromName(s).Name = dlg.RenameName;
					GraphVS.FindElementFromTag(mouseOverNode).GetPinFromDisplayName(Placement.Left, s).Caption = dlg.RenameName;
				}
			}
		}

		/// <summary>
		/// Adds a float4 pin pair that links VSOut to PSIn and records the new name in the
		/// document's output-pin list. Without a node under the mouse it shows a message and stops.
		/// </summary>
		private void menuItemAddPin_Click(object sender, EventArgs e)
		{
			if (mouseOverNode == null)
			{
				MessageBox.Show("Node is currently null and cannot have any pins added");
				return;
			}

			// The count comes from the VSOut template, not from the node instance, and it sets
			// both the cap and the new name. For example, with 7 template inputs the new pin is
			// "Input_7". With 10 or more inputs the click does nothing and shows no message.
			int count = mouseOverNode.nodeTemplate.InputConnectors.Count;
			if (count < 10)
			{
				// VS OUT
				var connTemplateS = new NodeTemplate.Connector(mouseOverNode.nodeTemplate, "Input_" + count, "float4", "0,0,0,0", "", "", "", "Output to pixel shader", "basic", new List<string>());
				// The template connector, the node's connector instance and the graph pin are
				// created together, so the model and the view stay matched by name.
				mouseOverNode.nodeTemplate.InputConnectors.Add(connTemplateS);
				mouseOverNode.inputConnectors.Add(new InputConnector(mouseOverNode as Node, connTemplateS));
				GraphVS.FindElementFromTag(mouseOverNode).CreatePin(Placement.Left, connTemplateS.Name);

				// PS IN
				var connTemplateP = new NodeTemplate.Connector(nodePSIn.nodeTemplate, "Input_" + count, "float4", "0,0,0,0", "", "", "", "Output from vertex shader", "basic", new List<string>());
				// The PSIn side gets an output connector and a right pin with the same name, so
				// the two shader graphs share this name.
				nodePSIn.nodeTemplate.OutputConnectors.Add(connTemplateP);
				nodePSIn.outputConnectors.Add(new OutputConnector(nodePSIn as Node, connTemplateP));
				Graph.FindElementFromTag(nodePSIn).CreatePin(Placement.Right, connTemplateP.Name);

				Document.VertexShaderOutputPinNames.Add("Input_" + count);
			}
		}

		/// <summary>
		/// Maps a pin's side to a connector kind: Top is expose, Left is input, Right is output and
		/// Bottom is reference. ConnectorTypeToPlacement is the inverse. An unknown value asserts
		/// and falls back to Input.
		/// </summary>
		private static IConnector.Type PinPlacementToConnectorType(Placement pinPlacement)
		{
			switch (pinPlacement)
			{
				case Placement.Top:		return IConnector.Type.Expose;
				case Placement.Left:		return IConnector.Type.Input;
				case Placement.Right:		return IConnector.Type.Output;
				case Placement.Bottom:	return IConnector.Type.Reference;
				default:					G2Debug.Assert(false); return IConnector.Type.Input;
			}
		}

		/// <summary>
		/// Returns a display word for a connector kind. An unknown kind asserts and returns null.
		/// </summary>
		public string ConnectorTypeToPinType(IConnector.Type type)
		{
			switch (type)
			{
				case IConnector.Type.Expose:	return "Exposed";
				case IConnector.Type.Reference: return "Reference";
				case IConnector.Type.Input:		return "Input";
				case IConnector.Type.Output:	return "Output";
				default:						G2Debug.Assert(false); return null;
			}
		}

		/// <summary>
		/// The inverse of PinPlacementToConnectorType, so a connector found by kind can be matched
		/// to its pin side. An unknown kind asserts and falls back to Left.
		/// </summary>
		public Placement ConnectorTypeToPlacement(IConnector.Type type)
		{
			switch (type)
			{
				case IConnector.Type.Expose:	return Placement.Top;
				case IConnector.Type.Reference: return Placement.Bottom;
				case IConnector.Type.Input:		return Placement.Left;
				case IConnector.Type.Output:	return Placement.Right;
				default:						G2Debug.Assert(false); return Placement.Left;
			}
		}

		/// <summary>
		/// Shared tooltip source for both graphs. If an element is given, its tag is cast to INode
		/// and the node's Comment is returned, even when a pin is given as well. For a pin, the
		/// connector is looked up by pin side and caption. Any other case gives an empty string.
		/// </summary>
		private static string theGraph_ToolTipRequested(IElement element, IElementConnection elementConnection, IPin pin, IPinConnection connection, IErrorIcon erroricon)
		{
			if (element != null)
			{
				var node = element.Tag as INode;
				return node.Comment;
			}
			else if (pin != null)
			{
				var node = pin.Element.Tag as INode;
				if (node != null)
				{
					var conn = node.GetConnectorFromName(PinPlacementToConnectorType(pin.Placement), pin.Caption);
					if (conn != null)
					{
						// Input and output pins show the template's description. Expose and
						// reference pins, on the top and bottom, show the template's connector
						// name.
						if ((pin.Placement == Placement.Left) || (pin.Placement == Placement.Right)) 
							return conn.ConnectorTemplate.Description;
						else
							return conn.ConnectorTemplate.Name;
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Clears both graphs, the template collection and the special-node fields, and makes a
		/// document at the current version. It then seeds the Rasterizer node and hands over to
		/// SetDocument, which adds the PSIn node and the required pins.
		/// </summary>
		public MaterialDocument NewDocument()
		{

			ClearAll();

			Document = new MaterialDocument();

			Document.DocumentVersion = MaterialDocument.CURRENT_VERSION;

			InitializeDocumentData();

			SetDocument(Document);

			Graph.ZoomToAll();
			GraphVS.ZoomToAll();

			return Document;
		}

		/// <summary>
		/// Places a "Rasterizer" node at (200, 100) in the pixel part, but only if the template
		/// collection has that template. Otherwise the new document starts with no node here.
		/// </summary>
		private void InitializeDocumentData()
		{
			var nodePS = NodeTemplateCollection.Instance.GetNodeTemplate("Rasterizer");
			if (nodePS != null)
			{
				var specialNode = new Node(nodePS, "Rasterizer") { Position = new PointD(200, 100) };
				Document.AddPSNodeToDocument(specialNode);
			}
		}

		/// <summary>
		/// Brings a loaded node's input and output connectors in line with its template. A
		/// connector whose name the template no longer has is removed, along with every connection
		/// in either shader part whose Tag matches one of its GUIDs. LoadNode builds pins only from
		/// the template, so these connectors have no pin, and this call removes them from the model
		/// too.
		/// </summary>
		private void AutoUpdateNode(INode node)
		{
			var template = node.nodeTemplate;

			var connectors = new List<IConnector>();
			// Pairs each connector with the template connector of the same name and keeps the ones
			// with no match. For example, if the template's input "Color" became "Tint", the
			// stored "Color" input is kept here for removal.
			connectors.AddRange(from a in node.inputConnectors.Select(conn => new { conn, connTemplate = template.GetInputConnectorFromName(conn.Name) }) where a.connTemplate == null select a.conn);
			connectors.AddRange(from a in node.outputConnectors.Select(conn => new { conn, connTemplate = template.GetOutputConnectorFromName(conn.Name) }) where a.connTemplate == null select a.conn);

			var deletedConnections = new List<NodeConnection>();
			foreach (IConnector connector in connectors)
			{
				foreach (Guid g in connector.ConnectionGuid)
				{
					// Both connection lists are searched, because the node could belong to either
					// shader part.
					deletedConnections.AddRange(Document.ConnectionElements.Where(connModel => connModel.Tag == g));
					deletedConnections.AddRange(Document.ConnectionElementsVS.Where(connModel => connModel.Tag == g));
				}

				var inputConn = connector as InputConnector;
				if (inputConn != null)
				{
					node.inputConnectors.Remove(inputConn);
					continue;
				}

				var outputConn = connector as OutputConnector;
				if (outputConn != null)
				{
					node.outputConnectors.Remove(outputConn);
					continue;
				}

				var exposeConn = connector as ExposeConnector;
				if (exposeConn != null)
				{
					node.exposeConnectors.Remove(exposeConn);
					continue;
				}

				var referenceConn = connector as ReferenceConnector;
				if (referenceConn != null)
				{
					node.referenceConnectors.Remove(referenceConn);
				}
			}

			// Connections are removed only after the loop, so the document's lists are not changed
			// while they are being searched.
			foreach (NodeConnection nodeConnection in deletedConnections)
			{
				Document.RemoveConnection(nodeConnection);
			}
		}

		/// <summary>
		/// Loads a document into both graphs. The order matters. Special nodes get the document's
		/// own templates before anything is drawn. Output pins are rebuilt before nodes are loaded.
		/// Missing special nodes and pins are added only after the elements exist, because that
		/// step creates pins and connections on elements. The command context is cleared last, so
		/// commands recorded on the earlier document are dropped.
		/// </summary>
		public void SetDocument(MaterialDocument doc)
		{
			Document = doc;

			// make sure PSIn is the correct node.
			foreach (var node in from node in doc.NodeElements.Cast<Node>() where node.sNodeTemplate == "PSIn" select node)
			{
				node.nodeTemplate = Document.NodePSIn;
				break;
			}
			foreach (var node in from node in doc.NodeElementsVS.Cast<Node>() where node.sNodeTemplate == "VSOut" select node)
			{
				node.nodeTemplate = Document.NodeVSOut;
				break;
			}

			// Picks the first node whose template is named PSIn. If there is none, nodePSIn keeps
			// its earlier value; NewDocument has set it to null through ClearAll, but a direct
			// SetDocument call has not.
			foreach ( var node in Document.NodeElements.Where(node => node.nodeTemplate != null && node.nodeTemplate.Name == "PSIn"))
			{
				nodePSIn = node;
				break;
			}
			foreach ( var node in Document.NodeElementsVS.Where(node => node.nodeTemplate != null && node.nodeTemplate.Name == "VSOut"))
			{
				nodeVSOut = node;
				break;
			}

			// Each BeginUpdate is paired with an EndUpdate below, around all the element, pin and
			// connection creation.
			Graph.BeginUpdate();
			GraphVS.BeginUpdate();

			// Runs before loading, because LoadNode takes the pins of PSIn and VSOut from the
			// document's templates.
			Document.RebuildVertexShaderOutputPins();

			LoadPixelShaderDocumentPart(doc);
			LoadVertexShaderDocumentPart(doc);

			// Has to follow loading: AddRequiredVSOutPin looks up the VSOut element to add pins,
			// and auto-connection looks up pins by name.
			CreateMissingSpecialNodesInExistingDocument();

			// PSIn and VSOut are skipped because their templates are the document's own, grown by
			// pins added at run time.
			foreach ( var node in Document.NodeElements.Where(node => node.nodeTemplate != null && node.nodeTemplate.Name != "PSIn") )
			{
				AutoUpdateNode(node);
			}
			foreach ( var node in Document.NodeElementsVS.Where(node => node.nodeTemplate != null && node.nodeTemplate.Name != "VSOut") )
			{
				AutoUpdateNode(node);
			}

			Graph.EndUpdate();
			Graph.ZoomToAll();

			GraphVS.EndUpdate();
			GraphVS.ZoomToAll();

			// After a load the command history starts empty, so commands recorded on the earlier
			// document are dropped.
			RENNOTIX.Tools.CommandSystem.CommandManager.GetCommandContext().Clear();
		}

		// from old-style documents before we refactored input names
		private void UpgradeOldStyleInputs()
		{
			// Maps input values that named a vertex input to the PSIn output pin that now carries
			// it. For example, an input whose value is "IN.vNormal" gets wired to PSIn's "Normal"
			// output.
			Dictionary<string, string> map = new Dictionary<string, string>();
			map["IN.vTexCoords"]		= "TexCoords0";
			map["IN.vPosition"]			= "Position";
			map["IN.vNormal"]			= "Normal";
			map["IN.vBinormal"]			= "Binormal";
			map["IN.vTangent"]			= "Tangent";
			map["IN.vVertexCol"]		= "VertexColor";
			map["IN.vTexBlendFactor"]	= "TexBlendFactor";

			foreach (var node in Document.NodeElements)
			{
				foreach(InputConnector conn in node.inputConnectors)
				{
					if( map.ContainsKey(conn.GetValue()) )
					{
						// A connection is made only when the input has none yet. The value is
						// reset further down whether or not a connection was made.
						if(Document.GetNodeConnectionFromNodeInputConnector(conn) == null)
						{
							var inputNode	= nodePSIn;

							OutputConnector	outputConn		= inputNode.GetOutputConnectorFromName(map[conn.GetValue()]);
							var				elementInput	= Graph.FindElementFromTag(inputNode);
							var				pinInput		= elementInput.GetPinFromDisplayName(Placement.Right, map[conn.GetValue()] );

							var elementShader	= Graph.FindElementFromTag(node);
							var pinShader		= elementShader.GetPinFromDisplayName(Placement.Left, conn.Name);

							// The view connection is tagged with its model, which is how the
							// delete and reload handlers find the model again.
							var nodeConnectionView = Graph.CreatePinConnection(pinInput, pinShader);

							var nodeConnectionModel	=	new NodeConnection(outputConn, conn) 
														{
															Tag = Guid.NewGuid()
														};

							nodeConnectionView.Tag = nodeConnectionModel;
							Document.AddPSConnectionToDocument(nodeConnectionModel);
						}

						// Sets a zero vector whose size matches the value type: for example
						// "0,0,0" for float3. Any other type keeps its old value.
						string connectorType = conn.ValueType;
						if( 0 == string.Compare(connectorType, "float2") )
							conn.Value = "0,0";
						else if( 0 == string.Compare(connectorType, "float3") )
							conn.Value = "0,0,0";
						else if( 0 == string.Compare(connectorType, "float4") )
							conn.Value = "0,0,0,0";
					}
                }
			}
		}

		/// <summary>
		/// Raised by the Delete key handler of the matching graph after a delete command has run.
		/// </summary>
		public event EventHandler GraphNodeVSDeleted;
		public event EventHandler GraphNodePSDeleted;

		/// <summary>
		/// Only vertex and pixel shader types raise an event; any other ShaderType value is
		/// ignored.
		/// </summary>
		public void RaiseGraphNodeDeleted(ShaderType shaderType)
		{
			switch (shaderType)
			{
				case ShaderType.VertexShader: RaiseGraphNodeVSDeleted(); break;
				case ShaderType.PixelShader: RaiseGraphNodePSDeleted(); break;
			}
		}

		private void RaiseGraphNodePSDeleted()
        {
            if (GraphNodePSDeleted != null)
                GraphNodePSDeleted(this, new EventArgs());
        }

        private void RaiseGraphNodeVSDeleted()
        {
            if (GraphNodeVSDeleted != null)
                GraphNodeVSDeleted(this, new EventArgs());
        }


		/// <summary>
		/// Makes sure a PSIn node exists and that all seven standard vertex outputs exist as pins.
		/// If no PSIn node is found, one called "Input" is created at (20, 100), stored in nodePSIn
		/// and added to the pixel part. It is loaded into the graph only after the seven pins are
		/// added, so its element gets them all from the template.
		/// </summary>
		private void CreateMissingSpecialNodesInExistingDocument()
		{
			Node	specialNode = null;
			NodeTemplate psInTemplate = Document.NodePSIn;

			bool	foundPSIn = false;
			// A PSIn node that was found gets the document's template again, so the template
			// objects it shares with the pin code are the same ones.
			foreach (var node in from node in Document.NodeElements.Cast<Node>() where node.sNodeTemplate == "PSIn" select node)
			{
				node.nodeTemplate = psInTemplate;
				foundPSIn = true;
				break;
			}

			if (!foundPSIn)
			{
				specialNode = new Node(psInTemplate, "Input") { Position = new PointD(20, 100) };
				var newNode = specialNode as INode;
				nodePSIn = newNode;
				Document.AddPSNodeToDocument(specialNode);
			}

			AddRequiredVSOutPin("Position"			, "float4", "0,0,0,0", true);
			AddRequiredVSOutPin("VertexColor"		, "float4", "0,0,0,0", true);
			AddRequiredVSOutPin("Normal"			, "float3", "0,0,0", true);
			AddRequiredVSOutPin("Binormal"			, "float3", "0,0,0", true);
			AddRequiredVSOutPin("Tangent"			, "float3", "0,0,0", true);
			AddRequiredVSOutPin("TexCoords0"		, "float4", "0,0,0,0", true);
			AddRequiredVSOutPin("TexBlendFactor"	, "float",  "0", true);

			if (specialNode != null)
			{
				LoadNode(specialNode, ShaderType.PixelShader);
			}
		}

		/// <summary>
		/// Adds one vertex-output pin name to the document list if it is missing, and makes sure
		/// VSOut has an input and PSIn an output with that name. If there is no VSOut node, only
		/// the templates and the PSIn connector instance change: no pin is drawn and no connection
		/// is made.
		/// </summary>
		private void AddRequiredVSOutPin(string pinName, string type, string defaultValue, bool autoconnect)
		{
			if (!Document.VertexShaderOutputPinNames.Exists(str => str == pinName))
			{
				Document.VertexShaderOutputPinNames.Add(pinName);
			}

			// Without a VSOut node there is no VS element to draw on, so only the template lists
			// are extended.
			if( nodeVSOut == null )
			{
				var templateVS = Document.NodeVSOut;

				// check if VSOut has this connector
				if (templateVS.GetInputConnectorFromName(pinName) == null)
				{
					var connTemplateS = new NodeTemplate.Connector(templateVS, pinName, type, "", "", "", "", "Output to pixel shader", "Basic", new List<string>());
					templateVS.InputConnectors.Add(connTemplateS);
				}

				if(nodePSIn != null)
				{
					// check if PSIn has this connector
					if (nodePSIn.nodeTemplate.GetOutputConnectorFromName(pinName) == null)
					{
						var connTemplateP = new NodeTemplate.Connector(nodePSIn.nodeTemplate, pinName, type, "", "", "", "", "Output from vertex shader", "basic", new List<string>());
						nodePSIn.nodeTemplate.OutputConnectors.Add(connTemplateP);
						if (nodePSIn.GetOutputConnectorFromName(pinName) == null)
						{
							nodePSIn.outputConnectors.Add(new OutputConnector(nodePSIn as Node, connTemplateP));
						}
					}
				}
				return;
			}

			// check if VSOut has this connector
			if (nodeVSOut.GetInputConnectorFromName(pinName) == null)
			{
				var connTemplateS = new NodeTemplate.Connector(nodeVSOut.nodeTemplate, pinName, type, "", "", "", "", "Output to pixel shader", "basic", new List<string>());
				nodeVSOut.nodeTemplate.InputConnectors.Add(connTemplateS);
				nodeVSOut.inputConnectors.Add(new InputConnector(nodeVSOut as Node, connTemplateS));
				GraphVS.FindElementFromTag(nodeVSOut).CreatePin(Placement.Left, connTemplateS.Name);
			}

			// check if PSIn has this connector
			if (nodePSIn.nodeTemplate.GetOutputConnectorFromName(pinName) == null)
			{
				var connTemplateP = new NodeTemplate.Connector(nodePSIn.nodeTemplate, pinName, type, "", "", "", "", "Output from vertex shader", "basic", new List<string>());
				nodePSIn.nodeTemplate.OutputConnectors.Add(connTemplateP);
				if (nodePSIn.GetOutputConnectorFromName(pinName) == null)
				{
					nodePSIn.outputConnectors.Add(new OutputConnector(nodePSIn as Node, connTemplateP));
				}
				// A PSIn node that CreateMissingSpecialNodesInExistingDocument has just made has no
				// element yet; it gets this pin from the template when it is loaded.
				var elementPSIn = Graph.FindElementFromTag(nodePSIn);
				if (elementPSIn != null)
				{
					elementPSIn.CreatePin(Placement.Right, connTemplateP.Name);
				}
			}

			// Every call from CreateMissingSpecialNodesInExistingDocument passes true. So once
			// VSOut exists, each required pin is wired by name as well.
			if (autoconnect)
			{
				CreateAutoConnection(pinName);
			}
		}

		/// <summary>
		/// Wires one pin name through the vertex graph. It finds the VS node using the template
		/// named by inputNodeType and the node using the template named by that string with "Input"
		/// removed. It then connects the first node's right pin to the second node's left pin, and
		/// the second node's right pin to VSOut's left pin, all by pinName.
		/// </summary>
		private void CreateAutoConnection(string pinName)
		{
			NodeTemplate inputTemplate = NodeTemplateCollection.Instance.GetNodeTemplate(inputNodeType);
			NodeTemplate inputTemplateVS = NodeTemplateCollection.Instance.GetNodeTemplate(inputNodeType.Replace("Input", ""));

			INode inputNode = null;
			INode inputNodeVS = null;
			foreach (INode node in Document.NodeElementsVS)
			{
				if (node.nodeTemplate == inputTemplate)
				{
					inputNode = node;
				}
				else if (node.nodeTemplate == inputTemplateVS)
				{
					inputNodeVS = node;
				}

				// The search stops as soon as both nodes are found. If several nodes share a
				// template, the last one seen before that point is used.
				if (inputNode != null && inputNodeVS != null)
				{
					break;
				}
			}

			if (inputNode != null && inputNodeVS != null)
			{
				var ep1 = GraphVS.FindElementFromTag(inputNode).GetPinFromDisplayName(Placement.Right, pinName);
				var ep2 = GraphVS.FindElementFromTag(inputNodeVS).GetPinFromDisplayName(Placement.Left, pinName);
				var ep3 = GraphVS.FindElementFromTag(inputNodeVS).GetPinFromDisplayName(Placement.Right, pinName);
				var ep4 = GraphVS.FindElementFromTag(nodeVSOut).GetPinFromDisplayName(Placement.Left, pinName);

				// Each link is made only if both pins exist. One missing pin skips that link but
				// not the other one.
				if( (ep1 != null) && (ep2 != null) )
				{
					var nodeConnectionView		= GraphVS.CreatePinConnection(ep1, ep2);
					// The model connection gets a new GUID tag and the view connection's tag
					// points to the model, the same pairing LoadConnection and the handlers
					// expect.
					var nodeConnectionModel		= new NodeConnection
					(
						inputNode.GetOutputConnectorFromName(pinName),
						inputNodeVS.GetInputConnectorFromName(pinName)
					)
					{
						Tag = Guid.NewGuid()
					};
					nodeConnectionView.Tag = nodeConnectionModel;

					Document.AddVSConnectionToDocument(nodeConnectionModel);
				}

				if ( (ep3 != null) && (ep4 != null) )
				{
					var nodeConnectionViewB		= GraphVS.CreatePinConnection(ep3, ep4);
					var nodeConnectionModelB	= new NodeConnection
					(
						inputNodeVS.GetOutputConnectorFromName(pinName),
						nodeVSOut.GetInputConnectorFromName(pinName)
					)
					{
						Tag = Guid.NewGuid()
					};
					nodeConnectionViewB.Tag = nodeConnectionModelB;

					Document.AddVSConnectionToDocument(nodeConnectionModelB);
				}
			}
		}

		/// <summary>
		/// Loads the pixel-shader nodes and connections. A node without a template shows a message
		/// and gets no graph element. Every other node loses input connectors its template lacks
		/// and is then drawn by LoadNode. Connections are drawn after all nodes, and any connection
		/// whose pins cannot be found is removed from the document.
		/// </summary>
		private void LoadPixelShaderDocumentPart(MaterialDocument doc)
		{
			// iterate over each node
			// for each node, iterate over each connector
			// remove input connectors that no longer exist
			// this should deal with legacy documents where connector types were changed
			int docCount = doc.NodeElements.Count;
			for (int i = 0; i < docCount; i++)
			{
				var iNodePS = doc.NodeElements[i];
				if (iNodePS.nodeTemplate == null)
				{
					Node node = (Node)iNodePS;
					string nodeTemplateName = node.sNodeTemplate;
					MessageBox.Show("The node: " + iNodePS.Name + " references a missing node template: " + nodeTemplateName + " - it has been pruned from the Graph");
					continue;
				}
				// A node of type PS_INPUT is checked against the document's PSIn template, which
				// holds the pins added at run time. Other nodes are checked against the shared
				// template of the same name.
				var templatePS = iNodePS.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.PS_INPUT
					? doc.NodePSIn : NodeTemplateCollection.Instance.GetNodeTemplate(iNodePS.nodeTemplate.Name);
				
				// j moves forward only when a connector is kept, so RemoveAt does not skip the
				// connector that moves into slot j.
				for (int j = 0; j < iNodePS.inputConnectors.Count; )
				{
					var connT = templatePS.GetInputConnectorFromName(iNodePS.inputConnectors[j].Name);
					if (connT == null)
					{
						iNodePS.inputConnectors.RemoveAt(j);
					}
					else
					{
						j++;
					}
				}
				LoadNode(doc.NodeElements[i], ShaderType.PixelShader);
			}
			// Connector owners are rebuilt before connections are drawn, because LoadConnection
			// finds each element from its connector's Owner.
			doc.RebuildConnectionOwnership();

			// i moves forward only when a connection is kept. For example, a connection into an
			// input that was pruned above finds no pin, returns false and is removed.
			for (int i = 0; i < doc.ConnectionElements.Count; )
			{
				if (!LoadConnection(doc.ConnectionElements[i], ShaderType.PixelShader))
				{
					doc.ConnectionElements.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			Graph.ZoomToAll();
		}

		/// <summary>
		/// Loads the vertex-shader part the same way as the pixel part. Here both input and output
		/// connectors missing from the template are pruned, and a node of type VS_OUTPUT is checked
		/// against the document's VSOut template.
		/// </summary>
		private void LoadVertexShaderDocumentPart(MaterialDocument doc)
		{
			// iterate over each node
			// for each node, iterate over each connector
			// remove input connectors that no longer exist
			// this should deal with legacy documents where connector types were changed
			int docCount = doc.NodeElementsVS.Count;
			for (int i = 0; i < docCount; i++)
			{
				var iNodeVS = doc.NodeElementsVS[i];
				if (iNodeVS.nodeTemplate == null)
				{
					Node node = (Node)iNodeVS;
					string nodeTemplateName = node.sNodeTemplate;
					MessageBox.Show("The node: " + iNodeVS.Name + " references a missing node template: " + nodeTemplateName + " - it has been pruned from the Graph");
					continue;
				}
				var templateVS = iNodeVS.nodeTemplate.NodeType == NodeTemplate.eNODETYPE.VS_OUTPUT 
					? doc.NodeVSOut : NodeTemplateCollection.Instance.GetNodeTemplate(iNodeVS.nodeTemplate.Name);

				int j;
				for (j = 0; j < iNodeVS.inputConnectors.Count; )
				{
					var connT = templateVS.GetInputConnectorFromName(iNodeVS.inputConnectors[j].Name);
					if (connT == null)
					{
						iNodeVS.inputConnectors.RemoveAt(j);
					}
					else
					{
						j++;
					}
				}

				for (j = 0; j < iNodeVS.outputConnectors.Count; )
				{
					var connT = templateVS.GetOutputConnectorFromName(iNodeVS.outputConnectors[j].Name);
					if (connT == null)
					{
						iNodeVS.outputConnectors.RemoveAt(j);
					}
					else
					{
						j++;
					}
				}

				LoadNode(doc.NodeElementsVS[i], ShaderType.VertexShader);
			}

			doc.RebuildConnectionOwnership();

			for (int i = 0; i < doc.ConnectionElementsVS.Count; )
			{
				if (!LoadConnection(doc.ConnectionElementsVS[i], ShaderType.VertexShader))
				{
					doc.ConnectionElementsVS.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			
			GraphVS.ZoomToAll();
		}

		/// <summary>
		/// Creates the graph element for one model node, tags it with the node, and creates pins on
		/// all four sides from the template. Any connector the node lacks is created as an
		/// instance, and exposed inputs are colored. It returns the node it was given.
		/// </summary>
		public INode LoadNode(INode node, ShaderType shaderType)
		{
			var graph = GetGraph(shaderType);
			// Connector owners are rebuilt first; connection loading later finds elements by those
			// owners.
			node.RebuildConnectorOwnership();

			graph.PerformLayout();
			var element = graph.CreateElement(null);
			element.EntityTypeHeader = string.Empty; // empty
			element.Header = node.Caption;
			element.Tag = node;

			node.BasicView = false;

			NodeTemplate nodeTemplate;
			// The special input and output nodes take the document's templates, so their run-time
			// pins are drawn; every other node takes the shared template by name.
			switch(node.nodeTemplate.NodeType)
			{
				case NodeTemplate.eNODETYPE.VS_OUTPUT:
					nodeTemplate = Document.NodeVSOut;	
					break;
				
				case NodeTemplate.eNODETYPE.PS_INPUT:	
					nodeTemplate = Document.NodePSIn;	
					break;
				
				default:				
					nodeTemplate = NodeTemplateCollection.Instance.GetNodeTemplate(node.nodeTemplate.Name);	
					break;
			}

			foreach (NodeTemplate.Connector conn in nodeTemplate.InputConnectors)
			{
				IPin pin = element.CreatePin(Placement.Left, conn.Name);

				InputConnector newInputConn = node.GetInputConnectorFromName(conn.Name);
				if (newInputConn == null)
				{
					newInputConn = new InputConnector(node as Node, conn);
					node.inputConnectors.Add(newInputConn);
				}

				// Exposure is read from the stored connector instance. An exposed input is drawn
				// Brown when unrolled and Green otherwise; an input that is not exposed keeps the
				// default color.
				if (newInputConn.IsExposed)
				{
					if (newInputConn.IsExposedUnrolled)
					{
						pin.InnerColor = Color.Brown;
					}
					else
					{
						pin.InnerColor = Color.Green;
					}
				}
			}

			foreach (NodeTemplate.Connector conn in nodeTemplate.OutputConnectors)
			{
				element.CreatePin(Placement.Right, conn.Name);
				OutputConnector newOutputConn = node.GetOutputConnectorFromName(conn.Name);
				if (newOutputConn == null)
				{
					node.outputConnectors.Add(new OutputConnector(node as Node, conn));
				}
			}

			foreach (NodeTemplate.Connector conn in nodeTemplate.ExposeConnectors)
			{
				element.CreatePin(Placement.Top, conn.Name);

				ExposeConnector newExposeConn = node.GetExposeConnectorFromName(conn.Name);
				if (newExposeConn == null)
				{
					node.exposeConnectors.Add(new ExposeConnector(node as Node, conn));
				}
			}

			foreach (NodeTemplate.Connector conn in nodeTemplate.ReferenceConnectors)
			{
				element.CreatePin(Placement.Bottom, conn.Name);

				ReferenceConnector newReferenceConn = node.GetReferenceConnectorFromName(conn.Name);
				if (newReferenceConn == null)
				{
					node.referenceConnectors.Add(new ReferenceConnector(node as Node, conn));
				}
			}

			ColorElementFromType(ref element, nodeTemplate);

			// The stored position is assigned as the local position as it is. AddNodeToGraph, in
			// contrast, converts from an absolute position.
			element.LocalPosition = node.Position;

			return node;
		}

		/// <summary>
		/// Draws one model connection. The target pin is looked for on the left and then on the
		/// top, and the source pin on the right and then on the bottom, each by the template
		/// connector's name. Returns whether both pins were found; the loaders remove connections
		/// that return false, even when no new view connection was needed.
		/// </summary>
		public bool LoadConnection(NodeConnection c, ShaderType shaderType)
		{
			var graph = GetGraph(shaderType);

			var connectionTo = c.To;
			IElement elementTo = null;
			if(connectionTo != null)
			{
				elementTo    = graph.FindElementFromTag(connectionTo.Owner);
			}
			IPin	 pinTo		 = null;
			if (connectionTo != null && connectionTo.ConnectorTemplate != null)
			{
				//Could be from VSOUT or PSIN

				pinTo = elementTo.GetPinFromDisplayName(Placement.Left, connectionTo.ConnectorTemplate.Name);
				if (pinTo == null)
				{
					pinTo = elementTo.GetPinFromDisplayName(Placement.Top, connectionTo.ConnectorTemplate.Name);
				}
			}

			var connectionFrom = c.From;
			IElement elementFrom = null;
			if (connectionFrom != null)
			{
				elementFrom = graph.FindElementFromTag(connectionFrom.Owner);
			}
			IPin	 pinFrom	 = null;
			if (connectionFrom != null && connectionFrom.ConnectorTemplate != null)
			{
				//Could be from VSOUT or PSIN

				pinFrom		= elementFrom.GetPinFromDisplayName(Placement.Right, connectionFrom.ConnectorTemplate.Name);
				if (pinFrom == null)
				{
					pinFrom = elementFrom.GetPinFromDisplayName(Placement.Bottom, connectionFrom.ConnectorTemplate.Name);
				}
			}

			var nodeConnectionView = Graph.FindPinConnectionFromTag(c.Tag);

			// A view connection is created and tagged with the model only when the tag lookup
			// finds none, both pins exist and the pins are not already joined.
			if ((nodeConnectionView == null) && (pinTo != null) && (pinFrom != null) && !Graph.HasPinConnection(pinFrom, pinTo))
			{
				nodeConnectionView = graph.CreatePinConnection(pinFrom, pinTo);
				nodeConnectionView.Tag = c;
			}

			graph.PerformLayout();

			return (pinTo != null) && (pinFrom != null);
		}


		/// <summary>
		/// Creates an element for a node added at run time, with pins from the node's own template.
		/// If the template is null it returns early, and the element it already created keeps no
		/// pins and no tag. Unlike LoadNode, it creates no connector instances.
		/// </summary>
		public void AddNodeToGraph(ref INode node, ShaderType shaderType)
		{
			var graph = GetGraph(shaderType);

			graph.PerformLayout();
			var element = graph.CreateElement(null);
			element.EntityTypeHeader = string.Empty; // empty
			element.Header = node.Caption;

			var nodeTemplate = node.nodeTemplate;
			if (nodeTemplate == null)
				return;

			foreach (NodeTemplate.Connector conn in nodeTemplate.InputConnectors)
			{
				element.CreatePin(Placement.Left, conn.Name);
			}
			foreach (NodeTemplate.Connector conn in nodeTemplate.OutputConnectors)
			{
				element.CreatePin(Placement.Right, conn.Name);
			}
			foreach (NodeTemplate.Connector conn in nodeTemplate.ExposeConnectors)
			{
				element.CreatePin(Placement.Top, conn.Name);
			}
			foreach (NodeTemplate.Connector conn in nodeTemplate.ReferenceConnectors)
			{
				element.CreatePin(Placement.Bottom, conn.Name);
			}

			ColorElementFromType(ref element, nodeTemplate);

			element.Tag = node;
			// Each node added this way gets a new GUID tag.
			node.Tag = Guid.NewGuid();

			// position
			element.LocalPosition = element.ConvertAbsoluteToLocalPosition(node.Position);
			node.Position = element.LocalPosition;
		}

		/// <summary>
		/// The header color comes from the template's GUIColor.
		/// </summary>
		public static void ColorElementFromType(ref IElement element, NodeTemplate nodeTemplate)
		{
			element.HeaderColor = nodeTemplate.GUIColor;
		}

		/// <summary>
		/// Accepts every drag as a copy. The drop handler then ignores data that is not a node tree
		/// item.
		/// </summary>
		private static DragDropEffects theGraph_ElementDragOver(IElement element, PointD absolutePosition, IDataObject data)
		{
			return DragDropEffects.Copy;
		}

		/// <summary>
		/// Reference types match when they are equal, or when a generic "Texture" feeds
		/// "Texture2D", "Texture3D" or "TextureCube". For example, "Texture" to "TextureCube" is
		/// valid, but "Texture2D" to "Texture" is not.
		/// </summary>
		private bool IsValidReference(string fromType, string toType)
		{
			if (fromType == toType)
				return true;
			return (fromType == "Texture") && ((toType == "Texture2D") || (toType == "Texture3D") || (toType == "TextureCube"));
		}

		/// <summary>
		/// Right-to-left (output to input) is always allowed. Bottom-to-top (reference to expose)
		/// must also pass the type check. Any other pair of sides is refused, for example a bottom
		/// pin dropped on a left pin.
		/// </summary>
		private bool theGraph_ValidateConnectionEnd(IPin fromPin, IPin toPin)
		{
			if (fromPin.Placement == Placement.Right && toPin.Placement == Placement.Left)
				return true;
			else if (fromPin.Placement == Placement.Bottom && toPin.Placement == Placement.Top)
			{
				var from = fromPin.Element.Tag as Node;
				var to = toPin.Element.Tag as Node;
				var source = from.GetReferenceConnectorFromName(fromPin.Caption);
				var dest = to.GetExposeConnectorFromName(toPin.Caption);
				return IsValidReference(source.ValueType, dest.ValueType);
			}

			return false;
		}

		/// <summary>
		/// Only output (right) and reference (bottom) pins can start a connection, so every drag
		/// runs from source to target.
		/// </summary>
		private bool theGraph_ValidateConnectionBegin(IPin pin)
		{
			return pin.Placement == Placement.Right || pin.Placement == Placement.Bottom;
		}

		/// <summary>
		/// Clears both graphs, the template collection and the special-node fields. Document keeps
		/// its value until it is set again.
		/// </summary>
		public void ClearAll()
		{
			Graph	.Clear();
			GraphVS	.Clear();

			NodeTemplateCollection.ClearInstance();

			nodeVSOut  = null;
			nodePSIn = null;
		}

		public List<IElement> SelectedElements { get; set; }

		#region Object Properties
		/// <summary>
		/// Setting Document also records its FileID as a string in the crash handler under
		/// "ShaderEditorDocument". The string is empty when there is no document or no FileID.
		/// </summary>
		private MaterialDocument document;
		public MaterialDocument Document
		{
			get { return document; }
			private set
			{
				document = value;
				string address = "";
				if (value != null && value.FileID != null)
				{
					address = value.FileID.ToString();
				}
				RENNOTIX.Tools.G2Utility.CrashHandler.SetCustomState("ShaderEditorDocument", address);
			}
		}

		/// <summary>
		/// Returns null for any shader type other than vertex or pixel. LoadNode, LoadConnection
		/// and AddNodeToGraph use the result without checking it.
		/// </summary>
		public GraphControl.GraphControl GetGraph(ShaderType shaderType)
		{
			switch (shaderType)
			{
				case ShaderType.VertexShader	: return GraphVS;
				case ShaderType.PixelShader	: return Graph;
				default				: return null;
			}
		}

		public GraphControl.GraphControl Graph
		{
			get;
			private set;
		}

		public GraphControl.GraphControl GraphVS
		{
			get;
			private set;
		}

		/// <summary>
		/// Set by SetDocument to the first VS node whose template is named VSOut.
		/// AddRequiredVSOutPin checks it for null to decide whether it can draw pins.
		/// </summary>
		public INode nodeVSOut
		{
			get;
			set;
		}

		/// <summary>
		/// The PSIn node. The add-pin and rename handlers, AddRequiredVSOutPin and
		/// UpgradeOldStyleInputs all use it.
		/// </summary>
		public INode nodePSIn
		{
			get;
			set;
		}

		/// <summary>
		/// Read only by CreateAutoConnection, to name the two templates it looks for.
		/// </summary>
		private readonly string			inputNodeType = string.Empty;
		private GraphEventHandler		eventHandlerVS;
		private GraphEventHandler		eventHandlerPS;
		private ContextMenuStrip		pixelShaderOutMainContextMenu;
		private ContextMenuStrip		pixelShaderOutPinContextMenu;
		/// <summary>
		/// Written by VSGraphEventHandler on a right click and read by the add-pin and rename menu
		/// handlers.
		/// </summary>
		private	IPin					mouseOverPin;
		private	INode					mouseOverNode;

		#endregion Object Properties

		/// <summary>
		/// Turns one graph control's events into commands for the shared binder. Each subclass sets
		/// shaderType in its constructor, and that value tells every command which graph and which
		/// connection list to use.
		/// </summary>
		private class GraphEventHandler
		{
			#region Constructor
			public GraphEventHandler(GraphControl.GraphControl graph, GraphBinder graphBinder)
			{
				Graph = graph;
				ownerBinder = graphBinder;
			}
			#endregion

			#region Methods for L2Debug graph delegates
			/// <summary>
			/// Takes the template name from a dropped node tree item and ignores any other data.
			/// GetNodeTemplate can be overridden, so the special node comes from the document's own
			/// template. The node is named with NextInstanceName and added at the drop point
			/// through an AddNode command.
			/// </summary>
			public void theGraph_ElementDrop(IElement element, PointD absolutePosition, IDataObject dataObject)
			{
				var nodeTreeItem = dataObject.GetData(typeof(MaterialClassEditor.NodeTreeItem)) as MaterialClassEditor.NodeTreeItem;
				if (nodeTreeItem == null)
				{
					return;
				}
				string templateName = nodeTreeItem.Name;

				NodeTemplate nodeTemplate = GetNodeTemplate(templateName);
				string nodeName = ownerBinder.Document.NextInstanceName(nodeTemplate.Name);

				var newNode = new Node(nodeTemplate, nodeName) { Position = absolutePosition };

				CommandManager.ExecuteCommand(new AddNode(ownerBinder, newNode, shaderType));
			}

			/// <summary>
			/// The view's tag is cleared before the command runs, so the view no longer refers to
			/// the model that is being deleted.
			/// </summary>
			public void theGraph_ConnectionDeleted(IPinConnection connection)
			{
				var connectionModel = connection.Tag as NodeConnection;
				connection.Tag = null;

				GraphCommand c = new DeleteConnection(ownerBinder, connectionModel, shaderType);

				CommandManager.ExecuteCommand(c);
			}

			/// <summary>
			/// Collects every moved node with its new local position and sends them all as one
			/// MoveNodes command. Nothing is sent when the list is empty.
			/// </summary>
			public void theGraph_ElementsMoved(System.Collections.Generic.IEnumerable<IElement> elements)
			{
				var nodes = new List<INode>();
				var positions = new List<PointD>();
				foreach (var element in elements)
				{
					var node = element.Tag as INode;
					nodes.Add(node);
					positions.Add(element.LocalPosition);
				}
				if (nodes.Count > 0)
				{
					CommandManager.ExecuteCommand(new MoveNodes(ownerBinder, nodes, positions, shaderType, false));
				}
			}

			/// <summary>
			/// Double-clicking an input pin toggles its exposure; the flag is set only when Shift
			/// is the only modifier held. Double-clicking anywhere else fits the whole graph in
			/// view.
			/// </summary>
			public void theGraph_LeftMouseDoubleClicked(IElement element, IPin pin, IPinConnection conn, IErrorIcon erroricon)
			{
				if (Graph.CurrentMouseOverPin != null && Graph.CurrentMouseOverPin.Placement == Placement.Left)
				{
					CommandManager.ExecuteCommand(new TogglePinExposure(ownerBinder, Graph.CurrentMouseOverPin, Control.ModifierKeys == Keys.Shift));
				}
				else
				{
					Graph.ZoomToAll();
				}
			}

			/// <summary>
			/// Delete takes the tagged nodes of the selected elements whose IsDeletable is true and
			/// runs one DeleteNodes command for them, even when none qualify. It then raises the
			/// deleted event and returns true, so the caller does no further key handling.
			/// </summary>
			protected virtual bool do_theGraph_KeyDownEvent(Keys key, Keys modifiers)
			{
				if (key == Keys.Delete) // deleting nodes doesn't depend on graph type
				{
					List<INode> nodesToDelete = ownerBinder.SelectedElements.Where(element => ((INode) element.Tag).IsDeletable).Select(element => (INode)element.Tag).ToList();

					CommandManager.ExecuteCommand(new DeleteNodes(ownerBinder, nodesToDelete, shaderType));
					ownerBinder.RaiseGraphNodeDeleted(shaderType);
					return true;
				}
				return false;
			}

			public void theGraph_KeyDownEvent(Keys key, Keys modifiers)
			{
				bool idHandle = do_theGraph_KeyDownEvent(key, modifiers);
				if (idHandle) return;
				
				switch (key)
				{
					// Z with no modifier zooms to the selection and Shift+Z zooms to all; Z with
					// any other modifier does nothing.
					case Keys.Z:
						{
							if (modifiers == 0)
							{
								Graph.ZoomToSelection();
							}
							else if (modifiers == Keys.Shift)
							{
								Graph.ZoomToAll();
							}
						}
						break;
				}

			}

			/// <summary>
			/// The base right-click toggles exposure on an input pin; VSGraphEventHandler replaces
			/// this to add its menus.
			/// </summary>
			public virtual void theGraph_RightMouseClicked()
			{
				if (Graph.CurrentMouseOverPin != null && Graph.CurrentMouseOverPin.Placement == Placement.Left)
				{
					CommandManager.ExecuteCommand(new TogglePinExposure(ownerBinder, Graph.CurrentMouseOverPin, Control.ModifierKeys == Keys.Shift));
				}
			}

			/// <summary>
			/// Grouped into one command named by the subclass. Each input accepts one connection,
			/// so an existing connection into the target input is deleted first. Likewise an
			/// existing connection from the source reference connector is deleted before the new
			/// connection is added. For example, wiring node B into an input already fed by node A
			/// deletes A's connection and then adds B's.
			/// </summary>
			public void theGraph_ConnectionCreated(IPinConnection connection)
			{
				CommandManager.BeginCommand(GetConnectionCreatedCommandName());

				var toNode = connection.To.Element.Tag as Node;
				var toInput = toNode.GetInputConnectorFromName(connection.To.Caption);
				if (toInput != null)
				{
					NodeConnection conn = ownerBinder.Document.GetNodeConnectionFromNodeInputConnector(toInput);
					if (conn != null)
					{
						CommandManager.ExecuteCommand(new DeleteConnection(ownerBinder, conn, shaderType));
					}
				}
				var fromNode = connection.From.Element.Tag as Node;
				var fromRef = fromNode.GetReferenceConnectorFromName(connection.From.Caption);
				if (fromRef != null)
				{
					NodeConnection conn = ownerBinder.Document.GetNodeConnectionFromNodeReferenceConnector(fromRef);
					if (conn != null)
					{
						CommandManager.ExecuteCommand(new DeleteConnection(ownerBinder, conn, shaderType));
					}
				}

				CommandManager.ExecuteCommand(new AddConnection(ownerBinder, connection, shaderType));

				CommandManager.EndCommand();
			}

			/// <summary>
			/// A moved end point is handled as a delete followed by a create inside an outer
			/// command, so the create step also runs its one-connection-per-input deletes.
			/// </summary>
			public void theGraph_ConnectionEndPointModified(IPinConnection connection, IPin oldEndPoint)
			{
				CommandManager.BeginCommand("Modify connection end-point");

				theGraph_ConnectionDeleted(connection);
				theGraph_ConnectionCreated(connection);

				CommandManager.EndCommand();
			}
			#endregion

			/// <summary>
			/// Each subclass returns its own name for the connection command group.
			/// </summary>
			protected virtual string GetConnectionCreatedCommandName()
			{
				return "Unknown";
			}

			/// <summary>
			/// The base version takes every template from the shared collection. The subclasses
			/// return their document's own template for the special node.
			/// </summary>
			protected virtual NodeTemplate GetNodeTemplate(string nodeName)
			{
				return NodeTemplateCollection.Instance.GetNodeTemplate(nodeName);
			}

			#region Object Properties
			protected GraphControl.GraphControl	Graph;
			protected GraphBinder				ownerBinder;
			protected ShaderType				shaderType;
			#endregion Object Properties
		}

		/// <summary>
		/// Handles the vertex graph. Its right-click opens the VSOut menus: the pin menu on a VSOut
		/// input pin, the add-pin menu on the VSOut body.
		/// </summary>
		private class VSGraphEventHandler : GraphEventHandler
		{
			#region Constructor
			public VSGraphEventHandler(GraphControl.GraphControl graph, GraphBinder graphBinder) : base(graph, graphBinder)
			{
				shaderType = ShaderType.VertexShader;
			}
			#endregion

			#region Methods for L2Debug graph delegates
			public override void theGraph_RightMouseClicked()
			{
				if (Graph.CurrentMouseOverPin != null && Graph.CurrentMouseOverPin.Placement == Placement.Left)
				{
					// A VSOut input pin opens the rename menu instead of toggling exposure. The
					// node and pin are stored first, because the menu handler reads them when the
					// user clicks.
					var node = Graph.CurrentMouseOverPin.Element.Tag as Node;
					if(node.nodeTemplate.Name != "VSOut")
					{
						CommandManager.ExecuteCommand(new TogglePinExposure(ownerBinder, Graph.CurrentMouseOverPin, Control.ModifierKeys == Keys.Shift));
					}
					else
					{
						ownerBinder.mouseOverNode = node;
						ownerBinder.mouseOverPin = Graph.CurrentMouseOverPin;
						ownerBinder.pixelShaderOutPinContextMenu.Show(Control.MousePosition);
					}
				}
				else if (Graph.CurrentMouseOverElement != null)
				{
					// On an element body, only VSOut opens the add-pin menu; right-clicking other
					// element bodies does nothing.
					INode node = (INode)Graph.CurrentMouseOverElement.Tag;
					if (node.nodeTemplate.Name == "VSOut")
					{
						ownerBinder.mouseOverNode = node;
						ownerBinder.pixelShaderOutMainContextMenu.Show(Control.MousePosition);
					}
					return;
				}
			}

			protected override NodeTemplate GetNodeTemplate(string templateName)
			{
				// A dropped "VSOut" uses the document's VSOut template, which carries the run-time
				// pins.
				NodeTemplate nodeTemplate = (templateName == "VSOut") ? ownerBinder.Document.NodeVSOut : NodeTemplateCollection.Instance.GetNodeTemplate(templateName);

				return nodeTemplate;
			}
			#endregion

			protected override string GetConnectionCreatedCommandName()
			{
				return "CreateConnectionVS";
			}

		}

		/// <summary>
		/// Handles the pixel graph. Its right-click is the base behavior, and a dropped "PSIn" uses
		/// the document's PSIn template.
		/// </summary>
		private class PSGraphEventHandler : GraphEventHandler
		{
			#region Constructor
			public PSGraphEventHandler(GraphControl.GraphControl graph, GraphBinder graphBinder) : base(graph, graphBinder)
			{
				shaderType = ShaderType.PixelShader;
			}
			#endregion

			protected override NodeTemplate GetNodeTemplate(string templateName)
			{
				NodeTemplate nodeTemplate = (templateName == "PSIn") ? ownerBinder.Document.NodePSIn : NodeTemplateCollection.Instance.GetNodeTemplate(templateName);
				return nodeTemplate;
			}

			protected override string GetConnectionCreatedCommandName()
			{
				return "CreateConnectionPS";
			}

		}
	}
}
