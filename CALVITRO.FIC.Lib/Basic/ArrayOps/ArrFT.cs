using System;
using CALVITRO.FTransformDLLProxy;

namespace CALVITRO.FIC.Lib.Basic.ArrayOps
{
    /// <summary>
    /// provides complementary fuzzy transformation
    /// for Arr
    /// </summary>
    public static class ArrFT
    {
        /// <summary>
        /// provides fuzzy transformation for source array
        /// 
        /// if source array is not compliant with convertBeforeFTToNSteps 
        /// Exception is thrown because of input array must be divided by convertBeforeFTToNSteps
        /// getting zero reminder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pointsPerBase"></param>
        /// <returns></returns>
        public static Byte[] ByteArrayToFT(Byte[] source, int pointsPerBase)
        {
            // This only forwards to DLLProvider. Any divisibility requirement described above is
            // enforced by the native call, not here.
            Byte[] ret = DLLProvider.DirectFuzzyTransformation(source, pointsPerBase);
            return ret;
        }

        /// <summary>
        /// get data back from fuzzy transformation
        /// </summary>
        /// <param name="components"></param>
        /// <param name="pointsPerBase"></param>
        /// <param name="fromValue"></param>
        /// <param name="toValue"></param>
        /// <returns></returns>
        public static Byte[] IFTToByteArray(Byte[] components, int pointsPerBase, int fromValue, int toValue)
        {
            // The result covers indexes fromValue up to toValue. DLLProvider throws unless toValue
            // is greater than fromValue.
            Byte[] ret = DLLProvider.InverseFuzzyTransformation(components, pointsPerBase, fromValue, toValue);
            return ret;
        }
    }
}
