/*
 * Holds a two-dimensional array of Symbol nodes and combines the elements with Symbol's operators,
 * so each sum and product is simplified as it is built. Every instance comes from the private
 * constructor, which fills the array from an element function; the explicit conversions from
 * Matrix and Symbol[] and the arithmetic members reach it, and those members follow the shapes and
 * checks of Matrix.
 */
using System;
using A2CM;

namespace ObroLio.SymbolicMath
{
    /// <summary>
    /// A matrix of Symbols. Single indices run through the elements row by row.
    /// </summary>
    public class SymbolicMatrix
    {
        private Symbol[,] _data;

        private SymbolicMatrix(int rows, int cols, Func<int, int, Symbol> element)
        {
            _data = new Symbol[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _data[i, j] = element(i, j);
        }

        /// <summary>
        /// Each element becomes a number.
        /// </summary>
        public static explicit operator SymbolicMatrix(Matrix m)
        {
            // Each double becomes a number node through Symbol's implicit conversion.
            return new SymbolicMatrix(m.NumOfRows, m.NumOfCols, (i, j) => m[i, j]);
        }

        /// <summary>
        /// The symbols as one 1 x n row.
        /// </summary>
        public static explicit operator SymbolicMatrix(Symbol[] row)
        {
            // The Symbols are placed by reference, not rebuilt.
            return new SymbolicMatrix(1, row.Length, (i, j) => row[j]);
        }

        public int NumberOfRows { get { return _data.GetLength(0); } }
        private int NumberOfCols { get { return _data.GetLength(1); } }

        public Symbol this[int i]
        {
            // Index i is row i / NumberOfCols and column i % NumberOfCols.
            get { return _data[i / NumberOfCols, i % NumberOfCols]; }
            set { _data[i / NumberOfCols, i % NumberOfCols] = value; }
        }

        public Symbol this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        public Symbol[] To1DArray()
        {
            Symbol[] all = new Symbol[_data.Length];
            for (int i = 0; i < all.Length; i++)
                all[i] = this[i];
            return all;
        }

        public SymbolicMatrix GetRow(int row)
        {
            return new SymbolicMatrix(1, NumberOfCols, (i, j) => _data[row, j]);
        }

        public SymbolicMatrix Mult(SymbolicMatrix m, TransposeOption option)
        {
            SymbolicMatrix a = this;
            if (option == TransposeOption.FirstMatrix)
                a = new SymbolicMatrix(NumberOfCols, NumberOfRows, (i, j) => _data[j, i]);
            return a * m;
        }

        public SymbolicMatrix ElementwiseMult(SymbolicMatrix m)
        {
            return new SymbolicMatrix(NumberOfRows, NumberOfCols, (i, j) => _data[i, j] * m[i, j]);
        }

        public SymbolicMatrix ElementwiseDivide(SymbolicMatrix m)
        {
            // Division goes through Symbol.Divide, so 0 / x folds to 0 and x / 1 folds to x.
            return new SymbolicMatrix(NumberOfRows, NumberOfCols, (i, j) => Symbol.Divide(_data[i, j], m[i, j]));
        }

        public static SymbolicMatrix operator *(SymbolicMatrix a, SymbolicMatrix b)
        {
            if (a.NumberOfCols != b.NumberOfRows) throw new ArgumentException("The columns of the first matrix must match the rows of the second.");
            return new SymbolicMatrix(a.NumberOfRows, b.NumberOfCols, (i, j) =>
            {
                // Starting from the number 0 adds nothing, because Make drops it: [x, y] times the
                // column [2, 3] builds 0 + x*2 = x*2, then x*2 + y*3.
                Symbol sum = 0d;
                for (int k = 0; k < a.NumberOfCols; k++)
                    sum = sum + a[i, k] * b[k, j];
                return sum;
            });
        }

        public static SymbolicMatrix operator +(SymbolicMatrix a, SymbolicMatrix b)
        {
            // The shape comes from a, and b is read at the same indices, so b needs at least as
            // many rows and columns; the same holds for -.
            return new SymbolicMatrix(a.NumberOfRows, a.NumberOfCols, (i, j) => a[i, j] + b[i, j]);
        }

        public static SymbolicMatrix operator -(SymbolicMatrix a, SymbolicMatrix b)
        {
            return new SymbolicMatrix(a.NumberOfRows, a.NumberOfCols, (i, j) => a[i, j] - b[i, j]);
        }
    }
}
