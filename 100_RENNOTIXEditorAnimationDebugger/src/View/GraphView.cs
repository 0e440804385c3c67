/*
 * Shows an animation debugger model as a read-only node graph in a graph control, lays the nodes
 * out, and recolors them as the animation runs. OnModelChanged rebuilds from the root
 * AnimationGraph. PopulateGraphView(Node) builds a GraphViewModel for one level, wires its
 * elements, feeds the resulting BidirectionalGraph to a layout and then an overlap-removal pass,
 * and ends with UpdateView. OnActivityChanged calls only UpdateView, which refreshes headers,
 * highlights, pin captions and connection colors without rebuilding. Double-clicks move down into
 * a node with children or up to the parent, and _model always holds the level currently shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.AnimationDebugger.Graph;
using RENNOTIX.Editor.AnimationDebugger.GraphView;
using RENNOTIX.Editor.AnimationDebugger.Layout;
using RENNOTIX.Editor.AnimationDebugger.Model;
using RENNOTIX.Tools.GraphControl;
using Node = RENNOTIX.Editor.AnimationDebugger.Model.Node;
using TransitionNode = RENNOTIX.Editor.AnimationDebugger.GraphView.TransitionNode;
using ViewNode = RENNOTIX.Editor.AnimationDebugger.GraphView.Node;
using StateMachineNode = RENNOTIX.Editor.AnimationDebugger.Model.StateMachineNode;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
	/// <content>
	/// Contains <see cref="GraphView"/>.
	/// </content>
	public partial class GraphView : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The graph control used to visualize entity graphs.
		/// </summary>
		private RENNOTIX.Tools.GraphControl.GraphControl graphControl1;

		/// <summary>
		/// The currently displayed <see cref="GraphViewModel"/>.
		/// </summary>
		protected GraphViewModel _model;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">If <c>true</c>, releases both managed and unmanaged resources; otherwise, only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The components container is disposed only on explicit disposal, but the base call
			// must run in both cases so the control itself is released.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphView));
			this.graphControl1 = new RENNOTIX.Tools.GraphControl.GraphControl();
			this.SuspendLayout();
			// 
			// graphControl1
			// 
			this.graphControl1.AllowDrop = true;
			this.graphControl1.AllowElementDrop = false;
			this.graphControl1.AllowPinDrop = false;
			this.graphControl1.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.graphControl1.CommentColor = System.Drawing.SystemColors.ControlDarkDark;
			this.graphControl1.CommentHighlightColor = System.Drawing.Color.Black;
			this.graphControl1.ConnectionWidth = 3F;
			this.graphControl1.DefaultElementHeaderColor = System.Drawing.Color.Gold;
			this.graphControl1.DefaultElementHeaderTextColor = System.Drawing.Color.Black;
			this.graphControl1.DefaultHorizontalPinConnectionColor = System.Drawing.Color.SteelBlue;
			this.graphControl1.DefaultPinBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(228)))), ((int)(((byte)(231)))));
			this.graphControl1.DefaultVerticalPinConnectionColor = System.Drawing.Color.RoyalBlue;
			this.graphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphControl1.ElementBackColor = System.Drawing.Color.WhiteSmoke;
			this.graphControl1.ElementForeColor = System.Drawing.Color.Black;
			this.graphControl1.ElementSelectedBackColor = System.Drawing.Color.White;
			this.graphControl1.ElementSelectedForeColor = System.Drawing.Color.DarkOliveGreen;
			this.graphControl1.ElementSelectedFrameColor = System.Drawing.Color.Goldenrod;
			this.graphControl1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.graphControl1.HeaderHeight = 22F;
			this.graphControl1.Location = new System.Drawing.Point(0, 0);
			this.graphControl1.Name = "graphControl1";
			this.graphControl1.PinDotSize = 5F;
			this.graphControl1.PinFrameColor = System.Drawing.Color.Black;
			this.graphControl1.PinHandleLength = 7F;
			this.graphControl1.PinHoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.graphControl1.SelectionRectangleColor = System.Drawing.SystemColors.HighlightText;
			this.graphControl1.Size = new System.Drawing.Size(547, 391);
			this.graphControl1.TabIndex = 0;
			this.graphControl1.Text = "graphControl1";
			this.graphControl1.TopLeftViewPos = ((System.Drawing.PointF)(resources.GetObject("graphControl1.TopLeftViewPos")));
			this.graphControl1.UserCanCreateConnections = true;
			this.graphControl1.ViewScale = 1F;
			// 
			// GraphView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.graphControl1);
			this.Name = "GraphView";
			this.Size = new System.Drawing.Size(547, 391);
			this.ResumeLayout(false);

		}
	}
	
	/// <content>
	/// Contains <see cref="GraphView"/>.
	/// </content>
	public partial class GraphView
	{
		/// <summary>
		/// Gets or sets the <see cref="AnimationDebuggerModel"/> that is being visualized.
		/// </summary>
		internal AnimationDebuggerModel Model { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether active nodes should be highlighted.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		public bool HighlightActiveNodes { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphView"/> class.
		/// </summary>
		public GraphView()
		{
			// InitializeComponent must run first because it creates graphControl1, and it sets
			// UserCanCreateConnections to true, which the next lines override so users cannot edit
			// the graph.
			InitializeComponent();

			graphControl1.LeftMouseDoubleClicked += new GraphObjectDelegate(LeftMouseDoubleClickedHandler);
			graphControl1.UserCanCreateConnections = false;

			// With the graph empty and _model null, the double-click handler returns early until a
			// model has been shown.
			Clear();
		}

		/// <summary>
		/// Called when the model changed.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public void OnModelChanged(EventArgs e)
		{
			// Model notifications can still arrive after the control is disposed, and returning
			// here keeps the disposed graph control untouched.
			if (IsDisposed)
			{
				return;
			}

			// A model change always rebuilds from the root graph, discarding any level the user
			// had navigated into.
			PopulateGraphView();
		}

		/// <summary>
		/// Called when the activity changed.
		/// </summary>
		public void OnActivityChanged()
		{
			if (IsDisposed)
			{
				return;
			}

			// Only appearance is refreshed, so the current layout and navigation level are kept.
			UpdateView();
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		private void Clear()
		{
			graphControl1.Clear();
			_model = null;
		}

		/// <summary>
		/// Updates the view.
		/// </summary>
		private void UpdateView()
		{
			// Returns until a graph has been populated and the control has a context element whose
			// connections can be recolored.
			if (Model == null || graphControl1.ContextElement == null)
			{
				return;
			}

			// Every BeginUpdate here is paired with an EndUpdate so the control applies all
			// changes in one batch.
			graphControl1.BeginUpdate();

			// Transition nodes have no element of their own; their activity shows through the
			// connections tagged with their model node in ConnectStateMachineElements.
			foreach (ViewNode node in _model.Nodes.Values.Where(e => !(e is TransitionNode)))
			{
				if (node.ModelNode.Activated)
				{
					var animationNode = node.ModelNode as AnimationNode;
					if (animationNode != null)
					{
						// An active animation node shows its time with two decimals, so a time of
						// 1.234 becomes "Time: 1.23".
						node.GraphElement.EntityTypeHeader = string.Format("Time: {0:F2}", animationNode.Time);
					}
				}
				else
				{
					// An inactive node's header is reset to a single space, which replaces any
					// time written while it was active.
					node.GraphElement.EntityTypeHeader = " ";
				}

				// Highlighting needs both the HighlightActiveNodes flag and activation, but the
				// header color follows activation whatever the flag.
				node.GraphElement.IsHighlighted = HighlightActiveNodes && node.ModelNode.Activated;
				node.GraphElement.HeaderColor = node.ModelNode.Activated ? _model.NodeHeaderColor : _model.NodeHeaderInactiveColor;

				if (node.ParameterElement != null)
				{
					node.ParameterElement.GraphElement.IsHighlighted = HighlightActiveNodes && node.ModelNode.Activated;
					node.ParameterElement.GraphElement.HeaderColor = node.ModelNode.Activated ? _model.NodeHeaderColor : _model.NodeHeaderInactiveColor;

					// Only right-side pins tagged with a ControlParameterNode get a caption, so a
					// parameter "Speed" with value 0.5 reads "Speed: 0.50".
					var pins = node.ParameterElement.GraphElement.GetPins(Placement.Right).ToList();
					foreach (IPin pin in pins)
					{
						var nodeParameter = pin.Tag as ControlParameterNode;
						if (nodeParameter != null)
						{
							pin.Caption = string.Format("{0}: {1:F2}", nodeParameter.Name, nodeParameter.Value);
						}
					}
				}
			}

			foreach (IConnection connection in graphControl1.ContextElement.ConnectionsInside)
			{
				// A connection is tagged with a transition's model node, a blend tree input's
				// model node, or a parameter pin's tag, and any connection whose tag is not a Node
				// is left unchanged.
				Node modelNode = GetModelNode(connection);

				if (modelNode != null)
				{
					connection.Color = modelNode.Activated ? _model.NodeConnectionColor : _model.NodeConnectionInactiveColor;
					connection.IsHighlighted = HighlightActiveNodes && modelNode.Activated;
				}
			}

			graphControl1.EndUpdate();
		}

		/// <summary>
		/// Gets the model node associated with the given connection.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <returns>The associated model node.</returns>
		private static Node GetModelNode(IConnection connection)
		{
			return connection.Tag as Node;
		}

		/// <summary>
		/// Populates the graph view.
		/// </summary>
		private void PopulateGraphView()
		{
			// Clear resets _model, so the rebuild starts at the model's AnimationGraph rather than
			// the level shown before.
			Clear();

			if (Model != null && Model.AnimationGraph != null)
			{
				PopulateGraphView(Model.AnimationGraph);
				// Zooming happens only when a graph was built, so a null model leaves an empty
				// control.
				graphControl1.ZoomToAll();
			}
		}

		/// <summary>
		/// Populates the graph view.
		/// </summary>
		/// <param name="modelParent">The model parent.</param>
		private void PopulateGraphView(Node modelParent)
		{
			// This overload is also used by double-click navigation to switch levels, so it clears
			// the control itself before rebuilding.
			graphControl1.BeginUpdate();
			graphControl1.Clear();

			// The GraphViewModel is created over the graph control for this parent, and its Nodes
			// dictionary is what the connection and layout steps below read.
			_model = new GraphViewModel(graphControl1, modelParent)
			{
				NodeHeaderColor = Color.FromArgb(0xAC, 0xDB, 0x4C),
				NodeHeaderInactiveColor = Color.FromArgb(0xE2, 0xE4, 0xE6),
				NodeHeaderTextColor = Color.Orange,
				NodeConnectionColor = Color.FromArgb(0x7C, 0xA5, 0x29),
				NodeConnectionInactiveColor = Color.DarkGray
			};

			BidirectionalGraph<ViewNode> layoutGraph;

			if (modelParent is StateMachineNode)
			{
				layoutGraph = ConnectStateMachineElements(modelParent);
			}
			else
			{
				layoutGraph = ConnectBlendTreeElements(modelParent);
			}

			// Layout has to follow connection because the layout graph's edges come from the
			// connection step.
			LayoutGraphViewElements(layoutGraph);
			
			// New elements and connections get their activation colors and captions right away
			// instead of waiting for the next activity change.
			UpdateView();

			graphControl1.EndUpdate();
		}

		/// <summary>
		/// Creates the connections between the state machine's graph elements.
		/// </summary>
		/// <param name="modelParent">The model parent.</param>
		private BidirectionalGraph<ViewNode> ConnectStateMachineElements(Node modelParent)
		{
			BidirectionalGraph<ViewNode> graph = new BidirectionalGraph<ViewNode>();
			// Transition nodes are not vertices. Each one becomes a single edge between the two
			// states it joins.
			graph.AddVertexRange(_model.Nodes.Values.Where(e => !(e is TransitionNode)));

			foreach (var transitionNode in _model.Nodes.Values.OfType<TransitionNode>())
			{
				// Input 0 resolves to the source state and input 1 to the destination, and a
				// connection is created only if both exist and have graph elements.
				var sourceViewNode = _model.ResolveInputViewNode(transitionNode, 0);
				var destinationViewNode = _model.ResolveInputViewNode(transitionNode, 1);

				if (sourceViewNode != null && destinationViewNode != null && sourceViewNode.GraphElement != null && destinationViewNode.GraphElement != null)
				{
                    var connection = graphControl1.CreateElementConnection(sourceViewNode.GraphElement, destinationViewNode.GraphElement);
                    connection.Tag = transitionNode.ModelNode;
                    connection.IsReadOnly = true;
					graph.AddEdge(new Edge<ViewNode>(sourceViewNode, destinationViewNode));
				}
			}

			return graph;
		}

		/// <summary>
		/// Creates the connections between the blend tree's graph elements.
		/// </summary>
		/// <param name="modelParent">The model parent.</param>
		private BidirectionalGraph<ViewNode> ConnectBlendTreeElements(Node modelParent)
		{
			BidirectionalGraph<ViewNode> graph = new BidirectionalGraph<ViewNode>();
			graph.AddVertexRange(_model.Nodes.Values.Where(e => !(e is TransitionNode)));

			// Every view node's input pins are walked, and an input that resolves to null is
			// unconnected and is skipped.
			foreach (ViewNode element in _model.Nodes.Values)
			{
				// add connections to inputs
				for (int inputIndex = 0; inputIndex < element._nodeInputPins.Count; ++inputIndex)
				{
					var resolvedNode = _model.ResolveInputViewNode(element, inputIndex);

					if (resolvedNode == null)
					{
						continue;
					}

					IPin sourcePin = resolvedNode._outputPin;
					IPin destinationPin = element._nodeInputPins[inputIndex];
                    var connection = graphControl1.CreatePinConnection(sourcePin, destinationPin);
                    connection.IsReadOnly = true;
                    connection.Tag = resolvedNode.ModelNode;
					// The layout edge runs from the consuming node to its input, the opposite
					// direction of the pin connection's data flow.
					graph.AddEdge(new Edge<ViewNode>(element, resolvedNode));
				}

				// add connections to parameters
				if (element.ParameterElement != null)
				{
					// Parameter elements become layout vertices only here, tied by an edge to the
					// node that owns them.
					graph.AddVertex(element.ParameterElement);
					graph.AddEdge(new Edge<ViewNode>(element, element.ParameterElement));

					foreach (IPin sourcePin in element.ParameterElement.GraphElement.GetPins(Placement.Right))
					{
						// A parameter pin is matched to the node's input pin carrying the same
						// Tag, and parameter pins with no match get no connection.
						IPin destinationPin = element._parameterInputPins.Find(pin => pin.Tag == sourcePin.Tag);

						if (destinationPin != null)
						{
							var connection = graphControl1.CreatePinConnection(sourcePin, destinationPin);
                            connection.IsReadOnly = true;
                            connection.Tag = sourcePin.Tag;
						}
					}
				}
			}

			return graph;
		}

		/// <summary>
		/// Lays the out graph view elements.
		/// </summary>
		/// <param name="graph">The graph.</param>
		private void LayoutGraphViewElements(BidirectionalGraph<ViewNode> graph)
		{
			// Current positions and sizes are gathered for the tree layout, while the centric
			// layout used for state machines receives only the graph.
			IDictionary<ViewNode, PointF> positions = new Dictionary<ViewNode, System.Drawing.PointF>();
			IDictionary<ViewNode, SizeF> sizes = new Dictionary<ViewNode, System.Drawing.SizeF>();

			foreach (ViewNode node in _model.Nodes.Values.Where(node => !(node is TransitionNode)))
			{
				var nodePosition = node.GraphElement.LocalPosition;
				var nodeSize = node.GraphElement.Size;
				positions[node] = new PointF((float)nodePosition.X, (float)nodePosition.Y);
				sizes[node] = new SizeF((float)nodeSize.Width, (float)nodeSize.Height);

				if (node.ParameterElement != null)
				{
					var parameterPosition = node.ParameterElement.GraphElement.LocalPosition;
					var parameterSize = node.ParameterElement.GraphElement.Size;
					positions[node.ParameterElement] = new PointF((float)parameterPosition.X, (float)parameterPosition.Y);
					sizes[node.ParameterElement] = new SizeF((float)parameterSize.Width, (float)parameterSize.Height);
				}
			}

			ILayoutAlgorithm<ViewNode> layoutAlgorithm;

			// The algorithm is chosen from the displayed node's type, matching the choice between
			// connection methods in PopulateGraphView.
			if (_model.ModelNode is StateMachineNode)
			{
				layoutAlgorithm = new CentricLayoutAlgorithm<ViewNode>(graph);
			}
			else
			{
				layoutAlgorithm = new TreeLayoutAlgorithm<ViewNode>(graph, positions, sizes);
			}

			layoutAlgorithm.Compute();

			var rectangles = new Dictionary<ViewNode, RectangleF>();
			
			foreach (KeyValuePair<ViewNode, PointF> pair in layoutAlgorithm.VertexPositions)
			{
				var node = pair.Key;
				var position = pair.Value;
				// The layout supplies only the position, and each rectangle takes its size from
				// the element so overlap removal works on real extents.
				var size = node.GraphElement.Size;
				rectangles[node] = new RectangleF(position.X, position.Y, (float)size.Width, (float)size.Height);
			}

			IOverlapRemovalAlgorithm<ViewNode> overlapRemoval = new FSAAlgorithm<ViewNode>(rectangles);
			// Overlap removal moves the rectangles apart, and only their resulting top-left
			// corners are written back to the elements.
			overlapRemoval.Compute();

			graphControl1.BeginUpdate();

			foreach (var pair in overlapRemoval.Rectangles)
			{
				var node = pair.Key;
				node.GraphElement.LocalPosition = new RENNOTIX.Tools.G2Utility.PointD(pair.Value.Left, pair.Value.Top);
			}

			graphControl1.EndUpdate();
		}

		/// <summary>
		/// Left mouse button double-click handler.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="pin">The pin.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="erroricon">The erroricon.</param>
		private void LeftMouseDoubleClickedHandler(IElement element, IPin pin, IPinConnection connection, IErrorIcon erroricon)
		{
			// Double-clicks before any graph is shown are ignored.
			if (_model == null)
			{
				return;
			}

			if (element != null)
			{
				ViewNode clickedNode = element.Tag as ViewNode;

				// Only nodes with child nodes can be entered, and a double-click on a leaf leaves
				// the view as it is apart from the zoom below.
				if (clickedNode != null && clickedNode.ModelNode.ChildNodes.Count > 0)
				{
					PopulateGraphView(clickedNode.ModelNode);
				}
			}
			else if (_model.ModelNode != null && _model.ModelNode.ParentNode != null)
			{
				// With no element hit, the view goes up one level, and at the top level, where
				// ParentNode is null, nothing changes.
				PopulateGraphView(_model.ModelNode.ParentNode);
			}

			// Zooming to fit runs after every handled double-click, including ones that did not
			// change the level.
			graphControl1.ZoomToAll();
		}
	}
}
