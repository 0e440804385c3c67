/*
 * Tests DirectedGraph<string>, whose References dictionary maps each node to the set of nodes it
 * points to. Every test registers all nodes with empty sets first, then adds edges to the source
 * node's set. GetCyclicReferences is expected to yield one (source, target) pair per cycle: the
 * edge that leads back to a node still on the current depth-first path. Pairs are expected in the
 * order the cycles are met when walking from the first node. GetNodesOrderedDepthFirst must put
 * every referenced node before the nodes that reference it. On a cycle it must instead throw
 * CyclicReferenceException, which carries the offending pairs.
 */
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Tests.Collections
{
  [TestFixture]
  public static class GraphTests
  {
    [Test]
    public static void CycleDetection_NonCyclicGraph1()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      // Leaves such as Node2 and Node3 are registered with empty sets too, so every node appears
      // as a key before edges are added.
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node1"].Add("Node3");

      Assert.IsEmpty(graph.GetCyclicReferences().ToList(), "No cyclic references should have been detected.");
    }

    [Test]
    public static void CycleDetection_NonCyclicGraph2()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();

      // Node4 is reached twice, through Node2 and through Node3; a shared target with no path back
      // to its source is not a cycle.
      graph.References["Node1"].Add("Node2");
      graph.References["Node1"].Add("Node3");
      graph.References["Node2"].Add("Node4");
      graph.References["Node3"].Add("Node4");

      Assert.IsEmpty(graph.GetCyclicReferences().ToList(), "No cyclic references should have been detected.");
    }

    [Test]
    public static void CycleDetection_ReferenceToSelf()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      // A self-reference is a cycle of length one and is expected as the single pair (Node1,
      // Node1), while the chain 1→2→3 reports nothing.
      graph.References["Node1"].Add("Node1");

      var cyclicReferences = graph.GetCyclicReferences().ToList();

      Assert.AreEqual(cyclicReferences.Count, 1);
      Assert.AreEqual(cyclicReferences[0].Key, "Node1");
      Assert.AreEqual(cyclicReferences[0].Value, "Node1");
    }

    [Test]
    public static void CycleDetection_CyclicGraph1()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      // A walk from Node1 follows 1→2→3 and finds Node1 still on its path, so only the closing
      // edge Node3→Node1 is reported.
      graph.References["Node3"].Add("Node1");

      var cyclicReferences = graph.GetCyclicReferences().ToList();

      Assert.AreEqual(cyclicReferences.Count, 1);
      Assert.AreEqual(cyclicReferences[0].Key, "Node3");
      Assert.AreEqual(cyclicReferences[0].Value, "Node1");
    }

    [Test]
    public static void CycleDetection_CyclicGraph2()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();
      graph.References["Node5"] = new HashSet<string>();
      graph.References["Node6"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      graph.References["Node3"].Add("Node1");
      graph.References["Node2"].Add("Node4");
      graph.References["Node4"].Add("Node5");
      graph.References["Node5"].Add("Node6");
      // Two separate cycles, 1→2→3→1 and 4→5→6→4, both reachable from Node1 through Node2. Each
      // yields one pair: the edge back to where that cycle was entered, first (Node3, Node1) and
      // then (Node6, Node4).
      graph.References["Node6"].Add("Node4");

      var cyclicReferences = graph.GetCyclicReferences().ToList();

      Assert.AreEqual(cyclicReferences.Count, 2);
      Assert.AreEqual(cyclicReferences[0].Key, "Node3");
      Assert.AreEqual(cyclicReferences[0].Value, "Node1");
      Assert.AreEqual(cyclicReferences[1].Key, "Node6");
      Assert.AreEqual(cyclicReferences[1].Value, "Node4");
    }

    [Test]
    public static void CycleDetection_CyclicGraph3()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      graph.References["Node4"].Add("Node1");
      // The edges are added out of path order, but the walk from Node1 still runs 1→2→3→4 and
      // reports the 4→1 edge that returns to the start.
      graph.References["Node3"].Add("Node4");

      var cyclicReferences = graph.GetCyclicReferences().ToList();

      Assert.AreEqual(cyclicReferences.Count, 1);
      Assert.AreEqual(cyclicReferences[0].Key, "Node4");
      Assert.AreEqual(cyclicReferences[0].Value, "Node1");
    }

    [Test]
    public static void DepthFirstOrder_CyclicGraph()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      // The same four-node cycle as CyclicGraph3, so ordering cannot succeed and must throw
      // instead of returning a partial list.
      graph.References["Node4"].Add("Node1");
      graph.References["Node3"].Add("Node4");

      try
      {
        graph.GetNodesOrderedDepthFirst();
        Assert.Fail("Depth first search should have thrown a CyclicReferenceException.");
      }
      catch (G2Utility.Collections.CyclicReferenceException<string> ex)
      {
        // The exception has to carry at least one cyclic pair, not merely signal failure.
        Assert.IsNotEmpty(ex.CyclicReferences.ToList());
      }
    }

    [Test]
    public static void DepthFirstOrder_NonCyclicGraph1()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();

      // For the chain 1→2→3→4 the only valid order is the reverse, 4, 3, 2, 1, since each node
      // must follow everything it references.
      graph.References["Node1"].Add("Node2");
      graph.References["Node2"].Add("Node3");
      graph.References["Node3"].Add("Node4");

      try
      {
        // Count is compared with graph.Count, so every registered node must appear exactly once in
        // the result.
        var nodes = graph.GetNodesOrderedDepthFirst();
        Assert.AreEqual(nodes.Count, graph.Count);
        Assert.AreEqual(nodes[0], "Node4");
        Assert.AreEqual(nodes[1], "Node3");
        Assert.AreEqual(nodes[2], "Node2");
        Assert.AreEqual(nodes[3], "Node1");
      }
      catch (G2Utility.Collections.CyclicReferenceException<string>)
      {
        Assert.Fail("No cycles should have been detected");
      }
    }

    [Test]
    public static void DepthFirstOrder_NonCyclicGraph2()
    {
      var graph = new G2Utility.Collections.DirectedGraph<string>();
      graph.References["Node1"] = new HashSet<string>();
      graph.References["Node2"] = new HashSet<string>();
      graph.References["Node3"] = new HashSet<string>();
      graph.References["Node4"] = new HashSet<string>();
      graph.References["Node5"] = new HashSet<string>();
      graph.References["Node6"] = new HashSet<string>();

      graph.References["Node1"].Add("Node2");
      graph.References["Node1"].Add("Node3");
      graph.References["Node2"].Add("Node4");
      graph.References["Node2"].Add("Node5");
      graph.References["Node3"].Add("Node5");
      graph.References["Node3"].Add("Node6");

      try
      {
        // The order of siblings is not fixed, so only the rule that each referenced node precedes
        // its referrer is checked; Node5, shared by Node2 and Node3, must come before both of
        // them.
        var nodes = graph.GetNodesOrderedDepthFirst();
        Assert.AreEqual(nodes.Count, graph.Count);
        Assert.Less(nodes.IndexOf("Node2"), nodes.IndexOf("Node1"));
        Assert.Less(nodes.IndexOf("Node3"), nodes.IndexOf("Node1"));
        Assert.Less(nodes.IndexOf("Node4"), nodes.IndexOf("Node2"));
        Assert.Less(nodes.IndexOf("Node5"), nodes.IndexOf("Node2"));
        Assert.Less(nodes.IndexOf("Node5"), nodes.IndexOf("Node3"));
        Assert.Less(nodes.IndexOf("Node6"), nodes.IndexOf("Node3"));
      }
      catch (G2Utility.Collections.CyclicReferenceException<string>)
      {
        Assert.Fail("No cycles should have been detected");
      }
    }
  }
}
