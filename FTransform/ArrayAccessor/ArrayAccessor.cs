using System;

namespace FTransform.ArrayAccessor
{
    /// <summary>
    /// Provides a set of methods for managing various array structures.
    /// </summary>
    public abstract class ArrayAccessor
    {
        /// <summary>
        /// Returns and assigns a given value.
        /// </summary>
        /// <param name="x">First index.</param>
        /// <param name="y">Second index.</param>
        /// <returns>Value of the given array.</returns>
        public abstract double this[int x, int y] { get; set; }

        /// <summary>
        /// Returns the count of X axis elements.
        /// </summary>
        public abstract int CountOfX { get; }

        /// <summary>
        /// Returns the count of Y axis elements.
        /// </summary>
        public abstract int CountOfY { get; }

        /// <summary>
        /// Gets a single dimensional array with the same values as source array.
        /// </summary>
        /// <returns>Double vector.</returns>
        public abstract double[] GetArray();

        /// <summary>
        /// Gets a multi dimensional array with the same values as source array.
        /// </summary>
        /// <returns>Double matrix.</returns>
        public abstract double[,] GetMatrix();

        /// <summary>
        /// Gets a multi dimensional array with the same values as source array.
        /// </summary>
        /// <returns>Double multi-array.</returns>
        public abstract double[][] GetMultiArray();

        /// <summary>
        /// Returns the length of the entire source array.
        /// </summary>
        public int TotalCount
        {
            // The product of both axis counts. The inverse uses this to detect a single-component
            // grid.
            get { return CountOfX * CountOfY; }
        }

        /// <summary>
        /// Creates a new instance of the matrix array accessor class.
        /// </summary>
        /// <param name="array">Array, which is being accessed.</param>
        /// <returns>ArrayAccessor instance.</returns>
        public static ArrayAccessor Create(double[,] array)
        {
            return new MatrixArrayAccessor(array);
        }

        /// <summary>
        /// Creates a new instance of the multi dimensional array accessor class.
        /// </summary>
        /// <param name="array">Array, which is being accessed.</param>
        /// <returns>ArrayAccessor instance.</returns>
        public static ArrayAccessor Create(double[][] array)
        {
            return new MultiArrayAccessor(array);
        }

        /// <summary>
        /// Creates a new instance of the single dimensional array accessor class.
        /// </summary>
        /// <param name="array">Array, which is being accessed.</param>
        /// <param name="rowLength">Length of the row defined by the vector.</param>
        /// <returns>ArrayAccessor instance.</returns>
        public static ArrayAccessor Create(double[] array, int rowLength)
        {
            return new SingleArrayAccessor(array, rowLength);
        }

        /// <summary>
        /// Copies the values of an array accessor to a new array accessor instance.
        /// </summary>
        /// <param name="target">The initialized instance.</param>
        public void CopyTo(ref ArrayAccessor target)
        {
            // Iterates over this instance's dimensions, so target must be at least as large on
            // both axes.
            for (int x = 0; x < CountOfX; x++)
                for (int y = 0; y < CountOfY; y++)
                    target[x, y] = this[x, y];
        }

        /// <summary>
        /// Copies an array accessor instance to a single dimensional array accessor.
        /// </summary>
        /// <returns>Single accessor with the same values.</returns>
        internal SingleArrayAccessor CopyToSingle()
        {
            ArrayAccessor ret = new SingleArrayAccessor(CountOfX, CountOfY);
            CopyTo(ref ret);
            // The cast holds because ret was created as a SingleArrayAccessor just above.
            return (SingleArrayAccessor)ret;
        }

        /// <summary>
        /// Copies an array accessor instance to a matrix array accessor.
        /// </summary>
        /// <returns>Matrix accessor with the same values.</returns>
        internal MatrixArrayAccessor CopyToMatrix()
        {
            ArrayAccessor ret = new MatrixArrayAccessor(CountOfX, CountOfY);
            CopyTo(ref ret);
            return (MatrixArrayAccessor)ret;
        }

        /// <summary>
        /// Copies an array accessor instance to a multi dimensional array accessor.
        /// </summary>
        /// <returns>Multi dimensional accessor with the same values.</returns>
        internal MultiArrayAccessor CopyToMulti()
        {
            ArrayAccessor ret = new MultiArrayAccessor(CountOfX, CountOfY);
            CopyTo(ref ret);
            return (MultiArrayAccessor)ret;
        }
    }

    /// <summary>
    /// Provides a methods for managing multi dimensional arrays.
    /// </summary>
    class MultiArrayAccessor
        : ArrayAccessor
    {
        /// <summary>
        /// A jagged array treated as rows (x) of columns (y). All rows are expected to share row
        /// 0's length.
        /// </summary>
        private double[][] array;

        public MultiArrayAccessor(double[][] value)
        {
            // Keeps the caller's array by reference, so writes through the indexer reach it.
            this.array = value;
        }

        public MultiArrayAccessor(int rowCount, int columnCount)
        {
            this.array = new double[rowCount][];
            for (int i = 0; i < array.Length; i++)
                array[i] = new double[columnCount];
        }

        public override double this[int x, int y]
        {
            get { return this.array[x][y]; }
            set { this.array[x][y] = value; }
        }

        public override int CountOfX
        {
            get { return this.array.Length; }
        }

        public override int CountOfY
        {
            // Reads row 0, so an empty outer array throws here.
            get { return this.array[0].Length; }
        }

        public override double[] GetArray()
        {
            SingleArrayAccessor ret = this.CopyToSingle();
            return ret.GetArray();
        }

        public override double[,] GetMatrix()
        {
            MatrixArrayAccessor ret = this.CopyToMatrix();
            return ret.GetMatrix();
        }

        public override double[][] GetMultiArray()
        {
            // The held array itself is returned, so later writes through this accessor remain
            // visible in it.
            return this.array;
        }
    }

    /// <summary>
    /// Provides a methods for managing single dimensional arrays.
    /// </summary>
    class SingleArrayAccessor
        : ArrayAccessor
    {
        /// <summary>
        /// A flat row-major buffer. Element (x, y) sits at rowLength*x + y.
        /// </summary>
        private double[] array;
        private int rowLength;

        public SingleArrayAccessor(double[] value, int rowLength)
        {
            // Keeps the caller's vector by reference.
            this.array = value;
            this.rowLength = rowLength;
        }

        public SingleArrayAccessor(int rowLength, int columnLength)
        {
            // Allocates rowLength*columnLength zeros. A row holds columnLength values, so
            // columnLength is the stride.
            this.array = new double[rowLength * columnLength];
            this.rowLength = columnLength;
        }

        public override double this[int x, int y]
        {
            get { return this.array[rowLength * x + y]; }
            set { this.array[rowLength * x + y] = value; }
        }

        public override int CountOfX
        {
            // Integer division, so only complete rows count.
            get { return this.array.Length / rowLength; }
        }

        public override int CountOfY
        {
            get { return rowLength; }
        }

        public override double[] GetArray()
        {
            // The held vector itself is returned, not a copy.
            return this.array;
        }

        public override double[,] GetMatrix()
        {
            MatrixArrayAccessor ret = this.CopyToMatrix();
            return ret.GetMatrix();
        }

        public override double[][] GetMultiArray()
        {
            MultiArrayAccessor ret = this.CopyToMulti();
            return ret.GetMultiArray();
        }
    }

    /// <summary>
    /// Provides a methods for managing matrix arrays.
    /// </summary>
    class MatrixArrayAccessor
        : ArrayAccessor
    {
        private double[,] array;

        public MatrixArrayAccessor(double[,] value)
        {
            // Keeps the caller's matrix by reference.
            this.array = value;
        }

        public MatrixArrayAccessor(int rowLength, int columnLength)
        {
            this.array = new double[rowLength, columnLength];
        }

        public override double this[int x, int y]
        {
            get { return this.array[x, y]; }
            set { this.array[x, y] = value; }
        }

        public override int CountOfX
        {
            // Dimension 0 is x (rows) and dimension 1 is y (columns).
            get { return this.array.GetLength(0); }
        }

        public override int CountOfY
        {
            get { return this.array.GetLength(1); }
        }

        public override double[] GetArray()
        {
            SingleArrayAccessor ret = this.CopyToSingle();
            return ret.GetArray();
        }

        public override double[,] GetMatrix()
        {
            // The held matrix itself is returned, not a copy.
            return this.array;
        }

        public override double[][] GetMultiArray()
        {
            MultiArrayAccessor ret = this.CopyToMulti();
            return ret.GetMultiArray();
        }
    }
}
