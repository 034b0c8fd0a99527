/*
 * Loads sample models from MPS and OML, both built in and from files, and solves them as LP, QP
 * and MIP through SolverContext. Each test checks goals, decisions or optimal status.
 */
using System;
using System.IO;
using Microsoft.SolverFoundation.Services;
using ModelSolver;

namespace Tests
{
    public class SampleModelTests
    {
        /// <summary>
        /// The expected goal of the built-in MPS model.
        /// </summary>
        private const double Afiro = -464.7531428571;
        private readonly SampleModel _sample = new SampleModel();

        [Fact]
        public void MpsModelSolvesAsLpQpAndMip()
        {
            SolverContext context = new SolverContext();
            SampleModel.LoadModelFromMps(context);
            Solution lp = _sample.SolveLP(context);
            Assert.True(lp.IsOptimal);
            Assert.Equal(Afiro, lp.Goal, 6);
            // The QP goal is checked only to a relative tolerance of 1e-3, while the LP and MIP
            // goals are checked to six decimals.
            Assert.Equal(Afiro, _sample.SolveQP(context).Goal, Math.Abs(Afiro) * 1e-3);
            Assert.Equal(Afiro, _sample.SolveMIP(context).Goal, 6);
        }

        [Fact]
        public void OmlModelSolvesAsLpQpAndMip()
        {
            SolverContext context = new SolverContext();
            SampleModel.LoadModelFromOml(context);
            Solution lp = _sample.SolveLP(context);
            Assert.True(lp.IsOptimal);
            Assert.Equal(92500, lp.Goal, 6);
            Assert.Equal(2000, lp.Decisions["SA"], 6);
            // SA = 2000 and VZ = 3500 make the first two constraints tight: 0.3·2000 + 0.4·3500 =
            // 2000 and 0.4·2000 + 0.2·3500 = 1500. The goal is 20·2000 + 15·3500 = 92500.
            Assert.Equal(3500, lp.Decisions["VZ"], 6);
            Assert.Equal(92500, _sample.SolveQP(context).Goal, 92500 * 1e-3);
            Assert.Equal(92500, _sample.SolveMIP(context).Goal, 6);
        }

        [Fact]
        public void ModelsLoadFromFiles()
        {
            SolverContext context = new SolverContext();
            string mps = Path.GetTempFileName(), oml = Path.GetTempFileName();
            // Minimize −X − 2Y with X + Y ≤ 4 and Y ≤ 3: Y = 3 and X = 1 give a goal of −7.
            File.WriteAllText(mps, "NAME TINY\nROWS\n N COST\n L LIM\nCOLUMNS\n X COST -1 LIM 1\n Y COST -2 LIM 1\nRHS\n B LIM 4\nBOUNDS\n UP BND Y 3\nENDATA\n");
            // An OML model whose optimum is again 92500, at SA = 2000 and VZ = 3500.
            File.WriteAllText(oml, "Model[ Decisions[ Reals[0, Infinity], SA, VZ ], Goals[ Minimize[ Goal0 -> 20 * SA + 15 * VZ ] ],\n" +
                "Constraints[ .3 * SA + .4 * VZ >= 2000, .4 * SA + .2 * VZ >= 1500, .2 * SA + .3 * VZ >= 500, SA <= 9000, VZ <= 6000 ] ]");
            try
            {
                SampleModel.LoadModelFromMps(context, mps);
                Assert.Equal(-7, _sample.SolveLP(context).Goal, 6);
                SampleModel.LoadModelFromOml(context, oml);
                Assert.Equal(92500, _sample.SolveLP(context).Goal, 6);
            }
            finally
            {
                File.Delete(mps);
                File.Delete(oml);
            }
            // Once the files are deleted, the path overloads throw FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => SampleModel.LoadModelFromMps(context, mps));
            Assert.Throws<FileNotFoundException>(() => SampleModel.LoadModelFromOml(context, oml));
        }

        [Fact]
        public void IntegerDecisionsSolveAsMip()
        {
            SolverContext context = new SolverContext();
            context.LoadModel(FileFormat.OML, new StringReader("Model[ Decisions[ Integers[0, 10], n ], Goals[ Maximize[ g -> n ] ], Constraints[ c -> 2 * n <= 7 ] ]"));
            Solution mip = _sample.SolveMIP(context);
            Assert.True(mip.IsOptimal);
            // 2n ≤ 7 caps the relaxation at 3.5, so with integer n the best is 3.
            Assert.Equal(3, mip.Decisions["n"], 9);
        }

        [Fact]
        public void CreateModelBecomesTheCurrentModel()
        {
            SolverContext context = new SolverContext();
            SampleModel.LoadModelFromOml(context);
            // CreateModel replaces the loaded model, and CurrentModel returns the new one.
            Assert.Same(SampleModel.CreateModel(context), context.CurrentModel);
        }
    }
}
