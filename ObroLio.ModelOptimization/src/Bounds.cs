/*
 * Holds a closed or open interval used for searches: a Lower and an Upper value, a strictness flag
 * for each end, and a Tolerance. Tolerance decides both how far a clamped value is pulled inside a
 * strict end and how close a value must be to count as sitting on an end. Every public constructor
 * funnels into the five-argument one, which calls Fix, so a new object always has Lower <= Upper.
 * Because the fields stay public and writable, the query and conversion methods call Fix again
 * before reading them. FromString and ToString read and write the same bracket notation, and
 * LineSearchSolver takes its default tolerance and its search interval from here.
 */
using System;
using System.Linq;

namespace ObroLio.ModelOptimization
{
	/// <summary>
	/// An object to manage static or dynamic upper and lower bounds in which to find minima and maxima.
	/// </summary>
	public class Bounds
	{
        /// <summary>
        /// The upper bound over which to search for minima or maxima.
        /// </summary>
		public double Upper;

        /// <summary>
        /// The lower bound over which to search for minima or maxima.
        /// </summary>
		public double Lower;

        /// <summary>
        /// If true, alerts any function-dependent process to use an exclusive upper bound.
        /// </summary>
		public bool StrictUpperBound;
        
        /// <summary>
        /// If true, alerts any function-dependent process to use an exclusive lower bound.
        /// </summary>
        public bool StrictLowerBound;

        /// <summary>
        /// Tolerance on the bounds to prevent boundary conditions from ruining bounded searches.
        /// </summary>
		public double Tolerance;

        /// <summary>
        /// Gets the DefaultTolerance as a default value for procedures.
        /// </summary>
		public static double DefaultTolerance
		{
			// LineSearchSolver starts its convergence tolerance at the square root of this value,
			// and the constructors with four or fewer arguments and FromString fall back to it.
			get { return 1E-3; }
		}

        /// <summary>
        /// Constructs a default Bounds object going from negative infinity to positive infinity exclusively.
        /// </summary>
        public Bounds()
            : this(double.PositiveInfinity, double.NegativeInfinity)
        { }

        /// <summary>
        /// Constructs a default Bounds object with the given lower and upper values exclusively.
        /// </summary>
        /// <param name="lower">The lower bound.</param>
        /// <param name="upper">The upper bound.</param>
        public Bounds(double lower, double upper)
            : this(lower, upper, true)
        { }

        /// <summary>
        /// Constructs a default Bounds object with the given lower and upper values.
        /// </summary>
        /// <param name="lower">The lower bound.</param>
        /// <param name="upper">The upper bound.</param>
        /// <param name="strictbounds">If true, determines if the upper and lower bounds are strictly true or not.</param>
        public Bounds(double lower, double upper, bool strictbounds)
            : this(lower, upper, strictbounds, strictbounds)
        { }

        /// <summary>
        /// Constructs a default Bounds object with the given lower and upper values.
        /// </summary>
        /// <param name="lower">The lower bound.</param>
        /// <param name="upper">The upper bound.</param>
        /// <param name="strictlowerbound">If true, determines if the lower bound is strictly true or not.</param>
        /// <param name="strictupperbound">If true, determines if the upper bound is strictly true or not.</param>
        public Bounds(double lower, double upper, bool strictlowerbound, bool strictupperbound)
            : this(lower, upper, strictlowerbound, strictupperbound, DefaultTolerance)
        { }

        /// <summary>
        /// Constructs a default Bounds object with the given lower and upper values.
        /// </summary>
        /// <param name="lower">The lower bound.</param>
        /// <param name="upper">The upper bound.</param>
        /// <param name="strictlowerbound">If true, determines if the lower bound is strictly true or not.</param>
        /// <param name="strictupperbound">If true, determines if the upper bound is strictly true or not.</param>
        /// <param name="tolerance">The tolerance to put onto the bounds.</param>
        public Bounds(double lower, double upper, bool strictlowerbound, bool strictupperbound, double tolerance)
		{
			// The parameterless constructor passes positive infinity as lower and negative
			// infinity as upper; the Fix call below swaps them, so it ends as (-inf,+inf) with
			// both ends strict, as the two-argument constructor also makes both ends strict.
			Lower = lower;
			Upper = upper;
			StrictLowerBound = strictlowerbound;
			StrictUpperBound = strictupperbound;
			Tolerance = tolerance;
			Fix();
		}

		/// <summary>
		/// Fixes the bounds if they are wrong.
		/// </summary>
		/// <returns>The current bounds object.</returns>
		public Bounds Fix()
		{
			// Only the values are swapped; each strictness flag stays with its position, so
			// Bounds(5, 1, false, true) becomes [1,5). A NaN end fails this comparison and is left
			// in place.
			if (Upper < Lower)
			{
				double temp = Upper;
				Upper = Lower;
				Lower = temp;
			}
			// Returning this lets calls chain, as Mirror does with Fix().Copy().
			return this;
		}
		
        /// <summary>
		/// Returns the values of the lower and upper bounds about the 0.0 axis.
		/// </summary>
		public Bounds Mirror()
		{
			// Fix runs first so Lower and Upper are ordered before being negated; the copy keeps
			// Tolerance.
			Bounds ret = Fix().Copy();
			// Reflecting about zero swaps which end is which, so the flags swap too: [1,3) becomes
			// (-3,-1].
			ret.Upper = -Lower;
			ret.Lower = -Upper;
			ret.StrictUpperBound = StrictLowerBound;
			ret.StrictLowerBound = StrictUpperBound;
			return ret;
		}

        /// <summary>
        /// Gets the versions of these bounds in the negative realm as a whole.
        /// </summary>
        public Bounds ToNegative()
        {
            Fix();
            // The end with the larger magnitude becomes the new lower end and carries its strict
            // flag with it. Example: [2,5) has |5| > |2|, so the result is Bounds(-5, -2, true,
            // false), that is (-5,-2]. Both ends are taken by absolute value, so [-1,4] maps to
            // [-4,-1].
            if (Math.Abs(Upper) > Math.Abs(Lower))
                return new Bounds(-Math.Abs(Upper), -Math.Abs(Lower), StrictUpperBound, StrictLowerBound, Tolerance);
            else
                return new Bounds(-Math.Abs(Lower), -Math.Abs(Upper), StrictLowerBound, StrictUpperBound, Tolerance);
        }

        /// <summary>
        /// Gets the versions of these bounds in the positive realm as a whole.
        /// </summary>
        public Bounds ToPositive()
        {
            Fix();
            // Here the smaller magnitude becomes the lower end. Example: for [-5,-2), |-2| > |-5|
            // is false, so the else branch builds Bounds(2, 5, true, false), that is (2,5].
            if (Math.Abs(Upper) > Math.Abs(Lower))
                return new Bounds(Math.Abs(Lower), Math.Abs(Upper), StrictLowerBound, StrictUpperBound, Tolerance);
            else
                return new Bounds(Math.Abs(Upper), Math.Abs(Lower), StrictUpperBound, StrictLowerBound, Tolerance);
        }

		/// <summary>
		/// Copies the current bound and returns it as another instance.
		/// </summary>
		public Bounds Copy()
		{
			// Goes through the full constructor, so the copy is a separate object and passes
			// through Fix.
			return new Bounds(Lower, Upper, StrictLowerBound, StrictUpperBound, Tolerance);
		}

		/// <summary>
		/// Works in conjunction with the tolerance of the bounds to return the closest value that falls within the bounds.
		/// </summary>
		/// <param name="value">The evaluated value for closest boundary comparison.</param>
		public double ClosestBoundedValue(double value)
		{
            Fix();
            // Values at or past an end are clamped to it, and a strict end is approached only to
            // within Tolerance. Example with (0,10) and Tolerance 0.001: -2 gives 0.001, 12 gives
            // 9.999, and 5 is returned unchanged. A value strictly inside is never moved, even
            // within Tolerance of a strict end.
            if (value <= Lower)
				return (StrictLowerBound ? Lower + Tolerance : Lower);
			else if (value >= Upper)
				return (StrictUpperBound ? Upper - Tolerance : Upper);
			else
				return value;
		}

        /// <summary>
        /// Returns the closest value that falls within the bounds, given that it truly is outside the given region.
        /// </summary>
        /// <param name="value">The evaluated value for closest boundary comparison.</param>
        public long ClosestBoundedInteger(double value)
        {
            Fix();
            // The cast to long truncates toward zero, which can land on a strict end; the checks
            // below then step one unit inward. Example with (0,10) and Tolerance 0.001: -2 clamps
            // to 0.001 and truncates to 0, which is on the strict lower end, so 1 is returned; 12
            // clamps to 9.999 and truncates to 9, which is inside and returned.
            long v = (long)ClosestBoundedValue(value);
            if (!IsOutsideBounds(v))
                return v;
            else if (v <= Lower)
                return v + 1;
            else
                return v - 1;
        }
		
		/// <summary>
		/// Returns true if the value is outside the (potentially) strict bounds of the current bounds object.
		/// </summary>
		public bool IsOutsideBounds(double value)
		{
            // A value counts as outside when it lies beyond either end, or within Tolerance of an
            // end that is strict. With (0,10] and Tolerance 0.001, 0.0005 is outside, 0.002 is
            // inside, and 10 is inside because the upper end is not strict.
            Fix();
            return (value < Lower || value > Upper || (StrictUpperBound && IsOnUpperBound(value)) || (StrictLowerBound && IsOnLowerBound(value)));
		}

		/// <summary>
		/// Returns true if the value is equal to the upper boundary within a given tolerance.
		/// </summary>
		public bool IsOnUpperBound(double value)
		{
			// The comparison is strict, so with a Tolerance of zero no value ever counts as on the
			// bound.
			return Math.Abs(value - Upper) < Tolerance;
		}

		/// <summary>
		/// Returns true if the value is equal to the lower boundary within a given tolerance.
		/// </summary>
		public bool IsOnLowerBound(double value)
		{
			return Math.Abs(value - Lower) < Tolerance;
		}

		/// <summary>
		/// Prints the following format: &lt;([|x] [,|(]y[|x] [±|+-]tol&gt;
		/// </summary>
		public override string ToString()
		{
			string open = (StrictLowerBound ? "(" : "[");
			string close = (StrictUpperBound ? ")" : "]");
			// Produces text such as (0,10]±0.001, which FromString reads back; the numbers use the
			// current culture's formatting.
			return open + Lower.ToString() + "," + Upper.ToString() + close + "±" + Tolerance.ToString();
		}

        /// <summary>
        /// Initializes the Bounds object from a string of the format: [|x] [,|(]y[|x] [±|+-]z
        /// </summary>
        /// <param name="bounds">The bounds as a string.</param>
        public static Bounds FromString(string bounds)
        {
            string[] split;
            // Both tolerance markers become ± so one split handles either. Example: "[0, 10) +-
            // 0.01" splits on ',' and '±' into "[0", " 10) " and " 0.01".
            bounds = bounds.Replace("+-", "±");
            split = bounds.Split(new char[] { ',', '±' }, StringSplitOptions.RemoveEmptyEntries);
            // With fewer than two pieces there is no pair of ends to read, so the unbounded
            // default is returned.
            if (split.Length <= 1) return new Bounds();
            double u = double.PositiveInfinity,
                   l = double.NegativeInfinity,
                   t = DefaultTolerance;
            bool sl = true, sh = true;
            if (split.Length >= 2)
            {
                // The opening bracket is read from the first piece and the closing one from the
                // second; any other character, including "(" or none, leaves that end strict. In
                // the example, "[0" makes the lower end inclusive and "10)" leaves the upper end
                // strict.
                if (split[0].Trim().StartsWith("["))
                    sl = false;
                if (split[1].Trim().EndsWith("]"))
                    sh = false;
            }
            // Once strictness has been read, brackets, spaces and any stray ± are stripped so only
            // numbers remain.
            for (int i = 0; i < split.Length; i++)
                split[i] = split[i].Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace(" ", "").Replace("±", "");
            l = Convert.ToDouble(split[0]);
            u = Convert.ToDouble(split[1]);
            if (split.Length > 2)
                t = Convert.ToDouble(split[2]);
            return new Bounds(l, u, sl, sh, t);
        }
    }
}
