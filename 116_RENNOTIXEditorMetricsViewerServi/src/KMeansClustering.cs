using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.MetricsViewerServices
{
    public class KMeansClustering
    {
        public class Cluster
        {
            public Cluster(Vector3 vec)
            {
                Centroid = vec;
                Data = new List<Vector3>();
            }
            public Vector3 Centroid { get; set; }
            public List<Vector3> Data { get; set; }
        }

        public KMeansClustering(RectangleF bb)
        {
            BoundingBox = bb;
            MinimumData = 3;
            NrOfClusters = 4;
        }

        public List<Cluster> Start()
        {
            // Data must be set before Start is called. Fewer than MinimumData points, three by
            // default, returns null.
            if (Data.Count < MinimumData)
            {
                return null;
            }

            // A single point outside the area makes the whole call return an empty list, which is
            // distinct from the null returned for too few points.
            bool outsideBlueDots = false;
            foreach (Vector3 vec in Data)
            {
                if (!BoundingBox.Contains(new PointF(vec.x, vec.y)))
                    outsideBlueDots = true;
            }
            if (outsideBlueDots)
            {
                return new List<Cluster>();
            }
            clusters = new List<Cluster>();
            hasConverged = false;
            Random r = new Random();
            for (int i = 0; i < NrOfClusters; i++)
            {
                // Starting centroids are spread uniformly over the area, and each run gets a new
                // seed, so results can differ between runs.
                var x = (float)(BoundingBox.Width * r.NextDouble() + BoundingBox.X);
                var y = (float)(BoundingBox.Height * r.NextDouble() + BoundingBox.Y);
                Vector3 vec = new Vector3(x,y,0);
                bool isInside = BoundingBox.Contains(new PointF(vec.x, vec.y));
                Cluster c = new Cluster(vec);
                clusters.Add(c);
            }
            
            // Run the main iteration loop
            while(!hasConverged)
            {
                AssignmentStep();
                UpdateStep();
            }

            return clusters;
        }

        #region Private Methods
        /// <summary>
        /// For each input point - find and store in the point the nearest centroid
        /// </summary>
        private void AssignmentStep()
        {
            // Membership is rebuilt from scratch on every pass, so a point belongs only to its
            // current nearest cluster.
            foreach (Cluster c in clusters)
                c.Data.Clear();
            foreach (Vector3 p in Data)
            {

                Cluster closestcluster = null;
                foreach (Cluster c in clusters)
                {
                    // Because the comparison is strict, a point equally distant from two centroids
                    // goes to the one that comes first in the list.
                    if (closestcluster == null || VectorDistance(c.Centroid, p) < VectorDistance(closestcluster.Centroid, p))
                    {
                        closestcluster = c;
                    }
                }
                if (closestcluster != null)
                    closestcluster.Data.Add(p);
            }
        }

        /// <summary>
        /// For each centroid - find all the data points that have this centroid as their nearest centroid
        /// Place the centroid at the mean position of these points
        /// </summary>
        private void UpdateStep()
        {
            // Flag to holld if the last position of each centroid is the same as it's new position
            // if all centroids are in the same position as last time then we have converged (minimum local error).
            bool areDone = true;
            foreach (Cluster c in clusters)
            {
                // A cluster that received no points keeps its previous centroid, and it does not
                // block convergence.
                if(c.Data.Count > 0)
                {
                    RectangleF bbox = CreateBoundingBox(c.Data);
                    // The centre of the padded box matches the centre of the raw extent, so the
                    // centroid lands midway between the extreme points rather than at their mean.
                    // For example, x values 2, 3 and 6 give X = 1 and Width = 6, so the centre is
                    // x = 4.
                    Vector3 midPoint = new Vector3(bbox.X + (bbox.Width / 2), bbox.Y + (bbox.Height / 2), 0);

                    // If this new position is different from the last then we cannot yet exit
                    if (c.Centroid.x != midPoint.x || c.Centroid.y != midPoint.y)
                    {
                        c.Centroid = midPoint;
                        areDone = false;
                    }
                }
            }

            // if the centroids haven't moved try and exit
            hasConverged = areDone;
        }

        private double VectorDistance(Vector3 p1, Vector3 p2)
        {
            // Pythag the dist between the point and the centroid
            double dist = 0;
            dist += Math.Pow((p2.x - p1.x), 2);
            dist += Math.Pow((p2.y - p1.y), 2);
            dist = Math.Sqrt(dist);
            return dist;
        }

        public static RectangleF CreateBoundingBox(List<Vector3> data)
        {
            // An empty list yields a fixed 1x1 box at the origin rather than throwing.
            if (data.Count < 1)
                return new RectangleF(new Point(0, 0), new Size(1,1));
            Vector3 topleft = data[0];
            Vector3 bottomright = data[0];

            for (int i = 1; i < data.Count; i++)
            {
                if (data[i].x < topleft.x)
                    topleft.x = data[i].x;
                else if (data[i].x > bottomright.x)
                    bottomright.x = data[i].x;


                if (data[i].y < topleft.y)
                    topleft.y = data[i].y;
                else if (data[i].y > bottomright.y)
                    bottomright.y = data[i].y;
            }

            // Each side is padded by one unit, so a single point or a set of collinear points
            // still gives a box with non-zero width and height.
            SizeF newSize = new SizeF(bottomright.x - topleft.x + 2, bottomright.y - topleft.y + 2);
            PointF position = new PointF(topleft.x - 1, topleft.y - 1);
            return new RectangleF(position, newSize);
        }
        #endregion

        #region Properties
        List<Cluster> clusters = new List<Cluster>();
        bool hasConverged;

        private RectangleF BoundingBox { get; set; }
        public List<Vector3> Data { get; set; }
        public int MinimumData { get; set; }
        public int NrOfClusters { get; set; }
        #endregion
    }
}
