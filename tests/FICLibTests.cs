/*
 * Exercises the byte packing helpers, array joining, image-to-array conversions,
 * QualityStatistics' border trimming, Statistics.ToInfoString and Settings.CloneTo. Small
 * subclasses of the abstract Settings and Statistics types stand in for real implementations.
 */
using System.Collections.Generic;
using System.Drawing;
using CALVITRO.FIC.Lib;
using CALVITRO.FIC.Lib.Basic.ArrayOps;
using CALVITRO.FIC.Lib.Basic.Classes;
using Xunit;

namespace CALVITRO.Tests
{
    public class FICLibTests
    {
        /// <summary>
        /// Settings of one number, as an implementation would define them.
        /// </summary>
        private class NumberSettings : Settings
        {
            public int Number;

            /// <summary>
            /// Stores Number in three bytes. Restore reads them back and moves startIndex past
            /// them.
            /// </summary>
            public override List<byte> Store()
            {
                return ArrConverter.IntTo3ByteList(this.Number);
            }

            public override void Restore(byte[] storedData, ref int startIndex)
            {
                this.Number = ArrConverter.IntFrom3ByteArray(storedData, ref startIndex);
            }
        }

        [Fact]
        public void ByteFields_PackBackToBack()
        {
            byte[] block = new byte[9];
            int index = 0;

            // Each write advances index by its width: 4 + 2 + 3 = 9. So the reads below use
            // offsets 0, 4 and 6. The value 70000 needs more than two bytes.
            ArrConverter.IntTo4ByteArray(ref block, ref index, 0x01020304);
            ArrConverter.IntTo2ByteArray(ref block, ref index, 300);
            ArrConverter.IntTo3ByteArray(ref block, ref index, 70000);

            Assert.Equal(9, index);
            Assert.Equal(0x01020304, ArrConverter.IntFrom4ByteArray(block, 0));
            Assert.Equal(300, ArrConverter.IntFrom2ByteArray(block, 4));
            Assert.Equal(70000, ArrConverter.IntFrom3ByteArray(block, 6));
        }

        [Fact]
        public void JoinArrays_WithAndWithoutLengthInfo()
        {
            byte[] joined, plain;

            // With length info, SplitArrays recovers the parts. Without it, the arrays are simply
            // concatenated.
            ArrOperator.JoinArrays(out joined, true, new byte[] { 1, 2 }, new byte[] { 3 });
            ArrOperator.JoinArrays(out plain, false, new byte[] { 1, 2 }, new byte[] { 3 });

            byte[][] split = ArrOperator.SplitArrays(joined);
            Assert.Equal(new byte[] { 1, 2 }, split[0]);
            Assert.Equal(new byte[] { 3 }, split[1]);
            Assert.Equal(new byte[] { 1, 2, 3 }, plain);
        }

        /// <summary>
        /// Statistics with one float value.
        /// </summary>
        private class RatioStatistics : Statistics
        {
            public RatioStatistics() : base("test") { }

            public float Ratio
            {
                // A float property that ToInfoString is expected to print.
                get { return 0.5f; }
            }
        }

        [Fact]
        public void QualityStatistics_TrimmedValuesLeaveOutTheBorderPixels()
        {
            // 4x3: only pixels (1, 1) and (2, 1) lie inside the border.
            Bitmap source = new Bitmap(4, 3);
            Bitmap restored = new Bitmap(4, 3);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 3; y++)
                {
                    source.SetPixel(x, y, Color.FromArgb(0, 0, 0));
                    restored.SetPixel(x, y, y == 1 && x > 0 && x < 3 ? Color.FromArgb(6, 6, 6) : Color.FromArgb(30, 30, 30));
                }

            // Of the 12 pixels, 10 differ by 30 and 2 differ by 6. So the average error is (10·30
            // + 2·6) / 12 = 26, the maximum is 30, and the trimmed values only see the two inner
            // pixels, giving 6.
            QualityStatistics statistics = new QualityStatistics("test", source, restored);

            Assert.Equal(26, statistics.AverageError, 9);
            Assert.Equal(6, statistics.AverageErrorTrimmed, 9);
            Assert.Equal(6, statistics.RMSETrimmed, 9);
            Assert.Equal(30, statistics.MaxError, 9);
            Assert.Equal(6, statistics.MaxErrorTrimmed, 9);
        }

        [Fact]
        public void Statistics_ToInfoString_PrintsFloatValues()
        {
            // Both sides are formatted with the current culture, so the match does not depend on
            // the decimal separator.
            Assert.Contains("Ratio: " + 0.5.ToString("N7"), new RatioStatistics().ToInfoString());
        }

        [Fact]
        public void Settings_CloneTo_CopiesTheStoredValues()
        {
            NumberSettings source = new NumberSettings();
            source.Number = 70000;
            NumberSettings target = new NumberSettings();

            // 70000 is wider than two bytes, so its arrival shows the full three-byte value was
            // carried over.
            source.CloneTo(target);

            Assert.Equal(70000, target.Number);
        }

        [Fact]
        public void ImageArrays_RoundTripThroughRGBAndYCbCr()
        {
            Bitmap image = new Bitmap(3, 2);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                    image.SetPixel(x, y, TestImages.Scene(x + 5, y + 7));
            double[] r, g, b, luma, cb, cr;

            ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out r, out g, out b);
            ImageToArrayProcessor.GetYCbCrArraysFromColorImage(image, out luma, out cb, out cr);
            Bitmap fromRGB = new Bitmap(ImageToArrayProcessor.GetImageFromRGBArrays(r, g, b, 3, 2));
            Bitmap fromYCbCr = new Bitmap(ImageToArrayProcessor.GetImageFromYCbCrArrays(luma, cb, cr, 3, 2));

            // Pixel (x, y) lies at y * width + x.
            Assert.Equal(image.GetPixel(2, 1).G, g[5]);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                {
                    Assert.Equal(image.GetPixel(x, y), fromRGB.GetPixel(x, y));
                    Color restored = fromYCbCr.GetPixel(x, y), original = image.GetPixel(x, y);
                    // The RGB round trip must be exact. The YCbCr one may be off by up to 6 summed
                    // over the three channels, allowing for rounding in the colour conversion.
                    Assert.InRange(System.Math.Abs(restored.R - original.R) + System.Math.Abs(restored.G - original.G) + System.Math.Abs(restored.B - original.B), 0, 6);
                }
        }
    }
}
