namespace LTransform.Points
{
    /// <summary>
    /// A point of the plane, at which a 2D transform restores a value.
    /// </summary>
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }
}
