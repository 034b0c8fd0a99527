/*
 * Builds single-variable functions as trees of ISingleVariableFunction nodes that can be
 * evaluated, differentiated symbolically and printed. Products, powers and logarithms each hold
 * inner functions, and a null inner function stands for the plain variable x. GetDeriv applies the
 * product, power and chain rules by assembling new nodes rather than simplifying them, and
 * ToString walks the same tree. PolynomialFxn assembles these nodes into one sum once, in its
 * constructor, and passes evaluation, differentiation and printing to that sum. Its static Fit
 * methods choose coefficients by least squares and score them with
 * ModelStatistics.ModelPerformance.
 */
using System;
using System.Security.Permissions;

namespace ObroLio.ModelOptimization
{
    /// <summary>
    /// This is the outcome of a function being multiplied by a another function.
    /// </summary>
    public class MultiplyFxn : ISingleVariableFunction
    {
        public MultiplyFxn(ISingleVariableFunction f, ISingleVariableFunction g)
        {
            this.f = f;
            this.g = g;
        }
        /// <summary>
        /// Wraps a plain number as a ConstantFxn, so 3.0 and g give the function 3*g(x).
        /// </summary>
        public MultiplyFxn(double f, ISingleVariableFunction g)
            : this(new ConstantFxn(f), g)
        {
        }
        public ISingleVariableFunction f;
        public ISingleVariableFunction g;

        #region ISingleVariableFunction Members

        /// <summary>
        /// Product rule (f*g)' = f*g' + g*f'. Both derivatives are built before the checks. When
        /// f's exact runtime type is ConstantFxn, f' is taken as zero and only f*g' is returned.
        /// Otherwise a constant g returns only g*f'. The test compares GetType exactly, so a type
        /// derived from ConstantFxn takes the full AddFxn path.
        /// </summary>
        public ISingleVariableFunction GetDeriv()
        {
            ISingleVariableFunction f_deriv = f.GetDeriv();
            ISingleVariableFunction g_deriv = g.GetDeriv();
            ISingleVariableFunction new_f = new MultiplyFxn(f, g_deriv);
            ISingleVariableFunction new_g = new MultiplyFxn(g, f_deriv);
            if (f.GetType() == typeof(ConstantFxn)) return new_f;
            else if (g.GetType() == typeof(ConstantFxn)) return new_g;
            else return new AddFxn(new_f, new_g);
        }

        public double GetValue(double xVal)
        {
            return f.GetValue(xVal) * g.GetValue(xVal);
        }

        #endregion
        /// <summary>
        /// A sum used as a factor is wrapped in parentheses, so its grouping survives in the
        /// printed product.
        /// </summary>
        public override string ToString()
        {
            string fstr = f.ToString();
            string gstr = g.ToString();
            if (f is AddFxn) fstr = "(" + fstr + ")";
            if (g is AddFxn) gstr = "(" + gstr + ")";
            return fstr + "*" + gstr;
        }
    }
    /// <summary>
    /// This is the outcome of a function (f) being raised by a specified power (p).
    /// </summary>
    public class PowerFxn : ISingleVariableFunction
    {
        /// <summary>
        /// Exponent applied to f, or to x itself when f is null.
        /// </summary>
        public double p;
        public ISingleVariableFunction f;
        /// <summary>
        /// Creates x^p with no inner function.
        /// </summary>
        public PowerFxn(double p) : this(p, null) { }
        public PowerFxn(double p, ISingleVariableFunction f)
        {
            this.p = p;
            this.f = f;
        }
        #region ISingleVariableFunction Members
        /// <summary>
        /// Power and chain rules: p*u^(p-1)*u'. p = 0 gives the constant 0, and p = 1 gives u'
        /// directly, or 1 when u is x. For example, p = 3 with no inner function builds 3*x^2 as a
        /// MultiplyFxn of ConstantFxn(3) and PowerFxn(2).
        /// </summary>
        public ISingleVariableFunction GetDeriv()
        {
            // http://www.purplemath.com/modules/specdiff2.htm
            if (p == 0.0) return new ConstantFxn(0.0);
            if (p == 1.0) return f == null ? new ConstantFxn(1.0) : f.GetDeriv();
            PowerFxn firstpart = new PowerFxn(p - 1.0, f);
            ConstantFxn secondpart = new ConstantFxn(p);
            MultiplyFxn firstretval = new MultiplyFxn(secondpart, firstpart);
            if (f == null) return firstretval;
            else return new MultiplyFxn(firstretval, f.GetDeriv());
        }

        /// <summary>
        /// Math.Pow rules apply, so a negative base with a non-integer p gives NaN.
        /// </summary>
        public double GetValue(double xVal)
        {
            if (f == null) return Math.Pow(xVal,p);
            else return Math.Pow(f.GetValue(xVal), p);
        }

        #endregion
        public override string ToString()
        {
            if (f == null)
            {
                if (p == 0.0) return "1";
                if (p == 1.0) return "x";
                return "x^" + p.ToString();
            }
            else
            {
                if (p == 0.0) return "1";
                if (p == 1.0) return f.ToString();
                // A constant base is raised here through ConstantFxn.Pow, and that result is
                // printed.
                if (f is ConstantFxn) return ((ConstantFxn)f).Pow(p).ToString();
                // Nested powers fold their exponents. PowerFxn(2, PowerFxn(3)) prints a new
                // PowerFxn with exponent 3*2 around x, giving x^6.
                if (f is PowerFxn)
                {
                    PowerFxn sfxn = (PowerFxn)f;
                    sfxn = new PowerFxn(sfxn.p * p, sfxn.f);
                    return sfxn.ToString();
                }
                return "(" + f.ToString() + ")^" + p.ToString();
            }
        }
    }
    /// <summary>
    /// This is the outcome of a function (f) being expressed with a specified log base (logBase).
    /// </summary>
    public class LogFxn : ISingleVariableFunction
    {
        /// <summary>
        /// Base of the logarithm. The constructors without one use e, so the default is the natural
        /// log.
        /// </summary>
        public double logBase;
        public ISingleVariableFunction f;
        public LogFxn() : this(Math.Exp(1),null){}
        public LogFxn(double logBase) : this(logBase, null) { }
        public LogFxn(ISingleVariableFunction f) : this(Math.Exp(1), f) { }
        public LogFxn(double logBase, ISingleVariableFunction f)
        {
            this.logBase = logBase;
            this.f = f;
        }
        #region ISingleVariableFunction Members

        /// <summary>
        /// d/dx log_b(u) = u'/(u*ln b). The x^-1 factor is built on the inner function, so for a
        /// non-null f it is 1/f(x).
        /// </summary>
        public ISingleVariableFunction GetDeriv()
        {
            // http://www.purplemath.com/modules/specdiff3.htm
            PowerFxn firstpart = new PowerFxn(-1.0, f);
            // Constant factor 1/ln(b). For base 10 it is about 0.434, and for base e it is 1.
            ConstantFxn secondpart = new ConstantFxn(1.0/Math.Log(logBase));
            MultiplyFxn firstretval = new MultiplyFxn(secondpart, firstpart);
            if (f == null) return firstretval;
            else return new MultiplyFxn(firstretval,f.GetDeriv());
        }

        /// <summary>
        /// Math.Log(value, base) gives NaN for a negative value and negative infinity for zero.
        /// </summary>
        public double GetValue(double xVal)
        {
            if (f == null) return Math.Log(xVal, logBase);
            else return Math.Log(f.GetValue(xVal), logBase);
        }

        #endregion
        public override string ToString()
        {
            if (f == null)
            {
                // The default constructors store this same Math.Exp(1) value, so the exact
                // comparison sends them to the ln form.
                if (logBase == Math.Exp(1)) return "ln(x)";
                return "log_" + logBase.ToString() + "(x)";
            }
            else
            {
                if (logBase == Math.Exp(1)) return "ln(" + f.ToString() + ")";
                return "log_" + logBase.ToString() + "(" + f.ToString() + ")";
            }
        }
    }
    /// <summary>
    /// Polynomial a0 + a1*u + a2*u^2 + ..., where each u is x or a substituted inner function. The
    /// tree in total is built once in the constructor. Changing the array returned by Coefficients
    /// afterwards does not change what the function computes.
    /// </summary>
    public class PolynomialFxn : ISingleVariableFunction
    {
        // a[0] is the constant term, a[1] is the coefficient of the x term, a[2] is the coefficient of the x^2 term, etc...
        // f[0] is the outcome of the substitution into the x in the x term, 
        // f[1] is the outcome of the substitution into the x in the x^2 term, etc...
        private double[] a;
        private ISingleVariableFunction[] f;
        /// <summary>
        /// Expression tree built by CreatePolynomial. GetValue, GetDeriv and ToString consult only
        /// this tree.
        /// </summary>
        private ISingleVariableFunction total;
        public double[] Coefficients { get { return a; } }
        public ISingleVariableFunction[] Functions { get { return f; } }
        public PolynomialFxn(double[] a) : this(a, null) { }
        public PolynomialFxn(double[] a, ISingleVariableFunction[] f)
        {
            // Accepts a null f (plain x), one function for each non-constant term, or a single
            // function. For example, an a of length 4 needs an f of length 3 or 1.
            if ((f != null) && ((f.Length + 1 != a.Length) && (f.Length != 1))) throw new Exception("The function ('f') array needs to have one less item than the coefficient ('a') array or just one item.");
            this.a = a;
            if (f != null)
            {
                // A single inner function is copied into every term slot, so a = {1,2,3} with f =
                // {g} gives 1 + 2*g + 3*g^2.
                if (f.Length == 1)
                {
                    this.f = new ISingleVariableFunction[a.Length - 1];
                    for (int i = 0; i + 1 < a.Length; i++)
                        this.f[i] = f[0];
                }
                else this.f = f;
            }
            total = CreatePolynomial();
        }
        /// <summary>
        /// Folds the coefficients into a left-nested AddFxn chain. It starts with a0 + 0, then adds
        /// a[i]*u^i for each i from 1. An empty array gives the constant 0, and a single
        /// coefficient gives that constant alone. For a = {1, 2} the tree is ((1 + 0) + 2*x^1).
        /// Doubles are assigned to ConstantFxn variables through an implicit conversion.
        /// </summary>
        private ISingleVariableFunction CreatePolynomial()
        {
            if (a.Length == 0) return new ConstantFxn(0.0);
            AddFxn retval;
            ConstantFxn cf = a[0];
            if (a.Length == 1) return cf;
            ConstantFxn firstTerm = 0.0;
            retval = new AddFxn(cf, firstTerm);
            for (int i = 1; i < a.Length; i++)
            {
                firstTerm = a[i];
                // Term i uses f[i-1] because f has no entry for the constant term.
                if (f == null) retval = new AddFxn(retval, new MultiplyFxn(firstTerm, new PowerFxn(i)));
                else retval = new AddFxn(retval, new MultiplyFxn(firstTerm, new PowerFxn(i, f[i-1])));
            }
            return retval;
        }
        #region ISingleVariableFunction Members
        public ISingleVariableFunction GetDeriv()
        {
            return total.GetDeriv();
        }
        public double GetValue(double xVal)
        {
            return total.GetValue(xVal);
        }
        #endregion
        /// <summary>
        /// The R² search tries orders 0 through _maxPolyOrder - 1, which is 0 through 9 by default.
        /// The field is static, so a change affects every caller.
        /// </summary>
        public static int _maxPolyOrder = 10;
        public override string ToString()
        {
            return total.ToString();
        }
        public double[] GetValues(double[] xVals)
        {
            double[] retval = new double[xVals.Length];
            for (int i = 0; i < xVals.Length; i++)
                retval[i] = GetValue(xVals[i]);
            return retval;
        }
        /// <summary>
        /// Runs the same search as the overload below and discards the performance result.
        /// </summary>
        public static PolynomialFxn Fit(double[] xVals, double[] yVals, double targetR2)
        {
            ModelStatistics.ModelPerformance perf;
            return Fit(xVals, yVals, targetR2, out perf);
        }
        /// <summary>
        /// Fits orders 0, 1, 2 and so on in turn, and returns the first whose R² on the given
        /// points reaches targetR2, so the lowest adequate order wins. perf then holds that fit's
        /// statistics. If no order up to _maxPolyOrder - 1 reaches the target, an exception is
        /// thrown.
        /// </summary>
        public static PolynomialFxn Fit(double[] xVals, double[] yVals, double targetR2, out ModelStatistics.ModelPerformance perf)
        {
            for (int i = 0; i < _maxPolyOrder; i++)
            {
                PolynomialFxn p = Fit(xVals, yVals, i);
                perf = new ModelStatistics.ModelPerformance(yVals, p.GetValues(xVals));
                if (perf.Rsquared() >= targetR2) return p;
            }
            throw new Exception("Could not match the target R² with any polynomial order up to " + _maxPolyOrder.ToString());
        }
        /// <summary>
        /// Least squares by the normal equations. The design matrix X has columns 1, x, x^2 ...
        /// x^order, and the coefficients are (XᵀX)⁻¹Xᵀy. For xVals {0, 1, 2} and order 2 the rows
        /// are [1 0 0], [1 1 1] and [1 2 4].
        /// </summary>
        public static PolynomialFxn Fit(double[] xVals, double[] yVals, int order)
        {
            if (!(xVals.Length == yVals.Length)) throw new ArgumentException("xVals and yVals need to have the same number of elements in them.");
            
            Matrix x = xVals;
            Matrix y = yVals;
            Matrix cols = new Matrix(xVals.Length, 1.0);
            Matrix input = cols;
            
            // Each pass multiplies the previous column elementwise by x and appends the next
            // power, so order passes give order + 1 columns.
            for (int i = 0; i < order;i++)
                input.AppendCols(cols = cols.ElementwiseMult(x));
            
            Matrix transpose = input.Transpose();
            double[] an = (double[])((transpose * input).Inverse() * transpose * y );

            return new PolynomialFxn(an);
        }
        //https://en.wikipedia.org/wiki/Polynomial_regression
        public static string GoodnessOfFit(double[] xVals, double[] yVals, double targetR2)
        {
            // Fits by the R² target, then rescores the chosen polynomial on the same points for
            // the report.
            if (!(xVals.Length == yVals.Length)) throw new Exception("The length in each of the input arrays must be the same.");
            PolynomialFxn p = Fit(xVals, yVals, targetR2);
            ModelStatistics.ModelPerformance perf = new ModelStatistics.ModelPerformance(yVals, p.GetValues(xVals));
            return "Goodness of fit for " + p.ToString() + ": \n" + perf.ToString();
        }
        public static string GoodnessOfFit(double[] xVals, double[] yVals, int order)
        {
            if (!(xVals.Length == yVals.Length)) throw new Exception("The length in each of the input arrays must be the same.");
            PolynomialFxn p = Fit(xVals, yVals, order);
            ModelStatistics.ModelPerformance perf = new ModelStatistics.ModelPerformance(yVals, p.GetValues(xVals));
            return "Goodness of fit for " + p.ToString() + ": \n" + perf.ToString();
        }
        /// <summary>
        /// Scores an already built polynomial without fitting. The report pairs the function's text
        /// with perf.ToString().
        /// </summary>
        public static string GoodnessOfFit(double[] xVals, double[] yVals, PolynomialFxn p)
        {
            if (!(xVals.Length == yVals.Length)) throw new Exception("The length in each of the input arrays must be the same.");
            ModelStatistics.ModelPerformance perf = new ModelStatistics.ModelPerformance(yVals, p.GetValues(xVals));
            return "Goodness of fit for " + p.ToString() + ": \n" + perf.ToString();
        }
    }
}
