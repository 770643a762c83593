using System;
using System.Collections.Generic;

namespace CALVITRO.FIC.Lib.Basic.ArrayOps
{
    /// <summary>
    /// complementary operations on array of bytes
    /// </summary>
    public class ArrOperator
    {
        /// <summary>
        /// inserts parameter values in field sourceArray
        /// into parameter targetArray from index startIndex
        /// </summary>
        /// <param name="sourceArray"></param>
        /// <param name="targetArray"></param>
        /// <param name="startIndex"></param>
        public static void InsertToArray(List<byte> list, ref byte[] targetArray, int startIndex)
        {
            InsertToArray(list.ToArray(), ref targetArray, startIndex);
        }

        /// <summary>
        /// inserts parameter values in field sourceArray
        /// into parameter targetArray from index startIndex
        /// </summary>
        /// <param name="sourceArray"></param>
        /// <param name="targetArray"></param>
        /// <param name="startIndex"></param>
        public static void InsertToArray(byte[] sourceArray, ref byte[] targetArray, int startIndex)
        {
            byte[] ret = new byte[sourceArray.Length + targetArray.Length];

            // startIndex must lie in 0..targetArray.Length. The result is a new array, so
            // references to the old array still see the old data.
            Array.Copy(targetArray, 0, ret, 0, startIndex);
            Array.Copy(sourceArray, 0, ret, startIndex, sourceArray.Length);
            Array.Copy(targetArray, startIndex, ret, startIndex + sourceArray.Length, targetArray.Length - startIndex);

            targetArray = ret;
        }

        /// <summary>
        /// removes bytes from array from startIndex from ret to ret.Length
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static void RemoveFromArray(ref byte[] array, int startIndex)
        {
            RemoveFromArray(ref array, startIndex, array.Length - startIndex);
        }

        public static void RemoveFromArray(ref byte[] array, int startIndex, int length)
        {
            byte[] removedPart;
            RemoveFromArray(ref array, startIndex, length, out removedPart);
        }

        /// <summary>
        /// removes part of the one array to the another
        /// from startIndex with length
        /// (it must be in confines)
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <param name="removed"></param>
        public static void RemoveFromArray(ref byte[] array, int startIndex, int length, out byte[] removedPart)
        {
            removedPart = new byte[length];
            byte[] arrayStart = new byte[startIndex];
            // startIndex + length must not exceed array.Length, or this size goes negative and
            // throws.
            byte[] arrayEnd = new byte[array.Length - (length + startIndex)];
            byte[] retArray = new byte[array.Length - length];

            //copy removed part to seperate array removedPart
            Array.Copy(array, startIndex, removedPart, 0, length);
            //copy part from start to lenght - 1
            Array.Copy(array, 0, arrayStart, 0, startIndex);
            //copy part from lenght + 1 to end
            Array.Copy(array, startIndex + length, arrayEnd, 0, array.Length - (startIndex + length));
            //join this two array parts to one
            Array.Copy(arrayStart, 0, retArray, 0, arrayStart.Length);
            Array.Copy(arrayEnd, 0, retArray, arrayStart.Length, arrayEnd.Length);

            array = retArray;
        }

        /// <summary>
        /// join arrays to one and includes information
        /// about positions and size of each to array
        /// 
        /// rules:
        /// 1) first two bytes are number of arrays joined
        /// 2) next next block containts length information about each of arrays joint
        ///    being 3 bytes per one array
        /// 3) arrays following
        /// </summary>
        /// <param name="arrayList"></param>
        /// <returns></returns>
        public static void JoinArrays(out byte[] result, bool includeLengthInfo, params Array[] arrayList)
        {
            int size = 0;
            foreach (Array a in arrayList)
                size += a.Length;

            //more of array size info
            if (includeLengthInfo)
            {
                // Adds 3 bytes for each array's length plus 2 for the count. For example two
                // arrays of 5 and 7 bytes give 12 + 6 + 2 = 20 bytes.
                size += 3 * arrayList.Length;
                size += 2;
            }

            result = new byte[size];

            int positionIndex = 0;

            //count and length of arrays
            if (includeLengthInfo)
            {
                ArrConverter.IntTo2ByteArray(ref result, ref positionIndex, arrayList.Length);
                foreach (Array a in arrayList)
                    ArrConverter.IntTo3ByteArray(ref result, ref positionIndex, a.Length);
            }

            foreach (Array a in arrayList)
            {
                Array.Copy(a, 0, result, positionIndex, a.Length);
                positionIndex += a.Length;
            }
        }

        /// <summary>
        /// split joint arrays to seperated arrays by JoinArrays method
        /// </summary>
        /// <param name="arrayList"></param>
        public static byte[][] SplitArrays(byte[] source)
        {
            List<byte[]> ret = new List<byte[]>();

            int positionIndex = 0;
            // This expects the layout written with includeLengthInfo true. Each length is limited
            // to the 3-byte range.
            int arraysSize = ArrConverter.IntFrom2ByteArray(source, ref positionIndex);

            List<int> arrayLengths = new List<int>();
            //array lenghts
            for (int i = 0; i < arraysSize; i++)
            {
                arrayLengths.Add(ArrConverter.IntFrom3ByteArray(source, ref positionIndex));
            }

            for (int i = 0; i < arraysSize; i++)
            {
                byte[] y = new byte[arrayLengths[i]];
                Array.Copy(source, positionIndex, y, 0, arrayLengths[i]);
                positionIndex += arrayLengths[i];
                ret.Add(y);
            }
            return ret.ToArray();
        }
    }
}
