/*
 * Solves small linear programs with LinearSolver and checks the optimal point and objective. Cases
 * cover less-than, greater-than and equality rows, a free variable, and an infeasible system that
 * must throw.
 */
using System;
using ObroLio.ModelOptimization;

namespace Tests
{
    public class LinearSolverTests
    {
        private static LinearSolver Solve(double[,] A, double[] b, double[] c, ConstraintType[] constraints, VariableType[] variables = null)
        {
            LinearSolver solver = new LinearSolver(Check.Of(A), b, c);
            // Types are set on the solver before Solve; variable types stay at the solver's
            // default unless given.
            solver.ConstraintTypes = constraints;
            if (variables != null) solver.VariableTypes = variables;
            solver.Solve();
            return solver;
        }

        [Fact]
        public void SolvesLessThanConstraints()
        {
            LinearSolver s = Solve(new double[,] { { 1, 0 }, { 0, 2 }, { 3, 2 } }, new double[] { 4, 12, 18 }, new double[] { -3, -5 },
                new[] { ConstraintType.LeftLessThanRight, ConstraintType.LeftLessThanRight, ConstraintType.LeftLessThanRight });
            // Costs are minimized: −3x − 5y reaches −36 at (2, 6), where 2y ≤ 12 and 3x + 2y ≤ 18
            // are both tight.
            Check.Close(new double[] { 2, 6 }, s.x);
            Assert.Equal(-36, s.Optimum, 6);
        }

        [Fact]
        public void SolvesGreaterThanConstraints()
        {
            LinearSolver s = Solve(new double[,] { { 1, 1 }, { 1, 3 } }, new double[] { 4, 6 }, new double[] { 2, 3 },
                new[] { ConstraintType.LeftGreaterThanRight, ConstraintType.LeftGreaterThanRight });
            // Both rows are tight at (3, 1), and 2·3 + 3·1 = 9 is the least cost.
            Check.Close(new double[] { 3, 1 }, s.x);
            Assert.Equal(9, s.Optimum, 6);
        }

        [Fact]
        public void SolvesFreeVariableWithEquality()
        {
            LinearSolver s = Solve(new double[,] { { 1, 1 }, { 0, 1 } }, new double[] { 1, 3 }, new double[] { 1, 0 },
                new[] { ConstraintType.Equality, ConstraintType.LeftLessThanRight }, new[] { VariableType.Free, VariableType.NonNegative });
            // The equality with y ≤ 3 lets the free x fall to 1 − 3 = −2.
            Check.Close(new double[] { -2, 3 }, s.x);
            Assert.Equal(-2, s.Optimum, 6);
        }

        [Fact]
        public void InfeasibleProblemThrows()
        {
            // x + y cannot be both at most 1 and at least 3.
            Exception e = Assert.Throws<Exception>(() => Solve(new double[,] { { 1, 1 }, { 1, 1 } }, new double[] { 1, 3 }, new double[] { 1, 1 },
                new[] { ConstraintType.LeftLessThanRight, ConstraintType.LeftGreaterThanRight }));
            Assert.Equal("No feasible solution could be found for the LP problem.", e.Message);
        }
    }
}
