namespace LTransform.Points
{
    /// <summary>
    /// A point of the plane with its value Z.
    /// </summary>
    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }
    }
}
