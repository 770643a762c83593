using System;
using LTransform;
using LTransform.Partitions;
using LTransform.Transformations;
using Xunit;

namespace CALVITRO.Tests
{
    public class LTransformTests
    {
        private static double[] Row(int length)
        {
            double[] values = new double[length];
            for (int i = 0; i < length; i++)
                values[i] = 127.5 + 100 * Math.Sin(i * 0.1);
            return values;
        }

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
                Assert.InRange(lower[i], 0, f[i] + 1e-9);
                Assert.InRange(upper[i], f[i] - 1e-9, 255);
            }
            // Neither is a constant: a zero weight everywhere would give gaps near 127.
            Assert.InRange(MeanGap(lower, f), 0, 60);
            Assert.InRange(MeanGap(upper, f), 0, 60);
        }

        [Fact]
        public void Lower2DTransform_KeepsTheLowerBound()
        {
            // Flat index x * 9 + y, as ForwardLower2D reads it.
            double[] image = new double[12 * 9];
            for (int i = 0; i < image.Length; i++)
                image[i] = 127.5 + 100 * Math.Sin(i / 9 * 0.2 + i % 9 * 0.2);

            double[] components = PureTransformationProvider.ForwardLower2D(image, 9, 4);
            double[] restored = PureTransformationProvider.InverseLower2D(components, 4, 9, 12);

            Assert.Equal(16, components.Length);
            Assert.Equal(image.Length, restored.Length);
            for (int i = 0; i < image.Length; i++)
                Assert.InRange(restored[i], 0, image[i] + 1e-9);
            Assert.InRange(MeanGap(restored, image), 0, 100);
        }

        [Fact]
        public void LTransformProviderLower_RestoresFromBelow()
        {
            double[] f = Row(41);
            for (int i = 0; i < f.Length; i++)
                f[i] /= 255;
            LTransformProviderLower provider = new LTransformProviderLower();

            double[] restored = provider.Inverse(provider.Forward(f, 6), f.Length);

            for (int i = 0; i < f.Length; i++)
                Assert.InRange(restored[i], 0, f[i] + 1e-9);
            Assert.InRange(MeanGap(restored, f), 0, 0.35);
        }

        [Fact]
        public void TrapezePartitions_CoverTheIntervalWithWeightsSummingToOne()
        {
            foreach (int count in new[] { 1, 2, 5 })
            {
                Partition[] partitions = new TrapezePartition().DeriveForInterval(0, 20, count);

                Assert.Equal(count, partitions.Length);
                for (double x = 0; x <= 20; x += 0.25)
                {
                    double sum = 0;
                    foreach (Partition partition in partitions)
                        sum += partition.GetWeight(x);
                    Assert.Equal(1, sum, 9);
                }
                Assert.Equal(0, partitions[0].GetWeight(-1));
            }
        }

        [Fact]
        public void FuzzyTransformation1D_RestoresAConstant()
        {
            ImageTransformation transformation = new ImageTransformation();
            transformation.Transformation = new FuzzyTransformation1D();
            Partition[] partitions = new TrapezePartition().DeriveForInterval(0, 29, 4);
            double[] values = new double[30];
            for (int i = 0; i < values.Length; i++)
                values[i] = 42;

            double[] restored = transformation.Inverse(transformation.Forward(values, partitions), partitions, 30);

            foreach (double value in restored)
                Assert.Equal(42, value, 9);
        }
    }
}
