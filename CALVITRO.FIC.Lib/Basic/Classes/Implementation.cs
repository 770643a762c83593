using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using CALVITRO.FIC.Lib.Basic.Compression;
using CALVITRO.FIC.Lib.Basic.ArrayOps;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// base class for all complementary fic proceed between image and components and vice versa
    /// (one of these is FT - fuzzy transformation)
    /// </summary>
    public abstract class Implementation
    {
        /// <summary>
        /// These values match the intendLevel range 0..3 documented on the Progress event.
        /// </summary>
        protected enum eIntendLevel
        {
            None = 0,
            Info = 1,
            Details = 2,
            Debug = 3
        }
        public delegate void ProgressDelegate(string info, int intendLevel, out bool cancel);

        public abstract string Author { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }

        bool _IsCanceled = false;
        protected bool IsCanceled
        {
            get { return _IsCanceled; }
            private set { _IsCanceled = value; }
        }

        private ProgressDelegate _Progress;
        /// <summary>
        /// occurs during Implementation starting after this method is called
        /// with intend level in range &lt;0;3&gt;
        /// where 
        /// 0 - nothing
        /// 1 - relevant information about proceed
        /// 2 - more information about proceed
        /// 3 - debug information with informative data
        /// 
        /// </summary>
        public event ProgressDelegate Progress
        {
            add
            {
                // Lock-free add. The combined delegate is retried until no other thread has
                // replaced _Progress between the read and the CompareExchange.
                ProgressDelegate a = _Progress;
                ProgressDelegate b;
                do
                {
                    b = a;
                    ProgressDelegate c = (ProgressDelegate)Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange(ref _Progress, c, b);
                } while (a != b);
            }
            remove
            {
                // This remove uses the same compare-and-retry loop as add.
                ProgressDelegate a = _Progress;
                ProgressDelegate b;
                do
                {
                    b = a;
                    ProgressDelegate c = (ProgressDelegate)Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange(ref _Progress, c, b);
                } while (a != b);
            }
        }

        protected void OnProgress(string info, eIntendLevel intendLevel)
        {
            OnProgress(info, (int) intendLevel);
        }

        protected void OnProgress(string info, int intendLevel){
            // The handler's cancel output is written straight into _IsCanceled. With several
            // subscribers, the last one invoked decides its value.
            if (_Progress != null)
                _Progress(info, intendLevel, out _IsCanceled);
        }

        protected void OnProgress(string info)
        {
            OnProgress(info, eIntendLevel.None);
        }

        public string Version
        {
            get
            {
                Assembly assembly = GetType().Assembly;
                AssemblyName name = assembly.GetName();
                string version = String.Format("{0}.{1}.{2}.{3}", name.Version.Major, name.Version.Minor, name.Version.Build, name.Version.Revision);
                return version;
            }
        }

        public Implementation() { }

        protected Settings _Settings = null;

        protected abstract byte[] GetComponentsFromImage(Image image, bool calculateStatistics, out ForwardStatistics stats);
        protected abstract Image GetImageFromComponents(byte[] components, bool calculateStatistics, out InverseStatistics stats);

        /// <summary>
        /// gives the way for getting an implementation settings instance
        /// (child of Settings class)
        /// </summary>
        /// <returns></returns>
        public abstract Settings GetEmptySettings();

        public byte[] ImageToComponents(Image image, Settings settings, out ForwardStatistics stats)
        {
            // The settings instance must have exactly the runtime type returned by
            // GetEmptySettings. A subclass of that type is rejected.
            if (GetEmptySettings().GetType() == settings.GetType())
                _Settings = settings;
            else
                throw new Exception("Settings type passed to transformation is not correct.");

            DateTime startTime = DateTime.Now;
            byte[] components = GetComponentsFromImage(image, true, out stats);
            DateTime finishTime = DateTime.Now;

            // The times cover only GetComponentsFromImage and exclude the settings check. This
            // relies on the subclass assigning stats, since a null stats throws here.
            stats.StartTime = startTime;
            stats.FinishTime = finishTime;

            stats.CompressedLength = components.Length;
            // Assumes 3 bytes per pixel. For example a 100 x 50 image counts as 15000 bytes.
            stats.OriginLength = image.Width * image.Height * 3;

            // _Settings is set only for the duration of one call. If GetComponentsFromImage
            // throws, this line is skipped and _Settings stays set.
            _Settings = null;

            return components;
        }

        /// <summary>
        /// image --> components
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public byte[] ImageToComponents(Image image, Settings settings)
        {
            ForwardStatistics statistics = null;

            if (GetEmptySettings().GetType() == settings.GetType())
                _Settings = settings;
            else
                throw new Exception("Settings type passed to transformation is not correct.");


            byte[] components = GetComponentsFromImage(image, false, out statistics);

            _Settings = null;

            return components;
        }

        /// <summary>
        /// components --> image
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public Image ComponentsToImage(byte[] components)
        {
            InverseStatistics stats = null;
            Image image = GetImageFromComponents(components, false, out stats);
            return image;
        }

        public Image ComponentsToImage(byte[] components, out InverseStatistics stats)
        {
            // The time measured here covers only GetImageFromComponents.
            DateTime startTime = DateTime.Now;
            Image image = GetImageFromComponents(components, true, out stats);
            DateTime finishTime = DateTime.Now;

            stats.StartTime = startTime;
            stats.FinishTime = finishTime;

            return image;
        }

        /// <summary>
        /// gives quality statistics about the restoration process according
        /// to 2 given images
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="restoredImage"></param>
        /// <returns></returns>
        public virtual QualityStatistics GetQualityStatistic(Image sourceImage, Image restoredImage)
        {
            QualityStatistics ret = new QualityStatistics(this.Name, sourceImage, restoredImage);

            return ret;
        }



        #region data manipulation

        /// <summary>
        /// stores size into array targetArray
        /// store size via 2 bytes per dimension
        /// 
        /// front 2 bytes represents width variable
        /// back 2 bytes represents height variable
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="array"></param>
        protected void PushImageSizeToArray(int width, int height, ref byte[] array)
        {
            // Header layout is width in bytes 0-1 and height in bytes 2-3, prepended at index 0.
            // PopImageSizeFromArray reads the same layout, so the two must stay in step.
            List<byte> dataList = new List<byte>();

            dataList.AddRange(ArrConverter.IntTo2ByteList(width));
            dataList.AddRange(ArrConverter.IntTo2ByteList(height));

            ArrOperator.InsertToArray(dataList.ToArray(), ref array, 0);
        }

        /// <summary>
        /// converts data from parameter "ret"
        /// into dimensions of width and height
        /// variables
        /// 
        /// width will be converted from data representation
        /// of 2 bytes counted from zero,
        /// 
        /// height will be converted from data representation 
        /// of 2 bytes counted from 2
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        protected void PopImageSizeFromArray(ref byte[] ret, out int width, out int height)
        {
            int startIndex = 0;
            // Reads the 4-byte size header and then cuts it off, leaving the array to start at the
            // next field.
            width = ArrConverter.IntFrom2ByteArray(ret, startIndex);
            startIndex += 2;
            height = ArrConverter.IntFrom2ByteArray(ret, startIndex);
            startIndex += 2;

            ArrOperator.RemoveFromArray(ref ret, 0, startIndex);
        }

        /// <summary>
        /// stores settings to the next data being exported before the complementary transformation
        /// methods begin to complementary transformation proceed
        /// 
        /// copies on targetArray on index 0
        /// </summary>
        /// <param name="array"></param>
        protected void PushSettingsToArray(ref byte[] array)
        {
            // The settings bytes are prefixed with their 2-byte length, and this block is
            // prepended at index 0. If both the size and the settings are pushed, the block pushed
            // last ends up first, so the pops must run in reverse order.
            List<byte> dataList = _Settings.Store();
            dataList.InsertRange(0, ArrConverter.IntTo2ByteList(dataList.Count).ToArray());

            ArrOperator.InsertToArray(dataList.ToArray(), ref array, 0);
        }

        /// <summary>
        /// obtains settings from data exported after complementary transformation
        /// proceed
        /// 
        /// copies on targetArray on index 0
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        protected void PopSettingsFromArray(ref byte[] ret)
        {
            //parameters
            int settingsByteCount;
            int startIndex = 0;

            //get length of settings in bytes
            settingsByteCount = ArrConverter.IntFrom2ByteArray(ret, startIndex);
            // startIndex is 2 when it is passed to Restore, so Restore must start reading past the
            // length prefix inside removedData.
            startIndex += 2;

            //remove settings size info about both settings size and settings data
            //(cut off part from array representing information about size of settings)
            byte[] removedData;
            // Cuts the 2-byte length prefix together with the settings bytes out of ret, so ret
            // then starts at the following field.
            ArrOperator.RemoveFromArray(ref ret, 0, settingsByteCount + 2, out removedData);

            //restores new settings parameter according to empty settings class type
            _Settings = this.GetEmptySettings();
            _Settings.Restore(removedData, ref startIndex);
        }

        #endregion

        private static byte[] ByteArrayToFT(byte[] source, int pointsPerBase)
        {
            byte[] ret = DLLProvider.DirectFuzzyTransformation(source, pointsPerBase);
            return ret;
        }

        private static byte[] IFTToByteArray(byte[] components, int pointsPerBase, int fromValue, int toValue)
        {
            byte[] ret = DLLProvider.InverseFuzzyTransformation(components, pointsPerBase, fromValue, toValue);
            return ret;
        }
    }
}
