/*
 * Fuses two or more images, each a flat double array of width*height values, into one array. The
 * component-based fusions build a pyramid: at each level every image is transformed with k
 * components per axis, its components are kept and the image is replaced by its residual, then k
 * doubles. At each level, the signed component with the greatest magnitude across images wins; the
 * winning components are inverse-transformed and summed, and the residual winners may be added as
 * they are. DoInvasiveFusionOverSource instead copies each pixel from the image whose local
 * reconstruction error is largest. Progress and cancellation go through Inform, InfoEvent and the
 * shared static isToCancel flag, and callers should expect the list they pass in to hold residuals
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CALVITRO.FTransformDLLProxy;

namespace CALVITRO.FUZLib
{
    /// <summary>
    /// All members are static, so every caller shares the events and the isToCancel flag, and a
    /// handler attached once sees every run.
    /// </summary>
    internal static class FusionProviderInternal
    {
        /// <summary>
        /// Raised by Inform for each progress message; a handler sets its ref flag to true to ask
        /// the running fusion to stop at its next check.
        /// </summary>
        public static event InfoEventDelegate InfoEvent;
        /// <summary>
        /// Raised only by the component-based fusions (Universal and Meldara);
        /// DoInvasiveFusionOverSource never raises it.
        /// </summary>
        public static event FusionStartEventDelegate FusionStartEvent;
        /// <summary>
        /// The component-based fusions raise this after a cancel as well as after a full run;
        /// DoInvasiveFusionOverSource raises it only when it runs to completion.
        /// </summary>
        public static event FusionFinishEventDelegate FusionFinishEvent;

        public static bool IsRunning { get { return isRunning; } }

        /// <summary>
        /// Pairs the native proxy creator CreateImageViaFT with InverseTransform for the merge
        /// step.
        /// </summary>
        public static double[] DoFusionOverSource(List<double[]> sources, int width, int height, Settings settings,
            out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = DoFusionOverSourceUniversal(sources,
                                                          width, height,
                                                          settings, out measureOfDegradation,
                                                          CreateImageViaFT, InverseTransform);
            return result;
        }

        /// <summary>
        /// Merge-step inverse for the proxy pipeline. componentsPerAxis is not passed on; the proxy
        /// gets the components, the pixel count height*width and the dimensions, in the same form
        /// that CreateImageViaFT uses for its own reconstruction.
        /// </summary>
        private static double[] InverseTransform(double[] components, int componentsPerAxis, int height, int width)
        {
            double[] result = FTransformDouble.InverseFuzzyTransformation2DByNumberOfComponents(components, height * width, height, width);
            return result;

        }

        /// <summary>
        /// Uses the same creator and inverse pairing as DoFusionOverSource.
        /// </summary>
        public static double[] DoFusionOverSourceNew(List<double[]> sources, int width, int height, Settings settings,
            out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = DoFusionOverSourceUniversal(sources, width, height, settings, out measureOfDegradation,
                                                          CreateImageViaFT, InverseTransform);

            return result;
        }

        /// <summary>
        /// Uses the managed FTransform provider; its inverse method already matches
        /// InverseTransformerDelegate, so it is passed directly without a wrapper.
        /// </summary>
        public static double[] DoFusionOverSourceNewNET(List<double[]> sources, int width, int height, Settings settings, out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = DoFusionOverSourceUniversal(sources, width, height, settings, out measureOfDegradation,
                                                          CreateImageViaFT_NET, FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC);

            return result;
        }

        /// <summary>
        /// Core pyramid fusion. Each pass calls ImageCreator for every image, stores the components
        /// it returns and replaces sources[i] with the residual, so the next pass breaks down only
        /// what is left. k starts at max(StartKValue, 1) and doubles while it stays within
        /// min(100000, MaxKValue): StartKValue 3 and MaxKValue 20 give passes with k = 3, 6, 12,
        /// and 24 stops the loop.
        /// </summary>
        public static double[] DoFusionOverSourceUniversal(List<double[]> sources, int width, int height,
            Settings settings,
            out MeasureOfDegradation[] measureOfDegradation,
            ImageCreatorDelegate ImageCreator,
            InverseTransformerDelegate InverseTransformer)
        {
            // Fired before the input check below, so when that check throws, handlers see a start
            // but no finish.
            if (FusionStartEvent != null)
                FusionStartEvent();

            // Sized from the first image before any overwrite. A cancel before the merge returns
            // this all-zero array with measureOfDegradation still null. An empty list already
            // fails here, before the two-image check.
            double[] result = new double[sources[0].Length];
            measureOfDegradation = null;

            int k = 0;
            int maxKToUse = 0;
            int dataLength = 0;
            double[] iterationImageData = null;
            List<double[]>[] iterationComponentsList = null;
            double[] errorData = null;
            double[] iterationComponents = null;
            bool thresholdOk = false;
            // kDone marks the first pass, which uses the starting k without doubling it or
            // advancing the iteration counter.
            bool kDone = true;

            // Every Inform call overwrites the shared flag, so each check sees only the latest
            // handler answer.
            isToCancel = Inform("Initializing...");

            maxKToUse = 100000; // we set high threshold of componentCount!
            // MaxKValue can only lower the fixed ceiling, never raise it.
            maxKToUse = Math.Min(maxKToUse, settings.MaxKValue);

            // The || short-circuits: if the first message was already cancelled, the second is not
            // sent.
            isToCancel = isToCancel || Inform("Treshold for components per 1D is " + maxKToUse.ToString());

            if (isToCancel)
                goto finish;

            iterationComponentsList = new List<double[]>[sources.Count];
            // Clamped to at least 1 because k grows only by doubling; a start of 0 would never
            // grow and never reach the limit.
            k = Math.Max(settings.StartKValue, 1);
            for (int index = 0; index < sources.Count; index++)
            {
                iterationComponentsList[index] = new List<double[]>();
            }

            // Thrown after the per-image lists are allocated but before any transform; a single
            // image leaves nothing to select between.
            if (sources.Count < 2)
                throw new Exception("At least two images as input are required!");

            dataLength = sources[0].Length;

            // Only the threshold break or a cancel ends this loop; iteration is used for messages
            // only.
            for (int iteration = 0; true; )
            {
                if (kDone)
                    kDone = false;
                else
                {
                    iteration++;
                    k *= 2;
                }

                // Tested after doubling, so a k beyond the limit is never transformed. If the
                // start already exceeds the limit, no pass runs and, without final residuals, the
                // merge yields all zeros.
                thresholdOk = k <= maxKToUse;

                if (!thresholdOk)
                    break;

                // The message shows k and k*k; under settings.SQRT the creator lowers k itself, so
                // the actual count may be smaller.
                isToCancel = Inform("Iteration " + iteration.ToString() + " components: " + k.ToString() + " / " + (k * k).ToString() + ".                         ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");

                if (isToCancel)
                    goto finish;

                for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
                {
                    isToCancel = Inform("Analysing image no. " + (imageIndex + 1).ToString());
                    if (isToCancel)
                        goto finish;

                    var oImageData = sources[imageIndex];

                    // The creator returns the reconstruction T^-1(T(image)) and fills
                    // iterationComponents with the components of T. A fresh array is expected on
                    // each call, because the same reference is stored in the list below. A creator
                    // that was cancelled returns null.
                    iterationImageData = ImageCreator(oImageData, width, height, k, settings, ref iterationComponents); // T^-1 o T
                    // The creator can set isToCancel through Inform in verbose mode and then
                    // returns null. This check must stay before the residual loop, which reads
                    // iterationImageData.Length.
                    if (isToCancel)
                        goto finish;

                    double diff = 0;
                    // A fresh array is needed because it replaces the source and, after the last
                    // pass, may be stored as the final residual level.
                    errorData = new double[iterationImageData.Length];
                    for (int i = 0; i < iterationImageData.Length; i++)
                    {
                        errorData[i] = oImageData[i] - iterationImageData[i];
                        // diff sums absolute errors; the message divides by the pixel count, e.g.
                        // errors 2, -1, 0, 1 give 4 / 4 = 1.
                        diff += Math.Abs(errorData[i]);
                    }

                    // Overwrites the caller's list entry; the next pass and the final residual
                    // step read this residual, not the original image.
                    sources[imageIndex] = errorData; // oImageData - iterationImageData;
                    // Appended in pass order for every image, so index componentIteration refers
                    // to the same level across images in the selection step.
                    iterationComponentsList[imageIndex].Add(iterationComponents);

                    isToCancel = Inform("      (diff: " + (diff / errorData.Length).ToString() + ")");
                    if (isToCancel)
                        goto finish;
                } // for each image
            } // push-back over k

            // After the last pass, sources holds each image's remaining residual. Appending it as
            // one more level lets it take part in the max-magnitude selection and in the
            // degradation measure.
            if (settings.IncludeFinalResiduals)
            {
                isToCancel = Inform("Calculating final error ...                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                // ann final residuals are in source array -> but from last iteration, so we need to split these out
                for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
                {
                    iterationComponentsList[imageIndex].Add(sources[imageIndex]);
                }
            }

            GC.Collect();

            // Every image gains one entry per pass, so image 0's count is the number of levels for
            // all images.
            int iterationsCount = iterationComponentsList[0].Count;
            double[][] maxComponentsOfImageForEveryIteration = new double[iterationsCount][];

            for (int componentIteration = 0; componentIteration < iterationsCount; componentIteration++)
            {
                isToCancel = Inform("Searching for the greatest component (abs) - iteration: " + componentIteration.ToString()
                    + "                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                if (isToCancel)
                    goto finish;

                // Counts are taken from image 0; at a given level all images must return arrays of
                // equal length, or the indexing below fails or ignores extra values.
                int componentsCount = iterationComponentsList[0][componentIteration].Length;

                maxComponentsOfImageForEveryIteration[componentIteration] = new double[componentsCount];

                for (int i = 0; i < componentsCount; i++)
                {
                    // Keeps the signed value with the greatest magnitude. The strict > gives ties
                    // to the lowest image index, and a component that is zero in every image stays
                    // 0: values 3, -5, 5 select -5.
                    double maxForAbs = 0;
                    double maxForValue = 0;

                    for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
                    {
                        double toControl = iterationComponentsList[imageIndex][componentIteration][i];

                        if (Math.Abs(toControl) > maxForAbs)
                        {
                            maxForValue = toControl;
                            maxForAbs = Math.Abs(maxForValue);
                        }
                    }
                    maxComponentsOfImageForEveryIteration[componentIteration][i] = maxForValue;
                }
            }

            // merge images
            double[] mergedData = new double[dataLength];
            // Holds each level's reconstruction in turn before it is added to mergedData.
            iterationImageData = new double[dataLength];

            // When IncludeFinalResiduals is set, the last list entry holds residual pixels, which
            // are left out of the inverse step and added directly below without a transform.
            int transformedCount = settings.IncludeFinalResiduals ? iterationsCount - 1 : iterationsCount;
            // Each level is inverse-transformed on its own and added pixel-wise, so the fused
            // image is the sum of all selected levels.
            for (int componentIteration = 0; componentIteration < transformedCount; componentIteration++)
            {
                isToCancel = Inform("Restoring final image from iteration: " + componentIteration.ToString()
                     + "                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                if (isToCancel)
                    goto finish;

                // Assumes a square component grid: 144 components give 12 per axis, and the int
                // cast truncates a non-square count.
                int componentCountPerAxis = (int)Math.Sqrt(maxComponentsOfImageForEveryIteration[componentIteration].Length);
                iterationImageData = InverseTransformer(maxComponentsOfImageForEveryIteration[componentIteration], componentCountPerAxis, height, width);

                for (int j = 0; j < mergedData.Length; j++)
                {
                    mergedData[j] += iterationImageData[j];
                }
            }
            // The residual level is already in pixel space with dataLength entries, so its
            // selected values are added without a transform.
            if(settings.IncludeFinalResiduals)
            {
                isToCancel = Inform("Adding error.                         ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                if (isToCancel)
                    goto finish;
                for (int j = 0; j < mergedData.Length; j++)
                {
                    mergedData[j] += maxComponentsOfImageForEveryIteration[maxComponentsOfImageForEveryIteration.Length - 1][j];
                }
            }

            isToCancel = Inform("Converting data to image...                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
            if (isToCancel)
                goto finish;

            // From here on, a cancel returns the merged image but leaves measureOfDegradation
            // null.
            result = mergedData;

            isToCancel = Inform("Calculating measures of degradation...");
            if (isToCancel)
                goto finish;

            // Measured per source over its own stored levels, including the residual level when
            // IncludeFinalResiduals added one.
            measureOfDegradation = new MeasureOfDegradation[sources.Count];
            for (int sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
            {
                measureOfDegradation[sourceIndex] = CalculateMeasureOfDegradation(iterationComponentsList[sourceIndex]);
            }
        // Every early exit jumps here, so the finish message and FusionFinishEvent follow a cancel
        // as well as a full run.
        finish:

            Inform("Finished");

            if (FusionFinishEvent != null)
                FusionFinishEvent();

            return result;
        }

        /// <summary>
        /// Same pyramid as DoFusionOverSourceUniversal with three differences: the limit on k comes
        /// from the image size, the pass whose k first exceeds the limit still runs, and the
        /// residual level is always appended whatever IncludeFinalResiduals says.
        /// </summary>
        public static double[] DoFusionOverSourceMeldara(List<double[]> sources, int width, int height,
           Settings settings,
           out MeasureOfDegradation[] measureOfDegradation,
           ImageCreatorDelegate ImageCreator,
           InverseTransformerDelegate InverseTransformer)
        {
            if (FusionStartEvent != null)
                FusionStartEvent();

            double[] result = new double[sources[0].Length];
            measureOfDegradation = null;

            int k = 0;
            int maxKToUse = 0;
            int dataLength = 0;
            double[] iterationImageData = null;
            List<double[]>[] iterationComponentsList = null;
            double[] errorData = null;
            double[] iterationComponents = null;
            bool thresholdOk = true;
            bool kDone = true;

            isToCancel = Inform("Initializing...");

            // The limit is the larger side divided by ExponentBase, then capped by MaxKValue; for
            // example 512 by 256 with ExponentBase 8 gives 64.
            maxKToUse = (int)Math.Max(width / settings.ExponentBase, height / settings.ExponentBase);
            maxKToUse = Math.Min(maxKToUse, settings.MaxKValue);

            isToCancel = isToCancel || Inform("Treshold for components per 1D is " + maxKToUse.ToString());

            if (isToCancel)
                goto finish;

            iterationComponentsList = new List<double[]>[sources.Count];
            k = Math.Max(settings.StartKValue, 1);
            for (int index = 0; index < sources.Count; index++)
            {
                iterationComponentsList[index] = new List<double[]>();
            }

            if (sources.Count < 2)
                throw new Exception("At least two images as input are required!");

            dataLength = sources[0].Length;

            // The condition is tested only at the top and there is no break. With limit 64 and
            // start 4, passes run for k = 4, 8, 16, 32, 64 and also 128, whose check clears
            // thresholdOk only after that pass. A start above the limit still gets one pass.
            for (int iteration = 0; thresholdOk; )
            {
                if (kDone)
                    kDone = false;
                else
                {
                    iteration++;
                    k *= 2;
                }

                thresholdOk = k <= maxKToUse;

                isToCancel = Inform("Iteration " + iteration.ToString() + " components: " + k.ToString() + " / " + (k * k).ToString() + ".                         ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");

                if (isToCancel)
                    goto finish;

                for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
                {
                    isToCancel = Inform("Analysing image no. " + (imageIndex + 1).ToString());
                    if (isToCancel)
                        goto finish;

                    var oImageData = sources[imageIndex];

                    iterationImageData = ImageCreator(oImageData, width, height, k, settings, ref iterationComponents); // T^-1 o T
                    // Same reason as in the universal loop: a cancelled creator returns null, so
                    // the loop must stop before reading its length.
                    if (isToCancel)
                        goto finish;

                    double diff = 0;
                    errorData = new double[iterationImageData.Length];
                    for (int i = 0; i < iterationImageData.Length; i++)
                    {
                        errorData[i] = oImageData[i] - iterationImageData[i];
                        diff += Math.Abs(errorData[i]);
                    }

                    sources[imageIndex] = errorData; // oImageData - iterationImageData;
                    iterationComponentsList[imageIndex].Add(iterationComponents);

                    isToCancel = Inform("      (diff: " + (diff / errorData.Length).ToString() + ")");
                    if (isToCancel)
                        goto finish;
                } // for each image
            } // push-back over k

            // Unlike the universal method, this step is unconditional, so every image list always
            // ends with its residual.
            isToCancel = Inform("Calculating final error ...                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
            // ann final residuals are in source array -> but from last iteration, so we need to split these out
            for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
            {
                iterationComponentsList[imageIndex].Add(sources[imageIndex]);
            }

            GC.Collect();

            int iterationsCount = iterationComponentsList[0].Count;
            double[][] maxComponentsOfImageForEveryIteration = new double[iterationsCount][];

            for (int componentIteration = 0; componentIteration < iterationsCount; componentIteration++)
            {
                isToCancel = Inform("Searching for the greatest component (abs) - iteration: " + componentIteration.ToString()
                    + "                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                if (isToCancel)
                    goto finish;

                int componentsCount = iterationComponentsList[0][componentIteration].Length;

                maxComponentsOfImageForEveryIteration[componentIteration] = new double[componentsCount];

                for (int i = 0; i < componentsCount; i++)
                {
                    double maxForAbs = 0;
                    double maxForValue = 0;

                    for (int imageIndex = 0; imageIndex < sources.Count; imageIndex++)
                    {
                        double toControl = iterationComponentsList[imageIndex][componentIteration][i];

                        if (Math.Abs(toControl) > maxForAbs)
                        {
                            maxForValue = toControl;
                            maxForAbs = Math.Abs(maxForValue);
                        }
                    }
                    maxComponentsOfImageForEveryIteration[componentIteration][i] = maxForValue;
                }
            }

            // merge images
            double[] mergedData = new double[dataLength];
            iterationImageData = new double[dataLength];

            // Because the residual is always appended here, the last level is always left out of
            // the inverse step.
            for (int componentIteration = 0; componentIteration < iterationsCount - 1; componentIteration++) // - 1 : last component is maybe final_error and that will be handled later
            {
                isToCancel = Inform("Restoring final image from iteration: " + componentIteration.ToString()
                     + "                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
                if (isToCancel)
                    goto finish;

                int componentCountPerAxis = (int)Math.Sqrt(maxComponentsOfImageForEveryIteration[componentIteration].Length);
                iterationImageData = InverseTransformer(maxComponentsOfImageForEveryIteration[componentIteration], componentCountPerAxis, height, width);

                for (int j = 0; j < mergedData.Length; j++)
                {
                    mergedData[j] += iterationImageData[j];
                }
                
            }
            isToCancel = Inform("Adding error.                         ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
            if (isToCancel)
                goto finish;
            // Adds the residual winners pixel by pixel, as in the universal method.
            for (int j = 0; j < mergedData.Length; j++)
            {
                mergedData[j] += maxComponentsOfImageForEveryIteration[maxComponentsOfImageForEveryIteration.Length - 1][j];
            }

            isToCancel = Inform("Converting data to image...                        ((memory used: " + (Environment.WorkingSet / 1024).ToString("n") + " MB))");
            if (isToCancel)
                goto finish;

            // Later cancels return this merged image with measureOfDegradation still null.
            result = mergedData;

            isToCancel = Inform("Calculating measures of degradation...");
            if (isToCancel)
                goto finish;

            // Each measure includes the residual level, which is always present here.
            measureOfDegradation = new MeasureOfDegradation[sources.Count];
            for (int sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
            {
                measureOfDegradation[sourceIndex] = CalculateMeasureOfDegradation(iterationComponentsList[sourceIndex]);
            }
        // Common exit for cancels and normal completion; the finish event always fires.
        finish:

            Inform("Finished");

            if (FusionFinishEvent != null)
                FusionFinishEvent();

            return result;
        }

        /// <summary>
        /// Selects per pixel instead of per component. Each image is compared with its own
        /// forward-then-inverse reconstruction at 3 points per base, and each output pixel is
        /// copied from the image with the largest absolute difference. Sources are left unchanged,
        /// measureOfDegradation is always empty, and a cancel returns null without raising
        /// FusionFinishEvent.
        /// </summary>
        public static double[] DoInvasiveFusionOverSource(List<double[]> sources, int width, int height, Settings settings, out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = null;

            double[][] diffs = new double[sources.Count][];
            measureOfDegradation = new MeasureOfDegradation[0];

            isToCancel = Inform("Calculating differencial images...");
            if (isToCancel)
                return null;
            for (int i = 0; i < sources.Count; i++)
            {
                diffs[i] = CalculateDifference(sources[i], width, height, 3);
            }

            isToCancel = Inform("Calculating winners...");
            if (isToCancel)
                return null;
            // Until the next step, result holds image indexes stored as doubles, not pixel values.
            result = CalculateWinnersIndex(diffs);

            isToCancel = Inform("Applying winners to achieve result value...");
            if (isToCancel)
                return null;
            result = ApplyWinnersIndexs(result, sources);

            Inform("Finished");
            if (FusionFinishEvent != null)
                FusionFinishEvent();

            return result;
        }

        /// <summary>
        /// diffs holds image indexes as doubles, cast back to int to select the source: an entry of
        /// 2.0 at pixel i takes datas[2][i].
        /// </summary>
        private static double[] ApplyWinnersIndexs(double[] diffs, List<double[]> datas)
        {
            double[] result = new double[diffs.Length];
            for (int i = 0; i < diffs.Length; i++)
			{
                result[i] = datas[(int)diffs[i]][i];
			}
            return result;
        }

        /// <summary>
        /// Returns, per position, the index of the set with the largest value. The running maximum
        /// starts at 0 and the test is strict, so ties keep the lower index and a position with no
        /// value above 0 goes to index 0: values 0.2, 0.7, 0.7 choose 1.
        /// </summary>
        private static double[] CalculateWinnersIndex(double[][] sourceSet)
        {
            int length = sourceSet[0].Length;

            double[] result = new double[length];

            for (int arrayIndex = 0; arrayIndex < length; arrayIndex++)
            {
                double largestValue = 0;
                int winner = 0;

                for (int sourceIndex = 0; sourceIndex < sourceSet.Length; sourceIndex++)
                {
                    if(largestValue < sourceSet[sourceIndex][arrayIndex])
                    {
                        largestValue = sourceSet[sourceIndex][arrayIndex];
                        winner = sourceIndex;
                    }
                }
                result[arrayIndex] = winner;
            }

            return result;
        }

        /// <summary>
        /// Local detail as the absolute gap between the image and its reconstruction with ppb
        /// points per base. The forward call takes height before width, and the inverse also gets
        /// the pixel count.
        /// </summary>
        private static double[] CalculateDifference(double[] source, int width, int height, int ppb)
        {
            double[] result = new double[source.Length];

            var F = FTransformDouble.DirectFuzzyTransformation2DByPointsPerBase(source, height, width, ppb);
            var I = FTransformDouble.InverseFuzzyTransformation2DByPointsPerBase(F, width * height, height, width, ppb);

            for (int i = 0; i < source.Length; i++)
            {
                result[i] = Math.Abs(source[i] - I[i]);
            }

            return result;
        }

        /// <summary>
        /// Raises InfoEvent and returns the cancel flag it set, or false when there are no
        /// handlers. All handlers share one ref variable, so the value left by the last handler to
        /// run is what counts.
        /// </summary>
        private static bool Inform(string infoText)
        {
            bool cancel = false;
            if (InfoEvent != null)
            {
                InfoEvent(infoText, ref cancel);
            }

            return cancel;
        }

        /// <summary>
        /// Computes the forward transform T and its inverse for one image via the native proxy. It
        /// returns the reconstruction and passes the new components back through the ref parameter,
        /// as ImageCreatorDelegate requires.
        /// </summary>
        private static double[] CreateImageViaFT(double[] image, int width, int height, int numberOfComponentsPerDimension, Settings settings, ref double[] components)
        {
            double[] result = null;
            // With SQRT the per-axis count becomes floor(sqrt(k)) with a minimum of 2: k = 8 gives
            // 2 and k = 32 gives 5.
            if (settings.SQRT)
            {
                numberOfComponentsPerDimension = (int)Math.Sqrt(numberOfComponentsPerDimension);
                if (numberOfComponentsPerDimension < 2)
                    numberOfComponentsPerDimension = 2;
            }

            // Verbose mode deletes the log on each call, that is, for each image at each level, so
            // the file keeps only the latest call's entries. A cancel here returns null and leaves
            // components unchanged.
            if (settings.Verbose)
            {
                isToCancel = Inform("   (log into " + GetLogFileName() + ")");
                if (isToCancel)
                    return null;

                if (System.IO.File.Exists(GetLogFileName()))
                    System.IO.File.Delete(GetLogFileName());
            }

            if (settings.Verbose)
                Log("FTransformDLLProxy.FTransformDouble.DirectFuzzyTransformation2DByNumberOfComponents", image, height, width, numberOfComponentsPerDimension);
            components = FTransformDouble.DirectFuzzyTransformation2DByNumberOfComponents(image, height, width, numberOfComponentsPerDimension); // T
            // Writes the component count to the console whether or not Verbose is set.
            Console.WriteLine(components.Length);
            if (settings.Verbose)
                Log(" --> ", components);

            if (settings.Verbose)
                Log("FTransformDLLProxy.FTransformDouble.InverseFuzzyTransformation2DByNumberOfComponents", components, width * height, height, width);
            // Reconstructs from the components just computed; the caller subtracts this result to
            // get the residual for the next level.
            result = FTransformDouble.InverseFuzzyTransformation2DByNumberOfComponents(components, width * height, height, width); // T^-1
            if (settings.Verbose)
                Log(" --> ", result);

            return result;
        }

        /// <summary>
        /// Same contract as CreateImageViaFT, but using the managed provider. The forward call
        /// receives only the width, and the inverse receives the per-axis count after any SQRT
        /// reduction.
        /// </summary>
        private static double[] CreateImageViaFT_NET(double[] image, int width, int height, int numberOfComponentsPerDimension, Settings settings, ref double[] components)
        {
            double[] result = null;

            if (settings.SQRT)
            {
                numberOfComponentsPerDimension = (int)Math.Sqrt(numberOfComponentsPerDimension);
                if (numberOfComponentsPerDimension < 2)
                    numberOfComponentsPerDimension = 2;
            }

            if (settings.Verbose)
            {
                isToCancel = Inform("   (log into " + GetLogFileName() + ")");
                if (isToCancel)
                    return null;

                if (System.IO.File.Exists(GetLogFileName()))
                    System.IO.File.Delete(GetLogFileName());
            }

            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC", image, height, width, numberOfComponentsPerDimension);
            components = FTransform.FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC(image, width, numberOfComponentsPerDimension); // T
            Console.WriteLine(components.Length);
            if (settings.Verbose)
                Log(" --> ", components);


            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC", components, width * height, height, width);
            result = FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC(components, numberOfComponentsPerDimension, height, width); // T^-1
            if (settings.Verbose)
                Log(" --> ", result);

            return result;
        }

        /// <summary>
        /// Same flow using LTransform's ForwardLower and InverseLower. The forward call gets
        /// neither width nor height, and the inverse gets only the dimensions. The log labels keep
        /// the FTransform names.
        /// </summary>
        private static double[] CreateImageViaFT_ObdetixLower(double[] image, int width, int height, int numberOfComponentsPerDimension, Settings settings, ref double[] components)
        {
            double[] result = null;

            if (settings.SQRT)
            {
                numberOfComponentsPerDimension = (int)Math.Sqrt(numberOfComponentsPerDimension);
                if (numberOfComponentsPerDimension < 2)
                    numberOfComponentsPerDimension = 2;
            }

            if (settings.Verbose)
            {
                isToCancel = Inform("   (log into " + GetLogFileName() + ")");
                if (isToCancel)
                    return null;

                if (System.IO.File.Exists(GetLogFileName()))
                    System.IO.File.Delete(GetLogFileName());
            }

            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC_Obdetix", image, height, width, numberOfComponentsPerDimension);
            components = LTransform.PureTransformationProvider.ForwardLower(image, numberOfComponentsPerDimension); // T
            Console.WriteLine(components.Length);
            if (settings.Verbose)
                Log(" --> ", components);


            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC_Obdetix", components, width * height, height, width);
            result = LTransform.PureTransformationProvider.InverseLower(components, height, width); // T^-1
            if (settings.Verbose)
                Log(" --> ", result);

            return result;
        }

        /// <summary>
        /// Upper counterpart of CreateImageViaFT_ObdetixLower, called with the same arguments.
        /// </summary>
        private static double[] CreateImageViaFT_ObdetixUpper(double[] image, int width, int height, int numberOfComponentsPerDimension, Settings settings, ref double[] components)
        {
            double[] result = null;

            if (settings.SQRT)
            {
                numberOfComponentsPerDimension = (int)Math.Sqrt(numberOfComponentsPerDimension);
                if (numberOfComponentsPerDimension < 2)
                    numberOfComponentsPerDimension = 2;
            }

            if (settings.Verbose)
            {
                isToCancel = Inform("   (log into " + GetLogFileName() + ")");
                if (isToCancel)
                    return null;

                if (System.IO.File.Exists(GetLogFileName()))
                    System.IO.File.Delete(GetLogFileName());
            }

            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC_ObdetixUpper", image, height, width, numberOfComponentsPerDimension);
            components = LTransform.PureTransformationProvider.ForwardUpper(image, numberOfComponentsPerDimension); // T
            Console.WriteLine(components.Length);
            if (settings.Verbose)
                Log(" --> ", components);


            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC_ObdetixUpper", components, width * height, height, width);
            result = LTransform.PureTransformationProvider.InverseUpper(components, height, width); // T^-1
            if (settings.Verbose)
                Log(" --> ", result);

            return result;
        }

        /// <summary>
        /// In the Lower2D variant, the forward call gets the height and the per-axis count, and the
        /// inverse also gets that count.
        /// </summary>
        private static double[] CreateImageViaFT_ObdetixLower2D(double[] image, int width, int height, int numberOfComponentsPerDimension, Settings settings, ref double[] components)
        {
            double[] result = null;

            if (settings.SQRT)
            {
                numberOfComponentsPerDimension = (int)Math.Sqrt(numberOfComponentsPerDimension);
                if (numberOfComponentsPerDimension < 2)
                    numberOfComponentsPerDimension = 2;
            }

            if (settings.Verbose)
            {
                isToCancel = Inform("   (log into " + GetLogFileName() + ")");
                if (isToCancel)
                    return null;

                if (System.IO.File.Exists(GetLogFileName()))
                    System.IO.File.Delete(GetLogFileName());
            }

            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Direct2DFuzzyTransformationByNOC_ObdetixLower2", image, height, width, numberOfComponentsPerDimension);
            components = LTransform.PureTransformationProvider.ForwardLower2D(image, height, numberOfComponentsPerDimension); // T
            Console.WriteLine(components.Length);
            if (settings.Verbose)
                Log(" --> ", components);


            if (settings.Verbose)
                Log("FTransform.FuzzyTransformProvider.Inverse2DFuzzyTransformationByNOC_Obdetix", components, width * height, height, width);
            result = LTransform.PureTransformationProvider.InverseLower2D(components, numberOfComponentsPerDimension, height, width); // T^-1
            if (settings.Verbose)
                Log(" --> ", result);

            return result;
        }

        /// <summary>
        /// Resolved against the process's current directory at each call, so the log moves if that
        /// directory changes.
        /// </summary>
        private static string GetLogFileName()
        {
            return System.IO.Path.Combine(Environment.CurrentDirectory, "verboseLog.txt");
        }

        /// <summary>
        /// Appends one block per call: a blank line, the local time, each value on its own line and
        /// a separator line. The writer is opened in append mode and closed at the end of each
        /// call, so the file is not held open between blocks.
        /// </summary>
        private static void Log(params object[] values)
        {
            var writer = new System.IO.StreamWriter(GetLogFileName(), true);
            writer.WriteLine();
            writer.WriteLine(DateTime.Now.ToString());
            foreach (var v in values)
            {
                // Strings are IEnumerable of char; this type check keeps them on one line instead
                // of writing them character by character in brackets.
                if (v is System.Collections.IEnumerable && v.GetType() != typeof(string))
                {
                    writer.WriteLine("[ ");
                    foreach (var item in (System.Collections.IEnumerable)v)
                    {
                        writer.Write(item.ToString() + " ");
                    }
                    writer.WriteLine();
                    writer.WriteLine("]");
                }
                else
                    writer.WriteLine(v.ToString());
            }
            writer.WriteLine();
            writer.WriteLine(" - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | - | -");
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Adds the magnitudes of components to a running total: 1.5 with [-2, 0.5] gives 4.
        /// </summary>
        private static double AddComponentsToMeasureOfDegradation(double currentMOD, double[] components)
        {
            double result = currentMOD;

            for (int j = 0; j < components.Length; j++)
            {
                result += Math.Abs(components[j]);
            }

            return result;
        }

        /// <summary>
        /// Flattens every level of one image and passes the sum of absolute values and the count of
        /// values to MeasureOfDegradation.Calculate. Levels [1, -2] and [3] give a sum of 6 and a
        /// count of 3.
        /// </summary>
        private static MeasureOfDegradation CalculateMeasureOfDegradation(List<double[]> components)
        {
            double sum = 0;
            int numberOfComponents = 0;

            for (int i = 0; i < components.Count; i++)
            {
                for (int j = 0; j < components[i].Length; j++)
                {
                    sum += Math.Abs(components[i][j]);
                    numberOfComponents++;
                }
            }

            var result = MeasureOfDegradation.Calculate(sum, numberOfComponents);

            return result;
        }

        /// <summary>
        /// Lower2D pairing, where both the creator and the merge-step inverse use the per-axis
        /// count.
        /// </summary>
        internal static double[] DoFusionOverSourceObdetixLower2D(List<double[]> sources, int width, int height, Settings settings, out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = DoFusionOverSourceUniversal(sources,
                                                          width, height,
                                                          settings, out measureOfDegradation,
                                                          CreateImageViaFT_ObdetixLower2D, CreateInverseViaObdetixLower2D);
            return result;
        }

        /// <summary>
        /// Merge-step inverse for the Lower2D creator; the merge loop supplies the square root of
        /// the level's component count.
        /// </summary>
        private static double[] CreateInverseViaObdetixLower2D(double[] components, int componentCountPerAxix, int height, int width)
        {
            double[] result = LTransform.PureTransformationProvider.InverseLower2D(components, componentCountPerAxix, height, width); // T^-1
            return result;
        }

        /// <summary>
        /// Lower pairing, whose merge-step inverse needs only the dimensions.
        /// </summary>
        internal static double[] DoFusionOverSourceObdetixLower(List<double[]> sources, int width, int height, Settings settings, out MeasureOfDegradation[] measureOfDegradation)
        {
            double[] result = DoFusionOverSourceUniversal(sources,
                                                         width, height,
                                                         settings, out measureOfDegradation,
                                                         CreateImageViaFT_ObdetixLower, CreateInverseViaObdetixLower);
            return result;
        }

        /// <summary>
        /// componentCountPerAxix is not used; the inverse receives only the components and the
        /// dimensions.
        /// </summary>
        private static double[] CreateInverseViaObdetixLower(double[] components, int componentCountPerAxix, int height, int width)
        {
            double[] result = LTransform.PureTransformationProvider.InverseLower(components, height, width); // T^-1
            return result;
        }

        /// <summary>
        /// Upper pairing, set up like the Lower one.
        /// </summary>
        internal static double[] DoFusionOverSourceObdetixUpper(List<double[]> sources, int width, int height, Settings settings, out MeasureOfDegradation[] measureOfDegradation)
        {

            double[] result = DoFusionOverSourceUniversal(sources,
                                                          width, height,
                                                          settings, out measureOfDegradation,
                                                          CreateImageViaFT_ObdetixUpper, CreateInverseViaObdetixUpper);

            return result;
        }

        private static double[] CreateInverseViaObdetixUpper(double[] components, int componentCountPerAxix, int height, int width)
        {
            // Like the Lower inverse, it receives only the components and the dimensions.
            double[] result = LTransform.PureTransformationProvider.InverseUpper(components, height, width); // T^-1
            return result;
        }
        
        /// <summary>
        /// Handlers set cancel to true to stop a running fusion at its next check.
        /// </summary>
        public delegate void InfoEventDelegate(string info, ref bool cancel);
        public delegate void FusionStartEventDelegate();
        public delegate void FusionFinishEventDelegate();

        /// <summary>
        /// A creator returns the reconstruction of data using noc components per axis, returns null
        /// after a cancel, and stores a fresh components array in the ref parameter, because the
        /// fusion keeps each array by reference.
        /// </summary>
        public delegate double[] ImageCreatorDelegate(double[] data, int width, int height, int noc, Settings settings, ref double[] components);
        /// <summary>
        /// Turns one level of selected components back into height*width pixels;
        /// componentCountPerAxix is the square root of that level's component count.
        /// </summary>
        public delegate double[] InverseTransformerDelegate(double[] components, int componentCountPerAxix, int height, int width);

        /// <summary>
        /// Shared by all methods and all callers; Inform overwrites it with each message, and the
        /// creators set it in verbose mode.
        /// </summary>
        static bool isToCancel = false;
        static bool isRunning = false;

        /// <summary>
        /// Used only by Print, not by the verbose log that GetLogFileName names.
        /// </summary>
        private const string LOG_FILENAME = @"D:\ftlog.txt";
        /// <summary>
        /// Print stops once the index passes MAX_COUNT, so at most 31 values appear before the
        /// ellipsis.
        /// </summary>
        private const int MAX_COUNT = 30;


        /// <summary>
        /// Appends one line to LOG_FILENAME: the label padded to 16, the array length in brackets,
        /// then values with three decimals padded to 8. For 40 values, indices 0 to 30 are written,
        /// followed by " ...".
        /// </summary>
        private static void Print(string text, double[] data)
        {
            StringBuilder s = new StringBuilder();

            s.Append(text.PadRight(16));
            s.Append("- [" + data.Length.ToString().PadLeft(4) + "] {");
            for (int i = 0; i < data.Length; i++)
            {
                if (i > MAX_COUNT)
                {
                    s.Append(" ...");
                    break;
                }

                s.Append(data[i].ToString("0.000").PadLeft(8) + ";");
            }
            s.Append("}");

            System.IO.StreamWriter file = new System.IO.StreamWriter(LOG_FILENAME, true);
            file.WriteLine(s.ToString());
            file.Close();
        }
    }
}
