/*
 * Runs FusionProvider2.DoFusion on generated image pairs. It checks the output size for each
 * fusion type, the quality gain over the sources, and agreement between the native and managed
 * grayscale paths. It also covers a single level without final residuals, refused inputs,
 * cancellation through InfoEvent, and the range checks of the Settings setters. The assembly
 * attribute makes all tests run one after another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CALVITRO.FUZLib;
using Xunit;

// FusionProvider2 allows one fusion at a time, and Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALVITRO.Tests
{
    public class FusionTests
    {
        /// <summary>
        /// Every listed type must return an image the size of the sources. Y is left out because it
        /// throws.
        /// </summary>
        [Theory]
        [InlineData(Settings.eType.Grayscale)]
        [InlineData(Settings.eType.RGB)]
        [InlineData(Settings.eType.YUV)]
        [InlineData(Settings.eType.OneStep)]
        [InlineData(Settings.eType.New_Grayscale)]
        [InlineData(Settings.eType.New_RGB)]
        [InlineData(Settings.eType.New_YUV)]
        [InlineData(Settings.eType.New_Grayscale_NET)]
        [InlineData(Settings.eType.New_RGB_NET)]
        [InlineData(Settings.eType.New_YUV_NET)]
        [InlineData(Settings.eType.ObdetixLower)]
        [InlineData(Settings.eType.ObdetixUpper)]
        [InlineData(Settings.eType.ObdetixLower2D)]
        public void DoFusion_EachType_GivesImageOfSourceSize(Settings.eType type)
        {
            Settings settings = new Settings();
            settings.Type = type;
            MeasureOfDegradation[][] measures;

            Image result = FusionProvider2.DoFusion(TestImages.CreatePair(24, 16), settings, out measures);

            Assert.Equal(new Size(24, 16), result.Size);
            Assert.NotNull(measures);
        }

        [Fact]
        public void DoFusion_RGB_KeepsTheDetailOfBothImages()
        {
            List<string> files = TestImages.CreatePair(32, 24);
            MeasureOfDegradation[][] measures;

            // A fresh Settings uses its default type. The three channels checked below match RGB.
            Image result = FusionProvider2.DoFusion(files, new Settings(), out measures);

            double fusedError = TestImages.ErrorAgainstScene(result);
            // The fused image must be closer to the scene than either source, each of which lacks
            // part of the detail.
            Assert.True(fusedError < TestImages.ErrorAgainstScene(Image.FromFile(files[0])), "fused error " + fusedError);
            Assert.True(fusedError < TestImages.ErrorAgainstScene(Image.FromFile(files[1])), "fused error " + fusedError);
            Assert.Equal(3, measures.Length);
            Assert.Equal(2, measures[0].Length);
            Assert.True(measures[0][0].Total > 0);
        }

        [Fact]
        public void DoFusion_NativeAndManagedGrayscale_AgreeOnNonSquareImages()
        {
            Settings settings = new Settings();
            settings.Type = Settings.eType.New_Grayscale;
            MeasureOfDegradation[][] measures;
            // Wrapping the result in a new Bitmap gives GetPixel access. The two paths may differ
            // by one gray level per pixel.
            Bitmap native = new Bitmap(FusionProvider2.DoFusion(TestImages.CreatePair(30, 14), settings, out measures));
            settings.Type = Settings.eType.New_Grayscale_NET;
            Bitmap managed = new Bitmap(FusionProvider2.DoFusion(TestImages.CreatePair(30, 14), settings, out measures));

            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 14; y++)
                    Assert.InRange(native.GetPixel(x, y).R - managed.GetPixel(x, y).R, -1, 1);
        }

        [Fact]
        public void DoFusion_WithoutFinalResiduals_MergesTheLastLevel()
        {
            Settings settings = new Settings();
            settings.Type = Settings.eType.New_Grayscale_NET;
            settings.IncludeFinalResiduals = false;
            settings.StartKValue = 4;
            settings.MaxKValue = 4;
            MeasureOfDegradation[][] measures;

            Bitmap result = new Bitmap(FusionProvider2.DoFusion(TestImages.CreatePair(24, 16), settings, out measures));

            // The sources' gray halves alone are 128; a black image would mean nothing was merged.
            Assert.InRange(result.GetPixel(12, 8).R, 60, 255);
            // With start and max both 4, there is a single level. Integer division accepts 16 to
            // 31 components.
            Assert.Equal(1, measures[0][0].ComponentCount / 16);
        }

        [Fact]
        public void DoFusion_Refuses_TypeYAndASingleImage()
        {
            Settings settings = new Settings();
            MeasureOfDegradation[][] measures;
            List<string> files = TestImages.CreatePair(8, 8);

            settings.Type = Settings.eType.Y;
            // Y throws NotImplementedException. A single file throws a plain Exception naming the
            // two-image requirement.
            Assert.Throws<NotImplementedException>(() => FusionProvider2.DoFusion(files, settings, out measures));
            settings.Type = Settings.eType.RGB;
            Exception ex = Assert.Throws<Exception>(() => FusionProvider2.DoFusion(files.GetRange(0, 1), settings, out measures));
            Assert.Contains("two images", ex.Message);
            // A refused call leaves the provider ready for the next fusion.
            Assert.False(FusionProvider2.IsRunning);
        }

        /// <summary>
        /// Fuses a pair of 8x8 images while the handler answers InfoEvent.
        /// </summary>
        private static Image FuseWithHandler(Settings settings, FusionProvider2.InfoEventDelegate handler)
        {
            // The handler is attached to the static event only for this call and removed in
            // finally, so a failing fusion cannot leave it answering later tests.
            FusionProvider2.InfoEvent += handler;
            try
            {
                MeasureOfDegradation[][] measures;
                return FusionProvider2.DoFusion(TestImages.CreatePair(8, 8), settings, out measures);
            }
            finally
            {
                FusionProvider2.InfoEvent -= handler;
            }
        }

        [Theory]
        [InlineData(Settings.eType.RGB)]
        [InlineData(Settings.eType.Grayscale)]
        [InlineData(Settings.eType.New_Grayscale)]
        [InlineData(Settings.eType.New_Grayscale_NET)]
        public void DoFusion_Cancelled_GivesNoImage(Settings.eType type)
        {
            // Answers cancel from the 9th message on, as FUZClient does once Cancel is clicked;
            // for the grayscale types that message comes from inside the internal fusion.
            int messages = 0;
            Settings settings = new Settings();
            settings.Type = type;
            // Messages 1 to 8 answer false. From the 9th on, every answer is true.
            Assert.Null(FuseWithHandler(settings, delegate(string info, ref bool isToCancel) { isToCancel = ++messages >= 9; }));
        }

        [Fact]
        public void DoFusion_CancelledAtTheVerboseLogMessage_GivesNoImage()
        {
            // From the first message of the verbose log on, as FUZClient answers once Cancel is clicked.
            bool cancelled = false;
            Settings settings = new Settings();
            settings.Type = Settings.eType.New_Grayscale_NET;
            settings.Verbose = true;
            // The flag latches: once a message contains "(log into", every later answer is cancel
            // too.
            Assert.Null(FuseWithHandler(settings, delegate(string info, ref bool isToCancel) { isToCancel = cancelled = cancelled || info.Contains("(log into"); }));
        }

        [Fact]
        public void Settings_Setters_RejectValuesOutOfRange()
        {
            Settings settings = new Settings();

            // Each setter throws for a value out of its range. A MaxKValue below the current
            // StartKValue is rejected, as the last two lines show.
            Assert.Throws<ArgumentException>(() => settings.MaxErrorValue = -0.1);
            Assert.Throws<ArgumentException>(() => settings.StartKValue = 0);
            Assert.Throws<ArgumentException>(() => settings.ExponentBase = 1);
            settings.StartKValue = 5;
            Assert.Throws<ArgumentException>(() => settings.MaxKValue = 4);
        }
    }
}
