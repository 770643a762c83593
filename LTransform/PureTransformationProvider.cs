/*
 * Static entry points that run the lower and upper transformations on a grey-level image given as
 * a flat array, working on the value range 0 to 255. The 1D methods treat the whole array as one
 * signal indexed 0 to Length - 1 and pass it to ImageTransformation with TrapezePartition
 * partitions. The 2D pair turns pixels into points and runs ObdetixLower2DTransformation over an x
 * by y partition grid. ConcateArray and SplitArray move the component matrix to and from a flat
 * array. Each inverse must be given the same partition count and sizes as its forward call so that
 * the partitions are rebuilt identically.
 */
namespace LTransform
{
    using System.Collections.Generic;
    using System.Linq;

    using LTransform.Partitions;
    using LTransform.Points;
    using LTransform.Transformations;

    public class PureTransformationProvider
    {
        /// <summary>
        /// The second argument sets the partition count over the whole flattened array, not per row
        /// or column; a 64 by 64 image with 16 asks for 16 partitions over indexes 0 to 4095.
        /// </summary>
        public static double[] ForwardLower(double[] image, int numberOfComponentsPerDimension)
        {
            double[] retVal = null;

            // MIN 0 and MAX 255 make the Lukasiewicz operators work on the 8-bit grey range
            // instead of [0, 1].
            var t1 = new ObdetixLower1DTransformation(0, 255);

            var t = new ImageTransformation();
            t.Transformation = t1;

            var partitions = new TrapezePartition().DeriveForInterval(0, image.Length - 1, numberOfComponentsPerDimension);

            retVal = t.Forward(image, partitions);

            return retVal;
        }

        /// <summary>
        /// The partition count is taken from components.Length and the range from height * width,
        /// so both must match the forward call for the same partitions to be rebuilt.
        /// </summary>
        public static double[] InverseLower(double[] components, int height, int width)
        {
            double[] retVal = null;

            var t1 = new ObdetixLower1DTransformation(0, 255);

            var t = new ImageTransformation();
            t.Transformation = t1;

            var size = height * width;
            var partitions = new TrapezePartition().DeriveForInterval(0, size - 1, components.Length);

            retVal = t.Inverse(components, partitions, size);

            return retVal;
        }

        public static double[] ForwardUpper(double[] image, int numberOfComponentsPerDimension)
        {
            double[] retVal = null;

            var t1 = new ObdetixUpper1DTransformation(0, 255);

            var t = new ImageTransformation();
            t.Transformation = t1;

            var partitions = new TrapezePartition().DeriveForInterval(0, image.Length - 1, numberOfComponentsPerDimension);

            retVal = t.Forward(image, partitions);

            return retVal;
        }

        public static double[] InverseUpper(double[] components, int height, int width)
        {
            double[] retVal = null;

            var t1 = new ObdetixUpper1DTransformation(0, 255);

            var t = new ImageTransformation();
            t.Transformation = t1;

            var size = height * width;
            var partitions = new TrapezePartition().DeriveForInterval(0, size - 1, components.Length);

            retVal = t.Inverse(components, partitions, size);

            return retVal;
        }

        /// <summary>
        /// GetUpperBound(d) + 1 is the length of dimension d for zero-based arrays, and rows are
        /// copied one after another, so element [i, j] lands at i * colCount + j.
        /// </summary>
        private static double[] ConcateArray(double[,] data)
        {
            var rowCount = data.GetUpperBound(0) + 1;
            var colCount = data.GetUpperBound(1) + 1;
            var ret = new double[rowCount * colCount];

            var index = 0;

            for(int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    ret[index++] = data[i, j];
                }
            }

            return ret;
        }

        /// <summary>
        /// rowLength is used as the number of rows, and the column count is data.Length / rowLength
        /// with any remainder dropped; 20 values with rowLength 4 give a 4 by 5 matrix.
        /// </summary>
        private static double[,] SplitArray(double[] data, int rowLength)
        {
            var rowCount = rowLength;
            var colCount = data.Length / rowLength;
            var ret = new double[rowCount, colCount];

            var index = 0;

            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    ret[i, j] = data[index++];
                }
            }

            return ret;
        }

        /// <summary>
        /// The image is read row by row (y outer, x inner), as ImageToArrayProcessor lays it out,
        /// and width = Length / height drops any remainder. Results are flattened with x
        /// partitions as rows.
        /// </summary>
        public static double[] ForwardLower2D(double[] image, int height, int numberOfComponentsPerDimension)
        {
            double[,] retVal = null;

            // Example: 12 values with height 3 give width 4, and value index 5 becomes the point x
            // 1, y 1.
            var width = image.Length / height;
            var l = new List<Point3D>();

            var t1 = new ObdetixLower2DTransformation(0, 255);

            var xPartitions = new TrapezePartition().DeriveForInterval(0, width - 1, numberOfComponentsPerDimension);
            var yPartitions = new TrapezePartition().DeriveForInterval(0, height - 1, numberOfComponentsPerDimension);

            var index = 0;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    var point = new Point3D(i, j, image[index++]); 
                    l.Add(point);
                }
            }

            retVal = t1.Forward(l.ToArray(), xPartitions, yPartitions);

            var ret = ConcateArray(retVal);
            
            return ret;
        }

        /// <summary>
        /// The points are generated in the same y-outer order as ForwardLower2D, so each output
        /// index matches its input pixel.
        /// </summary>
        public static double[] InverseLower2D(double[] components, int numberOfComponentsPerDimension, int height, int width)
        {
            double[,] array2d = null;

            var t1 = new ObdetixLower2DTransformation(0, 255);

            var xPartitions = new TrapezePartition().DeriveForInterval(0, width - 1, numberOfComponentsPerDimension);
            var yPartitions = new TrapezePartition().DeriveForInterval(0, height - 1, numberOfComponentsPerDimension);

            var points = new List<Point2D>();
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    points.Add(new Point2D(i, j));
                }
            }

            // The matrix gets numberOfComponentsPerDimension rows, which matches the forward
            // layout only when the forward call produced that many x partitions.
            array2d = SplitArray(components, numberOfComponentsPerDimension);

            Point3D[] retPoints = t1.Inverse(array2d, xPartitions, yPartitions, points.ToArray());

            // Only Z is kept; X and Y repeat the generated pixel coordinates.
            var ret = new double[retPoints.Length];
            for (int i = 0; i < retPoints.Length; i++)
            {
                ret[i] = retPoints[i].Z;
            }

            return ret;
        }
    }
}
