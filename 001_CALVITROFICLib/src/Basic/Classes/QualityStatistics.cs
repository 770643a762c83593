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

            double[] arrSrc = ImageToArrayProcessor.GetDoubleArrayFromColorImage(source);
            double[] arrTrgt = ImageToArrayProcessor.GetDoubleArrayFromColorImage(restored);

            for (int i = 0; i < arrSrc.Length; i++)
            {
                double actualError = Math.Abs(arrSrc[i] - arrTrgt[i]);

                if ((i != 0) && (i != arrSrc.Length - 1))
                {
                    MinErrorTrimmed = Math.Min(MinErrorTrimmed, actualError);
                    MaxErrorTrimmed = Math.Max(MaxErrorTrimmed, actualError);
                    avrgTrim += actualError;
                }

                MinError = Math.Min(MinError, actualError);
                MaxError = Math.Max(MaxError, actualError);

                avrgErr += actualError;
            }

            avrgErr /= arrSrc.Length;
            avrgTrim /= arrSrc.Length - 2;

            AverageError = avrgErr;
            AverageErrorTrimmed = avrgTrim;

            //RMSE
            CalculateRMSE(arrSrc, arrTrgt, out _RMSE, out _RMSETrimmed);

            //PNSR
            CalculatePNSR(RMSE, RMSETrimmed, out _PNSR, out _PNSRTrimmed);
        }


        private static void CalculateRMSE(double[] source, double[] target, out double rmse, out double rsmeTrimmed)
        {
            double error = 0;
            double trimError = 0;
            for (int i = 0; i < source.Length; i++)
            {
                error += Math.Pow(source[i] - target[i], 2);

                if (i > 0 && i < source.Length - 1)
                    trimError += Math.Pow(source[i] - target[i], 2);
            }

            error /= source.Length;
            trimError /= source.Length - 2;

            rmse = Math.Sqrt(error);
            rsmeTrimmed = Math.Sqrt(trimError);
        }

        private static void CalculatePNSR(double[] source, double[] target, out double pnsr, out double pnsrTrimmed)
        {
            double rmse, rmseTrim;
            CalculateRMSE(source, target, out rmse, out rmseTrim);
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
