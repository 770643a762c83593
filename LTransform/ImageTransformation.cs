/*
 * Adapts a Transformation1D to flat image arrays by supplying the x coordinates 0, 1, …, n−1.
 * Transformation must be set before either call.
 */
namespace LTransform
{
    using LTransform.Partitions;
    using LTransform.Transformations;

    /// <summary>
    /// Runs a 1D transformation over flat image data, the samples placed at x = 0, 1, 2, ...
    /// </summary>
    public class ImageTransformation
    {
        public Transformation1D Transformation { get; set; }

        public double[] Forward(double[] values, Partition[] partitions)
        {
            return this.Transformation.Forward(GetXValues(values.Length), values, partitions);
        }

        /// <summary>
        /// size is passed separately because the components array is not the length of the restored
        /// data.
        /// </summary>
        public double[] Inverse(double[] components, Partition[] partitions, int size)
        {
            return this.Transformation.Inverse(components, partitions, GetXValues(size));
        }

        private static double[] GetXValues(int size)
        {
            var ret = new double[size];

            for (int i = 0; i < size; i++)
            {
                ret[i] = i;
            }

            return ret;
        }
    }
}
