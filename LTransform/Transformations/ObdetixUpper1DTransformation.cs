namespace LTransform.Transformations
{
    using LTransform.Partitions;

    /// <summary>
    /// Łukasiewicz upper transform on the value range MIN..MAX: a component is the maximum of
    /// weight ⊗ y over the partition's samples, a restored value the minimum of weight → component
    /// over the covering partitions.
    /// </summary>
    public class ObdetixUpper1DTransformation : ObdetixLower1DTransformation
    {
        public ObdetixUpper1DTransformation(double minimumY, double maximumY)
            : base(minimumY, maximumY)
        {
        }

        protected override double CalculateSubValue(Partition partition, double xValue, double yValue)
        {
            var weight = this.GetPartitionWeight(partition, xValue);
            var ret = _star(weight, yValue);
            return ret;
        }

        protected override double CombineSubValues(double a, double b)
        {
            var ret = _inf(a, b);
            return ret;
        }

        protected override double RestoreSubValue(Partition partition, double xValue, double componentValue)
        {
            var weight = this.GetPartitionWeight(partition, xValue);
            var ret = _imp(weight, componentValue);
            return ret;
        }

        protected override double RestoreSubValues(double a, double b)
        {
            var ret = _sup(a, b);
            return ret;
        }
    }
}
