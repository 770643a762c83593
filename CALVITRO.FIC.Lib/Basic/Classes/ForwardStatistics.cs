using System;
using System.Drawing;
using CALVITRO.FIC.Lib.Basic.ArrayOps;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// statistic informations about the forward statistics
    /// (in practice is means informations about FT or Imaging)
    /// </summary>
    public class ForwardStatistics : ProceedStatistics
    {
        private int _OriginLength;
        /// <summary>
        /// length of origin file in bytes
        /// </summary>
        public int OriginLength
        {
            get { return _OriginLength; }
            internal set { _OriginLength = value; }
        }

        private int _CompressedLength;
        /// <summary>
        /// lentgh of components file in bytes
        /// </summary>
        public int CompressedLength
        {
            get { return _CompressedLength; }
            internal set { _CompressedLength = value; }
        }

        /// <summary>
        /// compress ratio (CompressedLength/OriginLength)
        /// smaller is better
        /// </summary>
        public double CompressRatio
        {
            get
            {
                // A zero OriginLength returns 0 rather than dividing by zero.
                if (OriginLength == 0) return 0;
                else return (double)CompressedLength / OriginLength;
            }
        }

        public ForwardStatistics(string description)
            : base(description + " - forward calculation statistics") { }

        public ForwardStatistics(string description, DateTime startTime, DateTime finishTime, Image sourceImage, byte[] resultComponents)
            : base(description + " - forward calculation statistics", startTime, finishTime)
        {
            // Counts 3 bytes per pixel, as ImageToComponents does.
            OriginLength = sourceImage.Width * sourceImage.Height * 3;
            CompressedLength = resultComponents.Length;
        }

        public ForwardStatistics(string description, DateTime startTime, DateTime finishTime, int sourceImageBytesSize, int resultComponentsByteSize)
            : base(description + " - forward calculation statistics", startTime, finishTime)
        {
            OriginLength = sourceImageBytesSize;
            CompressedLength = resultComponentsByteSize;
        }

    }
}
