/*
 * Writes Graphviz dot files that show every node reachable from a start node by following Users
 * links. DumpAncestorGraph collects the nodes with GetAncestors and writes the non-root nodes
 * first. It then writes the root nodes inside a rank=min subgraph, which places them together at
 * the left edge under rankdir=LR. Last, it writes one edge for each user reference of each
 * collected node. A static counter numbers the dumps, so each call writes a new file.
 * ToFriendlyString is public and turns a ResourceID into a short readable label.
 */
namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using RENNOTIX.Tools.G2Utility;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;
  using ResourceID=RENNOTIX.Tools.G2Utility.ResourceID;

  public static class DebugGraphDump {
    private const string ASSEMBLY_RESOURCE_PREFIX = @"assembly:/";

    /// <summary>
    /// The counter is static and never reset, so the first dump is graph-0001.dot and the second is
    /// graph-0002.dot, padded to four digits by D4.
    /// </summary>
    private static int dumpCount;

    public static void DumpAncestorGraph(IRuntimeResourceGraphNode initialNode) {
      var ancestors = new Dictionary<RuntimeResourceGraphNodeID, IRuntimeResourceGraphNode>();
      GetAncestors(initialNode, ancestors);
      var originNodes = ancestors.Values.Where(node => node.IsRoot).ToList();
      var nonOriginNodes = ancestors.Values.Where(node => !node.IsRoot).ToList();

      dumpCount++;
      // The using block closes and flushes the file even if a write throws partway through.
      using (var writer = new StreamWriter(string.Format(@"C:\graph-{0:D4}.dot", dumpCount))) {
        writer.WriteLine("digraph {");
        writer.WriteLine("  node[shape=\"mrect\"];");
        writer.WriteLine("  rankdir=LR;");
        foreach (var node in nonOriginNodes) {
          DumpNode(writer, node);
        }
        writer.WriteLine("  subgraph {");
        writer.WriteLine("    rank=min;");
        foreach (var node in originNodes) {
          DumpNode(writer, node);
        }
        writer.WriteLine("  }");
        foreach (var node in ancestors.Values) {
          DumpNodeUsers(writer, node);
        }
        writer.WriteLine("}");
      }
    }

    private static void GetAncestors(IRuntimeResourceGraphNode node,
                                     Dictionary<RuntimeResourceGraphNodeID,
                                     IRuntimeResourceGraphNode> ancestors) {
      // The ID is stored before recursing, and the walk skips IDs it has already seen.
      if (ancestors.ContainsKey(node.NodeID)) {
        return;
      }
      ancestors[node.NodeID] = node;
      // Only IRuntimeResourceNode exposes Users, so any other node is recorded but ends that
      // branch of the walk.
      var runtimeNode = node as IRuntimeResourceNode;
      if (runtimeNode == null) {
        return;
      }
      foreach (var reference in runtimeNode.Users) {
        GetAncestors(reference.Source, ancestors);
      }
    }

    private static void DumpNode(TextWriter writer, IRuntimeResourceGraphNode node) {
      // The label is the nice name followed by one "key x value" line per template root; the
      // doubled backslash writes a literal \n, which Graphviz renders as a line break. The colour
      // is black if the node has a global user, otherwise green if state streamable, blue if
      // on-demand or media streamable, and red otherwise.
      writer.WriteLine("  {0}[label=\"{1}:\\n{2}\", color=\"{3}\"];",
                       GetGraphvizNodeID(node),
                       GetNiceName(node),
                       StringUtil.Join("\\n", (from p in node.TemplateRoots
                                               select string.Format("{0} x {1}",
                                                                    p.Key, p.Value))),
                       (node.HasGlobalUser ? "black" :
                                             (node.IsStateStreamable ? "green" :
                                                (node.IsOnDemandStreamable ||
                                                 node.IsMediaStreamable ? "blue" : "red"))));
    }

    private static void DumpNodeUsers(StreamWriter writer, IRuntimeResourceGraphNode node) {
      var runtimeNode = node as IRuntimeResourceNode;
      if (runtimeNode == null) {
        return;
      }
      foreach (var reference in runtimeNode.Users) {
        // Edge colour follows the streaming policy: yellow for EntityType, green for Streamable,
        // and red for any other policy.
        writer.WriteLine("  {0} -> {1}[color=\"{2}\"];",
                         GetGraphvizNodeID(reference.Source), GetGraphvizNodeID(reference.Target),
                         (reference.StreamingPolicy == StreamingPolicy.EntityType ? "yellow" :
                          (reference.StreamingPolicy == StreamingPolicy.Streamable ? "green" : "red")));
     }
    }
    private static void DumpNodeReferences(StreamWriter writer, IRuntimeResourceGraphNode node) {
      foreach (var reference in node.References) {
        writer.WriteLine("  {0} -> {1}[color=\"{2}\"];",
                         GetGraphvizNodeID(reference.Source), GetGraphvizNodeID(reference.Target),
                         (reference.StreamingPolicy == StreamingPolicy.EntityType ? "yellow" :
                          (reference.StreamingPolicy == StreamingPolicy.Streamable ? "green" : "red")));
     }
    }

    /// <summary>
    /// Every character that is not a letter or digit becomes an underscore, so the ID is a bare
    /// Graphviz identifier; for example "a:b/c" becomes "a_b_c".
    /// </summary>
    private static string GetGraphvizNodeID(IRuntimeResourceGraphNode node) {
      var graphvizNodeId = new StringBuilder();
      var str = node.NodeID.ToString();
      for (int i = 0; i < str.Length; i++) {
        var c = str[i];
        if (char.IsLetterOrDigit(c)) {
          graphvizNodeId.Append(c);
        } else {
          graphvizNodeId.Append("_");
        }
      }
      return graphvizNodeId.ToString();
    }

    private static string GetNiceName(IRuntimeResourceGraphNode node) {
      // Entity nodes are labelled by their Path, and all other nodes by their ResourceID.
      var entityNode = node as EntityNode;
      if (entityNode != null) {
        return entityNode.Path;
      }
      var nodeId = node.NodeID.ResourceID;
      return ToFriendlyString(nodeId);
    }

    public static string ToFriendlyString(ResourceID id) {
      // A derived ID is described by its source resource, with the extension and parameters
      // appended further down.
      var simplifiedId = id.IsDerived ? id.SourceResourceID : id;

      var rootStr = simplifiedId.Root.ToString();
      var isAssemblyResource = rootStr.StartsWith(ASSEMBLY_RESOURCE_PREFIX,
                                                  StringComparison.OrdinalIgnoreCase);

      var text = new StringBuilder();

      if (isAssemblyResource) {
        // The prefix is matched ignoring case and skipped by length, so "Assembly:/Foo.dll" yields
        // "Foo.dll".
        text.Append(rootStr, ASSEMBLY_RESOURCE_PREFIX.Length,
                    rootStr.Length - ASSEMBLY_RESOURCE_PREFIX.Length);
      } else {
        text.Append(rootStr);
      }

      var rootParameters = simplifiedId.RootParameters;
      // Only one leading slash is dropped, so "/x" is appended as " x", and an empty result adds
      // nothing.
      if (rootParameters.StartsWith("/")) {
        rootParameters = rootParameters.Substring(1);
      }
      if (rootParameters != "") {
        text.Append(" ").Append(rootParameters);
      }

      if (id.IsDerived) {
        // A derived ID gets " => " and its extension, then each parameter separated by a space,
        // for example "Foo.dll x => ext p1 p2".
        text.Append(" => ").Append(id.PlatformNeutralExtension);
        var parameters = id.Parameters;
        if (parameters.Count != 0) {
          foreach (var parameter in parameters) {
            text.Append(" ").Append(parameter);
          }
        }
      }

      return text.ToString();
    }
  }
}
