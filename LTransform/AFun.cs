/*
 * Models one closed interval running from Start to Start plus its partitioner's TotalLength, so
 * the inverse pass can ask which intervals cover a sample position.
 */
namespace LTransform
{
    internal class AFun
    {
        public double Start { get; set; }

        public double End
        {
            get
            {
                return this.Start + this.Length;
            }
        }

        public double Length
        {
            get
            {
                return this.Partitioner.TotalLength;
            }
        }

        public Partitioner Partitioner { get; set; }

        public bool IsIn(double value)
        {
            return value >= this.Start && value <= this.End;
        }
    }
}
