/*
 * Checks the native fuzzy-transform proxies on smooth data: a 1D byte round trip, 2D round trips
 * and filtering by points per base, and an exact match with the managed transform when splitting
 * by number of components. It also checks which exception type each bad argument raises. Image
 * builds a row-major plane whose values stay between 40 and 200, so casting them to bytes never
 * wraps.
 */
using System;
using CALVITRO.FIC.Lib;
using CALVITRO.FTransformDLLProxy;
using FTransform;
using Xunit;

namespace CALVITRO.Tests
{
    public class NativeFTransformTests
    {
        private static double[] Image(int rows, int cols)
        {
            double[] data = new double[rows * cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    data[r * cols + c] = 120 + 80 * Math.Sin(r * 0.15) * Math.Cos(c * 0.1);
            return data;
        }

        [Fact]
        public void DLLProvider_OneDimensional_RestoresASmoothSignal()
        {
            byte[] signal = new byte[50];
            for (int i = 0; i < signal.Length; i++)
                signal[i] = (byte)(120 + 100 * Math.Sin(i * 0.05));

            // 50 bytes with 3 give 18 components, a count checked both against
            // CountNumberOfComponents and as a literal.
            byte[] components = DLLProvider.DirectFuzzyTransformation(signal, 3);
            byte[] restored = DLLProvider.InverseFuzzyTransformation(components, 3, 0, signal.Length);

            Assert.Equal(DLLProvider.CountNumberOfComponents(50, 3), components.Length);
            Assert.Equal(18, components.Length);
            // A ±3 band allows for the byte rounding on both the forward and the inverse pass.
            for (int i = 0; i < signal.Length; i++)
                Assert.InRange(restored[i] - signal[i], -3, 3);
        }

        [Fact]
        public void TwoDimensional_ByPointsPerBase_RestoresASmoothImage()
        {
            double[] data = Image(13, 17);
            byte[] bytes = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                bytes[i] = (byte)data[i];

            // 13x17 with 2 points per base yields 7·9 components, matching (13−1)/2+1 and
            // (17−1)/2+1.
            double[] components = FTransformDouble.DirectFuzzyTransformation2DByPointsPerBase(data, 13, 17, 2);
            double[] restored = FTransformDouble.InverseFuzzyTransformation2DByPointsPerBase(components, data.Length, 13, 17, 2);
            // Mixes proxies: DLLProvider's forward byte output feeds FTransformByte's inverse, so
            // the two must agree on component layout.
            byte[] restoredBytes = FTransformByte.InverseFuzzyTransformation2DByPointsPerBase(
                DLLProvider.DirectFuzzyTransformation2D(bytes, 13, 17, 2), bytes.Length, 13, 17, 2);
            // ImageFTFilter's result is read from the array it was handed, so a copy keeps bytes
            // intact for the comparison.
            byte[] filtered = (byte[])bytes.Clone();
            DLLProvider.ImageFTFilter(filtered, 13, 17, 2);

            Assert.Equal(7 * 9, components.Length);
            for (int i = 0; i < data.Length; i++)
            {
                Assert.InRange(restored[i] - data[i], -5, 5);
                Assert.InRange(restoredBytes[i] - bytes[i], -6, 6);
                Assert.InRange(filtered[i] - bytes[i], -6, 6);
            }
        }

        [Fact]
        public void TwoDimensional_ByParts_EqualsTheManagedTransform()
        {
            double[] data = Image(7, 11);

            // The managed call gets only the width and the count of 4; both sides must give 16
            // components that agree to nine decimals.
            double[] native = FTransformDouble.DirectFuzzyTransformation2DByNumberOfComponents(data, 7, 11, 4);
            double[] managed = FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC(data, 11, 4);
            // The native inverse takes only rows and columns, while the managed inverse also needs
            // the count of 4.
            double[] nativeInverse = DLLProvider.InverseFuzzyTransformation2DByNumberOfComponents(native, 7, 11);
            double[] managedInverse = FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC(managed, 4, 7, 11);

            Assert.Equal(16, native.Length);
            for (int i = 0; i < native.Length; i++)
                Assert.Equal(managed[i], native[i], 9);
            Assert.Equal(data.Length, nativeInverse.Length);
            for (int i = 0; i < data.Length; i++)
                Assert.Equal(managedInverse[i], nativeInverse[i], 9);
        }

        [Fact]
        public void BadArguments_RaiseTheProxysExceptions()
        {
            double[] data = Image(4, 4);

            // 5 components do not fit a 4x4 plane at 2 points per base, 0 is rejected as a
            // points-per-base value, and 9 components with a data length of 15 do not fit 16
            // pixels.
            Exception components = Assert.ThrowsAny<Exception>(() => FTransformDouble.InverseFuzzyTransformation2DByPointsPerBase(new double[5], 16, 4, 4, 2));
            Exception arguments = Assert.ThrowsAny<Exception>(() => FTransformDouble.ImageFTFilter(data, 4, 4, 0));
            Exception dataSize = Assert.ThrowsAny<Exception>(() => FTransformDouble.InverseFuzzyTransformation2DByPointsPerBase(new double[9], 15, 4, 4, 2));

            // Exception types are matched by name, so the test needs no reference to the proxy's
            // exception classes.
            Assert.Equal("InvalidComponentArraySizeException", components.GetType().Name);
            Assert.Equal("InvalidArgumentsException", arguments.GetType().Name);
            Assert.Equal("InvalidDataArraySizeException", dataSize.GetType().Name);
        }
    }
}
