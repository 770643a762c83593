using FTransform.ArrayAccessor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FTransform
{
    /// <summary>
    /// Represents a class containing methods for performing direct and inverse F-transform.
    /// </summary>
    internal static class FuzzyTransformEngine
    {
        #region Public static methods

        /// <summary>
        /// Performs an inverse F-transform for given vector containing lower F1-transform components
        /// with the help of a approach based on NOC.
        /// </summary>
        /// <param name="components">Vector representing the lower F1-transform of a signal.</param>
        /// <param name="dataArrayLength">Expected length of the resulting vector.</param>
        /// <returns>Vector reconstructed from the given components.</returns>
        public static double[] InverseFuzzyTransformationByNOC(double[] components, int dataArrayLength)
        {
            // A fresh array starts at zero, which the += accumulation below depends on.
            double[] ret = new double[dataArrayLength];
            // With a single component there are no nodes to spread it over, so every sample takes
            // that value. This also avoids dividing by zero in GetIntervalLength.
            if (components.Length == 1)
            {
                for (int i = 0; i < ret.Length; i++)
                    ret[i] = components[0];

                return ret;
            }
            double intervalStart = 0;
            double intervalEnd = 0;
            double intervalLength;
            double intervalHalf;
            int[] intValues;
            double unfusedX;

            // The support width is twice the node spacing. For example, 9 samples and 5 components
            // give 2/4*8 = 4, so nodes fall at 0, 2, 4, 6, 8.
            intervalLength = GetIntervalLength(dataArrayLength, components.Length);
            intervalHalf = intervalLength / 2;
            intValues = null;
            // Each component's triangle starts half a support after the previous one, so
            // neighbouring triangles overlap by half and peak at their node.
            for (int smplIndex = 0; smplIndex < components.Length; smplIndex++)
            {
                // The first triangle starts half a support before index 0, so its peak sits on
                // sample 0 and its left half lies outside the data.
                if (smplIndex == 0)
                    intervalStart = -intervalHalf;
                else
                    intervalStart += intervalHalf;


                intervalEnd = intervalStart + intervalLength;
                // Only whole sample indices inside the support and inside 0..dataArrayLength-1
                // contribute. Edge triangles are clipped here.
                intValues = GetIntValuesInInterval(intervalStart, intervalEnd, 0, dataArrayLength - 1);
                foreach (int val in intValues)
                {
                    // Each sample receives the component scaled by that sample's membership in
                    // this triangle. Overlapping triangles add their shares into the same sample.
                    unfusedX = GetUnfusedValue(val, components[smplIndex], intervalStart, intervalLength);
                    ret[val] += unfusedX;
                }
            }

            return ret;
        }

        /// <summary>
        /// Performs a direct F-transform for a given vector containing points of function
        /// with the help of an approach based on NOC.
        /// </summary>
        /// <param name="data">Vector representing the points of some function.</param>
        /// <param name="numberOfComponents">Expected length of the resulting vector.</param>
        /// <returns>Vector of the lower F-transform components.</returns>
        public static double[] DirectFuzzyTransformationByNOC(double[] data, int numberOfComponents)
        {
            double numenatorX, denominatorX;
            double intervalStart, intervalEnd;
            double[] ret = null;
            double intervalLength, intervalHalf;
            int[] intValues;
            double gradedX, weightX;

            // One component is the plain mean of the data. This also keeps GetIntervalLength from
            // dividing by zero.
            if (numberOfComponents == 1)
                return new double[] { CalculateArrayMean(data) };
            intervalStart = 0;
            intervalEnd = 0;

            // Uses the same spacing as the inverse, so both directions agree on node positions for
            // the same length and component count.
            intervalLength = GetIntervalLength(data.Length, numberOfComponents);
            intervalHalf = intervalLength / 2;
            intValues = null;
            ret = new double[numberOfComponents];
            for (int compIndex = 0; compIndex < numberOfComponents; compIndex++)
            {
                numenatorX = 0;
                denominatorX = 0;

                // The same half-step layout as the inverse: start at -half, then move by half per
                // component.
                if (compIndex == 0)
                    intervalStart = -intervalHalf;
                else
                    intervalStart += intervalHalf;

                intervalEnd = intervalStart + intervalLength;

                intValues = GetIntValuesInInterval(intervalStart, intervalEnd, 0, data.Length - 1);
                foreach (int val in intValues)
                {
                    // The numerator collects membership*value and the denominator collects
                    // membership alone, giving a weighted mean over the support.
                    UpdateRatioValue(val, data[val], intervalStart, intervalLength, out gradedX, out weightX);
                    numenatorX += gradedX;
                    denominatorX += weightX;
                }

                // The component is the membership-weighted average of the covered samples. Edge
                // components only see their in-range half.
                ret[compIndex] = numenatorX / denominatorX;

            }
            return ret;
        }

        /// <summary>
        /// Performs a double direct F-transform for a given matrix containing a digitized image
        /// with the help of an approach based on NOC.
        /// </summary>
        /// <param name="data">Image, represented by a matrix containing its image points.</param>
        /// <param name="numberOfComponentsPerAxis">Expected length of the resulting matrix dimensions.</param>
        /// <param name="ret">Container receiving the double lower F-transform.</param>
        public static void Direct2DFuzzyTransformationByNOC(ArrayAccessor.ArrayAccessor data,
            int numberOfComponentsPerAxis, ref ArrayAccessor.ArrayAccessor ret)
        {
            // A single component per axis is the mean of every image point. The caller must supply
            // ret with at least one cell.
            if (numberOfComponentsPerAxis == 1)
            {
                ret[0, 0] = CalculateArrayMean(data.GetArray());
                return;
            }

            int xLength = data.CountOfX, yLength = data.CountOfY;
            double weightX;
            double gradedX;
            double intervalStartX, intervalStartY;
            double intervalLengthX, intervalLengthY;
            double intervalHalfX, intervalHalfY;
            double[][] interestingMatrix;
            double[][] weightMatrix;

            intervalStartX = 0;
            intervalStartY = 0;


            // The same component count is used on both axes, but each axis gets its own spacing
            // from its own length.
            intervalLengthX = GetIntervalLength(data.CountOfX, numberOfComponentsPerAxis);
            intervalLengthY = GetIntervalLength(data.CountOfY, numberOfComponentsPerAxis);

            intervalHalfX = intervalLengthX / 2;
            intervalHalfY = intervalLengthY / 2;

            for (int smplIndexX = 0; smplIndexX < numberOfComponentsPerAxis; smplIndexX++)
            {
                for (int smplIndexY = 0; smplIndexY < numberOfComponentsPerAxis; smplIndexY++)
                {

                    // This is the closed form of the 1D cumulative start: node index times half,
                    // shifted back by half so node 0 peaks at index 0.
                    intervalStartX = intervalHalfX * smplIndexX - intervalHalfX;
                    intervalStartY = intervalHalfY * smplIndexY - intervalHalfY;

                    // Both matrices are built from identical index lists, so their shapes match
                    // element for element.
                    interestingMatrix = GetInterestingMatrix(intervalStartX, intervalLengthX,
                                     intervalStartY, intervalLengthY, data);
                    weightMatrix = GetWeightMatrix(intervalStartX, intervalLengthX,
                                     intervalStartY, intervalLengthY, data);

                    gradedX = 0;
                    weightX = 0;
                    for (int i = 0; i < interestingMatrix.Length; i++)
                    {
                        for (int j = 0; j < interestingMatrix[i].Length; j++)
                        {
                            gradedX += interestingMatrix[i][j] * weightMatrix[i][j];
                            weightX += weightMatrix[i][j];
                        }
                    }
                    // ret is written by [x, y] for every component pair, so it must be at least
                    // numberOfComponentsPerAxis in both dimensions.
                    ret[smplIndexX, smplIndexY] = gradedX / weightX;
                }
            }
        }

        /// <summary>
        /// Performs a double inverse F-transform for a given matrix containing a digitized image
        /// with the help of an approach based on NOC.
        /// </summary>
        /// <param name="components">Image, represented by a matrix of its attributes.</param>
        /// <param name="ret">Container of the expected size receiving the reconstructed image.</param>
        public static void Inverse2DFuzzyTransformationByNOC(ArrayAccessor.ArrayAccessor components, 
            ref ArrayAccessor.ArrayAccessor ret)
        {
            // One component is copied to every output point. The output size comes from ret
            // itself.
            if (components.TotalCount == 1)
            {
                for (int i = 0; i < ret.CountOfX; i++)
                    for (int j = 0; j < ret.CountOfY; j++)
                        ret[i, j] = components[0, 0];
            }
            else
            {
                int xLength = ret.CountOfX, yLength = ret.CountOfY;
                double intervalStartX, intervalStartY;
                double intervalLengthX, intervalLengthY;
                double intervalHalfX, intervalHalfY;
                double[][] resultMatrix;
                int[] intValuesX;
                int[] intValuesY;

                intervalStartX = 0;
                intervalStartY = 0;

                // Spacing is derived from ret's size and the component grid's size separately per
                // axis, so the grid need not be square.
                intervalLengthX = GetIntervalLength(xLength, components.CountOfX);
                intervalLengthY = GetIntervalLength(yLength, components.CountOfY);

                intervalHalfX = intervalLengthX / 2;
                intervalHalfY = intervalLengthY / 2;

                for (int smplIndexX = 0; smplIndexX < components.CountOfX; smplIndexX++)
                {
                    for (int smplIndexY = 0; smplIndexY < components.CountOfY; smplIndexY++)
                    {
                        intervalStartX = intervalHalfX * smplIndexX - intervalHalfX;
                        intervalStartY = intervalHalfY * smplIndexY - intervalHalfY;

                        // The weights are computed over ret's dimensions, and only ret's counts
                        // are used from it, not its values.
                        resultMatrix = GetWeightMatrix(intervalStartX, intervalLengthX,
                            intervalStartY, intervalLengthY, ret);

                        // These index lists come from the same call as the ones inside
                        // GetWeightMatrix, so resultMatrix[indexX][indexY] lines up with these
                        // pixel coordinates.
                        intValuesX = GetIntValuesInInterval(intervalStartX, intervalStartX + intervalLengthX, 0, ret.CountOfX - 1);
                        intValuesY = GetIntValuesInInterval(intervalStartY, intervalStartY + intervalLengthY, 0, ret.CountOfY - 1);

                        // Results are added with +=, so ret must start at zero. Overlapping
                        // components add into the same pixels.
                        for (int indexX = 0; indexX < intValuesX.Length; indexX++)
                            for (int indexY = 0; indexY < intValuesY.Length; indexY++)
                                ret[intValuesX[indexX], intValuesY[indexY]] +=
                                    resultMatrix[indexX][indexY] * components[smplIndexX, smplIndexY];
                    }
                }
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Calculates an arithmetic mean of values stored in a given vector.
        /// </summary>
        /// <param name="arr">Values used for calculation.</param>
        /// <returns>Calculacted of arithmetic mean of given values.</returns>
        private static double CalculateArrayMean(double[] arr)
        {
            // An empty array gives 0/0, which is NaN in double arithmetic.
            double sum = 0;
            for (int i = 0; i < arr.Length; i++)
                sum += arr[i];

            return sum / arr.Length;
        }

        /// <summary>
        /// Calculates a matrix with values of image in a given interval.
        /// </summary>
        /// <param name="intervalStartX">Start of x axis of the interval.</param>
        /// <param name="intervalLengthX">Length of x axis of the interval.</param>
        /// <param name="intervalStartY">Start of the y axis of the interval.</param>
        /// <param name="intervalLengthY">Length of the y axis of the interval.</param>
        /// <param name="data">Image of which to return the matrix from.</param>
        /// <returns>Matrix with the image values inside the interval.</returns>
        private static double[][] GetInterestingMatrix(double intervalStartX, double intervalLengthX,
            double intervalStartY, double intervalLengthY, ArrayAccessor.ArrayAccessor data)
        {
            // The inclusive index ranges are clipped to the image, so edge components see a
            // smaller window.
            var intValuesX = GetIntValuesInInterval(intervalStartX, intervalStartX + intervalLengthX, 0, data.CountOfX - 1);
            var intValuesY = GetIntValuesInInterval(intervalStartY, intervalStartY + intervalLengthY, 0, data.CountOfY - 1);

            double[][] ret = new double[intValuesX.Length][];

            for (int i = 0; i < intValuesX.Length; i++)
                ret[i] = new double[intValuesY.Length];

            for (int xIndex = 0; xIndex < intValuesX.Length; xIndex++)
            {
                for (int yIndex = 0; yIndex < intValuesY.Length; yIndex++)
                {
                    ret[xIndex][yIndex] = data[intValuesX[xIndex], intValuesY[yIndex]];
                }
            }

            return ret;
        }

        /// <summary>
        /// Calculates a matrix with values of area of a given image.
        /// </summary>
        /// <param name="intervalStartX">Start of x axis of the interval.</param>
        /// <param name="intervalLengthX">Length of x axis of the interval.</param>
        /// <param name="intervalStartY">Start of the y axis of the interval.</param>
        /// <param name="intervalLengthY">Length of the y axis of the interval.</param>
        /// <param name="data">Image of which to return the matrix from.</param>
        /// <returns>Matrix with values derived from the function.</returns>
        private static double[][] GetWeightMatrix(double intervalStartX, double intervalLengthX,
           double intervalStartY, double intervalLengthY, ArrayAccessor.ArrayAccessor data)
        {
            // These must be the same ranges GetInterestingMatrix and the inverse compute, because
            // callers index the results in parallel.
            var intValuesX = GetIntValuesInInterval(intervalStartX, intervalStartX
                + intervalLengthX, 0, data.CountOfX - 1);
            var intValuesY = GetIntValuesInInterval(intervalStartY, intervalStartY
                + intervalLengthY, 0, data.CountOfY - 1);

            double[][] ret = new double[intValuesX.Length][];

            for (int i = 0; i < intValuesX.Length; i++)
                ret[i] = new double[intValuesY.Length];

            double ratioX, ratioY;

            for (int xIndex = 0; xIndex < intValuesX.Length; xIndex++)
            {
                for (int yIndex = 0; yIndex < intValuesY.Length; yIndex++)
                {
                    ratioX = GetRatio(intValuesX[xIndex], intervalStartX, intervalLengthX);
                    ratioY = GetRatio(intValuesY[yIndex], intervalStartY, intervalLengthY);

                    // The 2D membership is the product of the two 1D triangular memberships.
                    ret[xIndex][yIndex] = ratioX * ratioY;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a unfused value depending on its position from an interval with a given segments usign linear function.
        /// </summary>
        /// <param name="x">Input point.</param>
        /// <param name="component">Value of the lower F-transform component.</param>
        /// <param name="intervalStart">Start of the given interval.</param>
        /// <param name="intervalLength">Length of the given interval.</param>
        /// <returns>Unfused value.</returns>
        private static double GetUnfusedValue(double x, double component,
            double intervalStart, double intervalLength)
        {
            // Shifts x so the triangle starts at zero.
            return GetUnfusedValue(x - intervalStart, component, intervalLength);
        }

        /// <summary>
        /// Returns a unfused value depending on its position from an interval with a given segments usign linear function.
        /// </summary>
        /// <param name="x">Input point.</param>
        /// <param name="component">Value of the lower F-transform component.</param>        
        /// <param name="intervalLength">Length of the given interval.</param>
        /// <returns>Unfused value.</returns>
        private static double GetUnfusedValue(double x, double component, double intervalLength)
        {
            double ret = 0;

            double ratio = GetRatio(x, intervalLength);
            ret = component * ratio;
            return ret;
        }

        /// <summary>
        /// Counts the interval length.
        /// </summary>
        /// <param name="sourceArrayLength">Length of array of data used to find the interval.</param>
        /// <param name="numberOfComponents">Number of components which is supposed to be found.</param>
        /// <returns>Counted interval.</returns>
        private static double GetIntervalLength(int sourceArrayLength, int numberOfComponents)
        {
            // With n components the n-1 gaps between nodes span L-1 samples, and the support is
            // two gaps wide. Callers must not pass n = 1, which would divide by zero.
            return 2.0 / (numberOfComponents - 1) * (sourceArrayLength - 1);
        }

        /// <summary>
        /// Updates value of the ration of proper fused value and assigns it to its parameters.
        /// </summary>
        /// <param name="x">Input point.</param>
        /// <param name="y">Value to be computed.</param>
        /// <param name="a">Start of the interval.</param>
        /// <param name="intervalLength">Length of given interval.</param>
        /// <param name="compValue">The output value of correctly fused value.</param>
        /// <param name="compWeight">The output value of its weight.</param>
        private static void UpdateRatioValue(double x, double y, double a,
            double intervalLength, out double compValue, out double compWeight)
        {
            // Shifts x so the triangle starts at zero.
            UpdateRatioValue(x - a, y, intervalLength, out compValue, out compWeight);
        }

        /// <summary>
        /// Updates value of the ration of proper fused value and assigns it to its parameters.
        /// </summary>
        /// <param name="x">Input point.</param>
        /// <param name="y">Value to be computed.</param>                
        /// <param name="intervalLength">Length of given interval.</param>
        /// <param name="compValue">The output value of correctly fused value.</param>
        /// <param name="compWeight">The output value of its weight.</param>
        private static void UpdateRatioValue(double x, double y,
            double intervalLength, out double compValue, out double compWeight)
        {
            double st = GetRatio(x, intervalLength);
            // compValue is membership times the sample and compWeight is the membership alone,
            // summed separately by the caller.
            compValue = st * y;
            compWeight = st;

        }

        /// <summary>
        /// Counts the value of ratio 
        /// </summary>
        /// <param name="x">Input point</param>
        /// <param name="intervalStart">Start of the interval.</param>
        /// <param name="intervalLength">Length of the interval.</param>
        /// <returns>Membership degree of the point within the interval.</returns>
        private static double GetRatio(double x, double intervalStart, double intervalLength)
        {
            return GetRatio(x - intervalStart, intervalLength);
        }

        /// <summary>
        /// Triangular membership over [0, intervalLength]. It rises linearly to 1 at the midpoint
        /// and falls back to 0 at the ends. For example, with length 4, x = 1 gives 0.5, x = 2
        /// gives 1 and x = 4 gives 0.
        /// </summary>
        private static double GetRatio(double x, double intervalLength)
        {
            double ret = 0;
            double intervalHalf = intervalLength / 2;
            // Points outside the support get zero weight. Both endpoints also get zero, since the
            // formulas below give 0 there.
            if (!(x < 0))
                if (!(x > intervalLength))
                    if (x <= intervalHalf)
                        ret = x / intervalHalf;
                    else ret = (intervalLength - x) / intervalHalf;
                else ret = 0;
            else ret = 0;

            return ret;
        }

        /// <summary>
        /// Gets the int values from a given interval.
        /// </summary>
        /// <param name="intervalStart">Interval start.</param>
        /// <param name="intervalEnd">Interval end.</param>
        /// <param name="min">Minimum allowed value.</param>
        /// <param name="max">Maximum allowed value.</param>
        /// <returns>Integer values lying inside the interval and the allowed range.</returns>
        private static int[] GetIntValuesInInterval(double intervalStart, double intervalEnd, int min, int max)
        {
            List<int> intValues = new List<int>();
            // The first whole number not below the start. The end is inclusive, so a start of -2
            // and an end of 2 give -2..2, then clipped to min..max.
            int smplVal = (int)Math.Ceiling(intervalStart);
            while (smplVal <= intervalEnd)
            {
                // Out-of-range indices are skipped rather than clamped, so edge supports just
                // yield fewer points.
                if (!(smplVal < min || smplVal > max))
                    intValues.Add(smplVal);

                smplVal++;
            }

            return intValues.ToArray();
        }

        #endregion
    }
}
