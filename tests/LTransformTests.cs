/*
 * Round-trips smooth rows, a two-tone plane and constants through the lower and upper transforms,
 * the 2D lower transform, the lower provider and the 1D fuzzy transformation. It checks that lower
 * results never rise above the input and upper results never fall below it, that both stay close
 * on average, and that constants come back unchanged. It also checks that trapeze partitions sum
 * to one across their interval. Row supplies the smooth input and MeanGap measures closeness.
 */
using System;
using LTransform;
using LTransform.Partitions;
using LTransform.Transformations;
using Xunit;

namespace CALVITRO.Tests
{
    public class LTransformTests
    {
        /// <summary>
        /// Samples 127.5 + 100·sin(0.1·i), so every value lies in [27.5, 227.5], inside the 0..255
        /// range the bounds below assume; i = 0 gives 127.5.
        /// </summary>
        private static double[] Row(int length)
        {
            double[] values = new double[length];
            for (int i = 0; i < length; i++)
                values[i] = 127.5 + 100 * Math.Sin(i * 0.1);
            return values;
        }

        /// <summary>
        /// Mean absolute difference over a's length, so b must be at least as long as a; an empty a
        /// gives 0/0, which is NaN.
        /// </summary>
        private static double MeanGap(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += Math.Abs(a[i] - b[i]);
            return sum / a.Length;
        }

        [Fact]
        public void LowerAndUpperTransforms_BoundTheValuesFromBothSides()
        {
            double[] f = Row(60);

            double[] lower = PureTransformationProvider.InverseLower(PureTransformationProvider.ForwardLower(f, 7), 6, 10);
            double[] upper = PureTransformationProvider.InverseUpper(PureTransformationProvider.ForwardUpper(f, 7), 6, 10);

            Assert.Equal(f.Length, lower.Length);
            for (int i = 0; i < f.Length; i++)
            {
                // Lower must stay between 0 and f, and upper between f and 255; the 1e-9 slack
                // absorbs floating-point rounding at points where the result meets f.
                Assert.InRange(lower[i], 0, f[i] + 1e-9);
                Assert.InRange(upper[i], f[i] - 1e-9, 255);
            }
            // Neither is a constant: a zero weight everywhere would give gaps near 127.
            Assert.InRange(MeanGap(lower, f), 0, 60);
            Assert.InRange(MeanGap(upper, f), 0, 60);

            // Both ends lie in a core, where a constant comes back as it is.
            double[] flat = { 100, 100, 100, 100, 100, 100, 100, 100 };
            // Eight equal samples, so an exact 100 at both ends shows the ends are reproduced
            // without loss.
            lower = PureTransformationProvider.InverseLower(PureTransformationProvider.ForwardLower(flat, 3), 1, 8);
            upper = PureTransformationProvider.InverseUpper(PureTransformationProvider.ForwardUpper(flat, 3), 1, 8);
            Assert.Equal(new double[] { 100, 100 }, new[] { lower[0], lower[7] });
            Assert.Equal(new double[] { 100, 100 }, new[] { upper[0], upper[7] });
        }

        [Fact]
        public void Lower2DTransform_KeepsTheLowerBoundOnTheImagesRows()
        {
            // A 64x48 plane row by row, as ImageToArrayProcessor lays it out: left half 50, right
            // half 200.
            double[] image = new double[64 * 48];
            for (int i = 0; i < image.Length; i++)
                image[i] = i % 64 < 32 ? 50 : 200;

            // The assertion below expects 4 components for the argument 2 on this 64x48 plane; the
            // inverse gets the same 2 plus rows and width.
            double[] components = PureTransformationProvider.ForwardLower2D(image, 48, 2);
            double[] restored = PureTransformationProvider.InverseLower2D(components, 2, 48, 64);

            Assert.Equal(4, components.Length);
            Assert.Equal(image.Length, restored.Length);
            for (int i = 0; i < image.Length; i++)
                Assert.InRange(restored[i], 0, image[i] + 1e-9);
            // The first pixel is in the left half, whose value 50 is the plane's minimum, so a
            // lower bound that reaches it must return exactly 50.
            Assert.Equal(50, restored[0]);
            // The right x partition reaches into the left half, so its component is 183.6.
            Assert.InRange(restored[image.Length - 1], 180, 200);
            Assert.InRange(MeanGap(restored, image), 0, 50);
        }

        [Fact]
        public void LTransformProviderLower_RestoresFromBelow()
        {
            LTransformProviderLower provider = new LTransformProviderLower();

            // Neither node distance is a whole number, so the border functions' ends are rounded.
            foreach (int[] lengthAndCount in new[] { new[] { 60, 4 }, new[] { 52, 10 } })
            {
                double[] f = Row(lengthAndCount[0]);
                for (int i = 0; i < f.Length; i++)
                    f[i] /= 255;

                double[] restored = provider.Inverse(provider.Forward(f, lengthAndCount[1]), f.Length);

                for (int i = 0; i < f.Length; i++)
                    Assert.InRange(restored[i], 0, f[i] + 1e-9);
                Assert.InRange(restored[f.Length - 1], 0.1, 1);
                Assert.InRange(MeanGap(restored, f), 0, 0.35);
            }
        }

        [Fact]
        public void TrapezePartitions_CoverTheIntervalWithWeightsSummingToOne()
        {
            // The last is (maximum, count) = (7, 3), whose last partition starts at 4.1999999999999993.
            foreach (int[] maximumAndCount in new[] { new[] { 20, 1 }, new[] { 20, 2 }, new[] { 20, 5 }, new[] { 7, 3 } })
            {
                int maximum = maximumAndCount[0], count = maximumAndCount[1];
                Partition[] partitions = new TrapezePartition().DeriveForInterval(0, maximum, count);

                Assert.Equal(count, partitions.Length);
                // Steps of 0.25 are exact in binary, so x lands on every quarter up to and
                // including the maximum; for maximum 20 that is 81 points.
                for (double x = 0; x <= maximum; x += 0.25)
                {
                    double sum = 0;
                    foreach (Partition partition in partitions)
                        sum += partition.GetWeight(x);
                    // The weights must sum to one to nine decimal places at each point, including
                    // inside the shifted last partition of the (7, 3) case.
                    Assert.Equal(1, sum, 9);
                }
                // Left of the interval the first partition must carry no weight.
                Assert.Equal(0, partitions[0].GetWeight(-1));
            }
        }

        [Fact]
        public void FuzzyTransformation1D_RestoresAConstant()
        {
            // The transformation is plugged in as a property, and the same partitions are passed
            // to both Forward and Inverse, so the components are read against the grid that
            // produced them.
            ImageTransformation transformation = new ImageTransformation();
            transformation.Transformation = new FuzzyTransformation1D();
            Partition[] partitions = new TrapezePartition().DeriveForInterval(0, 7, 3);
            double[] values = { 42, 42, 42, 42, 42, 42, 42, 42 };

            double[] restored = transformation.Inverse(transformation.Forward(values, partitions), partitions, 8);

            foreach (double value in restored)
                Assert.Equal(42, value, 9);
        }
    }
}
