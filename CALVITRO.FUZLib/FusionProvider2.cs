/*
 * Fuses several source images of one scene into a single image: each file is loaded into per-pixel
 * double planes, each plane's stack goes to a FusionProviderInternal routine, and an Image is
 * rebuilt from the fused planes. DoFusion is the only public entry point. It maps Settings.Type to
 * one private method with the FusionMethodDelegate signature, and it wraps the run in start and
 * finish events and the isRunning flag. Progress text goes out through InfoEvent, and the
 * listener's answer comes back as a cancel flag stored in the shared static isToCancel. Messages
 * raised inside FusionProviderInternal are forwarded the same way, so a cancel requested during
 * the internal fusion is also seen here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CALVITRO.FIC.Lib;

namespace CALVITRO.FUZLib
{
    public static class FusionProvider2
    {
        #region Events
        /// <summary>
        /// Runs once, before the class is first used, so forwarding from
        /// FusionProviderInternal.InfoEvent is in place before any fusion starts. The subscription
        /// stays for the lifetime of the application domain.
        /// </summary>
        static FusionProvider2()
        {
            FusionProviderInternal.InfoEvent += new FusionProviderInternal.InfoEventDelegate(FusionProviderInternal_InfoEvent);
        }

        /// <summary>
        /// Relays a message raised inside FusionProviderInternal to this class's own listeners and
        /// passes their answer back through the ref flag. Storing the answer in isToCancel as well
        /// lets the grayscale methods notice, once the internal call returns, that a cancel was
        /// requested during it.
        /// </summary>
        static void FusionProviderInternal_InfoEvent(string info, ref bool cancel)
        {
            isToCancel = Inform(info);
            cancel = isToCancel;
        }

        /// <summary>
        /// For each message the ref flag starts as false; a handler sets it to true to ask the
        /// running fusion to stop at its next check.
        /// </summary>
        public delegate void InfoEventDelegate(string info, ref bool cancel);
        /// <summary>
        /// Informs (externally) that info is available
        /// </summary>
        public static event InfoEventDelegate InfoEvent;

        public delegate void FusionStartEventDelegate();
        /// <summary>
        /// Informs (externally) that fusion started
        /// </summary>
        public static event FusionStartEventDelegate FusionStartEvent;

        public delegate void FusionFinishEventDelegate();
        /// <summary>
        /// Informs (externally) that fusion finished
        /// </summary>
        public static event FusionFinishEventDelegate FusionFinishEvent;
        #endregion

        #region Fields
        /// <summary>
        /// Cancel state shared by the whole class. Each Inform call made during a run writes it,
        /// and so do the forwarded internal messages. DoFusion resets it to false at the start so
        /// that a cancel from an earlier run cannot stop the next one.
        /// </summary>
        private static bool isToCancel = false;
        /// <summary>
        /// Set at the start of DoFusion, and cleared in its finally block even when the chosen
        /// fusion method throws.
        /// </summary>
        private static bool isRunning = false;
        #endregion

        #region Properties
        /// <summary>
        /// Shows if the fusion is currently running
        /// </summary>
        public static bool IsRunning
        {
            get { return isRunning; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Converts an array with RGB values to an Image
        /// </summary>
        /// <param name="R">The array with RedValues</param>
        /// <param name="G">The array with GreenValues</param>
        /// <param name="B">The array with BlueValues</param>
        /// <param name="width">The width to be set</param>
        /// <param name="height">The height to be set</param>
        /// <returns>The generated Image</returns>
        static Image CreateImageFromArray(double[] R, double[] G, double[] B, int width, int height)
        {
            Image resultImage = ImageProvider.CreateImageFromRGBArray(R, G, B, width, height);
            return resultImage;
        }

        /// <summary>
        /// Each private fusion method has this shape. DoFusion can therefore pick one by
        /// Settings.Type, make a single call and pass the measures array straight out to its own
        /// caller.
        /// </summary>
        public delegate Image FusionMethodDelegate(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation);

        /// <summary>
        /// Doing a fusion.
        /// </summary>
        /// <param name="fileNames">Filenames of the source images</param>
        /// <param name="settings">Settings for the fusion</param>
        /// <param name="measuresOfDegradation">Returns measures of degradation for each input image</param>
        /// <returns>The result image</returns>
        public static Image DoFusion(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            // Stays null when the run is refused, and the chosen method also returns null when it
            // is cancelled.
            Image resultImage = null;

            // Assigned first because an out parameter must be set before the early return below; a
            // refused call therefore reports null measures.
            measuresOfDegradation = null;

            // A call that arrives while a run is in progress is turned away with a message and a
            // null result, so it does not share the static cancel state with the running fusion.
            // Such a call may come, for example, from an InfoEvent or FusionStartEvent handler.
            if (isRunning)
            {
                Inform("Fusion is already running...");
                return null;
            }
            // Cleared before FusionStartEvent is raised, so a start handler that calls
            // Inform-driven code sees a fresh flag.
            isToCancel = false;
            isRunning = true;
            if (FusionStartEvent != null) FusionStartEvent();

            try
            {
                FusionMethodDelegate fusionMethod = null;
                // Several types share one method, which reads Settings.Type again to choose its
                // colour model. Example: New_YUV goes to DoFusionNewXYZ, which extracts and
                // rebuilds YCbCr planes and returns three measure arrays. New_Grayscale goes to
                // DoFusionNewGrayscale, which returns one.
                switch (settings.Type)
                {
                    case Settings.eType.Grayscale:
                        fusionMethod = new FusionMethodDelegate(DoFusionGrayscale);
                        break;
                    case Settings.eType.RGB:
                        fusionMethod = new FusionMethodDelegate(DoFusionXYZ);
                        break;
                    case Settings.eType.Y:
                        throw new NotImplementedException();
                    case Settings.eType.YUV:
                        fusionMethod = new FusionMethodDelegate(DoFusionXYZ);
                        break;
                    case Settings.eType.OneStep:
                        fusionMethod = new FusionMethodDelegate(DoFusionInvasive);
                        break;
                    case Settings.eType.New_Grayscale:
                        fusionMethod = new FusionMethodDelegate(DoFusionNewGrayscale);
                        break;
                    case Settings.eType.New_RGB:
                    case Settings.eType.New_YUV:
                        fusionMethod = new FusionMethodDelegate(DoFusionNewXYZ);
                        break;
                    case Settings.eType.New_Grayscale_NET:
                        fusionMethod = new FusionMethodDelegate(DoFusionNewGrayscaleNET);
                        break;
                    case Settings.eType.New_RGB_NET:
                    case Settings.eType.New_YUV_NET:
                        fusionMethod = new FusionMethodDelegate(DoFusionNewXYZNET);
                        break;
                    case Settings.eType.ObdetixLower:
                        fusionMethod = new FusionMethodDelegate(DoFusionObdetixLower);
                        break;
                    case Settings.eType.ObdetixUpper:
                        fusionMethod = new FusionMethodDelegate(DoFusionObdetixUpper);
                        break;
                    case Settings.eType.ObdetixLower2D:
                        fusionMethod = new FusionMethodDelegate(DoFusionObdetixLower2D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // A cancelled method returns null instead of throwing, so DoFusion still reaches
                // FusionFinishEvent. The measures array it hands back may then be only partly
                // filled.
                resultImage = fusionMethod(fileNames, settings, out measuresOfDegradation);
            }
            finally
            {
                // Only the running flag is reset here. An exception from the fusion method
                // propagates after this point, and FusionFinishEvent is not raised for it.
                isRunning = false;
            }
            // Raised after isRunning has been cleared, so a handler may start a new fusion
            // straight away.
            if (FusionFinishEvent != null) FusionFinishEvent();

            return resultImage;
        }

        /// <summary>
        /// Fuses the R, G and B planes separately with the ObdetixUpper method. Output slots 0, 1
        /// and 2 of the measures array hold the R, G and B results.
        /// </summary>
        private static Image DoFusionObdetixUpper(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            // One slot per colour plane, in R, G, B order. A cancel after the first plane leaves
            // the later slots null in the array the caller receives.
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            // Set from the first loaded image only. Every source is assumed to have that size,
            // because all three planes are fused and rebuilt with these dimensions.
            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            // Cancellation is checked before each file is opened, so a cancel during loading
            // returns before any fusion work starts.
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                // Image.FromFile keeps the file open until the image is disposed, which happens
                // once its planes have been extracted below.
                Image image = Image.FromFile(fileName);

                // R, G and B are passed with out, so each image yields new arrays, and the ones
                // already added to the lists stay as they were.
                ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // Each call fuses the same plane from every source image, giving one fused plane of
            // width × height values together with that plane's measures.
            R = FusionProviderInternal.DoFusionOverSourceObdetixUpper(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            // Forces a collection between planes, so memory left over from one plane's fusion is
            // reclaimed before the next plane starts allocating.
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSourceObdetixUpper(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSourceObdetixUpper(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // The fused planes go back in the same R, G, B order they were split in, using the
            // first image's size.
            resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Same flow as DoFusionObdetixUpper, but each RGB plane is fused with the ObdetixLower2D
        /// method.
        /// </summary>
        private static Image DoFusionObdetixLower2D(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            // Three slots, filled in R, G, B order as each plane finishes; on cancel the caller
            // sees only the slots completed so far.
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            // With an empty file list the loop does nothing and width and height stay 0 when
            // passed to the internal routine.
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                // Disposing here releases the source file as soon as its planes have been copied
                // into the lists.
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // Uses the ObdetixLower2D routine of FusionProviderInternal; apart from this call, the
            // flow matches DoFusionObdetixUpper.
            R = FusionProviderInternal.DoFusionOverSourceObdetixLower2D(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSourceObdetixLower2D(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSourceObdetixLower2D(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            // As in the other colour methods, a collection runs after each plane to free memory
            // before the next step.
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // Always rebuilds through the RGB path, because the planes were extracted as RGB
            // above.
            resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Same flow as DoFusionObdetixUpper, but each RGB plane is fused with the ObdetixLower
        /// method.
        /// </summary>
        private static Image DoFusionObdetixLower(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            // Slot index matches the plane: 0 for red, 1 for green, 2 for blue.
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                // Always RGB extraction; this method does not branch on Settings.Type.
                ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // Uses the ObdetixLower routine; cancellation is checked only between planes, never
            // inside the call.
            R = FusionProviderInternal.DoFusionOverSourceObdetixLower(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSourceObdetixLower(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSourceObdetixLower(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // Reached only when no cancel was requested during any of the four checks.
            resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Fuses the sources as single gray planes with DoFusionOverSourceNew and fills one
        /// measures slot. DoFusion routes the New_Grayscale type here.
        /// </summary>
        private static Image DoFusionNewGrayscale(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;
            measuresOfDegradation = new MeasureOfDegradation[1][];
            int width = 0;
            int height = 0;
            List<double[]> source = new List<double[]>();
            // Cancellation is checked while loading and once more after the internal fusion, which
            // stops through its own event and then returns its unfinished result.
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " + fileName);
                if (isToCancel) return null;
                Image image = Image.FromFile(fileName);
                // Each file becomes a single double plane, so source ends up holding one plane per
                // input image, in file order.
                double[] gray = ImageToArrayProcessor.GetDoubleArrayFromGrayscaledImage(image);

                source.Add(gray);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            MeasureOfDegradation[] localMeasures;
            // Any message the internal routine raises passes through the forwarding handler, which
            // updates isToCancel.
            double[] sum = FusionProviderInternal.DoFusionOverSourceNew(source, width, height, settings, out localMeasures);
            if (isToCancel) return null;
            // Stored only after the cancel check, so a cancelled run leaves the single slot null.
            measuresOfDegradation[0] = localMeasures;

            // Rebuilt with the first image's width and height.
            resultImage = ImageToArrayProcessor.GetImageFromDoubleArrayGrayscaledImage(sum, width, height);

            return resultImage;
        }

        /// <summary>
        /// Same flow as DoFusionNewGrayscale, but the planes are fused with
        /// DoFusionOverSourceNewNET; DoFusion routes New_Grayscale_NET here.
        /// </summary>
        private static Image DoFusionNewGrayscaleNET(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;
            measuresOfDegradation = new MeasureOfDegradation[1][];
            int width = 0;
            int height = 0;
            List<double[]> source = new List<double[]>();
            // No progress message is sent between loading and fusion. While the fusion runs,
            // progress comes only from the internal routine through the forwarding handler.
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " + fileName);
                if (isToCancel) return null;
                Image image = Image.FromFile(fileName);
                double[] gray = ImageToArrayProcessor.GetDoubleArrayFromGrayscaledImage(image);

                source.Add(gray);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            MeasureOfDegradation[] localMeasures;
            double[] sum = FusionProviderInternal.DoFusionOverSourceNewNET(source, width, height, settings, out localMeasures);
            // At this point isToCancel can be true only through messages forwarded from the
            // internal routine, because the loop above returns on its own cancels.
            if (isToCancel) return null;
            measuresOfDegradation[0] = localMeasures;

            resultImage = ImageToArrayProcessor.GetImageFromDoubleArrayGrayscaledImage(sum, width, height);

            return resultImage;
        }

        /// <summary>
        /// Grayscale fusion with DoFusionOverSource; DoFusion routes the Grayscale type here. It
        /// returns one measures slot.
        /// </summary>
        private static Image DoFusionGrayscale(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;
            measuresOfDegradation = new MeasureOfDegradation[1][];
            int width = 0;
            int height = 0;
            List<double[]> source = new List<double[]>();
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " + fileName);
                if (isToCancel) return null;
                Image image = Image.FromFile(fileName);
                // Reads the image as one gray plane, whatever the colour format of the file.
                double[] gray = ImageToArrayProcessor.GetDoubleArrayFromGrayscaledImage(image);

                source.Add(gray);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            MeasureOfDegradation[] localMeasures;
            // Cancellation inside this call is reported through the forwarded InfoEvent; the call
            // itself still returns an array, which is dropped below if a cancel was seen.
            double[] sum = FusionProviderInternal.DoFusionOverSource(source, width, height, settings, out localMeasures);
            if (isToCancel) return null;
            // One slot only, unlike the colour methods, which fill three.
            measuresOfDegradation[0] = localMeasures;
            
            resultImage = ImageToArrayProcessor.GetImageFromDoubleArrayGrayscaledImage(sum, width, height);

            return resultImage;
        }

        /// <summary>
        /// New fusion with components extraction for RGB and YUV only.
        /// </summary>
        /// <param name="fileNames">Filenames of the source images</param>
        /// <param name="settings">Settings for the fusion</param>
        /// <param name="measuresOfDegradation">Returns measures of degradation for each input image</param>
        /// <returns>The result image</returns>
        private static Image DoFusionNewXYZ(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            // Three slots in plane order: the first holds R or Y, and the second and third hold G
            // and B or the two chroma planes.
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                // New_RGB splits into red, green and blue, and New_YUV into YCbCr planes held in
                // the same three variables. Any other type disposes the image and throws; DoFusion
                // routes only New_RGB and New_YUV here.
                if (settings.Type == Settings.eType.New_RGB) 
                    ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                else if (settings.Type == Settings.eType.New_YUV)
                    ImageToArrayProcessor.GetYCbCrArraysFromColorImage(image, out R, out G, out B);
                else { image.Dispose(); throw new NotSupportedException(); }
                // Each plane list keeps its index aligned with fileNames, so entry i in all three
                // lists comes from the same file.
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // The plane fused first is the R or Y plane, matching the progress message above.
            R = FusionProviderInternal.DoFusionOverSourceNew(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSourceNew(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSourceNew(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            // Run after each plane, so garbage from one component's fusion does not pile up across
            // all three.
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // Rebuilds with the same colour model that was used for extraction, so YCbCr planes
            // are converted back with GetImageFromYCbCrArrays rather than read as RGB.
            if (settings.Type == Settings.eType.New_RGB)
                resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);
            else if (settings.Type == Settings.eType.New_YUV)
                resultImage = ImageToArrayProcessor.GetImageFromYCbCrArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Same flow as DoFusionNewXYZ, but the planes are fused with DoFusionOverSourceNewNET and
        /// the colour model is chosen by the _NET types.
        /// </summary>
        private static Image DoFusionNewXYZNET(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                // New_RGB_NET gives RGB planes and New_YUV_NET gives YCbCr planes. Any other type
                // disposes the image and throws NotSupportedException.
                if (settings.Type == Settings.eType.New_RGB_NET) 
                    ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                else if (settings.Type == Settings.eType.New_YUV_NET)
                    ImageToArrayProcessor.GetYCbCrArraysFromColorImage(image, out R, out G, out B);
                else { image.Dispose(); throw new NotSupportedException(); }
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // Cancellation is checked only between components; a cancel requested during this call
            // takes effect at the next check.
            R = FusionProviderInternal.DoFusionOverSourceNewNET(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSourceNewNET(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSourceNewNET(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // The branch mirrors the extraction above, so the fused planes are interpreted in the
            // model they were split in.
            if (settings.Type == Settings.eType.New_RGB_NET)
                resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);
            else if (settings.Type == Settings.eType.New_YUV_NET)
                resultImage = ImageToArrayProcessor.GetImageFromYCbCrArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Fusion with components extraction for RGB and YUV only.
        /// </summary>
        /// <param name="fileNames">Filenames of the source images</param>
        /// <param name="settings">Settings for the fusion</param>
        /// <param name="measuresOfDegradation">Returns measures of degradation for each input image</param>
        /// <returns>The result image</returns>
        private static Image DoFusionXYZ(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;

            // Filled one slot at a time; a cancel before a plane is fused leaves that slot and the
            // later ones null.
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();
            
            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " + fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                // Only RGB and YUV lead here from DoFusion; any other type disposes the image and
                // throws NotSupportedException.
                if (settings.Type == Settings.eType.RGB)
                    ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                else if (settings.Type == Settings.eType.YUV)
                    ImageToArrayProcessor.GetYCbCrArraysFromColorImage(image, out R, out G, out B);
                else { image.Dispose(); throw new NotSupportedException(); }
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // DoFusionOverSource is also the routine used by DoFusionGrayscale; here it runs once
            // per colour plane.
            R = FusionProviderInternal.DoFusionOverSource(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoFusionOverSource(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoFusionOverSource(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // RGB planes are rebuilt with GetImageFromRGBArrays and YUV planes with
            // GetImageFromYCbCrArrays, matching the extraction branch.
            if (settings.Type == Settings.eType.RGB)
                resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);
            else if (settings.Type == Settings.eType.YUV)
                resultImage = ImageToArrayProcessor.GetImageFromYCbCrArrays(R, G, B, width, height);

            return resultImage;
        }


        /// <summary>
        /// Reached from the OneStep type. It always splits the sources into RGB planes and fuses
        /// each one with DoInvasiveFusionOverSource, filling three measures slots.
        /// </summary>
        private static Image DoFusionInvasive(List<string> fileNames, Settings settings, out MeasureOfDegradation[][] measuresOfDegradation)
        {
            Image resultImage = null;

            double[] R = null, G = null, B = null;
            
            measuresOfDegradation = new MeasureOfDegradation[3][];
            MeasureOfDegradation[] localMeasures;

            int width = 0;
            int height = 0;

            List<double[]> redSource = new List<double[]>();
            List<double[]> greenSource = new List<double[]>();
            List<double[]> blueSource = new List<double[]>();

            foreach (string fileName in fileNames)
            {
                isToCancel = Inform("Loading image " +  fileName);
                if (isToCancel) return null;

                Image image = Image.FromFile(fileName);

                // Always RGB extraction; the Y/Cr/Cb names in the progress messages below are
                // shared with the other colour methods.
                ImageToArrayProcessor.GetRGBArraysFromColorImage(image, out R, out G, out B);
                redSource.Add(R);
                greenSource.Add(G);
                blueSource.Add(B);

                if (width == 0)
                {
                    width = image.Width;
                    height = image.Height;
                }
                image.Dispose();
            }

            #region RGB
            isToCancel = Inform("Fusion for R/Y component...");
            if (isToCancel) return null;
            // Each plane's fusion sees only the matching plane of every source, never the other
            // two.
            R = FusionProviderInternal.DoInvasiveFusionOverSource(redSource, width, height, settings, out localMeasures);
            measuresOfDegradation[0] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for G/Cr component...");
            if (isToCancel) return null;
            G = FusionProviderInternal.DoInvasiveFusionOverSource(greenSource, width, height, settings, out localMeasures);
            measuresOfDegradation[1] = localMeasures;
            GC.Collect();

            isToCancel = Inform("Fusion for B/Cb component...");
            if (isToCancel) return null;
            B = FusionProviderInternal.DoInvasiveFusionOverSource(blueSource, width, height, settings, out localMeasures);
            measuresOfDegradation[2] = localMeasures;
            GC.Collect();
            #endregion

            isToCancel = Inform("Reconstruction of fused image...");
            if (isToCancel) return null;
            // Reconstruction through the RGB path matches the RGB extraction above.
            resultImage = ImageToArrayProcessor.GetImageFromRGBArrays(R, G, B, width, height);

            return resultImage;
        }

        /// <summary>
        /// Returns the cancel answer from the listeners. With no subscribers it returns false, so a
        /// fusion with no InfoEvent handler runs to the end.
        /// </summary>
        private static bool Inform(string infoText)
        {
            bool cancel = false;
            if (InfoEvent != null)
            {
                // All handlers of a multicast event share the same ref variable, so each handler
                // sees the value left by the ones before it, and the value after the last handler
                // is returned.
                InfoEvent(infoText, ref cancel);
            }
            return cancel;
        }
        #endregion
    }
}
