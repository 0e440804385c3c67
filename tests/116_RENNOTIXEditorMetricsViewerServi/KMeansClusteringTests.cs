/*
 * Tests k-means clustering over points in a 100 by 100 room. Start returns the requested number of
 * clusters, and together they hold every input point. Each non-empty cluster's centroid sits at
 * the centre of its bounding box, and each point is no farther from its own centroid than from any
 * other. Two points give null, and a point outside the room gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.MetricsViewerServices;
using RENNOTIX.Tools.G2Utility;

namespace Tests.MetricsViewerServices
{
	[TestFixture]
	public class KMeansClusteringTests
	{
		static readonly RectangleF Room = new RectangleF(0, 0, 100, 100);

		static double Distance(Vector3 a, Vector3 b)
		{
			// Only x and y take part. z is ignored, matching the flat room rectangle.
			return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
		}

		[Test]
		public void EveryPointEndsInTheClusterOfItsNearestCentroid()
		{
			var points = new List<Vector3>
			{
				new Vector3(10, 10, 0), new Vector3(12, 14, 0), new Vector3(15, 11, 0),
				new Vector3(80, 85, 0), new Vector3(90, 82, 0), new Vector3(84, 95, 0), new Vector3(50, 50, 0),
			};
			var clustering = new KMeansClustering(Room) { Data = points, NrOfClusters = 3 };

			List<KMeansClustering.Cluster> clusters = clustering.Start();

			Assert.AreEqual(3, clusters.Count);
			CollectionAssert.AreEquivalent(points, clusters.SelectMany(c => c.Data));
			foreach (var cluster in clusters.Where(c => c.Data.Count > 0))
			{
				RectangleF box = KMeansClustering.CreateBoundingBox(cluster.Data);
				// The box is padded equally on both sides, so its centre is also the centre of the
				// points' own extent.
				Assert.AreEqual(box.X + box.Width / 2, cluster.Centroid.x, 1e-4);
				Assert.AreEqual(box.Y + box.Height / 2, cluster.Centroid.y, 1e-4);
				foreach (var p in cluster.Data)
					Assert.IsTrue(clusters.All(other => Distance(p, cluster.Centroid) <= Distance(p, other.Centroid)));
			}
		}

		[Test]
		public void TooFewOrOutsidePointsGiveNoClusters()
		{
			// With only two points the result is null, not an empty list.
			Assert.IsNull(new KMeansClustering(Room) { Data = new List<Vector3> { new Vector3(1, 1, 0), new Vector3(2, 2, 0) } }.Start());
			var outside = new List<Vector3> { new Vector3(1, 1, 0), new Vector3(2, 2, 0), new Vector3(150, 2, 0) };
			// 150 lies beyond the room's width of 100, and the run then returns an empty list
			// rather than null.
			Assert.IsEmpty(new KMeansClustering(Room) { Data = outside }.Start());
		}

		[Test]
		public void TheBoundingBoxIsPaddedByOneOnEachSide()
		{
			var box = KMeansClustering.CreateBoundingBox(new List<Vector3> { new Vector3(2, 1, 0), new Vector3(3, 5, 0), new Vector3(6, 2, 0) });
			// Worked example: x spans 2 to 6 and y spans 1 to 5. Padding by one gives left 1 and
			// top 0, and width and height 4 + 2 = 6.
			Assert.AreEqual(new RectangleF(1, 0, 6, 6), box);
		}
	}
}
