using System;
using System.Collections.Generic;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// base abstract class for all settings in our complementary fic implementations
    /// </summary>
    public abstract class Settings
    {
        /// <summary>
        /// stores parameters of settings object to the array of bytes
        /// </summary>
        /// <returns></returns>
        public abstract List<byte> Store();


        /// <summary>
        /// restores parameters of settings object from the array of bytes
        /// </summary>
        /// <param name="storedData"></param>
        public abstract void Restore(byte[] storedData, ref int startIndex);

        /// <summary>
        /// stores settings to data Array in place startIndex
        /// </summary>
        /// <param name="targetArray"></param>
        /// <param name="startIndex"></param>
        public void Store(ref byte[] targetArray, int startIndex)
        {
            // Writes the bytes of Store() over targetArray starting at startIndex. The array must
            // already have room for them, because it is not resized.
            byte[] storedData = Store().ToArray();
            Array.Copy(storedData, 0, targetArray, startIndex, storedData.Length);
        }

        /// <summary>
        /// copies itself to destination settings implementation
        /// </summary>
        /// <param name="cloneToSettings"></param>
        public void CloneTo(Settings cloneToSettings)
        {
            int startIndex = 0;
            cloneToSettings.Restore(Store().ToArray(), ref startIndex);
        }
    }
}
