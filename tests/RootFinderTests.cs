/*
 * Finds the root √2 of x² − 2 with each root-finding method. Further tests cover the fallback to
 * secant when a bracket has no sign change and the parsing of method names. They also check that
 * new inputs reset the iteration count and how the log file beside the assembly is rewritten.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ObroLio.ModelOptimization;

namespace Tests
{
    public class RootFinderTests
    {
        /// <summary>
        /// Coefficients from the constant up give −2 + x², whose positive root is √2 ≈ 1.414.
        /// </summary>
        private static readonly PolynomialFxn F = new PolynomialFxn(new double[] { -2, 0, 1 });

        private static RootFinderInputs Inputs(RootFinderMethod method)
        {
            RootFinderInputs inputs = new RootFinderInputs();
            switch (method)
            {
                case RootFinderMethod.Step:
                    // The step method is given only a step size.
                    inputs.step = 0.1;
                    break;
                case RootFinderMethod.Newtons:
                    // Newton's method starts at x = 1 with f(1) = −1 and f′(1) = 2.
                    inputs.rootInit = 1; inputs.fxnValInit = -1; inputs.derivVal = 2;
                    break;
                case RootFinderMethod.Mullers:
                case RootFinderMethod.InvInterpolation:
                    // Muller's method and inverse interpolation fit a curve through three points
                    // of F: (2, 2), (1, −1) and (0, −2).
                    inputs.rootInit = 2; inputs.fxnValInit = 2;
                    inputs.rootPrev1 = 1; inputs.fxnValPrev1 = -1;
                    inputs.rootPrev2 = 0; inputs.fxnValPrev2 = -2;
                    break;
                default:
                    // Bracketing and two-point methods get (1, −1) and (2, 2), whose signs differ.
                    inputs.rootInit = 1; inputs.fxnValInit = -1;
                    inputs.rootPrev1 = 2; inputs.fxnValPrev1 = 2;
                    break;
            }
            return inputs;
        }

        [Theory]
        [InlineData(RootFinderMethod.Step)]
        [InlineData(RootFinderMethod.Bisection)]
        [InlineData(RootFinderMethod.FalsePosition)]
        [InlineData(RootFinderMethod.Newtons)]
        [InlineData(RootFinderMethod.Secant)]
        [InlineData(RootFinderMethod.Mullers)]
        [InlineData(RootFinderMethod.InvInterpolation)]
        [InlineData(RootFinderMethod.Brents)]
        public void EachMethodFindsTheRootOfXSquaredLessTwo(RootFinderMethod method)
        {
            RootFinder finder = new RootFinder(method, Inputs(method), F);
            Assert.Equal(method, finder.Method);
            Assert.Equal(Math.Sqrt(2), finder.GetRoot(), 1e-3);
        }

        [Fact]
        public void BracketWithoutSignChangeFallsBackToSecant()
        {
            // f is positive at both 2 and 3, so the pair does not bracket a root.
            RootFinderInputs inputs = new RootFinderInputs { rootInit = 2, fxnValInit = 2, rootPrev1 = 3, fxnValPrev1 = 7 };
            RootFinder finder = new RootFinder(RootFinderMethod.Bisection, inputs, F);
            // RootFinder records the switch to secant, which still reaches √2 from these two
            // points.
            Assert.Equal(RootFinderMethod.Secant, finder.Method);
            Assert.Equal(Math.Sqrt(2), finder.GetRoot(), 1e-3);
            BisectionRootFinder bisection = new BisectionRootFinder { Function = F, Inputs = inputs.Copy() };
            // Bisection built directly does not switch and throws on the same pair; Copy gives it
            // inputs of its own.
            Assert.Throws<Exception>(() => bisection.GetRoot());
        }

        [Fact]
        public void MethodNamesParseIgnoringCaseElseSecant()
        {
            Assert.Equal(RootFinderMethod.Brents, RootFinderBase.GetMethod("brents"));
            Assert.Equal(RootFinderMethod.Secant, RootFinderBase.GetMethod("nonsense"));
        }

        [Fact]
        public void NewInputsRestartTheIterationCount()
        {
            SecantRootFinder finder = new SecantRootFinder { Function = F, Inputs = Inputs(RootFinderMethod.Secant) };
            finder.GetRoot();
            // Capping MaxIterations at the count just used leaves no room for a second run unless
            // setting Inputs resets the count.
            finder.MaxIterations = finder.NumOfIters;
            finder.Inputs = Inputs(RootFinderMethod.Secant);
            Assert.Equal(Math.Sqrt(2), finder.GetRoot(), 1e-3);
        }

        /// <summary>
        /// Kept out of line so the copy is unreachable once the call returns, letting the
        /// collection below finalize it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DiscardCopy(IRootFinder finder)
        {
            finder.Copy();
        }

        [Fact]
        public void AnExistingLogGetsOnlyThisRunsLinesAndOutlivesADiscardedCopy()
        {
            string log = Path.Combine(Path.GetDirectoryName(typeof(RootFinderBase).Assembly.Location), "rf_log.csv");
            // The existing file is filled with marker characters that must not survive the run.
            File.WriteAllText(log, new string('#', 10000));
            try
            {
                RootFinder finder = new RootFinder(RootFinderMethod.Secant, Inputs(RootFinderMethod.Secant), F);
                DiscardCopy(finder);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                finder.GetRoot();
                // ReadWrite sharing lets the read work while the finder may still hold the log
                // open.
                using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string text = reader.ReadToEnd();
                    // The first entry is rootInit with the starting value 1 from the secant
                    // inputs, and a root entry follows.
                    Assert.StartsWith("rootInit,0,1", text);
                    Assert.Contains("root,1,", text);
                    Assert.DoesNotContain("#", text);
                }
            }
            finally
            {
                File.Delete(log);
            }
        }
    }
}
