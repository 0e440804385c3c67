/*
 * Checks the animation debugger model, its snapshot recorder, a rectangle overlap solver and the
 * graph view's layout. A constant XML graph is parsed into node classes chosen by TypeName, with
 * Input elements resolved to node references. ActiveNodes writes the binary record format that
 * UpdateNodeStates reads from base64. Those records switch nodes and their ancestors on or off,
 * store per-node floats and raise NodeStateChanged. The view test puts a graph on the model
 * through reflection and reads the laid-out element bounds back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Editor.AnimationDebugger.Layout;
using RENNOTIX.Editor.AnimationDebugger.Model;

namespace Tests.AnimationDebugger
{
	[TestFixture]
	public class AnimationDebuggerTests
	{
		// A state machine (1) holding two animations (2, 3) and a transition (4) from 2 to 3, a
		// float control parameter (5) feeding the transition, and a node type no class claims (6).
		const string GraphXml =
			"<Root Hash='000102030405060708090a0b0c0d0e0f'>" +
			"<Requests><Request Name='Run' ID='7'/></Requests>" +
			"<Node TypeName='NODE_STATE_MACHINE_ID' ID='1' Name='Locomotion'>" +
			"<Node TypeName='NODE_ANIMIOI_ID' ID='2' Name='Idle'/>" +
			"<Node TypeName='NODE_ANIMIOI_ID' ID='3' Name='Walk'/>" +
			"<Node TypeName='NODE_TRANSITION' ID='4' Name='IdleToWalk'>" +
			"<Input ID='2' Type='Animation'/><Input ID='3' Type='Animation'/><Input ID='5' Type='Parameter' Name='Speed'/>" +
			"</Node>" +
			"<Node TypeName='CP_FLOAT_ID' ID='5' Name='Speed'/>" +
			"<Node TypeName='NODE_SOMETHING_NEW' ID='6' Name='Other'/>" +
			"</Node></Root>";

		/// <summary>
		/// Each call parses a new graph, so activation state and event handlers never carry over
		/// between tests.
		/// </summary>
		static AnimationGraph LoadGraph()
		{
			var doc = new XmlDocument();
			doc.LoadXml(GraphXml);
			return AnimationGraph.Create(doc);
		}

		/// <summary>
		/// Each state becomes a ushort node ID, a ushort count and that many floats, written by
		/// BinaryWriter in little-endian order. For example, State(3, 0.25f) takes 2 + 2 + 4 = 8
		/// bytes before base64 encoding.
		/// </summary>
		static string ActiveNodes(params KeyValuePair<ushort, float[]>[] states)
		{
			using (var ms = new MemoryStream())
			using (var w = new BinaryWriter(ms))
			{
				foreach (var state in states)
				{
					w.Write(state.Key);
					// The count is cast to ushort, so an array longer than 65535 would wrap and
					// corrupt the record.
					w.Write((ushort)state.Value.Length);
					foreach (float f in state.Value)
						w.Write(f);
				}
				// The writer is flushed before reading the stream so that no buffered bytes are
				// left out of the base64 text.
				w.Flush();
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		static KeyValuePair<ushort, float[]> State(ushort id, params float[] values)
		{
			return new KeyValuePair<ushort, float[]>(id, values);
		}

		[Test]
		public void Create_BuildsTheNodeClassesByTypeIdAndResolvesTheInputs()
		{
			AnimationGraph graph = LoadGraph();

			// The Hash attribute's hex digits come back as 16 raw bytes.
			Assert.AreEqual(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 }, graph.Hash);
			Assert.AreEqual("Run", graph.Requests[7]);
			Assert.IsInstanceOf<StateMachineNode>(graph.Nodes[1]);
			Assert.IsInstanceOf<AnimationNode>(graph.Nodes[2]);
			Assert.IsInstanceOf<TransitionNode>(graph.Nodes[4]);
			Assert.IsInstanceOf<FloatControlParameterNode>(graph.Nodes[5]);
			// A TypeName with no matching class falls back to the plain Node type rather than to a
			// subclass.
			Assert.AreEqual(typeof(Node), graph.Nodes[6].GetType());
			// A top-level node's parent is the graph itself, while a nested node's parent is the
			// state machine enclosing it.
			Assert.AreSame(graph, graph.Nodes[1].ParentNode);
			Assert.AreSame(graph.Nodes[1], graph.Nodes[3].ParentNode);

			var transition = graph.Nodes[4];
			// Animation inputs get positional names in document order, while the parameter input
			// keeps its Name attribute.
			CollectionAssert.AreEqual(new[] { "In 0", "In 1" }, transition.NodeInputs.Select(p => p.Name));
			CollectionAssert.AreEqual(new[] { graph.Nodes[2], graph.Nodes[3] }, transition.NodeInputs.Select(p => p.Node));
			Assert.AreEqual("Speed", transition.ParameterInputs.Single().Name);
			Assert.AreSame(graph.Nodes[5], transition.ParameterInputs.Single().Node);
		}

		[Test]
		public void Create_OtherRootGivesNull()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Graph/>");
			// Any root element other than Root makes Create return null instead of a partial
			// graph.
			Assert.IsNull(AnimationGraph.Create(doc));
		}

		[Test]
		public void UpdateNodeStates_ActivatesNodesWithTheirAncestorsAndReportsOnlyChanges()
		{
			AnimationGraph graph = LoadGraph();
			int raised = 0;
			// The counter lets the test check that an event is raised only for updates that change
			// something.
			graph.NodeStateChanged += (sender, e) => raised++;

			// Node 3 gets a time of 0.25 and parameter 5 a value of 1.5. The same float slot lands
			// in Time for an animation node and in Value for a float parameter.
			var walking = new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(3, 0.25f), State(5, 1.5f)) };
			Assert.IsTrue(graph.UpdateNodeStates(walking));
			Assert.IsTrue(graph.Nodes[3].Activated);
			// Activating node 3 also activates its ancestors, the state machine 1 and the graph,
			// but not its sibling 2.
			Assert.IsTrue(graph.Nodes[1].Activated);
			Assert.IsTrue(graph.Activated);
			Assert.IsFalse(graph.Nodes[2].Activated);
			Assert.AreEqual(1.5f, ((FloatControlParameterNode)graph.Nodes[5]).Value);
			Assert.AreEqual(0.25f, ((AnimationNode)graph.Nodes[3]).Time);

			// An identical snapshot returns false and raises no event.
			Assert.IsFalse(graph.UpdateNodeStates(new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(3, 0.25f), State(5, 1.5f)) }));

			// Nodes missing from the new snapshot are switched off, while state machine 1 stays on
			// as the ancestor of node 2.
			Assert.IsTrue(graph.UpdateNodeStates(new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(2, 0.5f)) }));
			Assert.IsTrue(graph.Nodes[2].Activated);
			Assert.IsFalse(graph.Nodes[3].Activated);
			Assert.IsFalse(graph.Nodes[5].Activated);
			Assert.IsTrue(graph.Nodes[1].Activated);
			// Two events, one for each update that returned true.
			Assert.AreEqual(2, raised);
		}

		[Test]
		public void Equals_ComparesSnapshotsWhoseOtherFieldsAreUnset()
		{
			var walking = new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(3, 0.25f)) };
			// Snapshots with the same active node data compare equal when no other field is set.
			Assert.IsTrue(walking.Equals(new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(3, 0.25f)) }));
			Assert.IsFalse(walking.Equals(new AnimationGraphData { ActiveNodesBase64 = ActiveNodes(State(2, 0.5f)) }));
		}

		[Test]
		public void Recorder_ReturnsTheLatestSnapshotAtOrBeforeTheTime()
		{
			var recorder = new Recorder();
			// An empty recorder returns null for any time.
			Assert.IsNull(recorder[5]);

			var snapshots = new[] { 10u, 20u, 30u }.Select(end => new AnimationDebuggerData { CaptureWindowEnd = end }).ToArray();
			foreach (var snapshot in snapshots)
				recorder.Add(snapshot);
			// A second snapshot with an end time of 20 is added after the first one with that end
			// time.
			recorder.Add(new AnimationDebuggerData { CaptureWindowEnd = 20 });

			// A time before the first window end still gets the earliest snapshot rather than
			// null.
			Assert.AreSame(snapshots[0], recorder[5]);
			Assert.AreSame(snapshots[1], recorder[25]);
			// At an end time shared by two snapshots, the one added first is returned.
			Assert.AreSame(snapshots[1], recorder[20]);
			Assert.AreSame(snapshots[2], recorder[99]);
		}

		[Test]
		public void FSAAlgorithm_MovesOverlappingRectanglesApart()
		{
			// a and b overlap from x 4 to 10 and y 2 to 10, while c lies far from both.
			var rectangles = new Dictionary<string, RectangleF>
			{
				{ "a", new RectangleF(0, 0, 10, 10) },
				{ "b", new RectangleF(4, 2, 10, 10) },
				{ "c", new RectangleF(100, 100, 10, 10) },
			};

			var algorithm = new FSAAlgorithm<string>(rectangles);
			algorithm.Compute();

			// The solver separates the overlapping pair and leaves the isolated rectangle where it
			// was.
			Assert.IsFalse(algorithm.Rectangles["a"].IntersectsWith(algorithm.Rectangles["b"]));
			Assert.AreEqual(new RectangleF(100, 100, 10, 10), algorithm.Rectangles["c"]);
			// The caller's dictionary is unchanged, so the solver works on its own Rectangles.
			Assert.AreEqual(new RectangleF(4, 2, 10, 10), rectangles["b"]);
		}

		[Test]
		public void GraphView_PlacesBlendNodesThatFeedEachOtherBesideTheLaidOutTree()
		{
			// A blend tree: 1 blends animation 2; 3 and 4 take each other as input, so no root
			// reaches them.
			const string xml =
				"<Root Hash='000102030405060708090a0b0c0d0e0f'>" +
				"<Node TypeName='NODE_BLEND_2_ID' ID='1' Name='Out'><Input ID='2' Type='Animation'/></Node>" +
				"<Node TypeName='NODE_ANIMIOI_ID' ID='2' Name='Idle'/>" +
				"<Node TypeName='NODE_BLEND_2_ID' ID='3' Name='Left'><Input ID='4' Type='Animation'/></Node>" +
				"<Node TypeName='NODE_BLEND_2_ID' ID='4' Name='Right'><Input ID='3' Type='Animation'/></Node>" +
				"</Root>";
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var model = new AnimationDebuggerModel(null);
			// The graph is set on the model through reflection rather than loaded by the model
			// itself.
			typeof(AnimationDebuggerModel).GetProperty("AnimationGraph").SetValue(model, AnimationGraph.Create(doc));

			using (var view = new RENNOTIX.Editor.AnimationDebugger.View.GraphView())
			{
				var flags = BindingFlags.NonPublic | BindingFlags.Instance;
				// The view's Model property is not public, so it is assigned through reflection.
				typeof(RENNOTIX.Editor.AnimationDebugger.View.GraphView).GetProperty("Model", flags).SetValue(view, model);
				// What the main window does when the model reports a new graph.
				view.OnModelChanged(EventArgs.Empty);

				// The private view model's elements give each node's position and size as a
				// rectangle keyed by node ID.
				var viewModel = (RENNOTIX.Editor.AnimationDebugger.GraphView.GraphViewModel)typeof(RENNOTIX.Editor.AnimationDebugger.View.GraphView).GetField("_model", flags).GetValue(view);
				var bounds = viewModel.Nodes.ToDictionary(pair => pair.Key, pair => new RectangleF(
					(float)pair.Value.GraphElement.LocalPosition.X, (float)pair.Value.GraphElement.LocalPosition.Y,
					(float)pair.Value.GraphElement.Size.Width, (float)pair.Value.GraphElement.Size.Height));
				// All four nodes get an element, including the cycle 3 and 4 that no root reaches.
				Assert.AreEqual(4, bounds.Count);
				// The nodes in the cycle keep their place beside the laid-out tree, not on it.
				foreach (uint placed in new uint[] { 1, 2 })
					foreach (uint cyclic in new uint[] { 3, 4 })
						Assert.IsFalse(bounds[placed].IntersectsWith(bounds[cyclic]), "node {0} {1} overlaps node {2} {3}", placed, bounds[placed], cyclic, bounds[cyclic]);
			}
		}

		/// <summary>
		/// The test passes if the constructor returns without throwing and the view can be
		/// disposed.
		/// </summary>
		[Test]
		public void GraphView_ReadsItsDesignerResources()
		{
			// The graph control's view position comes from the view's resources.
			using (var view = new RENNOTIX.Editor.AnimationDebugger.View.GraphView())
				Assert.IsNotNull(view);
		}
	}
}
