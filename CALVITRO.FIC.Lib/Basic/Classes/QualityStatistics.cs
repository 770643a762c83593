using System;
using System.Drawing;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// informations about the image quality 
    /// 
    /// 2 images are compared numericaly with ignorance
    /// of borders (there is many problem with borber phenomena
    /// in transformation procedings)
    /// </summary>
    public class QualityStatistics : Statistics
    {
        double _AverageError;
        /// <summary>
        /// average error between source and target images
        /// (it includes borders as well)
        /// </summary>
        public double AverageError
        {
            get { return _AverageError; }
            private set { _AverageError = value; }
        }
        double _AverageErrorTrimmed;
        /// <summary>
        /// average error between source and target images
        /// (ignores borders)
        /// </summary>
        public double AverageErrorTrimmed
        {
            get { return _AverageErrorTrimmed; }
            private set { _AverageErrorTrimmed = value; }
        }

        double _MaxError;
        /// <summary>
        /// maximum error of image 
        /// (it includes borders as well)
        /// </summary>
        public double MaxError
        {
            get { return _MaxError; }
            private set { _MaxError = value; }
        }

        double _MaxErrorTrimmed;
        /// <summary>
        /// maximum error of image 
        /// (ignores borders)
        /// </summary>
        public double MaxErrorTrimmed
        {
            get { return _MaxErrorTrimmed; }
            private set { _MaxErrorTrimmed = value; }
        }

        double _MinError;
        /// <summary>
        /// minimum error of image 
        /// (it includes borders as well)
        /// </summary>
        public double MinError
        {
            get { return _MinError; }
            private set { _MinError = value; }
        }

        double _MinErrorTrimmed;
        /// <summary>
        /// minimum error of image 
        /// (ignores borders)
        /// </summary>
        public double MinErrorTrimmed
        {
            get { return _MinErrorTrimmed; }
            private set { _MinErrorTrimmed = value; }
        }

        double _RMSE;
        /// <summary>
        /// Root Mean Square Error
        /// 
        /// (it includes borders as well)
        /// </summary>
        public double RMSE
        {
            get { return _RMSE; }
            set { _RMSE = value; }
        }

        double _RMSETrimmed;
        /// <summary>
        /// Root Mean Square Error
        /// 
        /// (ignores borders)
        /// </summary>
        public double RMSETrimmed
        {
            get { return _RMSETrimmed; }
            set { _RMSETrimmed = value; }
        }


        double _PNSR;
        /// <summary>
        /// Pick signal noise ratio
        /// 
        /// (it includes borders as well)
        /// </summary>
        public double PNSR
        {
            get { return _PNSR; }
        }

        double _PNSRTrimmed;
        /// <summary>
        /// Pick signal noise ratio
        /// 
        /// (ignores borders)
        /// </summary>
        public double PNSRTrimmed
        {
            get { return _PNSRTrimmed; }
        }

        public QualityStatistics(string description, Image source, Image restored)
            : base(description + " - quality statistics")
        {
            MinError = double.MaxValue;
            MinErrorTrimmed = double.MaxValue;

            double avrgErr = 0;
            double avrgTrim = 0;
            int trimmedCount = 0;

            double[] arrSrc = ImageToArrayProcessor.GetDoubleArrayFromColorImage(source);
            double[] arrTrgt = ImageToArrayProcessor.GetDoubleArrayFromColorImage(restored);

            for (int i = 0; i < arrSrc.Length; i++)
            {
                double actualError = Math.Abs(arrSrc[i] - arrTrgt[i]);

                if (!IsBorder(i, source.Width, source.Height))
                {
                    trimmedCount++;
                    MinErrorTrimmed = Math.Min(MinErrorTrimmed, actualError);
                    MaxErrorTrimmed = Math.Max(MaxErrorTrimmed, actualError);
                    avrgTrim += actualError;
                }

                MinError = Math.Min(MinError, actualError);
                MaxError = Math.Max(MaxError, actualError);

                avrgErr += actualError;
            }

            avrgErr /= arrSrc.Length;
            avrgTrim /= trimmedCount;

            AverageError = avrgErr;
            AverageErrorTrimmed = avrgTrim;

            //RMSE
            CalculateRMSE(arrSrc, arrTrgt, source.Width, source.Height, out _RMSE, out _RMSETrimmed);

            //PNSR
            CalculatePNSR(RMSE, RMSETrimmed, out _PNSR, out _PNSRTrimmed);
        }


        /// <summary>
        /// Tells whether a value of the planar R, G, B array belongs to a pixel on the image's
        /// outer row or column.
        /// </summary>
        private static bool IsBorder(int index, int width, int height)
        {
            int pixel = index % (width * height);
            int x = pixel % width;
            int y = pixel / width;
            return x == 0 || y == 0 || x == width - 1 || y == height - 1;
        }

        private static void CalculateRMSE(double[] source, double[] target, int width, int height, out double rmse, out double rmseTrimmed)
        {
            double error = 0;
            double trimError = 0;
            int trimmedCount = 0;
            for (int i = 0; i < source.Length; i++)
            {
                error += Math.Pow(source[i] - target[i], 2);

                if (!IsBorder(i, width, height))
                {
                    trimmedCount++;
                    trimError += Math.Pow(source[i] - target[i], 2);
                }
            }

            error /= source.Length;
            trimError /= trimmedCount;

            rmse = Math.Sqrt(error);
            rmseTrimmed = Math.Sqrt(trimError);
        }

        private static void CalculatePNSR(double[] source, double[] target, int width, int height, out double pnsr, out double pnsrTrimmed)
        {
            double rmse, rmseTrim;
            CalculateRMSE(source, target, width, height, out rmse, out rmseTrim);
            CalculatePNSR(rmse, rmseTrim, out pnsr, out pnsrTrimmed);
        }

        private static void CalculatePNSR(double rmse, double rmseTrimmed, out double pnsr, out double pnsrTrimmed)
        {
            double tmp = 255 / rmse;
            pnsr = 20 * Math.Log10(tmp);

            tmp = 255 / rmseTrimmed;
            pnsrTrimmed = 20 * Math.Log10(tmp);
        }
    }
}
