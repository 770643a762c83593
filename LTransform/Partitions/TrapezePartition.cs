namespace LTransform.Partitions
{
    /// <summary>
    /// A trapezoid placed at IntervalStart: a rising edge, a core of weight 1 and a falling edge.
    /// </summary>
    public class TrapezePartition : Partition
    {
        private double risingLength;
        private double coreLength;
        private double fallingLength;

        public TrapezePartition()
        {
        }

        private TrapezePartition(double intervalStart, double risingLength, double coreLength, double fallingLength)
        {
            this.IntervalStart = intervalStart;
            this.risingLength = risingLength;
            this.coreLength = coreLength;
            this.fallingLength = fallingLength;
        }

        public override double TotalLength
        {
            get
            {
                return this.risingLength + this.coreLength + this.fallingLength;
            }
        }

        /// <summary>
        /// The edges are measured from IntervalStart and IntervalEnd, the borders that IsPointIn
        /// tests, so every point inside gets its weight even where rounding moves a border.
        /// </summary>
        public override double GetWeight(double value)
        {
            if (!this.IsPointIn(value))
                return 0;

            var position = value - this.IntervalStart;
            if (position < this.risingLength)
                return position / this.risingLength;

            var remaining = this.IntervalEnd - value;
            if (remaining >= this.fallingLength)
                return 1;

            return remaining / this.fallingLength;
        }

        /// <summary>
        /// Splits minimum..maximum into expectedPartitionsCount cores and the edges between them,
        /// all of one width, so that neighbours share an edge and the weights sum to 1.
        /// </summary>
        public override Partition[] DeriveForInterval(double minimum, double maximum, int expectedPartitionsCount)
        {
            var ret = new Partition[expectedPartitionsCount];
            var width = (maximum - minimum) / (2 * expectedPartitionsCount - 1);

            for (int i = 0; i < expectedPartitionsCount; i++)
            {
                var rising = i == 0 ? 0 : width;
                var falling = i == expectedPartitionsCount - 1 ? 0 : width;
                var coreStart = minimum + 2 * i * (maximum - minimum) / (2 * expectedPartitionsCount - 1);

                // The last core runs to maximum.
                var core = i == expectedPartitionsCount - 1 ? maximum - coreStart : width;

                ret[i] = new TrapezePartition(coreStart - rising, rising, core, falling);
            }

            return ret;
        }
    }
}
