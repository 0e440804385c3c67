using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RENNOTIX.Editor.AnimationDebugger.Graph;

namespace RENNOTIX.Editor.AnimationDebugger.Layout
{
  /// <summary>
  /// Performs layout of a graph in which high degree node is at the center and 
  /// less degree nodes spread from center.
  /// This layout is suitable to draw star graphs.
  /// </summary>
  /// <typeparam name="TVertex">vertex type</typeparam>
  public class CentricLayoutAlgorithm<TVertex>
      : LayoutAlgorithmBase<TVertex>
      where TVertex : class
  {
    /// <summary>
    /// Gets or sets distance between circles. Default is 80.
    /// </summary>
    public double RadiusStep { get; set; }
    /// <summary>
    /// Gets or sets angle offset step between circles. Default is 2 * Math.PI / 3.
    /// </summary>
    public double AngleOffsetStep { get; set; }
    /// <summary>
    /// Initializes a new instance of the CentricLayoutAlgorithm class.
    /// </summary>
    /// <param name="visitedGraph">visited graph</param>
    public CentricLayoutAlgorithm(BidirectionalGraph<TVertex> visitedGraph)
        : base(visitedGraph)
    {
      RadiusStep = 80;
      AngleOffsetStep = Math.PI * 2 / 3;
    }

    protected override void InternalCompute()
    {
      SortedDictionary<int, IList<TVertex>> sortedVertices = new SortedDictionary<int, IList<TVertex>>();

      foreach (TVertex vertex in VisitedGraph.Vertices)
      {
        // The degree is negated so the ascending SortedDictionary puts the highest-degree group
        // first, and that group takes the innermost ring.
        int degree = -VisitedGraph.Degree(vertex);
        if (!sortedVertices.ContainsKey(degree))
          sortedVertices[degree] = new List<TVertex>();

        sortedVertices[degree].Add(vertex);
      }

      double maxRadius = 0;
      double angle = 0;
      foreach (IList<TVertex> vertices in sortedVertices.Values)
      {
        // Each ring lies at least RadiusStep outside the previous one and grows with the square
        // root of its size. Example: 1 vertex gives 80, not 0, and then 10 vertices give max(3*80,
        // 160) = 240.
        maxRadius = Math.Max(Math.Sqrt(vertices.Count - 1) * RadiusStep, maxRadius + RadiusStep);

        int i = 0;
        // Groups are created only when a vertex is added, so Count is never zero here.
        double dAngle = Math.PI * 2 / vertices.Count;
        foreach (TVertex vertex in vertices)
        {
          VertexPositions[vertex] = CirclePoint((float)maxRadius, (float)(i * dAngle + angle));
          ++i;
        }

        // Each ring is rotated from the one before it so that its vertices do not line up radially
        // with the previous ring.
        angle += AngleOffsetStep;
      }
    }

    private static PointF CirclePoint(float radius, float angle)
    {
      return new PointF(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
    }
  }
}
