/*
 * Converts images to flat pixel arrays and back: grayscale, packed colour, separate RGB planes or
 * YCbCr planes. Each extraction draws the source into a new Bitmap, reads it row by row with
 * GetPixel so that pixel (x, y) lands at index y * Width + x, and disposes that Bitmap before
 * returning. Each reconstruction fills a new Bitmap with SetPixel in the same order, so the width
 * and height passed back must match the image the array came from. The double overloads of the
 * plane methods reuse the byte overloads, passing each plane through ArrImage conversion helpers.
 * In the colour layouts, all red values come first, then green, then blue.
 */
using System.Linq;
using System.Drawing;
using CALVITRO.FIC.Lib.Basic.ArrayOps;

namespace CALVITRO.FIC.Lib
{
    /// <summary>
    /// Class for transformation of
    /// images to byte or int arrays.
    /// </summary>
    public class ImageToArrayProcessor
    {
        private const string CREATE_BYTE_ARRAY_INFO = "Creating byte array from image";
        private const string CREATE_IMAGE_INFO = "Creating image from byte array";

        //for grayscaled
        public static double[] GetDoubleArrayFromGrayscaledImage(Image source)
        {
            int byteArrayIndex = 0;

            // Only the red channel is stored. The array matches the image only when each pixel
            // already has equal R, G and B; a colour image yields just its red plane.
            double[] byteArray = new double[source.Height * source.Width];
            //cast the source to bitmap
            Color pixelColor;
            // The source is drawn into a Bitmap so GetPixel works for any Image subtype. This
            // Bitmap is disposed after the loop, and the caller keeps ownership of the source.
            Bitmap sourceBitmap = new Bitmap(source);

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    // The index runs on across rows. For example, with width 4, pixel (1, 2) is
                    // stored at index 2 * 4 + 1 = 9.
                    byteArray[byteArrayIndex++] = pixelColor.R;
                }
            }
            sourceBitmap.Dispose();
            return byteArray;
        }


        //grayscale
        public static byte[] GetByteArrayFromGrayscaledImage(Image source)
        {
            int byteArrayIndex = 0;

            // Same layout as the double version, one byte per pixel taken from the red channel.
            byte[] byteArray = new byte[source.Height * source.Width];
            //cast the source to bitmap
            Color pixelColor;
            Bitmap sourceBitmap = new Bitmap(source);

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    byteArray[byteArrayIndex++] = pixelColor.R;
                }
            }
            sourceBitmap.Dispose();
            return byteArray;
        }


        public static Image GetImageFromDoubleArrayGrayscaledImage(double[] source,
            int width, int height)
        {
            Color pixelColor;
            int val;
            int arrayIndex = 0;
            // The source must hold at least width * height values in row-major order, or the read
            // at index arrayIndex throws.
            Bitmap resultingImage = new Bitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The cast truncates toward zero before clamping to 0..255, since
                    // Color.FromArgb rejects values outside that range. For example, 260.7 becomes
                    // 260 and then 255, and -3.2 becomes -3 and then 0.
                    val = (int)source[arrayIndex++];
                    if (val < 0) val = 0;
                    if (val > 255) val = 255;

                    // The three-argument FromArgb sets alpha to 255, so every output pixel is
                    // opaque.
                    pixelColor = Color.FromArgb(val, val, val);
                    resultingImage.SetPixel(x, y, pixelColor);
                }
            }
            return resultingImage;
        }


        public static Image GetImageFromByteArrayGrayscaledImage(byte[] source,
            int width, int height)
        {
            Color pixelColor;
            byte val;
            int arrayIndex = 0;
            Bitmap resultingImage = new Bitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Byte values are already within 0..255, so no clamping is needed here.
                    val = source[arrayIndex++];

                    pixelColor = Color.FromArgb(val, val, val);
                    resultingImage.SetPixel(x, y, pixelColor);
                }
            }
            return resultingImage;
        }


        //color full bitmap
        public static double[] GetDoubleArrayFromColorImage(Image source)
        {
            double[] byteArray;
            Color pixelColor;
            int byteArrayIndex = 0;
            // The output is planar. For a 2x2 image, fullSize is 4 and the array holds 12 values;
            // pixel index 1 keeps R at 1, G at 5 and B at 9.
            int fullSize = source.Width * source.Height;
            int byteArrayFullsize = fullSize * 3;

            //create a Bitmap form the file and cast it to RGb          
            Bitmap sourceBitmap = new Bitmap(source);
            //resulting byte array created
            byteArray = new double[byteArrayFullsize];

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    byteArray[byteArrayIndex] = pixelColor.R;
                    byteArray[byteArrayIndex + fullSize] = pixelColor.G;
                    byteArray[byteArrayIndex + 2 * fullSize] = pixelColor.B;
                    byteArrayIndex++;
                }
            }
            sourceBitmap.Dispose();
            return byteArray;
        }


        //color full bitmap
        public static byte[] GetByteArrayFromColorImage(Image source)
        {
            byte[] byteArray;
            Color pixelColor;
            int byteArrayIndex = 0;
            // Same planar layout as GetDoubleArrayFromColorImage, holding bytes.
            int fullSize = source.Width * source.Height;
            int byteArrayFullsize = fullSize * 3;

            //create a Bitmap form the file and cast it to RGb          
            Bitmap sourceBitmap = new Bitmap(source);
            //resulting byte array created
            byteArray = new byte[byteArrayFullsize];

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    byteArray[byteArrayIndex] = pixelColor.R;
                    byteArray[byteArrayIndex + fullSize] = pixelColor.G;
                    byteArray[byteArrayIndex + 2 * fullSize] = pixelColor.B;
                    byteArrayIndex++;
                }
            }
            sourceBitmap.Dispose();
            return byteArray;
        }


        public static Image GetImageFromDoubleArrayColorImage(double[] source,
            int width, int height)
        {
            Color pixelColor;
            int arrayIndex = 0;
            // The source is read in three planes of fullSize each, so it must hold at least 3 *
            // width * height values.
            int fullSize = width * height;
            int red, green, blue;

            Bitmap resultingImage = new Bitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {

                    //Bound checking
                    red = (int)source[arrayIndex];
                    green = (int)source[arrayIndex + fullSize];
                    blue = (int)source[arrayIndex + 2 * fullSize];

                    // Each channel is truncated by the cast above, then clamped to 0..255 before
                    // FromArgb.
                    if (red > 255) red = 255;
                    if (red < 0) red = 0;
                    if (green > 255) green = 255;
                    if (green < 0) green = 0;
                    if (blue > 255) blue = 255;
                    if (blue < 0) blue = 0;

                    pixelColor = Color.FromArgb(red, green, blue);
                    resultingImage.SetPixel(x, y, pixelColor);
                    arrayIndex++;
                }
            }
            return resultingImage;
        }


        public static Image GetImageFromByteArrayColorImage(byte[] source,
            int width, int height)
        {
            Color pixelColor;
            int arrayIndex = 0;
            int fullSize = width * height;
            int red, green, blue;

            Bitmap resultingImage = new Bitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {

                    // The planes are read at the same offsets as GetByteArrayFromColorImage writes
                    // them, so a byte array from that method rebuilds the same pixels.
                    red = source[arrayIndex];
                    green = source[arrayIndex + fullSize];
                    blue = source[arrayIndex + 2 * fullSize];

                    pixelColor = Color.FromArgb(red, green, blue);
                    resultingImage.SetPixel(x, y, pixelColor);
                    arrayIndex++;
                }
            }
            return resultingImage;
        }


        //frrom colored JPG to three byte arrays
        public static void GetRGBArraysFromColorImage(Image source,
            out byte[] R, out byte[] G, out byte[] B)
        {
            Color pixelColor;
            int byteArrayIndex = 0;
            // Each of the three planes gets one entry per pixel, in the same row-major order as
            // the other extractors.
            int fullSize = source.Width * source.Height;

            //create a Bitmap form the file and cast it to RGB          
            Bitmap sourceBitmap = new Bitmap(source);
            //resulting byte array created
            R = new byte[fullSize];
            G = new byte[fullSize];
            B = new byte[fullSize];

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    R[byteArrayIndex] = pixelColor.R;
                    G[byteArrayIndex] = pixelColor.G;
                    B[byteArrayIndex] = pixelColor.B;
                    byteArrayIndex++;
                }
            }
            sourceBitmap.Dispose();
        }


        //frrom colored JPG to three double arrays
        public static void GetRGBArraysFromColorImage(Image source,
            out double[] R, out double[] G, out double[] B)
        {
            byte[] rb = null, gb = null, bb = null;
            // Reuses the byte extraction. Each plane is then handed to
            // ArrImage.ByteArrayToDoubleArray, whose output becomes the matching out array.
            GetRGBArraysFromColorImage(source, out rb, out gb, out bb);
            ArrImage.ByteArrayToDoubleArray(rb, out R);
            ArrImage.ByteArrayToDoubleArray(gb, out G);
            ArrImage.ByteArrayToDoubleArray(bb, out B);
        }


        public static Image GetImageFromRGBArrays(byte[] R, byte[] G, byte[] B,
            int width, int height)
        {
            Color pixelColor;
            int arrayIndex = 0;
            // R, G and B must each hold at least width * height entries; all three are read at the
            // same index.
            int fullSize = width * height;
            int red, green, blue;
            Bitmap resultingImage = new Bitmap(width, height);         

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {

                    red = R[arrayIndex];
                    green = G[arrayIndex];
                    blue = B[arrayIndex];

                    if (red > 255) red = 255;
                    if (red < 0) red = 0;
                    if (green > 255) green = 255;
                    if (green < 0) green = 0;
                    if (blue > 255) blue = 255;
                    if (blue < 0) blue = 0;


                    pixelColor = Color.FromArgb(red, green, blue);
                    resultingImage.SetPixel(x, y, pixelColor);
                    arrayIndex++;
                }
            }
            return resultingImage;
        }


        public static Image GetImageFromRGBArrays(double[] R, double[] G, double[] B,
            int width, int height)
        {
            byte[] rb=null, gb=null, bb=null;
            // Each double plane is turned into bytes by ArrImage.DoubleArrayToByteArray before the
            // byte overload builds the image. Any rounding or range handling of the doubles
            // happens in that helper.
            ArrImage.DoubleArrayToByteArray(R, ref rb);
            ArrImage.DoubleArrayToByteArray(G, ref gb);
            ArrImage.DoubleArrayToByteArray(B, ref bb);
            return GetImageFromRGBArrays(rb, gb, bb, width, height);

        }

        public static void GetYCbCrArraysFromColorImage(Image source,
            out byte[] Y, out byte[] Cb, out byte[] Cr)
        {

            // The three output planes are allocated before the Bitmap copy and filled in row-major
            // order.
            int fullSize = source.Width * source.Height;

            Y = new byte[fullSize];
            Cb = new byte[fullSize];
            Cr = new byte[fullSize];

            byte r, g, b;
            Color pixelColor;
            int byteArrayIndex = 0;

            //create a Bitmap form the file and cast it to RGB          
            Bitmap sourceBitmap = new Bitmap(source);

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    pixelColor = sourceBitmap.GetPixel(x, y);
                    r = pixelColor.R;
                    g = pixelColor.G;
                    b = pixelColor.B;

                    //from http://en.wikipedia.org/wiki/YCbCr
                    Y[byteArrayIndex] = (byte)(0.299 * r + 0.587 * g + 0.114 * b);
                    // The coefficients are the full-range form with chroma centred on 128. The
                    // casts truncate rather than round: pure red (255, 0, 0) gives Y = 76.245 →
                    // 76, Cb = 84.98 → 84 and Cr = 255.5 → 255.
                    Cb[byteArrayIndex] = (byte)(-0.1687 * r - 0.3313 * g + 0.5 * b + 128);
                    Cr[byteArrayIndex] = (byte)(0.5 * r - 0.4187 * g - 0.0813 * b + 128);
                    byteArrayIndex++;
                }
            }
            sourceBitmap.Dispose();

        }

        public static void GetYCbCrArraysFromColorImage(Image source,
            out double[] Y, out double[] Cb, out double[] Cr)
        {
            byte[] yb=null, cbb=null, crb=null;
            // Reuses the byte conversion, so Y, Cb and Cr are already truncated to whole numbers
            // before ArrImage.ByteArrayToDoubleArray widens them.
            GetYCbCrArraysFromColorImage(source, out yb, out cbb, out crb);
            ArrImage.ByteArrayToDoubleArray(yb, out Y);
            ArrImage.ByteArrayToDoubleArray(cbb, out Cb);
            ArrImage.ByteArrayToDoubleArray(crb, out Cr);
        }
       
        public static Image GetImageFromYCbCrArrays(byte[] Y, byte[] Cb, byte[] Cr,
            int width, int height)
        {
            Color pixelColor;
            int arrayIndex = 0;
            // The Y, Cb and Cr planes are read at the same index, so each must hold at least width
            // * height entries.
            int fullSize = width * height;
            int red, green, blue;
            Bitmap resultingImage = new Bitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {

                    //from the definition in
                    //http://en.wikipedia.org/wiki/YCbCr
                    red = (int)(Y[arrayIndex] + 1.402 * (Cr[arrayIndex] - 128));
                    // This inverts the forward transform in GetYCbCrArraysFromColorImage.
                    // Continuing the pure red example (76, 84, 255): red = 76 + 1.402 * 127 =
                    // 254.05 → 254, and green = 76 + 15.14 − 90.70 = 0.45 → 0.
                    green = (int)(Y[arrayIndex] - 0.34414 * (Cb[arrayIndex] - 128) -
                        0.71414 * (Cr[arrayIndex] - 128));
                    // With Cb = 84, blue = 76 − 1.772 * 44 = −1.97, which the cast turns into −1.
                    // Truncation in both directions is why the round trip of (255, 0, 0) comes
                    // back as (254, 0, 0).
                    blue = (int)(Y[arrayIndex] + 1.772 * (Cb[arrayIndex] - 128));

                    //bounding check
                    if (red > 255) red = 255;
                    // Clamping is needed here because the inverse transform can leave 0..255, as
                    // in the −1 blue value above, and FromArgb would reject it.
                    if (red < 0) red = 0;
                    if (green > 255) green = 255;
                    if (green < 0) green = 0;
                    if (blue > 255) blue = 255;
                    if (blue < 0) blue = 0;

                    pixelColor = Color.FromArgb(red, green, blue);
                    resultingImage.SetPixel(x, y, pixelColor);
                    arrayIndex++;
                }
            }
            return resultingImage;
        }

        public static Image GetImageFromYCbCrArrays(double[] Y, double[] Cb, double[] Cr,
            int width, int height)
        {
            byte[] yb=null, cbb=null, crb=null;
            // Each double plane becomes bytes through ArrImage.DoubleArrayToByteArray, then the
            // byte overload does the inverse transform and clamping.
            ArrImage.DoubleArrayToByteArray(Y, ref yb);
            ArrImage.DoubleArrayToByteArray(Cb, ref cbb);
            ArrImage.DoubleArrayToByteArray(Cr, ref crb);
            return GetImageFromYCbCrArrays(yb, cbb, crb, width, height);
        }
    }
}
