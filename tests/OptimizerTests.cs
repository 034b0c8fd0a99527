/*
 * Runs the golden-section line search on its own, then the conditional gradient solver three ways
 * on the helpers' quadratic problem: directly, on a new thread and driven by a model's events.
 */
using System;
using System.IO;
using ObroLio.ModelOptimization;
using ObroLio.SymbolicMath;

namespace Tests
{
    public class OptimizerTests
    {
        [Fact]
        public void GoldenSearchFindsTheMinimumWithinBounds()
        {
            LineSearchProblem problem = new LineSearchProblem { fxn = Symbol.Parse("(a-0.3)^2") };
            LineSearchSolver solver = new LineSearchSolver(problem, LineSearchMethod.Golden) { Bounds = new Bounds(0, 1) };
            // The solve returns the minimum value of (a − 0.3)², which is 0, and writes its
            // argument 0.3 into problem.x.
            Assert.Equal(0, solver.Solve(null), 1e-6);
            Assert.Equal(0.3, problem.x, 1e-3);
            // Without Bounds set, golden search throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LineSearchSolver(problem, LineSearchMethod.Golden).Solve(null));
        }

        private static void AssertSolved(ConditionalGradientSolver solver)
        {
            Assert.True(solver.IsConverged);
            // (0.5, 1.5) is the point of x + y ≤ 2 closest to (1, 2), where f = 0.25 + 0.25 = 0.5.
            Check.Close(new double[] { 0.5, 1.5 }, solver.Decisions, 1e-2);
            Assert.Equal(0.5, solver.Optimum, 1e-3);
        }

        [Fact]
        public void ConditionalGradientSolvesAndLogsEachIteration()
        {
            string log = Path.GetTempFileName();
            ConditionalGradientSolver solver = new ConditionalGradientSolver(new QuadraticObjective()) { LogFile = log };
            solver.Solve();
            AssertSolved(solver);
            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            Assert.StartsWith("Tolerance\tIter", lines[0]);
            // The log has a header line starting with Tolerance, then one line per iteration.
            Assert.Equal(solver.Iteration + 1, lines.Length);
        }

        [Fact]
        public void ConditionalGradientSolvesOnANewThread()
        {
            ConditionalGradientSolver solver = new ConditionalGradientSolver(new QuadraticObjective());
            solver.SolveOnNewThread();
            // WaitUntilSolved blocks until the background solve ends, so the results are final
            // when read.
            solver.WaitUntilSolved();
            AssertSolved(solver);
        }

        [Fact]
        public void ConditionalGradientFollowsAModelsEvents()
        {
            QuadraticModel model = new QuadraticModel { objective = new QuadraticObjective() };
            ConditionalGradientSolver solver = new ConditionalGradientSolver(model);
            int converged = 0;
            solver.Converged += (sender, e) => converged++;
            solver.Solve();
            // The model raises Converged once, and the solver passes it on to its own subscribers
            // exactly once.
            Assert.Equal(1, converged);
            AssertSolved(solver);
            Assert.Equal(solver.Optimum, solver.TotalOptimum);
        }
    }
}
