using System;

namespace CALVITRO.FUZLib
{
    /// <summary>
    /// Mutable value type, so copies are independent. A default instance has Total 0 and
    /// ComponentCount 0.
    /// </summary>
    public struct MeasureOfDegradation
    {
        /// <summary>
        /// This paramteres is a measure of the sum of the parameters. 
        /// This usually means the difference between the images.
        /// </summary>
        public Double Total;

        /// <summary>
        /// The image count taken in the account.
        /// </summary>
        public Int32 ComponentCount;

        private const string TOT_FORMAT = "# ##0.000";
        private const string NORM_FORMAT = "0.000 000 000 000";

        /// <summary>
        /// Returns the normalized Measure of Degredation (Total / Count).
        /// </summary>
        public Double Normalized
        {
            get
            {
                // This is double division, so a ComponentCount of 0 gives NaN or infinity rather
                // than throwing.
                return Total / ComponentCount;
            }
        }

        /// <summary>
        /// Creates a new Measure of Degradation variable.
        /// </summary>
        /// <param name="total">Subjective homoginity value.</param>
        /// <param name="componentCount">The number of iamges taken into cosnideration.</param>
        public MeasureOfDegradation(double total, int componentCount)
        {
            this.Total = total;
            this.ComponentCount = componentCount;
        }

        /// <summary>
        /// Creates a new instance, calculating the Measure of Degradation.
        /// </summary>
        /// <param name="total">The total value.</param>
        /// <param name="componentCount">The number of images taken into consideration.</param>
        public static MeasureOfDegradation Calculate(Double total, Int32 componentCount)
        {
            return new MeasureOfDegradation(total,componentCount);
        }

        public static MeasureOfDegradation operator +(MeasureOfDegradation a, MeasureOfDegradation b)
        {
            // Totals and counts are summed separately, so the average is weighted by count. For
            // example, (1.0, 1) + (9.0, 3) gives (10.0, 4) with an average of 2.5, not the mean of
            // 1 and 3, which is 2.
            MeasureOfDegradation result = new MeasureOfDegradation(a.Total + b.Total, a.ComponentCount + b.ComponentCount);
            return result;
        }

        public override string ToString()
        {
            // Normalized is recomputed here, so a zero count prints NaN or infinity in the
            // average.
            return "MOD total: " + Total.ToString(TOT_FORMAT) + "-- aver:" + Normalized.ToString(NORM_FORMAT);
        }
    }
}
