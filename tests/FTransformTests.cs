/*
 * Checks FuzzyTransformProvider's 2D direct and inverse transforms on non-square input. It also
 * checks that the jagged, rectangular and flat variants agree.
 */
using FTransform;
using Xunit;

namespace CALVITRO.Tests
{
    public class FTransformTests
    {
        [Fact]
        public void NonSquareMatrices_TransformWithoutError()
        {
            double[,] matrix = { { 1, 2 }, { 3, 4 }, { 5, 6 } };
            double[][] jagged = { new double[] { 1, 2 }, new double[] { 3, 4 }, new double[] { 5, 6 } };

            // With one component, the result is the mean of all six values: 21 / 6 = 3.5.
            Assert.Equal(3.5, FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC(matrix, 1)[0, 0], 9);
            Assert.Equal(3.5, FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC(jagged, 1)[0][0], 9);
        }

        [Fact]
        public void FlatInverse_LaysOutRowsAsTheMatrixInverse()
        {
            double[,] components = { { 10, 20 }, { 30, 40 } };
            double[] flat = { 10, 20, 30, 40 };

            double[,] matrix = FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC(components, 3, 5);
            // The flat result is compared as rows of length 5, so element (x, y) is at x·5 + y.
            double[] restored = FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC(flat, 2, 3, 5);

            Assert.Equal(15, restored.Length);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 5; y++)
                    Assert.Equal(matrix[x, y], restored[x * 5 + y], 9);
            // Bilinear between the corners: the middle of the last row lies halfway between 30 and 40.
            Assert.Equal(35, matrix[2, 2], 9);
        }
    }
}
