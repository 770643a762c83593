/*
 * Direct fuzzy transform of a sampled function. Each component is the weight-averaged y over the
 * samples inside one partition. Inversion sums weight times component over the partitions that
 * cover each x.
 */
namespace LTransform.Transformations
{
    using System.Collections.Generic;

    using LTransform.Partitions;
    using LTransform.Points;
    public class FuzzyTransformation1D : Transformation1D
    {
        public override double[] Forward(double[] xValues, double[] yValues, Partition[] partitions)
        {
            var ret = new double[partitions.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = this.CalculateComponent(xValues, yValues, partitions[i]);
            }

            return ret;
        }

        /// <summary>
        /// Samples are selected by the closed partition range; with no samples, or weights that are
        /// all zero, the result is 0 / 0, which is NaN. Example: weights 0.5 and 1 on y values 10
        /// and 20 give (5 + 20) / 1.5, about 16.67.
        /// </summary>
        private double CalculateComponent(double[] xValues, double[] yValues, Partition partition)
        {
            double[] xCutted;
            double[] yCutted;
            this.CutInputValues(xValues, yValues, partition.IntervalStart, partition.IntervalEnd, out xCutted, out yCutted);

            double upSum = 0;
            double downSum = 0;
            double weightValue;
            for (int i = 0; i < xCutted.Length; i++)
            {
                weightValue = partition.GetWeight(xCutted[i]);
                upSum = upSum + weightValue * yCutted[i];
                downSum = downSum + weightValue;

            }

            var ret = upSum / downSum;

            return ret;
        }

        public override double[] Inverse(double[] components, Partition[] partitions, double[] xValues)
        {
            var ret = new double[xValues.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = RestoreValue(xValues[i], partitions, components);
            }

            return ret;
        }

        /// <summary>
        /// The sum is not divided by the total weight at xValue. CutPartitionsForInterval stops at
        /// the first partition starting past xValue, so the partitions must be sorted by start.
        /// </summary>
        private double RestoreValue(double xValue, Partition[] partitions, double[] components)
        {
            double ret = 0;
            List<Partition> pCutted = null;
            List<double> cCutted = null;

            this.CutPartitionsForInterval(partitions, components, xValue, out pCutted, out cCutted);
            
            for(int i = 0; i < pCutted.Count; i++)
            {
                double weightValue = pCutted[i].GetWeight(xValue);
                ret = ret + weightValue * cCutted[i];
            }

            return ret;
        }
    }
}
