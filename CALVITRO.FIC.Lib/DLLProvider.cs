using System;
using CALVITRO.FTransformDLLProxy;

namespace CALVITRO.FIC.Lib
{
    /// <summary>
    /// provides the way for accessing FTransformDLL
    /// 
    /// main difference against FTransformDLLProxy
    /// is standard error message for the way how to make
    /// DLL accessible if file not exists
    /// (with special regard for being accessible
    /// through web service)
    /// </summary>
    public class DLLProvider
    {
        /// <summary>
        /// Folders searched for the native library after the start-up folder. Each entry ends with
        /// a backslash so a file name can be appended directly.
        /// </summary>
        private static string[] otherDLLPaths = { 
                @"C:\Documents and Settings\Belrodor Lansarex\My Documents\Visual Studio 2008\Projects\FIC\CALVITRO.FIC.Lib\DLLSource\", //rozvoj
                @"..\..\..\CALVITRO.FIC.Lib\DLLSource\" //home nbook
        };

        /// <summary>
        /// Stays empty until the static constructor has run MakeDLLAccessible.
        /// </summary>
        private static String _DLLFilePath = "";

        public static String DLLFilePath
        {
            get { return DLLProvider._DLLFilePath; }
        }

        /// <summary>
        /// Runs once before any static member is first used, so every wrapper below finds the
        /// native library already located.
        /// </summary>
        static DLLProvider()
        {
            MakeDLLAccessible();
        }

        /// <summary>
        /// provides direct (one-dimensional) fuzzy transformation
        /// upon data where width (in pixels) of points of base can be varied
        /// (FTDLL/FtransformByte.dll/ImageFTByte)
        /// </summary>
        /// <param name="dataArray">array of byte</param>
        /// <param name="pointsPerBase">one of {2,3,4, 5, 6,7 } width at pixels of points of base</param>
        /// <returns></returns>
        public static byte[] DirectFuzzyTransformation(byte[] dataArray, int pointsPerBase)
        {
            // No check is made on pointsPerBase here. Any range rule is left to the native side.
            byte[] ret = FTransformByte.DirectFuzzyTransformation(dataArray, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// provides direct (two-dimensional) fuzzy transformation
        /// upon data where width (in pixels) of points of base can be varied
        /// (FTDLL/FtransformByte.dll/ImageFTByte2D_2)
        /// </summary>
        /// <param name="dataArray">array of byte</param>
        /// <param name="rows">number of rows in data</param>
        /// <param name="columns">number of colums in data</param>
        /// <param name="pointsPerBase">one of {2,3,4, 5, 6,7 } width at pixels of points of base</param>
        /// <returns></returns>
        public static byte[] DirectFuzzyTransformation2D(byte[] dataArray, int rows, int columns, int pointsPerBase)
        {
            byte[] ret = FTransformByte.DirectFuzzyTransformation2DByPointsPerBase(dataArray, rows, columns, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// provides direct (two-dimensional) fuzzy transformation
        /// (FTDLL/FtransformByte.dll/FTransform2d)
        /// </summary>
        /// <param name="dataArray">array of bytes to be FT</param>
        /// <param name="rows">number of rows in data</param>
        /// <param name="columns">number of colums in data</param>
        /// <param name="numberOfComponentsPerDimension">must be number in range 2 - 11</param>
        /// <returns></returns>
        public static byte[] DirectFuzzyTransformation2DByNumberOfComponents(byte[] dataArray, int rows, int columns, int numberOfComponentsPerDimension)
        {
            // The byte overload widens each byte to double, runs the double transform, and narrows
            // the result back. The (byte) cast keeps no clamping, so values outside 0..255 do not
            // saturate.
            byte[] bRet;

            double[] dblData = new double[dataArray.Length];
            for (int i = 0; i < dataArray.Length; i++)
                dblData[i] = dataArray[i];

            double[] dblRet = DirectFuzzyTransformation2DByNumberOfComponents(dblData, rows, columns, numberOfComponentsPerDimension);

            bRet = new byte[dblRet.Length];
            for (int i = 0; i < bRet.Length; i++)
                bRet[i] = (byte)dblRet[i];

            return bRet;
        }

        /// <summary>
        /// provides direct (two-dimensional) fuzzy transformation
        /// (FTDLL/FtransformByte.dll/FTransform2d)
        /// </summary>
        /// <param name="dataArray">array of bytes to be FT</param>
        /// <param name="rows">number of rows in data</param>
        /// <param name="columns">number of colums in data</param>
        /// <param name="numberOfComponentsPerDimension">must be number in range 2 - 11</param>
        /// <returns></returns>
        public static double[] DirectFuzzyTransformation2DByNumberOfComponents(double[] dataArray, int rows, int columns, int numberOfComponentsPerDimension)
        {
            // Only the lower bound of 2 is enforced here. The upper bound of 11 given in the
            // summary is not checked in this method.
            if (numberOfComponentsPerDimension < 2)
                throw new ArgumentException("Number of components per dimension must be >= 2!", "numberOfComponentsPerDimension");

            double[] ret = CALVITRO.FTransformDLLProxy.FTransformDouble.DirectFuzzyTransformation2DByNumberOfComponents(dataArray, rows, columns, numberOfComponentsPerDimension);
            return ret;
        }

        /// <summary>
        /// provides inversed fuzzy transformation
        /// for parameters passed by method DirectFuzzyTransformation
        /// (result can be some image)
        /// (FTDLL/FtransformByte.dll/InverseImageFTByte)
        /// </summary>
        /// <param name="dataArray"></param>
        /// <param name="pointsPerBase"></param>
        /// <param name="fromValue">start index in result data (int byte[fromValue - toValue])</param>
        /// <param name="toValue">end index in result data</param>
        /// <returns></returns>
        public static byte[] InverseFuzzyTransformation(byte[] componentsArray, int pointsPerBase, int fromValue, int toValue)
        {
            if (toValue <= fromValue)
                throw new ArgumentException("toValue must be greater than fromValue");

            byte[] ret = FTransformByte.InverseFuzzyTransformation(componentsArray, pointsPerBase, fromValue, toValue);
            return ret;
        }

        /// <summary>
        /// provides inversed fuzzy transformation
        /// for parameters passed by method DirectFuzzyTransformation2D
        /// (result can be some image)
        /// (FTDLL/FtransformByte.dll/InverseImageFTByte2D)
        /// </summary>
        /// <param name="componentsArray"></param>
        /// <param name="resultImageArraySize"></param>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="pointsPerBase"></param>
        /// <returns></returns>
        public static byte[] InverseFuzzyTransformation2D(byte[] componentsArray, int resultImageArraySize, int rows, int columns, int pointsPerBase)
        {
            byte[] ret = FTransformByte.InverseFuzzyTransformation2DByPointsPerBase(componentsArray, resultImageArraySize, rows, columns, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// provides inversed fuzzy transformation
        /// for parameters passed by method DirectFuzzyTransformation
        /// (result can be some image)
        /// (FTDLL/FtransformByte.dll/InversedFTransform2d)
        /// </summary>
        /// <param name="componentsArray"></param>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static byte[] InverseFuzzyTransformation2DByNumberOfComponents(byte[] componentsArray, int rows, int columns)
        {
            byte[] bRet;

            double[] dblComponentData = new double[componentsArray.Length];
            for (int i = 0; i < componentsArray.Length; i++)
                dblComponentData[i] = componentsArray[i];

            double[] dRet = DLLProvider.InverseFuzzyTransformation2DByNumberOfComponents(dblComponentData, rows, columns);

            bRet = new byte[dRet.Length];
            for (int i = 0; i < bRet.Length; i++)
                bRet[i] = (byte)dRet[i];

            return bRet;
        }


        /// <summary>
        /// provides inversed fuzzy transformation
        /// for parameters passed by method DirectFuzzyTransformation
        /// </summary>
        /// <param name="componentsArray"></param>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static double[] InverseFuzzyTransformation2DByNumberOfComponents(double[] componentsArray, int rows, int columns)
        {
            int bufferSize = rows * columns;
            double[] dRet;
            // The component count must be a perfect square, one side per dimension. For example 16
            // components give a square root of 4 and pass, while 15 give about 3.87 and throw.
            double tmp = Math.Sqrt(componentsArray.Length);

            if (Math.Ceiling(tmp) != tmp)
                throw new ArgumentException("Component array size must be a square power.", "componentArray");

            // The output length passed to the proxy is rows * columns. For example 64 rows by 48
            // columns gives 3072 values.
            dRet = CALVITRO.FTransformDLLProxy.FTransformDouble.InverseFuzzyTransformation2DByNumberOfComponents(componentsArray, bufferSize, rows, columns);
            return dRet;
        }


        /// <summary>
        /// provides filtration of components where most of components greater than zero
        /// (FTDLL/FtransformByte.dll/FT)
        /// </summary>
        /// <param name="dataArray"></param>
        /// <param name="pointsPerBase"></param>
        /// <returns></returns>
        public static int ImageFTFilter(byte[] dataArray, int rows, int cols, int pointsPerBase)
        {
            int ret = FTransformByte.ImageFTFilter(dataArray, rows, cols, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// provides number of resulting components with byte type
        /// </summary>
        /// <param name="dataArraySize">number of bytes array being FT</param>
        /// <param name="pointsPerBase">degree of interpolation</param>
        /// <returns></returns>
        public static int CountNumberOfComponents(int dataArraySize, int pointsPerBase)
        {
            int ret = FTransformByte.CountNumberOfComponents(dataArraySize, pointsPerBase);
            return ret;
        }


        /// <summary>
        /// provides number of resulting components with byte type
        /// </summary>
        /// <param name="rows">number rows</param>
        /// <param name="cols">number of columns</param>
        /// <param name="pointsPerBase">degree of interpolation</param>
        /// <returns></returns>
        public static int CountNumberOfComponents2D(int rows, int cols, int pointsPerBase)
        {
            int ret = FTransformByte.CountNumberOfComponents2D(rows, cols, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// makes Dll files accessible for processing 
        /// 
        /// 1) url "../DLLSource/" (proof of interruption)
        /// 2) StartupPath of calling project
        /// 3) loading something for test
        /// </summary>
        private static void MakeDLLAccessible()
        {
            // Searches the start-up folder of the hosting application first, then the paths in
            // otherDLLPaths. The found path is kept in DLLFilePath.
            _DLLFilePath = AccessManager.MakeDLLAccessable(System.Windows.Forms.Application.StartupPath, DLLProvider.otherDLLPaths);
        }
    }
}
