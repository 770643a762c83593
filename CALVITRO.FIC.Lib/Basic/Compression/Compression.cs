/*
 * Abstract base for compression steps: each subclass supplies its Author, Name, Description and
 * the Compress and Decompress pair, which write compressed bytes to a stream and read them back.
 */
using System;
using System.IO;
using System.Reflection;
using CALVITRO.FIC.Lib.Basic.Classes;
using CALVITRO.FIC.Lib.Basic.ArrayOps;

namespace CALVITRO.FIC.Lib.Basic.Compression
{
    /// <summary>
    /// base class for all complementary compression proceeds
    /// (static classes compliant with this abstract class)
    /// </summary>
    public abstract class Compression
    {
        public abstract string Author
        {
            get;
        }
        public abstract string Name
        {
            get;
        }
        public abstract string Description
        {
            get;
        }
        public string Version
        {
            get
            {
                // GetType returns the runtime subclass, so the version comes from the assembly
                // that defines the concrete compression, not this base assembly.
                Assembly assembly = this.GetType().Assembly;
                AssemblyName name = assembly.GetName();
                string version = String.Format("{0}.{1}.{2}.{3}", name.Version.Major, name.Version.Minor, name.Version.Build, name.Version.Revision);
                return version;
            }
        }
        public abstract void Compress(byte[] sourceData, long sourceDataLength, Stream targetStream);
        /// <summary>
        /// Both parameters are ref, so an implementation can replace the caller's array and report
        /// its length.
        /// </summary>
        public abstract void Decompress(Stream sourceStream, ref byte[] targetData, ref long targetDataLength);
    }
}
