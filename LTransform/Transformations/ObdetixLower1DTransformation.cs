namespace LTransform.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LTransform.Partitions;
    using LTransform.Points;

    /// <summary>
    /// Łukasiewicz lower transform on the value range MIN..MAX, where MAX plays the role of 1 in
    /// the operators.
    /// </summary>
    public class ObdetixLower1DTransformation : Transformation1D
    {
        public readonly double MAX = 1.0;

        public readonly double MIN = 0.0;

        public ObdetixLower1DTransformation(double minimumY, double maximumY)
        {
            this.MAX = maximumY;
            this.MIN = minimumY;
        }

        /// <summary>
        /// Component = min over samples in the partition of weight → y. With MAX 255, weight 1 and
        /// y 100, this gives min(255 - 255 + 100, 255) = 100.
        /// </summary>
        public override double[] Forward(double[] xValues, double[] yValues, Partition[] partitions)
        {
            var ret = new double[partitions.Length];

            for (int i = 0; i < partitions.Length; i++)
            {
                ret[i] = this.CalculatePartitionValue(xValues, yValues, partitions[i]);
            }

            return ret;
        }

        public override double[] Inverse(double[] components, Partition[] partitions, double[] xValues)
        {
            var ret = new double[xValues.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = this.CalculateRestoredValue(xValues[i], components, partitions);
            }

            return ret;
        }

        /// <summary>
        /// Restored value = max over the covering partitions of weight ⊗ component.
        /// </summary>
        private double CalculateRestoredValue(double xValue, double[] components, Partition[] partitions)
        {
            double ret;
            List<Partition> pCutted = null;
            List<double> cCutted = null;
           
            this.CutPartitionsForInterval(partitions, components, xValue, out pCutted, out cCutted);
            
            double[] partialResult = new double[pCutted.Count];
            for(int i = 0; i < pCutted.Count; i++)
            {
                partialResult[i] = this.RestoreSubValue(pCutted[i], xValue, cCutted[i]);
            }

            // partialResult[0] is read without a check, so xValue must lie inside at least one
            // partition. The loop also refolds element 0, which does not change a max.
            ret = partialResult[0];
            for(int i = 0; i < partialResult.Length; i++)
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

        protected virtual double RestoreSubValue(Partition partition, double xValue, double componentValue)
        {
            var weight = this.GetPartitionWeight(partition, xValue);
            var ret = _star(weight, componentValue);
            return ret;
        }

        /// <summary>
        /// Scales the unit membership to the value range. For example, weight 0.5 with MAX 255
        /// gives 127.5.
        /// </summary>
        protected double GetPartitionWeight(Partition partition, double xValue)
        {
            var ret = partition.GetWeight(xValue);
            ret = ret * this.MAX;
            return ret;
        }

        private double CalculatePartitionValue(double[] xValues, double[] yValues, Partition partition)
        {
            double ret;
            double[] xCutted = null;
            double[] yCutted = null;
            this.CutInputValues(xValues, yValues, partition.IntervalStart, partition.IntervalEnd, out xCutted, out yCutted);

            var subValues = new double[xCutted.Length];
            // A partition with no samples gets the component 0.
            if (xCutted.Length == 0)
                return 0;

            for(int i = 0; i < xCutted.Length; i++)
            {
                subValues[i] = this.CalculateSubValue(partition, xCutted[i], yCutted[i]);
            }

            ret = subValues[0];
            for (int i = 1; i < subValues.Length; i++)
            {
                ret = this.CombineSubValues(ret, subValues[i]);
            }
        
            return ret;
        }

        protected virtual double CombineSubValues(double a, double b)
        {
            var ret = _sup(a, b);
            return ret;
        }

        protected virtual double CalculateSubValue(Partition partition, double xValue, double yValue)
        {
            var weight = this.GetPartitionWeight(partition, xValue);
            var ret = _imp(weight, yValue);
            return ret;
        }

        /// <summary>
        /// Implements ⊗ of the Lukasiewicz logic on the interval MIN..MAX.
        /// </summary>
        /// <param name="x">First argument of the ⊗ operator</param>
        /// <param name="y">Second argument of the ⊗ operator</param>
        /// <returns>Maximum of x + y - MAX and MIN</returns>
        protected double _star(double x, double y)
        {
            var ret = _inf(x + y - MAX, MIN);
            return ret;   
        }

        /// <summary>
        /// Implements → of the Lukasiewicz logic on the interval MIN..MAX.
        /// </summary>
        /// <param name="x">First argument of the → operator</param>
        /// <param name="y">Second argument of the → operator</param>
        /// <returns>Minimum of MAX - x + y and MAX</returns>
        protected double _imp(double x, double y)
        {
            var ret = _sup(MAX - x + y, MAX);
            return ret;
        }

        /// <summary>
        /// Returns minimum of specified values
        /// </summary>
        /// <param name="x">First value of the set</param>
        /// <param name="y">Second value of the set</param>
        /// <returns>Minimum of the values specified</returns>
        protected double _sup(double x, double y)
        {
            return Math.Min(x, y);
        }

        /// <summary>
        /// Returns maximum of specified values
        /// </summary>
        /// <param name="x">First value of the set</param>
        /// <param name="y">Second value of the set</param>
        /// <returns>Maximum of the values specified</returns>
        protected double _inf(double x, double y)
        {
            return Math.Max(x, y);
        }

        /// <summary>
        /// Returns minimum of specified values
        /// </summary>
        /// <param name="values">Set of values</param>
        /// <returns>Minimum of the values</returns>
        protected double _sup(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _sup(ret, values[i]);
            }

            return ret;
        }

        /// <summary>
        /// Returns maximum of specified values
        /// </summary>
        /// <param name="values">Set of values</param>
        /// <returns>Maximum of the values</returns>
        protected double _inf(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _inf(ret, values[i]);
            }

            return ret;
        }

    }
}
