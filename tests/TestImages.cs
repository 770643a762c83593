using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CALVITRO.Tests
{
    /// <summary>
    /// Source images for the fusion tests, written as PNG files.
    /// </summary>
    internal static class TestImages
    {
        public static Color Scene(int x, int y)
        {
            return Color.FromArgb((x * 9 + y * 4) % 256, (x * y * 5) % 256, 128 + (x % 4 - y % 3) * 30);
        }

        /// <summary>
        /// Two pictures of the scene, the first with its left half flat gray, the second with its
        /// right half flat gray.
        /// </summary>
        public static List<string> CreatePair(int width, int height)
        {
            List<string> fileNames = new List<string>();
            for (int image = 0; image < 2; image++)
            {
                Bitmap bitmap = new Bitmap(width, height);
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, (x < width / 2) == (image == 0) ? Color.Gray : Scene(x, y));

                string fileName = Path.Combine(Path.GetTempPath(), "calvitro_" + width + "x" + height + "_" + image + ".png");
                bitmap.Save(fileName, ImageFormat.Png);
                bitmap.Dispose();
                fileNames.Add(fileName);
            }
            return fileNames;
        }

        /// <summary>
        /// Mean absolute difference of the R, G and B values of an image against the scene.
        /// </summary>
        public static double ErrorAgainstScene(Image image)
        {
            Bitmap bitmap = new Bitmap(image);
            double sum = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color a = bitmap.GetPixel(x, y), b = Scene(x, y);
                    sum += System.Math.Abs(a.R - b.R) + System.Math.Abs(a.G - b.G) + System.Math.Abs(a.B - b.B);
                }
            return sum / (3.0 * bitmap.Width * bitmap.Height);
        }
    }
}
