/*
 * Checks Matrix inversion, pivoting, minimum search, in-place row and column edits and
 * element-wise comparisons, plus Statistics.Max, with expected arrays in row-major order.
 */
using System;
using ObroLio.ModelStatistics;

namespace Tests
{
    public class MatrixTests
    {
        [Fact]
        public void InverseUndoesTheMatrixAndRejectsSingularOnes()
        {
            // The determinant is 4·6 − 7·2 = 10, giving [[0.6, −0.7], [−0.2, 0.4]].
            Check.Close(new double[] { 0.6, -0.7, -0.2, 0.4 }, Check.Of(new double[,] { { 4, 7 }, { 2, 6 } }).Inverse());
            // The leading zero means elimination without row exchanges would divide by zero at the
            // first step.
            Matrix swap = Check.Of(new double[,] { { 0, 1, 0 }, { 2, 0, 0 }, { 0, 0, 4 } });
            Assert.True(swap * swap.Inverse() == Matrix.Identity(3));
            Assert.Throws<InvalidOperationException>(() => Check.Of(new double[,] { { 1, 2 }, { 2, 4 } }).Inverse());
        }

        [Fact]
        public void PivotDividesTheRowAndClearsTheColumn()
        {
            Matrix m = Check.Of(new double[,] { { 2, 4, 6 }, { 1, 3, 5 }, { -2, 0, 1 } });
            m.Pivot(0, 0);
            // Row 0 is divided by 2 to {1, 2, 3}. Row 1 then loses one of that row and row 2 gains
            // two, which zeroes column 0.
            Check.Close(new double[] { 1, 2, 3, 0, 1, 2, 0, 4, 7 }, m);
        }

        [Fact]
        public void MinReportsTheFirstPositionAndEveryTie()
        {
            Matrix m = Check.Of(new double[,] { { 3, 1 }, { 1, 2 } });
            int row, col;
            int[] rows, cols;
            // The minimum 1 is found first at (0, 1) scanning row by row, and rows and cols list
            // every tie as the pairs (0, 1) and (1, 0).
            Assert.Equal(1, m.Min(out row, out col, out rows, out cols));
            Assert.Equal(new[] { 0, 1 }, new[] { row, col });
            Assert.Equal(new[] { 0, 1 }, rows);
            Assert.Equal(new[] { 1, 0 }, cols);
        }

        [Fact]
        public void InsertsAndRemovesChangeTheMatrixInPlace()
        {
            Matrix m = Check.Of(new double[,] { { 1, 2 }, { 3, 4 } });
            m.InsertRowsAt(new Matrix(1, 2, 9d), 1);
            Check.Close(new double[] { 1, 2, 9, 9, 3, 4 }, m);
            m.InsertColsAt(new double[] { 7, 8, 0 }, 0);
            // The array {7, 8, 0} becomes a new first column across all three rows.
            Check.Close(new double[] { 7, 1, 2, 8, 9, 9, 0, 3, 4 }, m);
            m.RemoveColAt(1);
            m.RemoveRowAt(0);
            Check.Close(new double[] { 8, 9, 0, 4 }, m);
            m.AppendCols(1);
            Assert.Equal(3, m.NumOfCols);
            // The appended column holds 0, since row 0 of columns 0 and 2 reads {8, 0}.
            Check.Close(new double[] { 8, 0 }, m.GetCols(new[] { 0, 2 }).GetRows(0, 0));
        }

        [Fact]
        public void ComparisonsHoldForEveryElement()
        {
            Matrix m = new double[] { 1, -2 };
            Assert.True(m.Abs() <= 2 && m >= -2);
            Assert.False(m.Abs() <= 1.5);
            Assert.True((Matrix)null == null);
            // Equal values in a different shape do not compare equal.
            Assert.False(m == null || m == m.ToRow());
            Check.Close(new double[] { 0, 3 }, 1 - m);
        }

        [Fact]
        public void MaxGivesTheFirstLargestIndex()
        {
            int index;
            Assert.Equal(5, Statistics.Max(new double[] { 1, 5, 3, 5 }, out index));
            Assert.Equal(1, index);
        }
    }
}
