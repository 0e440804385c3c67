namespace RENNOTIX.Editor.AnimationDebugger.Graph
{
  /// <summary>
  /// Graph directed edge.
  /// </summary>
  /// <typeparam name="TVertex">vertex</typeparam>
  public class Edge<TVertex>
  {
    /// <summary>
    /// Endpoints are fixed at construction. Equals is not overridden, so two edges with the same
    /// endpoints still count as different objects.
    /// </summary>
    private readonly TVertex source;
    private readonly TVertex target;

    /// <summary>
    /// Initializes new instance of Edge class.
    /// </summary>
    /// <param name="source">source vertex of edge</param>
    /// <param name="target">target vertex of edge</param>
    public Edge(TVertex source, TVertex target)
    {
      this.source = source;
      this.target = target;
    }

    /// <summary>
    /// Gets source vertex of edge.
    /// </summary>
    public TVertex Source
    {
      get
      {
        return source;
      }
    }

    /// <summary>
    /// Gets target vertex of edge.
    /// </summary>
    public TVertex Target
    {
      get
      {
        return target;
      }
    }
  }
}
