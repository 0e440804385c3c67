using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RENNOTIX.Editor.AnimationDebugger.Graph;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
  /// <summary>
  /// Base implementation for a layout algorithm.
  /// </summary>
  /// <typeparam name="TVertex">vertex type</typeparam>
  public abstract class LayoutAlgorithmBase<TVertex> : AlgorithmBase, ILayoutAlgorithm<TVertex>
      where TVertex : class
  {
    /// <summary>
    /// This is always a private copy, so changes made by the layout never reach a dictionary passed
    /// in by the caller.
    /// </summary>
    private readonly Dictionary<TVertex, PointF> vertexPositions;
    private readonly BidirectionalGraph<TVertex> visitedGraph;

    public IDictionary<TVertex, PointF> VertexPositions
    {
      get
      {
        return vertexPositions;
      }
    }

    /// <summary>
    /// Gets visited graph.
    /// </summary>
    public BidirectionalGraph<TVertex> VisitedGraph
    {
      get
      {
        return visitedGraph;
      }
    }

    /// <summary>
    /// Initializes new instance of LayoutAlgorithmBase class.
    /// </summary>
    /// <param name="visitedGraph">visited graph</param>
    protected LayoutAlgorithmBase(BidirectionalGraph<TVertex> visitedGraph)
        : this(visitedGraph, null)
    {
    }

    /// <summary>
    /// Initializes new instance of LayoutAlgorithmBase class.
    /// </summary>
    /// <param name="visitedGraph">visited graph</param>
    /// <param name="vertexPositions">vertex positions</param>
    protected LayoutAlgorithmBase(BidirectionalGraph<TVertex> visitedGraph, IDictionary<TVertex, PointF> vertexPositions)
    {
      this.visitedGraph = visitedGraph;
      // visitedGraph must not be null when no positions are given, because its VertexCount sets
      // the starting capacity.
      if (vertexPositions != null)
        this.vertexPositions = new Dictionary<TVertex, PointF>(vertexPositions);
      else
        this.vertexPositions = new Dictionary<TVertex, PointF>(visitedGraph.VertexCount);
    }

    /// <summary>
    /// Normalizes positions of vertices in such a way that the minimum of coordinates is assumend to be zero.
    /// </summary>
    /// <param name="vertexPositions">vertex positions</param>
    protected static void NormalizePositions(IDictionary<TVertex, PointF> vertexPositions)
    {
      // An empty or null map returns here, so infinity is never subtracted from any coordinate.
      if (vertexPositions == null || vertexPositions.Count == 0)
        return;

      PointF minPoint = new PointF(float.PositiveInfinity, float.PositiveInfinity);
      foreach (PointF point in vertexPositions.Values)
      {
        minPoint.X = Math.Min(minPoint.X, point.X);
        minPoint.Y = Math.Min(minPoint.Y, point.Y);
      }

      // Keys are copied first, because assigning to the dictionary while enumerating Keys would
      // throw. PointF is a struct, so each changed copy must be written back. Example: (-5,3) and
      // (2,-1) give a minimum of (-5,-1) and become (0,4) and (7,0).
      foreach (TVertex vertex in vertexPositions.Keys.ToArray())
      {
        PointF point = vertexPositions[vertex];
        point.X -= minPoint.X;
        point.Y -= minPoint.Y;

        vertexPositions[vertex] = point;
      }
    }

  }
}
