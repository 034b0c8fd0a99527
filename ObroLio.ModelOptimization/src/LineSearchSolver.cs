/*
 * Minimises a one-variable function by golden-section search inside a bracket. Solve takes the
 * bracket from the parameters or from the Bounds object, then GoldenNonRecursive repeatedly probes
 * points, writing each into the solvable object's x and evaluating it through its fxn. Afterwards
 * that object's x holds the located minimum and Solve returns the function value there.
 */
using System;

namespace ObroLio.ModelOptimization
{
	/// <summary>
	/// An object to solve single-function, single variable minima or maxima using a line search method
	/// </summary>
	public class LineSearchSolver
	{
		private ILineSearchSolvable _obj;
		/// <summary>
		/// Holds the square root of the public Tolerance and is used as a relative tolerance on the
		/// bracket width; setting Tolerance to 1E-6 stores 1E-3 here and puts 1E-6 on the current
		/// Bounds.
		/// </summary>
		private double _tolerance = Math.Sqrt(Bounds.DefaultTolerance);
		private int _maxiters = 1000;
		private int _iter = 0;
		/// <summary>
		/// These default bounds are infinite, so Solve with null parameters throws until finite
		/// Bounds are set.
		/// </summary>
		private Bounds _bnds = new Bounds();
		private LineSearchMethod _method;

		#region Public Properties
		/// <summary>
		/// Gets or sets the tolerance used for the line search method.
		/// </summary>
		public double Tolerance
		{
			get { return Math.Pow(_tolerance, 2); }
			set { _tolerance = Math.Sqrt(value); _bnds.Tolerance = value; }
		}

		/// <summary>
		/// Gets or sets the maximum iterations it should take to complete the line search.
		/// </summary>
		public int MaxIterations
		{
			get { return _maxiters; }
			set { _maxiters = value; }
		}

		/// <summary>
		/// Gets the current iteration during a line search.
		/// </summary>
		public int Iteration
		{
			get { return _iter; }
		}

		/// <summary>
		/// Gets or sets the bounds in which to limit the line search for the given method.
		/// </summary>
		public Bounds Bounds
		{
			get { return _bnds; }
			// Replacing the Bounds does not carry over a Tolerance set earlier; the new object
			// keeps its own.
			set { _bnds = value; }
		}

		/// <summary>
		/// Gets or sets the method in which the solver will use.
		/// </summary>
		public LineSearchMethod Method
		{
			get { return _method; }
			set { _method = value; }
		}
		#endregion

		/// <summary>
		/// Creates a new instance of a line search solver that can minimize a function using the given line search method.
		/// </summary>
		/// <param name="obj">The <see cref="ILineSearchSolvable"/> by which to minimize in solving.</param>
		/// <param name="method">A <see cref="LineSearchMethod"/> enumeration that determines which minimization search to use to find a solution.</param>
        public LineSearchSolver(ILineSearchSolvable obj, LineSearchMethod method)
		{
            _obj = obj;
			_method = method;
		}

        /// <summary>
        /// Solves the line search based on the given parameters. If the parameters are null, the line search solver attempts to use the bounds provided.
        /// </summary>
        public double Solve(object[] parameters)
        {
            switch (_method)
            {
                case LineSearchMethod.Golden:
                    if (parameters == null)
                    {
                        if (double.IsInfinity(_bnds.Lower) || double.IsInfinity(_bnds.Upper))
                            throw new ArgumentOutOfRangeException("Bounds must be specified to run the golden search method.");
                        parameters = new object[] { _bnds.Lower, _bnds.Upper };
                    }
                    return GoldenNonRecursive(Convert.ToDouble(parameters[0]), Convert.ToDouble(parameters[1]));
                default: break;
            }
            throw new NotImplementedException(_method.ToString() + " is not implemented in the line-search solution.");
        }

        private double GoldenNonRecursive(double a, double c)
		{
			double g = (1 + Math.Sqrt(5)) / 2.0;
			// r is about 0.382, the fraction of the larger subinterval at which each probe is
			// placed.
			double r = (2 - g);

			// The search starts from the midpoint as its best point. Example for a=0, c=1: b=0.5,
			// both halves are equal, so the first probe is 0.5 - 0.382*0.5, about 0.309.
			double b = (a + c) / 2.0;
			double fb = _obj.fxn.Eval(b);
			_iter = 0;
			// _iter is reset per call, so Iteration reports the last search; if MaxIterations is
			// reached, x is left at the last probe rather than the bracket midpoint.
			while (_iter++ < _maxiters)
			{
				if (c - b > b - a)
					_obj.x = b + r * (c - b);
				else
					_obj.x = b - r * (b - a);
				// Stops once the bracket is narrow relative to the size of b and x.
				if (Math.Abs(c - a) < _tolerance * (Math.Abs(b) + Math.Abs(_obj.x)))
				{
					_obj.x = (c + a) / 2.0;
					break;
				}
				double fx;
				// A better probe becomes the new middle and the far side of the old middle is
				// dropped; otherwise the probe replaces the end on its own side, keeping a < b < c
				// with f(b) the lowest accepted value.
				if ((fx = _obj.fxn.Eval(_obj.x)) < fb)
				{
					if (c - b > b - a)
						a = b;
					else
						c = b;
					b = _obj.x;
					fb = fx;
				}
				else
				{
					if (c - b > b - a)
						c = _obj.x;
					else
						a = _obj.x;
				}
			}
			// The argument of the minimum stays in _obj.x; only its function value is returned.
			return _obj.fxn.Eval(_obj.x);
		}
	}
}
