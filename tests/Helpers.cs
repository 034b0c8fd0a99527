/*
 * Shared test helpers that build and compare matrices, plus small problems for the optimizer
 * tests. The problems go to the line search and conditional gradient solvers, either as a plain
 * objective or as a model that drives its own loop through events.
 */
using System;
using ObroLio.ModelOptimization;
using ObroLio.SymbolicMath;

namespace Tests
{
    internal static class Check
    {
        public static Matrix Of(double[,] values)
        {
            // Starting from zero rows with the right column count lets AppendRows supply every row
            // from the array.
            Matrix m = new Matrix(0, values.GetLength(1), 0d);
            m.AppendRows(values);
            return m;
        }

        public static void Close(double[] expected, Matrix actual, double tolerance = 1e-6)
        {
            // The cast flattens the matrix row by row, so expected arrays list elements in
            // row-major order.
            double[] values = (double[])actual;
            Assert.Equal(expected.Length, values.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(Math.Abs(expected[i] - values[i]) <= tolerance, "element " + i + ": expected " + expected[i] + ", got " + values[i]);
        }
    }

    /// <summary>
    /// The caller's side of a line search: the value of x and the function searched.
    /// </summary>
    internal class LineSearchProblem : ILineSearchSolvable
    {
        public double x { get; set; }
        public Symbol fxn { get; set; }
    }

    /// <summary>
    /// f = (x-1)^2 + (y-2)^2 over x + y &lt;= 2, x, y &gt;= 0, starting from the gradient at (0, 0).
    /// </summary>
    internal class QuadraticObjective : IConditionalGradientSolvableFunction
    {
        public void Initialize()
        {
            // These costs are the gradient of f at (0, 0): 2(x−1) = −2 and 2(y−2) = −4. Clearing
            // decisions and IsConverged here lets the same objective start over.
            costs = new double[] { -2, -4 };
            decisions = null;
            IsConverged = false;
        }
        public Symbol fxn { get { return Symbol.Parse("(x-1)^2 + (y-2)^2"); } }
        public Matrix variableMask { get { return new double[] { 1, 1 }; } }
        public Matrix costs { get; set; }
        public Matrix decisions { get; set; }
        public string[] variables { get { return new[] { "x", "y" }; } }
        /// <summary>
        /// A 1×2 row of ones with b = 2 is the single constraint x + y ≤ 2.
        /// </summary>
        public Matrix A { get { return new Matrix(1, 2, 1d); } }
        public Matrix b { get { return new double[] { 2 }; } }
        public VariableType[] VariableTypes { get { return new[] { VariableType.NonNegative, VariableType.NonNegative }; } }
        public ConstraintType[] ConstraintTypes { get { return new[] { ConstraintType.LeftLessThanRight }; } }
        public bool IsConverged { get; set; }
    }

    /// <summary>
    /// A model that runs its own loop: each iteration it solves the LP step itself, then raises
    /// IterBottom for the solver's line search.
    /// </summary>
    internal class QuadraticModel : IConditionalGradientSolvableModel
    {
        public event EventHandler Init;
        public event EventHandler IterBottom;
        public event EventHandler Converged;
        public int Iteration { get; private set; }
        public IConditionalGradientSolvableFunction objective { get; set; }

        public void Run()
        {
            Init(this, EventArgs.Empty);
            // The loop stops on convergence or after 1000 iterations, whichever comes first, and
            // Converged is raised either way.
            for (Iteration = 0; !objective.IsConverged && Iteration < 1000; Iteration++)
            {
                // Each pass minimizes the current costs over the constraints and stores the
                // resulting point as decisions before IterBottom hands over to the solver's line
                // search.
                LinearSolver lp = new LinearSolver(objective.A, objective.b, objective.costs);
                lp.ConstraintTypes = objective.ConstraintTypes;
                lp.VariableTypes = objective.VariableTypes;
                lp.Solve();
                objective.decisions = lp.x;
                IterBottom(this, EventArgs.Empty);
            }
            Converged(this, EventArgs.Empty);
        }

        public void Reset() { }
    }

    internal class Mapper : LinearMapper
    {
        public int SampleIndex { get { return 0; } }
        public string[] Variables { get { return new[] { "temp" }; } }
        /// <summary>
        /// Sample 0 gets temp = 14, and Symbols names it t when a symbolic result is asked for.
        /// </summary>
        public double[] Values { get { return new double[] { 14 }; } }
        public Symbol[] Symbols { get { return new[] { (Symbol)'t' }; } }
    }
}
