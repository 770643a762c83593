namespace LTransform.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LTransform.Partitions;
    using LTransform.Points;

    /// <summary>
    /// Base class for 1D transforms that map samples onto one component per partition and back.
    /// </summary>
    public abstract class Transformation1D
    {
        /// <summary>
        /// Transform raw data into components
        /// </summary>
        /// <param name="xValues">Array of values on OX</param>
        /// <param name="yValues">Array of values on OY</param>
        /// <param name="partitions">Partitions for which the components are calculated</param>
        /// <returns>One component per partition</returns>
        public abstract double[] Forward(double[] xValues, double[] yValues, Partition[] partitions);

        /// <summary>
        /// Transform the components back into the original values
        /// </summary>
        /// <param name="components">One component per partition</param>
        /// <param name="partitions">Partitions the components relate to</param>
        /// <param name="xValues">Array of values on OX for which the values are restored</param>
        /// <returns>Set of restored values on OY</returns>
        public abstract double[] Inverse(double[] components, Partition[] partitions, double[] xValues);

        /// <summary>
        /// Keeps the samples whose x lies in [intervalStart, intervalEnd], ends included, and
        /// preserves their x/y pairing. yValues must be at least as long as xValues.
        /// </summary>
        protected void CutInputValues(double[] xValues, double[] yValues, double intervalStart, double intervalEnd, out double[] xCutted, out double[] yCutted)
        {
            var xCutRet = new List<double>();
            var yCutRet = new List<double>();

            for (int i = 0; i < xValues.Length; i++)
            {
                if (xValues[i] < intervalStart)
                {
                    continue;
                }
                if (xValues[i] > intervalEnd)
                    continue;

                xCutRet.Add(xValues[i]);
                yCutRet.Add(yValues[i]);
            }
           
            xCutted = Common.ToArray(xCutRet);
            yCutted = Common.ToArray(yCutRet);
        }

        /// <summary>
        /// Collects the partitions whose support contains xValue, together with their components.
        /// partitions must be sorted by IntervalStart, and components must be parallel to
        /// partitions.
        /// </summary>
        protected void CutPartitionsForInterval(Partition[] partitions, double[] components, double xValue, out List<Partition> pCutted, out List<double> cCutted)
        {
            pCutted = new List<Partition>();
            cCutted = new List<double>();
            int index = 0;

            // Skips the partitions that end before xValue. The scan stops at the first start
            // beyond xValue, so the order matters.
            while (index < partitions.Length && partitions[index].IntervalEnd < xValue)
            {
                index++;
            }

            while (index < partitions.Length && partitions[index].IntervalStart <= xValue)
            {
                pCutted.Add(partitions[index]);
                cCutted.Add(components[index]);
                index++;
            }
        }
    }
}
