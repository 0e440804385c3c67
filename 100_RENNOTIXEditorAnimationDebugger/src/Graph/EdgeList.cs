using System.Collections.Generic;

namespace RENNOTIX.Editor.AnimationDebugger.Graph
{
  /// <summary>
  /// Represents a collection of graph edges.
  /// </summary>
  /// <typeparam name="TVertex">vertex type</typeparam>
  public sealed class EdgeList<TVertex> : List<Edge<TVertex>>
  {
    /// <summary>
    /// Initializes a new instance of the EdgeList class.
    /// </summary>
    public EdgeList()
    {
    }

    /// <summary>
    /// Initializes a new instance of the EdgeList class that has the specified initial capacity.
    /// </summary>
    /// <param name="capacity">initial capacity</param>
    public EdgeList(int capacity)
        : base(capacity)
    {
    }

    /// <summary>
    /// Initializes a new instance of the EdgeList class by using the elements copied from the specified collection.
    /// </summary>
    /// <param name="list">The collection whose elements are copied to the new list.</param>
    public EdgeList(EdgeList<TVertex> list)
        : base(list)
    {
    }
  }
}
