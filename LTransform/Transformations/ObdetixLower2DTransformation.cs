/*
 * Lower 2D transform of a point cloud with values on the scale MIN to MAX, using Lukasiewicz
 * operators rescaled to that scale. Forward reduces the points inside each x by y partition
 * rectangle to one component, folding the implication of the combined weight and the point value
 * with Math.Min. Inverse rebuilds each requested point as the Math.Max, over the covering
 * partition pairs, of the weights conjoined with the component. Partition weights are multiplied
 * by MAX before use, so they share the scale of the values.
 */
namespace LTransform.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LTransform.Partitions;
    using LTransform.Points;

    public class ObdetixLower2DTransformation : Transformation2D
    {
        public readonly double MAX = 1.0;
        public readonly double MIN = 0.0;

        /// <summary>
        /// The constructor overrides the field initialisers, so MIN and MAX always come from its
        /// arguments.
        /// </summary>
        public ObdetixLower2DTransformation(double minimumY, double maximumY)
        {
            this.MAX = maximumY;
            this.MIN = minimumY;
        }

        /// <summary>
        /// With MAX 255 and MIN 0, 200 and 100 give 45, and 100 and 100 give 0.
        /// </summary>
        protected double _star(double x, double y)
        {
            var ret = _inf(x + y - MAX, MIN);
            return ret;   
        }

        /// <summary>
        /// With MAX 255, x 127.5 and y 100 give 227.5, and any x not above y gives MAX.
        /// </summary>
        protected double _imp(double x, double y)
        {
            var ret = _sup(MAX - x + y, MAX);
            return ret;
        }

        protected double _sup(double x, double y)
        {
            return Math.Min(x, y);
        }

        protected double _inf(double x, double y)
        {
            return Math.Max(x, y);
        }

        /// <summary>
        /// Both folds start at values[0], so an empty array throws IndexOutOfRangeException.
        /// </summary>
        protected double _sup(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _sup(ret, values[i]);
            }

            return ret;
        }

        protected double _inf(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _inf(ret, values[i]);
            }

            return ret;
        }

        public override double[,] Forward(Point3D[] points, Partition[] xPartitions, Partition[] yPartitions)
        {
            var ret = new double[xPartitions.Length, yPartitions.Length];

            for (int i = 0; i < xPartitions.Length; i++)
            {
                for (int j = 0; j < yPartitions.Length; j++)
                {
                    ret[i, j] = this.CalculatePartitionValue(points, xPartitions[i], yPartitions[j]);
                }
            }

            return ret;
        }

        public override Point3D[] Inverse(double[,] components, Partition[] xPartitions, Partition[] yPartitions, Point2D[] points)
        {
            var ret = new List<Point3D>();

            Point3D retPoint;
            Point2D point;
            double value;
            for(int i = 0; i < points.Length; i++)
            {
                point = points[i];
                value = this.CalculateRestoredValue(point.X, point.Y, components, xPartitions, yPartitions);
                retPoint = new Point3D(point.X, point.Y, value);
                ret.Add(retPoint);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Example with MAX 255: x weight 255 and y weight 127.5 give 127.5, and component 227.5
        /// then gives max(127.5 + 227.5 - 255, 0) = 100. The largest such value over all covering
        /// pairs wins. A point that no partition pair covers leaves partialResult empty, and
        /// partialResult[0] throws IndexOutOfRangeException.
        /// </summary>
        private double CalculateRestoredValue(double xValue, double yValue, double[,] components, Partition[] xPartitions, Partition[] yPartitions)
        {
            double ret;
            List<Partition> xpCutted = null;
            List<Partition> ypCutted = null;
            double[,] ccutted;
            this.CutPartitionsForInterval(xPartitions, yPartitions, components, xValue, yValue, out xpCutted, out ypCutted, out ccutted);
            
            double[] partialResult = new double[xpCutted.Count * ypCutted.Count];

            int index = 0;
            for (int i = 0; i < xpCutted.Count; i++)
            {
                for (int j = 0; j < ypCutted.Count; j++)
                {
                    partialResult[index++] = this.RestoreSubValue(xpCutted[i], xValue, ypCutted[j], yValue, ccutted[i,j]);
                }
            }

            ret = partialResult[0];
            for (int i = 0; i < partialResult.Length; i++)
            {
                ret = this.RestoreSubValues(ret, partialResult[i]);
            }

            return ret;
        }

        protected virtual double RestoreSubValues(double a, double b)
        {
            var ret = _inf(a, b);
            return ret;
        }

        private double RestoreSubValue(Partition xPartition, double xValue, Partition yPartition, double yValue, double componentValue)
        {
            var xWeight = this.GetPartitionWeight(xPartition, xValue);
            var yWeight = this.GetPartitionWeight(yPartition, yValue);
            var ret = _star(xWeight, yWeight);
            ret = _star(ret, componentValue);
            return ret;
        }

        /// <summary>
        /// Unlike the 1D version, this scans every partition with IsPointIn, so the partitions need
        /// not be sorted. cCutted[i, j] is the component of the i-th covering x partition and the
        /// j-th covering y partition.
        /// </summary>
        private void CutPartitionsForInterval(Partition[] xPartitions, Partition[] yPartitions, double[,] components, double xValue, double yValue, out List<Partition> xpCutted, out List<Partition> ypCutted, out double[,] cCutted)
        {
            var xIndexes = new List<int>();
            var yIndexes = new List<int>();
            xpCutted = new List<Partition>();
            ypCutted = new List<Partition>();

            for (int i = 0; i < xPartitions.Length; i++)
            {
                if (xPartitions[i].IsPointIn(xValue))
                {
                    xIndexes.Add(i);
                    xpCutted.Add(xPartitions[i]);
                }
            }

            for (int i = 0; i < yPartitions.Length; i++)
            {
                if (yPartitions[i].IsPointIn(yValue))
                {
                    yIndexes.Add(i);
                    ypCutted.Add(yPartitions[i]);
                }
            }

            cCutted = new double[xIndexes.Count, yIndexes.Count];
            for (int i = 0; i < xIndexes.Count; i++)
            {
                for (int j = 0; j < yIndexes.Count; j++)
                {
                    cCutted[i, j] = components[xIndexes[i], yIndexes[j]];
                }
            }
        }

        /// <summary>
        /// Weights are scaled by MAX so that a full weight of 1 matches the top of the value range.
        /// </summary>
        protected double GetPartitionWeight(Partition partition, double xValue)
        {
            var ret = partition.GetWeight(xValue);
            ret = ret * this.MAX;
            return ret;
        }

        /// <summary>
        /// Points are selected by the closed rectangle of both partitions. If none fall inside,
        /// subValues[0] throws IndexOutOfRangeException, unlike the 1D lower transform, which
        /// returns 0.
        /// </summary>
        private double CalculatePartitionValue(Point3D[] values, Partition xPartition, Partition yPartition)
        {
            double ret;
            Point3D[] originalValues = null;
            this.CutInputValues(values, xPartition.IntervalStart, xPartition.IntervalEnd, yPartition.IntervalStart, yPartition.IntervalEnd, out originalValues);

            var subValues = new double[originalValues.Length];

            for(int i = 0; i < originalValues.Length; i++)
            {
                subValues[i] = this.CalculateSubValue(xPartition, yPartition, originalValues[i]);
            }

            ret = subValues[0];
            for (int i = 1; i < subValues.Length; i++)
            {
                ret = this.CombineSubValues(ret, subValues[i]);
            }
            
            return ret;
        }

        /// <summary>
        /// Example with MAX 255: x weight 255, y weight 127.5 and Z 100 give the conjunction 127.5,
        /// then min(255 - 127.5 + 100, 255) = 227.5.
        /// </summary>
        protected virtual double CalculateSubValue(Partition xPartition, Partition yPartition, Point3D point)
        {
            var xWeight = this.GetPartitionWeight(xPartition, point.X);
            var yWeight = this.GetPartitionWeight(yPartition, point.Y);
            var ret = _star(xWeight, yWeight);
            ret = _imp(ret, point.Z);
            return ret;
        }

        protected virtual double CombineSubValues(double a, double b)
        {
            var ret = _sup(a, b);
            return ret;
        }
    }
}
