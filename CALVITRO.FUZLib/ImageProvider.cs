using System;
using System.Drawing;
using System.Linq;


namespace CALVITRO.FUZLib
{
    /// <summary>
    /// Static wrappers over the system image classes and CALVITRO.FIC.Lib.ImageToArrayProcessor. The
    /// images and bitmaps returned here wrap GDI+ resources and should be disposed by the caller.
    /// </summary>
    public class ImageProvider
    {
        /// <summary>
        /// Loads a new image using system library.
        /// </summary>
        /// <param name="path">Path to image.</param>
        /// <returns>Image.</returns>
        public static Image LoadImage(String path)
        {
            // Image.FromFile keeps the file locked until the returned image is disposed. It throws
            // FileNotFoundException for a missing path and OutOfMemoryException for an unsupported
            // format.
            Image img = Image.FromFile(path);

            return img;
        }


        /// <summary>
        /// Creates a bitmap from image using system libraries.
        /// </summary>
        /// <param name="image">Image.</param>
        /// <returns>Bitmap.</returns>
        public static Bitmap CreateBitmapFromImage(Image image)
        {
            // new Bitmap(image) draws the source into a new bitmap, so the source image can be
            // disposed afterwards without affecting the result.
            Bitmap bmp = new Bitmap(image);

            return bmp;
        }

        /// <summary>
        /// Creates a double-typed array from grayscaled image using FICLib libraries.
        /// </summary>
        /// <param name="image">Image.</param>
        /// <returns>Array of type double.</returns>
        public static double[] CreateDataArrayFromImage(Image image)
        {
            // The conversion is named for grayscale input, so a colour image should go through
            // CreateRGBDataArraysFromImage instead.
            double[] data = CALVITRO.FIC.Lib.ImageToArrayProcessor.GetDoubleArrayFromGrayscaledImage(image);

            return data;
        }

       /// <summary>
       /// Returns the color's channels into 3 arrays: R, G, B.
       /// </summary>
       /// <param name="image">Image in RGB image.</param>
       /// <param name="r">R Channel.</param>
       /// <param name="g">G Channel.</param>
       /// <param name="b">B Channel.</param>

        public static void CreateRGBDataArraysFromImage(Image image, out double[] r, out double[] g, out double[] b)
        {
            // The three out arrays are filled by the library call; the caller only supplies the
            // image.
            FIC.Lib.ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out r, out g, out b);
        }


        /// <summary>
        /// Creates an image from array.
        /// </summary>
        /// <param name="dataArray">Array of values.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <returns>Image.</returns>
        public static Image CreateImageFromByteArray(double[] dataArray, int width, int height)
        {
            // The width and height passed here must describe the layout of dataArray, since only
            // the library call interprets them.
            Image img = CALVITRO.FIC.Lib.ImageToArrayProcessor.GetImageFromDoubleArrayGrayscaledImage(dataArray,width,height);

            return img;
        }

       /// <summary>
       /// Returns an RGB image from arrays that correspond to R, G and B channels.
       /// </summary>
       /// <param name="R">Red channel array.</param>
       /// <param name="G">Green channel array.</param>
       /// <param name="B">Blue channel array.</param>
       /// <param name="width">Width.</param>
       /// <param name="height">Height.</param>
       /// <returns>An image.</returns>
        public static Image CreateImageFromRGBArray(double[] R, double[] G, double[] B, int width, int height)
        {
            Image img = CALVITRO.FIC.Lib.ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);

            return img;
        }
    }
}
