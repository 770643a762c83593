/*
 * Abstract weighted interval that runs from IntervalStart for TotalLength units, with subclasses
 * supplying the weight function and a way to split a range into partitions.
 */
namespace LTransform.Partitions
{
    using System;

    public abstract class Partition : IComparable<Partition>
    {
        /// <summary>
        /// Retrieve weight for a given value
        /// </summary>
        /// <param name="value">Value for which the weight should be retrieved</param>
        /// <returns>Weight of the given value</returns>
        public abstract double GetWeight(double value);

        public double IntervalStart { get; set; }

        public double IntervalEnd
        {
            get
            {
                var ret = this.IntervalStart + this.TotalLength;
                return ret; 
            }
        }

        public abstract double TotalLength { get; }

        public override string ToString()
        {
            return "Partition: <" + this.IntervalStart.ToString("N3") + " ;"+this.IntervalEnd.ToString("N3")+">";
        }

        /// <summary>
        /// Both ends count as inside, so a point on a shared border belongs to both neighbouring
        /// partitions.
        /// </summary>
        public bool IsPointIn(double value)
        {
            if (value < this.IntervalStart)
                return false;

            if (value > this.IntervalEnd)
                return false;

            return true;
        }

        /// <summary>
        /// Orders partitions by IntervalStart alone, so two partitions with the same start compare
        /// as equal whatever their lengths.
        /// </summary>
        public int CompareTo(Partition other)
        {
            return IntervalStart.CompareTo(other.IntervalStart);
        }

        public abstract Partition[] DeriveForInterval(double minimum, double maximum, int expectedPartitionsCount);
    }
}
