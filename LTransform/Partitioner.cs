namespace LTransform
{
    /// <summary>
    /// Triangular partition functions of one width, with nodes Core apart. An inner function
    /// rises from its start to 1 at start + Core and falls to 0 at start + 2 * Core; the derived
    /// left border keeps only the falling half, the right border the rising half and then weight 1
    /// for one more Core, so that rounding in its start cannot leave the interval's end outside it.
    /// </summary>
    public class Partitioner
    {
        private readonly bool rising;
        private readonly bool falling;

        private Partitioner(double core, bool rising, bool falling)
        {
            this.Core = core;
            this.rising = rising;
            this.falling = falling;
        }

        /// <summary>
        /// Distance between two neighbouring nodes.
        /// </summary>
        public double Core { get; private set; }

        public double TotalLength
        {
            get
            {
                return (this.rising ? this.Core : 0) + this.Core;
            }
        }

        /// <summary>
        /// Partitioner for numberOfPartitions functions with nodes at minimum + i * Core.
        /// </summary>
        public static Partitioner Create(double minimum, double maximum, int numberOfPartitions)
        {
            return new Partitioner((maximum - minimum) / (numberOfPartitions - 1), true, true);
        }

        /// <summary>
        /// Weight of value in the function whose support starts at start.
        /// </summary>
        public double GetWeight(double start, double value)
        {
            var position = value - start;

            if (position < 0 || position > this.TotalLength)
                return 0;

            if (this.rising && position <= this.Core)
                return position / this.Core;

            if (!this.falling)
                return 1;

            return (this.TotalLength - position) / this.Core;
        }

        public Partitioner DeriveLeftPartitioner()
        {
            return new Partitioner(this.Core, false, true);
        }

        public Partitioner DeriveRightParitioner()
        {
            return new Partitioner(this.Core, true, false);
        }
    }
}
