/*
 * Computes a lower fuzzy transform of a signal on the [0, 1] scale and restores samples from its
 * components. Forward covers the sample indexes with one left border interval, count minus two
 * core-spaced middle intervals and one right border interval. The samples in each interval are
 * reduced by folding their weight-value implications with Math.Min. Inverse rebuilds that layout
 * as AFun objects and gives each index the Math.Max of the weight-component conjunctions over the
 * intervals covering it.
 */
namespace LTransform
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class LTransformProviderLower
    {
        /// <summary>
        /// Slot 0 uses the left border partitioner at index 0, and the last slot uses the right
        /// border partitioner starting core before the last index. Each slot i between them starts
        /// at (i - 1) * core, so with 5 partitions and core 10, slots 1 to 3 start at 0, 10 and 20.
        /// </summary>
        public double[] Forward(double[] values, int numberOfPartitions)
        {
            var p = Partitioner.Create(0, values.Length - 1, numberOfPartitions);

            var leftBorder = 0d;
            var rightBorder = values.Length - 1;
            var core = p.Core;

            var count = numberOfPartitions;
            var ret = new double[count];

            ret[0] = CalculatePartitionValue(values, p.DeriveLeftPartitioner(), leftBorder);

            // Compute the right border partition value
            ret[count - 1] = CalculatePartitionValue(values, p.DeriveRightParitioner(), rightBorder - core);

            for (var i = 1; i < count - 1; i++)
            {
                ret[i] = CalculatePartitionValue(values, p, (i - 1) * core);
            }

            return ret;
        }

        /// <summary>
        /// Each index is answered by CalculateInverseItem2, which returns 0 where no interval
        /// covers it.
        /// </summary>
        public double[] Inverse(double[] components, int intervalLength)
        {
            var partitioner = Partitioner.Create(0, intervalLength - 1, components.Length);
            var result = new double[intervalLength];

            for (var i = 0; i < result.Length; i++)
            {
                result[i] = double.NaN;
            }

            var funs = CreateFuns(0, intervalLength - 1, partitioner, components.Length);
            for (var i = 0; i < result.Length; i++)
            {
                var value = this.CalculateInverseItem2(i, funs, components);
                result[i] = value;     
            }

            return result;
        }

        /// <summary>
        /// Walks all intervals, and for each whose closed range holds the position it computes
        /// max(weight + component - 1, 0). The first hit is taken as it is and later hits are
        /// merged by keeping the larger value. Example: weights 1 and 0.3 with components 0.6 and
        /// 0.9 give 0.6 and 0.2, so the result is 0.6.
        /// </summary>
        private double CalculateInverseItem2(double value, AFun[] funs, double[] components)
        {
            bool first = true;
            double resultValue = 0;

            for (int i = 0; i < funs.Length; i++)
            {
                if (funs[i].IsIn(value))
                {
                    var result = this.CalculateInverseItem(funs[i].Partitioner.GetWeight(funs[i].Start, value), components[i]);

                    if (first)
                    {
                        resultValue = result;
                        first = false;
                    }
                    else
                    {
                        resultValue = this.CalculateInverseItem(funs[i].Partitioner.GetWeight(funs[i].Start, value), components[i], resultValue);
                    }
                   
                }
            }

            return resultValue;
        }

        /// <summary>
        /// The left border function starts at intervalStart, the partitionerCount - 2 middle ones
        /// start at 0, core, 2 * core and so on, and the right border function starts at
        /// (partitionerCount - 2) * core. For 4 components and core 10 the starts are
        /// intervalStart, 0, 10 and 20.
        /// </summary>
        private AFun[] CreateFuns(double intervalStart, double intervalEnd, Partitioner partitioner, int partitionerCount)
        {
            var ret = new List<AFun>();
            double core = partitioner.Core;
            var previousRightBorder = 0d;
            var fun = new AFun();
            fun.Partitioner = partitioner.DeriveLeftPartitioner();
            fun.Start = intervalStart;
            ret.Add(fun);
            for (int i = 0; i < partitionerCount - 2; i++)
            {
                fun = new AFun();
                fun.Partitioner = partitioner;
                fun.Start = previousRightBorder;
                previousRightBorder += core;
                ret.Add(fun);
            }

            fun = new AFun();
            fun.Partitioner = partitioner.DeriveRightParitioner();
            fun.Start = previousRightBorder;
            ret.Add(fun);
            
            return ret.ToArray();
        }

        private void RestoreOriginalValues(double componentValue, Partitioner partitioner, double intervalStart, ref double[] ret)
        {
            int min;
            int max;
            GetIntegerIntervalRange(intervalStart, intervalStart + partitioner.TotalLength, out min, out max);
            for (int i = min, j = 0; i <= max; i++, j++)
            {
                var ak = partitioner.GetWeight(intervalStart, i);
                var fk = componentValue;

                ret[i] = this.CalculateInverseItem(ak, fk, ret[i]);
            }
        }

        protected virtual double CalculateInverseItem(double ak, double fk)
        {
            return _star(ak, fk);
        }

        /// <summary>
        /// NaN in previousResult marks a slot that has no value yet, so the new value is taken
        /// instead of being merged with Math.Max.
        /// </summary>
        protected virtual double CalculateInverseItem(double ak, double fk, double previousResult)
        {
            var newInverseValue = this.CalculateInverseItem(ak, fk);

            double value;
            if (Double.IsNaN(previousResult))
            {
                value = newInverseValue;
            }
            else
            {
                value = _inf(previousResult, newInverseValue);
            }

            return value;
        }

        /// <summary>
        /// Only whole sample indexes inside the interval count, clipped to the array, and an
        /// interval with no whole index in range yields 0. Example: weight 0.5 and sample 0.4 give
        /// min(1 - 0.5 + 0.4, 1) = 0.9, and weight 1 with sample 0.4 gives 0.4, so the component is
        /// 0.4.
        /// </summary>
        private double CalculatePartitionValue(double[] values, Partitioner partitioner, double intervalStart)
        {
            int min;
            int max;
            GetIntegerIntervalRange(intervalStart, intervalStart + partitioner.TotalLength, out min, out max);
            min = Math.Max(min, 0);
            max = Math.Min(max, values.Length - 1);

            var ret = 0d;

            for (int i = min, j = 0; i <= max; i++, j++)
            {
                var ak = partitioner.GetWeight(intervalStart, i);
                var fp = values[i];
                if (j == 0)
                    ret = this.CalculateForwardItem(ak, fp);
                else
                    ret = this.CalculateForwardItem(ak, fp, ret);
            }

            return ret;
        }

        protected virtual double CalculateForwardItem(double ak, double fp)
        {
            return _imp(ak, fp);
        }

        protected virtual double CalculateForwardItem(double ak, double fp, double previousResult)
        {
            var newItem = this.CalculateForwardItem(ak, fp);
            var ret = _sup(previousResult, newItem);
            return ret;
        }

        /// <summary>
        /// Rounds inward, so the interval 2.5 to 6.5 covers indexes 3 through 6.
        /// </summary>
        private static void GetIntegerIntervalRange(double intervalStart, double intervalEnd, out int min, out int max)
        {
            min = (int)Math.Ceiling(intervalStart);
            max = (int)Math.Floor(intervalEnd);
        }

        /// <summary>
        /// Lukasiewicz conjunction on [0, 1]: 0.7 and 0.6 give 0.3, while 0.2 and 0.5 give 0.
        /// </summary>
        protected static double _star(double x, double y)
        {
            var ret = _inf(x + y - 1, 0);
            return ret;
        }

        /// <summary>
        /// Lukasiewicz implication on [0, 1]: 0.8 and 0.5 give 0.7, and any x not above y gives 1.
        /// </summary>
        protected static double _imp(double x, double y)
        {
            var ret = _sup(1 - x + y, 1);
            return ret;
        }

        protected static double _sup(double x, double y)
        {
            return Math.Min(x, y);
        }

        protected static double _inf(double x, double y)
        {
            return Math.Max(x, y);
        }

        protected static double _sup(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _sup(ret, values[i]);
            }

            return ret;
        }

        protected static double _inf(double[] values)
        {
            var ret = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                ret = _inf(ret, values[i]);
            }

            return ret;
        }
    }
}
