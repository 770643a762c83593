namespace LTransform.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LTransform.Partitions;
    using LTransform.Points;

    /// <summary>
    /// Base class for 2D transforms. Component [i, j] belongs to x partition i and y partition j.
    /// </summary>
    public abstract class Transformation2D
    {
        /// <summary>
        /// Transform raw data into components
        /// </summary>
        /// <param name="data">Array of points that represent input for transformation</param>
        /// <returns>Components for input. Rows relate to OX and Columns to the OY axis</returns>
        public abstract double[,] Forward(Point3D[] data, Partition[] xPartitions, Partition[] yPartitions);

        /// <summary>
        /// Transform the components back into the original values
        /// </summary>
        /// <param name="components">Components. Rows relate to OX and Columns to the OY axis</param>
        /// <returns>Restored set of the points</returns>
        public abstract Point3D[] Inverse(double[,] components, Partition[] xPartitions, Partition[] yPartitions, Point2D[] points);

        /// <summary>
        /// Keeps the points that lie inside the closed rectangle in both x and y.
        /// </summary>
        protected void CutInputValues(Point3D[] points, double xIntervalStart, double xIntervalEnd, double yIntervalStart, double yIntervalEnd, out Point3D[] cuttedPoints)
        {
            var ret = new List<Point3D>();

            for (int i = 0; i < points.Length; i++)
            {
                var point = points[i];
                if (point.X < xIntervalStart)
                    continue;
                if (point.X > xIntervalEnd)
                    continue;
                if (point.Y < yIntervalStart)
                    continue;
                if (point.Y > yIntervalEnd)
                    continue;

                ret.Add(point);
            }

            cuttedPoints = ret.ToArray();
        }
    }
}
