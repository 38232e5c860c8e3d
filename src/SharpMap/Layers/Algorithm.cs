/*
 * Groups geometries into clusters and draws the result. Geometries are collected with AddGeometry.
 * Run groups their centroids by k-means and stores the non-empty groups in _clusters.
 * RenderGeometries then draws onto the public g using style, so both must be set and Run called
 * first. Without Run, _clusters is empty and nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GeoAPI.Geometries;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    // Groups the geometries handed to it and draws each group: a lone geometry as itself, a
    // group as a circle at its centre with the number of members.
    public class Algorithm
    {
        public enum ClusterType
        {
            KMeans
        }

        public Graphics g;
        public VectorStyle style;

        private readonly ClusterLayer _layer;
        private readonly Map _map;
        private readonly List<IGeometry> _geometries = new List<IGeometry>();
        private List<List<IGeometry>> _clusters = new List<List<IGeometry>>();

        public Algorithm(ClusterLayer layer, Map map)
        {
            _layer = layer;
            _map = map;
        }

        public void AddGeometry(IGeometry geometry)
        {
            _geometries.Add(geometry);
        }

        public void Run(ClusterType type)
        {
            // K-means on the centroids, k = sqrt(n / 2) rounded up (the rule of thumb), seeded with evenly
            // spaced points, until no point changes its cluster.
            List<Coordinate> points = _geometries.Select(geometry => geometry.Centroid.Coordinate).ToList();
            // Worked cases: 8 points give k = 2, 50 give 5, 1 gives 1, and 0 points give min(0, 1)
            // = 0.
            int k = Math.Min(points.Count, Math.Max(1, (int)Math.Ceiling(Math.Sqrt(points.Count / 2.0))));
            // Seeds are taken at indices i * n / k; for n = 8 and k = 2, points 0 and 4.
            List<Coordinate> centres = Enumerable.Range(0, k).Select(i => new Coordinate(points[i * points.Count / k].X, points[i * points.Count / k].Y)).ToList();
            // Starting at -1 makes the first round always count as a change.
            int[] member = Enumerable.Repeat(-1, points.Count).ToArray();
            // With no points the loop is skipped, and no clusters are produced.
            bool changed = points.Count > 0;
            // Assignment is capped at 100 rounds, even if points keep moving.
            for (int round = 0; changed && round < 100; round++)
            {
                changed = false;
                for (int i = 0; i < points.Count; i++)
                {
                    int nearest = 0;
                    for (int c = 1; c < k; c++)
                    {
                        // Squared distance is enough to compare; on a tie the lower centre index
                        // wins.
                        if (Distance2(points[i], centres[c]) < Distance2(points[i], centres[nearest]))
                            nearest = c;
                    }
                    if (member[i] != nearest)
                    {
                        member[i] = nearest;
                        changed = true;
                    }
                }
                for (int c = 0; c < k; c++)
                {
                    List<Coordinate> own = points.Where((p, i) => member[i] == c).ToList();
                    // A centre with no members keeps its old position.
                    if (own.Count > 0)
                        centres[c] = new Coordinate(own.Average(p => p.X), own.Average(p => p.Y));
                }
            }
            // Clusters keep their centre order, and empty ones are dropped.
            _clusters = Enumerable.Range(0, k).Select(c => _geometries.Where((geometry, i) => member[i] == c).ToList()).Where(cluster => cluster.Count > 0).ToList();
        }

        public void RenderGeometries()
        {
            // If the style has no point brush, groups are filled red.
            Brush fill = style.PointColor ?? Brushes.Red;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                foreach (List<IGeometry> cluster in _clusters)
                {
                    if (cluster.Count == 1)
                    {
                        _layer.RenderGeometry(g, _map, cluster[0], style);
                        continue;
                    }
                    // The circle sits at the mean of the members' centroids, projected to image
                    // pixels.
                    PointF centre = _map.WorldToImage(new Coordinate(cluster.Average(geometry => geometry.Centroid.X), cluster.Average(geometry => geometry.Centroid.Y)));
                    // The radius grows with the logarithm of the count: 2 members give 12 px, 8
                    // give 20, 64 give 32.
                    float radius = 8 + 4 * (float)Math.Log(cluster.Count, 2);
                    RectangleF circle = new RectangleF(centre.X - radius, centre.Y - radius, 2 * radius, 2 * radius);
                    g.FillEllipse(fill, circle);
                    g.DrawEllipse(Pens.White, circle);
                    g.DrawString(cluster.Count.ToString(), font, Brushes.White, circle, format);
                }
            }
        }

        private static double Distance2(Coordinate a, Coordinate b)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        }
    }
}
