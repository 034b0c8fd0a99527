/*
 * Unit tests that parse text into symbolic expressions and check their numeric evaluation,
 * operator precedence, rejection of bad input, simplified printing, gradients and variable
 * substitution.
 */
using System;
using ObroLio.SymbolicMath;

namespace Tests
{
    public class SymbolTests
    {
        [Fact]
        public void MainProgramsExpressionCancelsToZero()
        {
            Assert.Equal(0, Symbol.Parse("_e^x - exp(x)").Eval());
        }

        [Fact]
        public void EvalBindsVariablesOrGivesNaN()
        {
            // With x=2, x^2+3x gives 4+6=10; x*y with x=2, y=5 gives 10; any variable left unbound
            // evaluates to NaN.
            Assert.Equal(10, Symbol.Parse("x^2 + 3*x").Eval(2));
            Assert.Equal(10, Symbol.Parse("x*y").Eval(new[] { "x", "y" }, new[] { 2.0, 5.0 }));
            Assert.True(double.IsNaN(Symbol.Parse("x + 1").Eval()));
        }

        /// <summary>
        /// -2^2 = -4 means ^ binds tighter than unary minus; 2^3^2 = 2^9 = 512 means ^ is
        /// right-associative; 8/4/2 = 1 means / is left-associative.
        /// </summary>
        [Theory]
        [InlineData("2 + 3*4", 14)]
        [InlineData("(2 + 3)*4", 20)]
        [InlineData("1 - 2 - 3", -4)]
        [InlineData("8/4/2", 1)]
        [InlineData("-2^2", -4)]
        [InlineData("2^3^2", 512)]
        [InlineData("2*-3 + 2^-1", -5.5)]
        [InlineData("ln(_e) + 1.5e2", 151)]
        public void ParserFollowsPrecedenceAndAssociativity(string text, double value)
        {
            Assert.Equal(value, Symbol.Parse(text).Eval(), 9);
        }

        [Fact]
        public void ParserRejectsMalformedText()
        {
            Assert.Throws<FormatException>(() => Symbol.Parse("(x + 1"));
            Assert.Throws<FormatException>(() => Symbol.Parse("x $ 1"));
        }

        [Fact]
        public void ExpressionsStaySimplifiedAndPrintAsParsableText()
        {
            // Multiplying by 1, adding 0 and folding constants are already undone by the time
            // ToString is called.
            Assert.Equal("x", Symbol.Parse("x*1 + 0*y - 0").ToString());
            Assert.Equal("0", (Symbol.Parse("x^2") - Symbol.Parse("x^2")).ToString());
            Assert.Equal("6 + x", Symbol.Parse("2*3 + x").ToString());
            Symbol s = Symbol.Parse("-(a + b)*c^(-2) - (a - b)/(-3)^a");
            string[] vars = { "a", "b", "c" };
            double[] values = { 2, 3, 4 };
            // The printed text must parse back to an expression with the same value at a=2, b=3,
            // c=4.
            Assert.Equal(s.Eval(vars, values), Symbol.Parse(s.ToString()).Eval(vars, values), 12);
        }

        [Fact]
        public void GradientAppliesEachDifferentiationRule()
        {
            string[] xy = { "x", "y" };
            Symbol[] g = Sym.Gradient(Symbol.Parse("(x-1)^2 + x*y + exp(y)"), xy);
            // At (2,0), d/dx = 2(x-1)+y = 2 and d/dy = x+exp(y) = 3.
            Assert.Equal(new double[] { 2, 3 }, Symbol.Eval(g, xy, new double[] { 2, 0 }));
            // Quotient rule: 1/(x+1)^2 at x=1 gives 0.25; chain rule: ln(x^2) gives 2/x, which is
            // 1 at x=2.
            Assert.Equal(0.25, D("x/(x+1)", 1), 12);
            Assert.Equal(1, D("ln(x^2)", 2), 12);
            Assert.Equal(2 * Math.Log(2), D("2^x", 1), 12);
            Assert.Equal(2 * Math.E, D("exp(x^2)", 1), 12);
            Assert.Equal(-12, D("-x^3", 2), 12);
        }

        private static double D(string f, double x)
        {
            return Sym.Gradient(Symbol.Parse(f), new[] { "x" })[0].Eval(x);
        }

        [Fact]
        public void SubsReplacesVariablesBySymbolsOrNumbers()
        {
            Symbol f = Symbol.Parse("(a-0.3)^2");
            Assert.Equal(0.04, f.Subs(new[] { "a" }, new object[] { (Symbol)0.5 }).Eval(), 12);
            Assert.Equal(0.04, f.Subs(new[] { "a" }, new object[] { 0.5 }).Eval(), 12);
            // Substituting t*2 leaves t free, so Eval(0.5) makes a=1 and (1-0.3)^2 = 0.49.
            Assert.Equal(0.49, f.Subs(new[] { "a" }, new object[] { (Symbol)'t' * 2d }).Eval(0.5), 12);
        }
    }
}
