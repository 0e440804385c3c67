using System.Collections.Generic;

namespace RENNOTIX.Editor.AnimationDebugger.Graph
{
  /// <summary>
  /// Directed graph that keeps both the out-edges and the in-edges of every vertex.
  /// </summary>
  /// <typeparam name="TVertex">vertex type</typeparam>
  public class BidirectionalGraph<TVertex>
  {
    private readonly VertexEdgeDictionary<TVertex> outEdges = new VertexEdgeDictionary<TVertex>();
    private readonly VertexEdgeDictionary<TVertex> inEdges = new VertexEdgeDictionary<TVertex>();

    /// <summary>
    /// Gets the vertices in the order they were added.
    /// </summary>
    public IEnumerable<TVertex> Vertices
    {
      get
      {
        return outEdges.Keys;
      }
    }

    public int VertexCount
    {
      get
      {
        return outEdges.Count;
      }
    }

    /// <summary>
    /// Adds a vertex; a vertex already in the graph is left as it is.
    /// </summary>
    public void AddVertex(TVertex vertex)
    {
      if (outEdges.ContainsKey(vertex))
        return;
      outEdges.Add(vertex, new EdgeList<TVertex>());
      inEdges.Add(vertex, new EdgeList<TVertex>());
    }

    public void AddVertexRange(IEnumerable<TVertex> vertices)
    {
      foreach (TVertex vertex in vertices)
        AddVertex(vertex);
    }

    /// <summary>
    /// Adds an edge; its end vertices are added when missing.
    /// </summary>
    public void AddEdge(Edge<TVertex> edge)
    {
      AddVertex(edge.Source);
      AddVertex(edge.Target);
      outEdges[edge.Source].Add(edge);
      inEdges[edge.Target].Add(edge);
    }

    public IEnumerable<Edge<TVertex>> OutEdges(TVertex vertex)
    {
      return outEdges[vertex];
    }

    public IEnumerable<Edge<TVertex>> InEdges(TVertex vertex)
    {
      return inEdges[vertex];
    }

    public int OutDegree(TVertex vertex)
    {
      return outEdges[vertex].Count;
    }

    public int InDegree(TVertex vertex)
    {
      return inEdges[vertex].Count;
    }

    /// <summary>
    /// Number of edges touching the vertex, in and out.
    /// </summary>
    public int Degree(TVertex vertex)
    {
      return OutDegree(vertex) + InDegree(vertex);
    }
  }
}
