/*
 * Stores a dense matrix of doubles in a two-dimensional array and offers slicing, in-place row and
 * column insertion and removal, Gauss-Jordan pivoting, inversion, matrix and elementwise
 * arithmetic, comparisons, and conversions to and from double arrays. Most members that yield a
 * matrix go through the private Build helper, which fills a fresh zero matrix from a (row, column)
 * function. The inserting and removing members build a new array that way and then swap it into
 * _data. Inverse runs AppendCols, GetRow, ReplaceRow and Pivot on a copy, so the matrix it is
 * called on is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace A2CM
{
    /// <summary>
    /// Which operand of a product is transposed first.
    /// </summary>
    public enum TransposeOption { None, FirstMatrix }

    /// <summary>
    /// A dense matrix of doubles. Single indices run through the elements row by row, so they
    /// address a row or column vector directly. The Append, Insert, Remove, Replace and Pivot
    /// members change this matrix; every other member returns a new one.
    /// </summary>
    public class Matrix
    {
        private double[,] _data;

        public Matrix(int rows, int cols, double value)
        {
            _data = new double[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    _data[i, j] = value;
        }

        /// <summary>
        /// A rows x 1 column filled with value.
        /// </summary>
        public Matrix(int rows, double value) : this(rows, 1, value) { }

        /// <summary>
        /// Clones the array, so the caller's array and this matrix never share storage; Copy and
        /// AppendRows(double[,]) rely on this.
        /// </summary>
        private Matrix(double[,] data)
        {
            _data = (double[,])data.Clone();
        }

        public static Matrix Identity(int n)
        {
            Matrix I = new Matrix(n, n, 0d);
            for (int i = 0; i < n; i++)
                I[i, i] = 1d;
            return I;
        }

        public int NumOfRows { get { return _data.GetLength(0); } }
        public int NumOfCols { get { return _data.GetLength(1); } }
        public int Length { get { return _data.Length; } }

        /// <summary>
        /// Index i is row i / NumOfCols and column i % NumOfCols: in a 2 x 3 matrix, i = 4 is row
        /// 1, column 1, and in a column vector i is just the row.
        /// </summary>
        public double this[int i]
        {
            get { return _data[i / NumOfCols, i % NumOfCols]; }
            set { _data[i / NumOfCols, i % NumOfCols] = value; }
        }

        public double this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        public Matrix Copy()
        {
            return new Matrix(_data);
        }

        public Matrix Transpose()
        {
            return Build(NumOfCols, NumOfRows, (i, j) => _data[j, i]);
        }

        /// <summary>
        /// Gauss-Jordan elimination on [this | I] with partial pivoting.
        /// </summary>
        public Matrix Inverse()
        {
            int n = NumOfRows;
            if (n != NumOfCols) throw new InvalidOperationException("Only a square matrix has an inverse.");
            // work is [A | I], n x 2n; the loop turns its left half into I, which leaves the
            // inverse in the right half.
            Matrix work = Copy();
            work.AppendCols(Identity(n));
            for (int col = 0; col < n; col++)
            {
                int best = col;
                // The search starts at col because the rows above already hold earlier pivots;
                // taking the largest magnitude keeps Pivot from dividing by a tiny element.
                for (int row = col + 1; row < n; row++)
                    if (Math.Abs(work[row, col]) > Math.Abs(work[best, col])) best = row;
                if (work[best, col] == 0d) throw new InvalidOperationException("The matrix is singular.");
                // GetRow returns a copy, so top keeps the old row after row col is overwritten;
                // when best equals col, the row is written back unchanged.
                Matrix top = work.GetRow(col);
                work.ReplaceRow(col, work.GetRow(best));
                work.ReplaceRow(best, top);
                work.Pivot(col, col);
            }
            // For [2, 0; 0, 4] the right half ends as [0.5, 0; 0, 0.25], and columns n to 2n - 1
            // are read out here.
            return Build(n, n, (i, j) => work[i, n + j]);
        }

        /// <summary>
        /// The elements, row by row, as one 1 x Length row.
        /// </summary>
        public Matrix ToRow()
        {
            return Build(1, Length, (i, j) => this[j]);
        }

        public Matrix GetRow(int row)
        {
            return GetRows(row, row);
        }

        public Matrix GetCol(int col)
        {
            return Build(NumOfRows, 1, (i, j) => _data[i, col]);
        }

        /// <summary>
        /// Rows first to last, both included.
        /// </summary>
        public Matrix GetRows(int first, int last)
        {
            return Build(last - first + 1, NumOfCols, (i, j) => _data[first + i, j]);
        }

        public Matrix GetCols(int[] cols)
        {
            // Columns come in the order of cols and may repeat: {2, 0} gives column 2, then column
            // 0.
            return Build(NumOfRows, cols.Length, (i, j) => _data[i, cols[j]]);
        }

        public void ReplaceRow(int row, Matrix values)
        {
            // values is read by single index, so a row or a column will do, as long as it has at
            // least NumOfCols elements.
            for (int j = 0; j < NumOfCols; j++)
                _data[row, j] = values[j];
        }

        public void AppendRows(int count)
        {
            InsertRowsAt(new Matrix(count, NumOfCols, 0d), NumOfRows);
        }

        public void AppendCols(int count)
        {
            InsertColsAt(new Matrix(NumOfRows, count, 0d), NumOfCols);
        }

        public void AppendRows(Matrix rows)
        {
            InsertRowsAt(rows, NumOfRows);
        }

        public void AppendRows(double[,] rows)
        {
            InsertRowsAt(new Matrix(rows), NumOfRows);
        }

        public void AppendCols(Matrix cols)
        {
            InsertColsAt(cols, NumOfCols);
        }

        public void InsertRowsAt(Matrix rows, int at)
        {
            int n = rows.NumOfRows;
            // Build runs before the assignment, so the lambda still reads the old _data. Rows
            // before at stay, the n new rows follow, and the rest move down by n: inserting 2 rows
            // at 1 into 3 rows gives old 0, new 0, new 1, old 1, old 2. rows needs at least
            // NumOfCols columns.
            _data = Build(NumOfRows + n, NumOfCols, (i, j) => i < at ? _data[i, j] : i < at + n ? rows[i - at, j] : _data[i - n, j])._data;
        }

        /// <summary>
        /// Columns are inserted as rows of the transpose.
        /// </summary>
        public void InsertColsAt(Matrix cols, int at)
        {
            // Transposing turns columns into rows, so cols, transposed, goes in as rows and must
            // have NumOfRows rows; the last transpose restores the orientation.
            _data = Transpose()._data;
            InsertRowsAt(cols.Transpose(), at);
            _data = Transpose()._data;
        }

        public void RemoveRowAt(int row)
        {
            // Rows from row onward are read one further down, so removing row 1 of 3 keeps old
            // rows 0 and 2.
            _data = Build(NumOfRows - 1, NumOfCols, (i, j) => _data[i < row ? i : i + 1, j])._data;
        }

        public void RemoveColAt(int col)
        {
            _data = Build(NumOfRows, NumOfCols - 1, (i, j) => _data[i, j < col ? j : j + 1])._data;
        }

        /// <summary>
        /// One Gauss-Jordan step: the row is divided by element (row, col), then that column is
        /// cleared from every other row.
        /// </summary>
        public void Pivot(int row, int col)
        {
            // p is read once, before the row is divided, so the row ends with 1 at col; Inverse
            // rejects a zero pivot before calling this.
            double p = _data[row, col];
            for (int j = 0; j < NumOfCols; j++)
                _data[row, j] /= p;
            for (int i = 0; i < NumOfRows; i++)
            {
                // f is taken before the inner loop overwrites _data[i, col], which the subtraction
                // sets to 0; rows that already hold 0 there are skipped, since nothing would
                // change.
                double f = _data[i, col];
                if (i == row || f == 0d) continue;
                for (int j = 0; j < NumOfCols; j++)
                    _data[i, j] -= f * _data[row, j];
            }
        }

        /// <summary>
        /// The smallest element and the first position, row by row, that holds it.
        /// </summary>
        public double Min(out int row, out int col)
        {
            int[] rows, cols;
            return Min(out row, out col, out rows, out cols);
        }

        /// <summary>
        /// As Min, with every position that holds the smallest value in rows and cols.
        /// </summary>
        public double Min(out int row, out int col, out int[] rows, out int[] cols)
        {
            // An element below min clears the list, and the next test then adds it, while ties are
            // appended: the row [3, 1, 1] gives 1 at columns 1 and 2. A NaN element passes neither
            // test.
            double min = double.PositiveInfinity;
            List<int> at = new List<int>();
            for (int i = 0; i < Length; i++)
            {
                if (this[i] < min) { min = this[i]; at.Clear(); }
                if (this[i] == min) at.Add(i);
            }
            // Positions are row-major indices split into row and column; with nothing recorded, as
            // in an empty matrix, rows[0] throws.
            rows = at.ConvertAll(i => i / NumOfCols).ToArray();
            cols = at.ConvertAll(i => i % NumOfCols).ToArray();
            row = rows[0];
            col = cols[0];
            return min;
        }

        public Matrix Mult(Matrix m, TransposeOption option)
        {
            return (option == TransposeOption.FirstMatrix ? Transpose() : this) * m;
        }

        public Matrix ElementwiseMult(Matrix m)
        {
            return Build(NumOfRows, NumOfCols, (i, j) => _data[i, j] * m[i, j]);
        }

        public Matrix ElementwiseDivide(Matrix m)
        {
            return Build(NumOfRows, NumOfCols, (i, j) => _data[i, j] / m[i, j]);
        }

        public Matrix Abs()
        {
            return Build(NumOfRows, NumOfCols, (i, j) => Math.Abs(_data[i, j]));
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            // Element (i, j) is row i of a dotted with column j of b, so 2 x 3 times 3 x 4 gives 2
            // x 4.
            if (a.NumOfCols != b.NumOfRows) throw new ArgumentException("The columns of the first matrix must match the rows of the second.");
            return Build(a.NumOfRows, b.NumOfCols, (i, j) =>
            {
                double sum = 0d;
                for (int k = 0; k < a.NumOfCols; k++)
                    sum += a[i, k] * b[k, j];
                return sum;
            });
        }

        public static Matrix operator *(double s, Matrix m)
        {
            return Build(m.NumOfRows, m.NumOfCols, (i, j) => s * m[i, j]);
        }

        public static Matrix operator +(Matrix a, Matrix b)
        {
            // The shape comes from a, and b is read at the same indices, so b needs at least as
            // many rows and columns; the same holds for -.
            return Build(a.NumOfRows, a.NumOfCols, (i, j) => a[i, j] + b[i, j]);
        }

        public static Matrix operator -(Matrix a, Matrix b)
        {
            return Build(a.NumOfRows, a.NumOfCols, (i, j) => a[i, j] - b[i, j]);
        }

        public static Matrix operator -(double s, Matrix m)
        {
            return Build(m.NumOfRows, m.NumOfCols, (i, j) => s - m[i, j]);
        }

        /// <summary>
        /// Equal when both are null, or both have the same shape and elements.
        /// </summary>
        public static bool operator ==(Matrix a, Matrix b)
        {
            // ReferenceEquals avoids calling this operator again while testing for null.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            if (a.NumOfRows != b.NumOfRows || a.NumOfCols != b.NumOfCols) return false;
            // Elements compare with ==, so a matrix holding NaN is not equal to itself.
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        public static bool operator !=(Matrix a, Matrix b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Matrix);
        }

        public override int GetHashCode()
        {
            return Length;
        }

        /// <summary>
        /// True when every element is at most s.
        /// </summary>
        public static bool operator <=(Matrix m, double s)
        {
            // Written as !(m[i] <= s) so that a NaN element gives false; an empty matrix gives
            // true, and >= works the same way.
            for (int i = 0; i < m.Length; i++)
                if (!(m[i] <= s)) return false;
            return true;
        }

        /// <summary>
        /// True when every element is at least s.
        /// </summary>
        public static bool operator >=(Matrix m, double s)
        {
            for (int i = 0; i < m.Length; i++)
                if (!(m[i] >= s)) return false;
            return true;
        }

        /// <summary>
        /// An array becomes a column.
        /// </summary>
        public static implicit operator Matrix(double[] values)
        {
            Matrix m = new Matrix(values.Length, 1, 0d);
            for (int i = 0; i < values.Length; i++)
                m[i] = values[i];
            return m;
        }

        public static explicit operator double[](Matrix m)
        {
            // Elements are copied row by row, so [1, 2; 3, 4] becomes {1, 2, 3, 4} and a column
            // becomes its values top to bottom.
            double[] values = new double[m.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = m[i];
            return values;
        }

        /// <summary>
        /// Rows in brackets, e.g. [1, 2; 3, 4].
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < NumOfRows; i++)
            {
                if (i > 0) sb.Append("; ");
                for (int j = 0; j < NumOfCols; j++)
                    sb.Append((j > 0 ? ", " : "") + _data[i, j]);
            }
            return sb.Append("]").ToString();
        }

        private static Matrix Build(int rows, int cols, Func<int, int, double> element)
        {
            Matrix m = new Matrix(rows, cols, 0d);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    m._data[i, j] = element(i, j);
            return m;
        }
    }
}
