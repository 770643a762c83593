using System;
using FTransform.ArrayAccessor;

namespace FTransform
{
    /// <summary>
    /// Provides methods for a direct and inverse F-transform.
    /// </summary>
    public static class FuzzyTransformProvider
    {
        /// <summary>
        /// Returns a double lower F-transform for a given image.
        /// </summary>
        /// <param name="data">Image, represented by a multi dimensional array containing its image points.</param>
        /// <param name="numberOfComponentsPerAxis">Expected length of the resulting matrix dimensions.</param>
        /// <returns>Double F-transfer representing a given image.</returns>
        public static double[][] Direct2DFuzzyTransformationByNOC(double[][] data, int numberOfComponentsPerAxis)
        {
            // The caller's jagged array is wrapped without copying, and the engine only reads it.
            var inputContainer = new MultiArrayAccessor(data);
            // The output grid is square, one side per component per axis, zero-filled on
            // allocation.
            ArrayAccessor.ArrayAccessor outputContainer = new MultiArrayAccessor(numberOfComponentsPerAxis, numberOfComponentsPerAxis);
            FuzzyTransformEngine.Direct2DFuzzyTransformationByNOC(inputContainer, numberOfComponentsPerAxis, ref outputContainer);
            // Returns the accessor's own jagged array, not a copy.
            return outputContainer.GetMultiArray();
        }

        /// <summary>
        /// Returns a double lower F-transform for a given image.
        /// </summary>
        /// <param name="data">Image, represented by a matrix containing its image points.</param>
        /// <param name="numberOfComponentsPerAxis">Expected length of the resulting matrix dimensions.</param>
        /// <returns>Double F-transfer representing a given image.</returns>
        public static double[,] Direct2DFuzzyTransformationByNOC(double[,] data, int numberOfComponentsPerAxis)
        {
            // Wraps the caller's matrix without copying it.
            var inputContainer = new MatrixArrayAccessor(data);
            ArrayAccessor.ArrayAccessor outputContainer = new MatrixArrayAccessor(numberOfComponentsPerAxis, numberOfComponentsPerAxis);
            FuzzyTransformEngine.Direct2DFuzzyTransformationByNOC(inputContainer, numberOfComponentsPerAxis, ref outputContainer);
            // Returns the accessor's own matrix.
            return outputContainer.GetMatrix();
        }

        /// <summary>
        /// data is a flat row-major image with rowLength values per row, and the result is returned
        /// flat as well.
        /// </summary>
        public static double[] Direct2DFuzzyTransformationByNOC(double[] data, int rowLength, int numberOfComponentsPerAxis)
        {
            // Rows are counted as data.Length / rowLength, so any trailing partial row is ignored.
            var inputContainer = new SingleArrayAccessor(data, rowLength);
            ArrayAccessor.ArrayAccessor outputContainer = new SingleArrayAccessor(numberOfComponentsPerAxis, numberOfComponentsPerAxis);
            FuzzyTransformEngine.Direct2DFuzzyTransformationByNOC(inputContainer, numberOfComponentsPerAxis, ref outputContainer);
            return outputContainer.GetArray();
        }

        /// <summary>
        /// Returns a double inverse F-transform for a given image.
        /// </summary>
        /// <param name="data">Image, represented by a multi dimensional array containing its image points.</param>
        /// <param name="xArrayLength">Expected length of the resulting matrix x axis.</param>
        /// <param name="yArrayLength">Expected length of the resulting matrix y axis.</param>
        /// <returns>Double F-transfer representing a given image.</returns>
        public static double[][] Inverse2DFuzzyTransformationByNOC(double[][] data, int xArrayLength, int yArrayLength)
        {
            // The component grid may be non-square. Its counts per axis set the node layout.
            var inContainer = new MultiArrayAccessor(data);
            // Freshly allocated zeros, which the accumulating inverse relies on.
            ArrayAccessor.ArrayAccessor outContainer = new MultiArrayAccessor(xArrayLength,yArrayLength);
            FuzzyTransformEngine.Inverse2DFuzzyTransformationByNOC(inContainer, ref outContainer);
            return outContainer.GetMultiArray();
        }

        /// <summary>
        /// Gets a double inverse F-transform for a given matrix.
        /// </summary>
        /// <param name="data">Matrix of lower F-components, which is going to be inversely transformed.</param>
        /// <param name="xArrayLength">Expected length of the resulting matrix x axis.</param>
        /// <param name="yArrayLength">Expected length of the resulting matrix y axis.</param>
        /// <returns>Matrix containing double lower F-transform of a given matrix.</returns>
        public static double[,] Inverse2DFuzzyTransformationByNOC(double[,] data, int xArrayLength, int yArrayLength)
        {
            var inContainer = new MatrixArrayAccessor(data);
            ArrayAccessor.ArrayAccessor outContainer = new MatrixArrayAccessor(xArrayLength, yArrayLength);
            FuzzyTransformEngine.Inverse2DFuzzyTransformationByNOC(inContainer, ref outContainer);
            return outContainer.GetMatrix();
        }

        /// <summary>
        /// data is a flat row-major component grid with rowLength values per row.
        /// </summary>
        public static double[] Inverse2DFuzzyTransformationByNOC(double[] data, int rowLength, 
            int xArrayLength, int yArrayLength)
        {
            // Wraps the caller's vector without copying it.
            var inContainer = new SingleArrayAccessor(data, rowLength);
            ArrayAccessor.ArrayAccessor outContainer = new SingleArrayAccessor(xArrayLength, yArrayLength);
            FuzzyTransformEngine.Inverse2DFuzzyTransformationByNOC(inContainer, ref outContainer);
            return outContainer.GetArray();
        }
    }
}
