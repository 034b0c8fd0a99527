/*
 * Checks the function classes against hand-worked values: polynomial, log and power evaluation,
 * derivatives and printing, fitting by order or by R² target, divided differences, and Bounds
 * parsing and clamping.
 */
using System;
using ObroLio.ModelOptimization;

namespace Tests
{
    public class FunctionTests
    {
        private static readonly double[] X = { 0, 1, 2, 3 };
        private static readonly double[] Y = { 1, 3, 7, 13 };

        [Fact]
        public void PolynomialAndLogEvaluateDifferentiateAndPrint()
        {
            PolynomialFxn p = new PolynomialFxn(new double[] { 1, 2, 3 });
            // Coefficients run from the constant up: 1 + 2·2 + 3·4 = 17, and the derivative 2 + 6x
            // gives 14 at 2.
            Assert.Equal(17, p.GetValue(2), 9);
            Assert.Equal(14, p.GetDeriv().GetValue(2), 9);
            Assert.Equal("1 + 2*x + 3*x^2", p.ToString());
            LogFxn log = new LogFxn(2.0);
            Assert.Equal(3, log.GetValue(8), 9);
            Assert.Equal("log_2(x)", log.ToString());
        }

        [Fact]
        public void ChainRuleReachesTheInnerFunction()
        {
            PowerFxn square = new PowerFxn(2);
            Assert.Equal(6, new PowerFxn(1, square).GetDeriv().GetValue(3), 9);
            // The log of x² has derivative 2/x, which is 1 at 2, so the inner function's
            // derivative must be applied.
            Assert.Equal(1, new LogFxn(square).GetDeriv().GetValue(2), 9);
        }

        [Fact]
        public void FitFindsCoefficientsAndTheLowestOrderThatReachesR2()
        {
            Check.Close(new double[] { 1, 1, 1 }, PolynomialFxn.Fit(X, Y, 2).Coefficients);
            // A double second argument is an R² target: the linear fit reaches only 400/420 ≈
            // 0.952, short of 0.99, so order 2 and three coefficients result.
            Assert.Equal(3, PolynomialFxn.Fit(X, Y, 0.99).Coefficients.Length);
            Assert.Contains("R² = 0.952", PolynomialFxn.GoodnessOfFit(X, Y, 1));
            Assert.Throws<Exception>(() => PolynomialFxn.Fit(X, Y, 1.5));
        }

        [Fact]
        public void DividedDifference()
        {
            Assert.Equal(1, ObroLio.ModelOptimization.DividedDifference.Calculate(new double[] { 0, 1, 2 }, new double[] { 0, 1, 4 }), 9);
            Assert.Throws<Exception>(() => ObroLio.ModelOptimization.DividedDifference.Calculate(new double[] { 0, 1 }, new double[] { 0 }));
        }

        [Fact]
        public void BoundsReadPrintAndClamp()
        {
            Bounds b = Bounds.FromString("[0,10)+-0.5");
            Assert.Equal(0, b.Lower);
            Assert.Equal(10, b.Upper);
            Assert.False(b.StrictLowerBound);
            Assert.True(b.StrictUpperBound);
            Assert.Equal(0.5, b.Tolerance);
            Assert.Equal("[0,10)±0.5", b.ToString());
            // The strict upper end clamps 12 to 10 less the 0.5 tolerance, while the closed lower
            // end clamps -3 to 0 itself.
            Assert.Equal(9.5, b.ClosestBoundedValue(12));
            Assert.Equal(0, b.ClosestBoundedValue(-3));
            Assert.Equal("(-10,-0]±0.5", b.Mirror().ToString());
            Assert.Equal("[0,10)±0.5", b.ToString());
        }
    }
}
