using System.Collections.Generic;

namespace RENNOTIX.Editor.AnimationDebugger.Graph
{
  /// <summary>
  /// Represents a dictionary of vertex-edges pairs.
  /// </summary>
  /// <typeparam name="TVertex">vertex type</typeparam>
  public sealed class VertexEdgeDictionary<TVertex> : Dictionary<TVertex, EdgeList<TVertex>>
  {
    /// <summary>
    /// Initializes a new instance of the VertexEdgeDictionary class.
    /// </summary>
    public VertexEdgeDictionary()
      : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the VertexEdgeDictionary class that has the specified initial capacity.
    /// </summary>
    /// <param name="capacity">initial capacity</param>
    public VertexEdgeDictionary(int capacity)
      : base(capacity)
    {
    }
  }
}
