using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALVITRO.FIC.Lib.Basic.ArrayOps
{
    /// <summary>
    /// Class with static methods to convert to and from simple and complex data type
    /// to and from byte arrays.
    /// </summary>
    public static class ArrConverter
    {
        private const int INT1_MAX = 255;
        private const int INT2_MAX = 65535;
        private const int INT3_MAX = 16777215;
        private const long INT4_MAX = 4294967295;
        private const int INT3_LENGTH = 3;


        /// <summary>
        /// Create int32 value from byte array, array[startIndex] must be the 
        /// most significant byte of an int32 number
        /// </summary>
        public static Int32 IntFrom4ByteArray(Byte[] block, int startIndex)
        {
            // The result does not advance startIndex, unlike the ref readers below. Example: bytes
            // 01 02 03 04 give 0x01020304.
            int res = block[startIndex] * 0x1000000 + block[startIndex + 1] * 0x10000 + block[startIndex + 2] * 0x100 + block[startIndex + 3];

            return res;
        }

        /// <summary>
        /// Writes four bytes, most significant first, at startIndex and advances it by four.
        /// Values above INT4_MAX throw OverflowException before anything is written.
        /// </summary>
        public static void IntTo4ByteArray(ref Byte[] block, ref int startIndex, long value)
        {
            if (value > INT4_MAX) throw new OverflowException();

            // Example: 0x01020304 is written as 01 02 03 04.
            block[startIndex] = (byte)(value / 0x1000000);
            // The long multiplier matters here: a byte of 128 or more times 0x1000000 would
            // overflow int arithmetic before the subtraction.
            value -= block[startIndex] * 0x1000000L;
            block[startIndex + 1] = (byte)(value / 0x10000);
            value -= block[startIndex + 1] * 0x10000;
            block[startIndex + 2] = (byte)(value / 0x100);
            // The remainder step is skipped for the last byte, because modulo 0x100 already gives
            // the low byte.
            block[startIndex + 3] = (byte)(value % 0x100);
            startIndex = startIndex + 4;
        }


        /// <summary>
        /// Create int32 value from byte array, array[startIndex] must be the 
        /// most significant byte of an int32 number
        /// </summary>
        public static Int32 IntFrom3ByteArray(Byte[] block, int startIndex)
        {
            int si = startIndex;
            // Works on a copy of the index, so the caller's startIndex stays unchanged.
            return IntFrom3ByteArray(block, ref si);
        }


        /// <summary>
        /// Create int32 value from 3 bytes
        /// </summary>
        /// <param name="block">byte array</param>
        /// <param name="startIndex">index in array , block[startindex] represents MSB (most significant byte)</param>
        /// <returns></returns>
        public static Int32 IntFrom3ByteArray(Byte[] block, ref int startIndex)
        {
            // Reads three bytes, most significant first. Example: 01 11 70 gives 70000. startIndex
            // then moves past the three bytes, so the caller can read the next field.
            int res = block[startIndex] * 0x10000 + block[startIndex + 1] * 0x100 + block[startIndex + 2];
            startIndex = startIndex + INT3_LENGTH;
            return res;
        }


        /// <summary>
        /// Creates 3 byte array from integer value and places it to byte array
        /// </summary>
        /// <param name="block">byte array</param>
        /// <param name="startIndex">start index in source array</param>
        /// <param name="value">source integer value</param>
        public static void IntTo3ByteArray(ref Byte[] block, ref int startIndex, int value)
        {
            // Writes the three-byte form at startIndex and advances startIndex by three. block
            // must have room for all three bytes, or Array.Copy throws.
            byte[] b = IntTo3ByteList(value).ToArray();
            Array.Copy(b, 0, block, startIndex, b.Length);
            startIndex = startIndex + b.Length;
        }


        /// <summary>
        /// Create 3 byte sequence from integer value
        /// </summary>
        /// <param name="value">source integer value</param>
        /// <returns>byte array with 3 bytes</returns>
        public static List<byte> IntTo3ByteList(int value)
        {
            List<byte> b = new List<byte>();
            // Values above INT3_MAX throw before any byte is added. Example: 70000 is 0x011170,
            // which becomes 01 11 70.
            if (value > INT3_MAX) throw new OverflowException(); //indicate an error

            b.Add((byte)(value / 0x10000)); //MSB
            // Removes the top byte's share so the next division only sees the lower 16 bits.
            value -= b[0] * 0x10000;// MSB
            b.Add((byte)(value / 0x100));
            b.Add((byte)(value % 0x100)); //LSB

            return b;
        }


        /// <summary>
        /// Create int32 value from byte array, array[startIndex] must be the 
        /// most significant byte of an int32 number
        /// </summary>
        public static Int32 IntFrom2ByteArray(Byte[] block, int startIndex)
        {
            int si = startIndex;
            return IntFrom2ByteArray(block, ref si);
        }


        /// <summary>
        /// Create int32 value from 2 bytes
        /// </summary>
        /// <param name="block">byte array</param>
        /// <param name="startIndex">index in array , block[startindex] represents MSB (most significant byte)</param>
        /// <returns></returns>
        public static Int32 IntFrom2ByteArray(Byte[] block, ref int startIndex)
        {
            // Big-endian read of two bytes. Example: 01 2C gives 300. startIndex advances by two.
            int res = block[startIndex] * 0x100 + block[startIndex + 1];
            startIndex = startIndex + 2;
            return res;
        }


        /// <summary>
        /// Creates 2 byte array from integer value and places it to byte array
        /// </summary>
        /// <param name="block">byte array</param>
        /// <param name="startIndex">start index in source array</param>
        /// <param name="value">source integer value</param>
        public static void IntTo2ByteArray(ref Byte[] block, ref int startIndex, int value)
        {
            // Writes two bytes and advances startIndex by two, so consecutive writes pack the
            // fields back to back.
            byte[] b = IntTo2ByteList(value).ToArray();
            Array.Copy(b, 0, block, startIndex, b.Length);
            startIndex = startIndex + b.Length;
        }


        /// <summary>
        /// Create 2 byte sequence from integer value
        /// </summary>
        /// <param name="value">source integer value</param>
        /// <returns>byte array with 2 bytes</returns>
        public static List<byte> IntTo2ByteList(int value)
        {
            // Values above 65535 throw. Example: 300 becomes 01 2C.
            if (value > INT2_MAX) throw new OverflowException(); //indicate an error

            List<byte> b = new List<byte>();

            b.Add((byte)(value / 0x100)); //MSB
            b.Add((byte)(value % 0x100)); //LSB

            return b;
        }


        /// <summary>
        /// Creates byte sequence of single value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<byte> SingleToByteList(float value)
        {
            List<byte> b = new List<byte>();
            // BitConverter uses the machine's byte order, not the big-endian order of the integer
            // helpers. The four bytes round-trip through SingleFromByteArray on the same byte
            // order.
            byte[] d = BitConverter.GetBytes(value);
            b.AddRange(d);
            return b;
        }


        /// <summary>
        /// Create float value from the 4 bytes of byte array starting at startIndex
        /// </summary>
        public static float SingleFromByteArray(Byte[] block, ref int startIndex)
        {
            // Reads the four bytes in machine byte order to match SingleToByteList, then advances
            // startIndex by four.
            float v = BitConverter.ToSingle(block, startIndex);
            startIndex = startIndex + 4;
            return v;
        }


        public static List<byte> ByteToByteList(byte value)
        {
            List<byte> b = new List<byte>();
            b.Add(value);
            return b;
        }


        public static byte ByteFromByteArray(Byte[] block, ref int startIndex)
        {
            // Reads one byte and advances startIndex by one.
            byte b = block[startIndex];
            startIndex = startIndex + 1;
            return b;
        }


        public static List<byte> BoolToByteList(bool value)
        {
            List<byte> b = new List<byte>();
            // A flag always takes one whole byte: 1 for true, 0 for false.
            if (value) b.Add(1);
            else b.Add(0);
            return b;
        }


        public static bool BoolFromByteArray(Byte[] array, ref int startIndex)
        {
            bool res;
            // Any nonzero byte reads as true, so only 0 means false.
            if (array[startIndex] == 0) res = false;
            else res = true;
            startIndex = startIndex + 1;
            return res;
        }
    }
}
