using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CALVITRO.FTransformDLLProxy;

namespace CALVITRO.FIC.Lib.Basic.ArrayOps
{
    /// <summary>
    /// provides complementary operations on image
    /// </summary>
    public static class ArrImage
    {
        /// <summary>
        /// converts double array with elements being in interval (0;255)
        /// to array with elements being in interval (0;1)
        /// </summary>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public static void ConvertDoubleArray0_255IntervalTo0_1Interval(double[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Values are scaled in place. For example 255 becomes 1 and 51 becomes 0.2.
                data[i] = data[i] / 255;
            }
        }


        /// <summary>
        /// converts double array with elements being in interval (0;1)
        /// to double array with elements being in interval (0; 255)
        /// </summary>
        /// <param name="data"></param>
        public static void ConvertDoubleArray0_1IntervalTo0_255Interval(double[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i] * 255;
            }
        }


        /// <summary>
        /// stores double array to text file
        /// (one value per line)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="file"></param>
        public static void SaveDoubleArrayToFile(double[] data, string file)
        {
            // Overwrites the file. The fixed format string uses the culture's decimal separator.
            StreamWriter sw = new StreamWriter(file, false);
            for (int i = 0; i < data.Length; i++)
            {
                sw.WriteLine(data[i].ToString("0.0000000"));
            }
            sw.Close();
        }


        /// <summary>
        /// converts double array (with elements gratter than 0) to
        /// byte array
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void DoubleArrayToByteArray(double[] source, ref byte[] target)
        {
            target = new byte[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                // Values are clamped to 0..255 and otherwise truncated. For example 12.9 becomes
                // 12 and 300 becomes 255.
                if (source[i] > 255)
                    target[i] = 255;
                else if (source[i] < 0)
                    target[i] = 0;
                else
                    target[i] = (byte) source[i];
            }
        }

        /// <summary>
        /// converts byte array to double array
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void ByteArrayToDoubleArray(byte[] source, out double[] target)
        {
            target = new double[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                target[i] = source[i];
            }
        }


        /// <summary>
        /// get gray value from rgb color vector
        /// 
        /// (R+G+B)/3
        /// (0-255)
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static int ColorToGray(Color color)
        {
            double ret;

            ret = color.R;
            ret += color.G;
            ret += color.B;
            // This is an unweighted mean, truncated. For example R=10, G=20, B=31 gives 61/3,
            // which becomes 20.
            ret /= 3;

            return (int)ret;
        }

        /// <summary>
        /// gives Color object according to the integer number
        /// of grey color
        /// 
        /// note for this occasion R G B are holded as one number
        /// </summary>
        /// <param name="grayVal"></param>
        /// <returns></returns>
        private static Color GrayIntToColor(int grayVal)
        {
            return Color.FromArgb(grayVal, grayVal, grayVal);
        }

        /// <summary>
        /// returns constructed image in grayscale mode
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Image ConvertImageToGrayScale(Image source)
        {
            Color clr;
            int gray;
            // GetPixel and SetPixel are called once per pixel. The result is a new bitmap with the
            // default 32bpp ARGB format.
            Bitmap bmp = new Bitmap(source);
            Bitmap rbmp = new Bitmap(bmp.Width, bmp.Height);

            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    clr = bmp.GetPixel(x, y);
                    gray = ColorToGray(clr);
                    rbmp.SetPixel(x, y, GrayIntToColor(gray));
                }
            }
            bmp.Dispose();
            return rbmp;
        }
    }
}
