/*
 * Turns the direct children of an animation model node into read-only graph-control elements with
 * pins. The GraphViewModel constructor scans the calling assembly for NodeAttribute to map model
 * node types to view classes. For each child it creates the mapped view (or the base Node), calls
 * CreateFromModel and stores the result by model ID. CreateFromModel sets GraphElement before
 * calling CreatePins, so pin creation can rely on it. Input lookups climb the model parent chain
 * until they reach a node that has a view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using RENNOTIX.Editor.AnimationDebugger.Model;
using G2Elements = RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.AnimationDebugger.GraphView
{
	/// <summary>
	/// Use this attribute to declare a "View class" that shows a given model node type in the animation graph view
	/// </summary>
	/// <example>
	/// <code>
	/// [NodeAttribute(typeof(RENNOTIX.Editor.AnimationDebugger.Model.StateMachineNode))]
	/// public class MyCustomStateNodeView : Node
	/// {
	/// 	//...
	/// }
	/// </code>
	/// </example>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=false)]
	public class NodeAttribute : Attribute
	{
		/// <summary>
		/// The model node type that the decorated view class displays; AllowMultiple lets one view
		/// class register for several model types.
		/// </summary>
		private Type type;

		public NodeAttribute(Type type)
		{
			this.type = type;
		}

		public Type Type { get { return type; } }
	}


	public class Node
	{
        /// <summary>
        /// Set by the base CreatePins, and by the state machine and blend tree overrides only when
        /// the model parent is not a state machine; TransitionNode and OutNode leave it null.
        /// </summary>
        public IPin _outputPin;
        /// <summary>
        /// Holds one pin per entry of the model's NodeInputs, in the same order.
        /// </summary>
        public List<IPin> _nodeInputPins = new List<IPin>();
        public List<IPin> _parameterInputPins = new List<IPin>();

        public RENNOTIX.Editor.AnimationDebugger.Model.Node ModelNode 
		{ 
			get; 
			internal set; 
		}

        public G2Elements.IElement GraphElement
		{ 
			get; 
			internal set; 
		}

        /// <summary>
        /// A shared "Parameters" element, created lazily for the first parameter input whose Node
        /// is non-null; later parameters add pins to it.
        /// </summary>
        public Node ParameterElement
		{ 
			get;
			internal set;
		}

        public virtual bool CreateFromModel(G2Elements.IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			// GraphElement must be assigned before CreatePins, because every pin is created on it.
			this.GraphElement = CreateGraphNode(graphControl, modelNode.Name, graphViewModel.NodeHeaderColor, graphViewModel.NodeHeaderTextColor, this);
			this.ModelNode = modelNode;
			
			CreatePins(graphControl, modelNode, graphViewModel);

			return true;
		}

        internal virtual void CreatePins(G2Elements.IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			// create the out pin (only used for root nodes on the transition tree)
			this._outputPin = this.GraphElement.CreatePin( G2Elements.Placement.Right, "Out");
			
			// create ordinary inputs
			foreach (var nodeInput in modelNode.NodeInputs)
			{
				this._nodeInputPins.Add( this.GraphElement.CreatePin( G2Elements.Placement.Left, nodeInput.Name ) );
			}

            // create parameter inputs and tie to parameter node
			foreach (var paramInput in modelNode.ParameterInputs)
			{
				IPin inPin = this.GraphElement.CreatePin( G2Elements.Placement.Left, paramInput.Name );
				// The tag keeps the model node behind this parameter input, which may be null.
				inPin.Tag = paramInput.Node;
                this._parameterInputPins.Add( inPin );

                if( paramInput.Node != null )
                {
					// create graph node if its not been created yet
					if( this.ParameterElement == null )
					{
						ParameterElement = new Node();
                        // The element's tag is the model node of the first parameter that caused
                        // its creation.
                        ParameterElement.GraphElement = CreateGraphNode( graphControl, "Parameters", graphViewModel.NodeHeaderColor, graphViewModel.NodeHeaderTextColor, paramInput.Node );
					}

					var param = (ControlParameterNode)paramInput.Node;

                    // The label shows the name and the value to two decimals, e.g. a parameter
                    // named Speed with value 1.5 gives "Speed: 1.50" (the decimal separator
                    // follows the current culture).
                    IPin paramPin = ParameterElement.GraphElement.CreatePin( G2Elements.Placement.Right, string.Format( "{0}: {1:F2}", param.Name, param.Value ) );
                    paramPin.Tag = paramInput.Node;
                }
            }
		}

        protected G2Elements.IElement CreateGraphNode(G2Elements.IGraphControl graphControl, string name, Color header, Color headerText, object tag)
		{
			// The element is created with a null argument, and all its display properties are set
			// afterwards.
			G2Elements.IElement node = graphControl.CreateElement(null);
			node.Header = name;
			node.Tag = tag;
			node.IsReadOnly = true;
			node.HeaderColor = header;
			node.HeaderTextColor = headerText;


			return node;
		}
	}

	[Node(typeof(RENNOTIX.Editor.AnimationDebugger.Model.StateMachineNode))]
	public class StateMachineNode : Node
	{
        internal override void CreatePins(IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			// The as-cast yields null both for a non-state-machine parent and for no parent, so
			// both cases get an Out pin; no input pins are created.
			if (modelNode.ParentNode as RENNOTIX.Editor.AnimationDebugger.Model.StateMachineNode == null)
			{
				// create the out pin (only used for root nodes on the transition tree)
				this._outputPin = this.GraphElement.CreatePin(Placement.Right, "Out");
			}
		}
	}

	[Node(typeof(RENNOTIX.Editor.AnimationDebugger.Model.BlendTreeNode))]
	public class BlendTreeNode : Node
	{
        internal override void CreatePins(IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			if (modelNode.ParentNode as RENNOTIX.Editor.AnimationDebugger.Model.StateMachineNode == null)
			{
				// create the out pin (only used for root nodes on the transition tree)
				this._outputPin = this.GraphElement.CreatePin(Placement.Right, "Out");
			}
		}
	}

	[Node(typeof(RENNOTIX.Editor.AnimationDebugger.Model.TransitionNode))]
	[Node(typeof(RENNOTIX.Editor.AnimationDebugger.Model.TransitionBlendEventsNode))]
	public class TransitionNode : Node
	{
        /// <summary>
        /// Only the model node is recorded: no graph element or pins are created, so GraphElement
        /// stays null for transitions.
        /// </summary>
        public override bool CreateFromModel(IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			this.ModelNode = modelNode;

			return true;
		}

        internal override void CreatePins(IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
		}
	}

	public class OutNode : Node
	{
        internal override void CreatePins(IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode, GraphViewModel graphViewModel)
		{
			// Ignores the model's inputs and creates a single fixed "Result" input.
			this._nodeInputPins.Add(this.GraphElement.CreatePin(Placement.Left, "Result"));
		}
	}

	public class GraphViewModel
	{
		public Color NodeHeaderColor { get; set; }
		public Color NodeHeaderInactiveColor { get; set; }
		public Color NodeHeaderTextColor { get; set; }
		public Color NodeConnectionColor { get; set; }
		public Color NodeConnectionInactiveColor { get; set; }
		
		// cache of factories for model-node to view-node mapping
		private Dictionary<Type, Type> nodeFactories = new Dictionary<Type, Type>();

		#region Members

		public RENNOTIX.Editor.AnimationDebugger.Model.Node ModelNode { get; internal set; }
		public IGraphControl GraphControl { get; internal set; }
		/// <summary>
		/// Keyed by model node ID and filled only with the direct children of the constructor's
		/// model node.
		/// </summary>
		protected readonly Dictionary<uint, Node> _nodes = new Dictionary<uint,Node>();

		public Dictionary<uint, Node> Nodes
		{
			get { return _nodes; }
		}
		#endregion

        public GraphViewModel( IGraphControl graphControl, RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode)
		{
			this.GraphControl = graphControl;

			// find valid node-model to node-view mappings
			Assembly asm = System.Reflection.Assembly.GetCallingAssembly();
			// GetCallingAssembly is the assembly that called this constructor, so only view
			// classes in that assembly are registered.
			foreach (Type type in ReflectionUtils.GetLoadedTypes(asm))
			{
				object[] attribs = type.GetCustomAttributes(typeof(NodeAttribute), true);
				foreach (NodeAttribute attrib in attribs)
				{
					// A later attribute for the same model type overwrites the earlier mapping, so
					// the winner depends on the enumeration order of the types.
					nodeFactories[attrib.Type ] = type;
				}
			}
			
			// create the node tree

			this.ModelNode = modelNode;
			// With a null model node, the view model stays empty.
			if (modelNode != null)
			{
				foreach (var childModelNode in modelNode.ChildNodes)
				{
					Node node = CreateNode(childModelNode.GetType());
					// A view is stored only when CreateFromModel reports success; a duplicate ID
					// would replace the earlier entry.
					if (node.CreateFromModel(this.GraphControl , childModelNode, this))
					{
						this._nodes[childModelNode.ID] = node;
					}
				}
			}
		}

        public Node CreateNode(Type type)
		{
			if( !this.nodeFactories.ContainsKey(type))
			{
				// Lookup is by exact type, so unmapped types, including subclasses of mapped ones,
				// fall back to the base Node layout.
				return new Node();
			}

			// If the mapped class does not derive from Node, the as-cast returns null.
			return Activator.CreateInstance(this.nodeFactories[type]) as Node;
		}

		#region IGraphModel ViewNode queries

		public Node this[uint index] 
		{
			get 
			{
				// An unknown ID returns null instead of throwing.
				if (this._nodes.ContainsKey(index))
					return this._nodes[index];

				return null;
			}
		}

        public Node ResolveInputViewNode(Node viewNode, int index)
		{
			// An out-of-range input index returns null.
			if (index < 0 || index >= viewNode.ModelNode.NodeInputs.Count)
				return null;
			// The input's model node may sit deeper than the stored views, so it is first mapped
			// to the nearest viewed ancestor before indexing.
			return this[ResolveViewNode(viewNode.ModelNode.NodeInputs[index].Node).ID];
		}

        protected RENNOTIX.Editor.AnimationDebugger.Model.Node ResolveViewNode(RENNOTIX.Editor.AnimationDebugger.Model.Node modelNode)
		{
			// The walk stops at the first ancestor whose ID has a view, or at the root. For
			// example, for an input node with ID 7 inside child 3, it walks from 7 to 3 and
			// returns 3. An unviewed root is returned as is, and the indexer then yields null.
			while (!this._nodes.ContainsKey(modelNode.ID) && modelNode.ParentNode != null)
				modelNode = modelNode.ParentNode;
			return modelNode;
		}

		#endregion
	}
}
