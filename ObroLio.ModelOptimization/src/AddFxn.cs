namespace ObroLio.ModelOptimization
{
	/// <summary>
	/// Defines a new function that is the sum of two other functions.
	/// </summary>
	public class AddFxn : ISingleVariableFunction
	{
		/// <summary>
		/// The first function to add.
		/// </summary>
		public ISingleVariableFunction f;

		/// <summary>
		/// The second function to add.
		/// </summary>
		public ISingleVariableFunction g;

		#region Public Properties
		/// <summary>
		/// Gets the constant portion of the addition (if any).
		/// </summary>
		public ConstantFxn ConstantPortion
		{
			get
			{
				if (f is ConstantFxn && g is ConstantFxn)
					return ((ConstantFxn)f + (ConstantFxn)g);
				else if (f is ConstantFxn)
					return ((ConstantFxn)f);
				else if (g is ConstantFxn)
					return ((ConstantFxn)g);
				else
					return null;
			}
		}

		/// <summary>
		/// Gets the non-constant portion of the function.
		/// </summary>
		public ISingleVariableFunction NonConstantPortion
		{
			get
			{
				ConstantFxn c = ConstantPortion;
				if (c == null) return this;
				else if (c == f) return g;
				else if (c == g) return f;
				else return null;
			}
		}
		#endregion

		/// <summary>
		/// Creates a new function from an existing function added to another existing function.
		/// </summary>
		/// <param name="f">The first function to add.</param>
		/// <param name="g">The second function to add.</param>
		public AddFxn(ISingleVariableFunction f, ISingleVariableFunction g)
		{
			this.f = f;
			this.g = g;
		}

		/// <summary>
		/// Creates a new function from an existing function added to another existing function.
		/// </summary>
		/// <param name="f">The first function to add.</param>
		/// <param name="g">The second function to add.</param>
		public AddFxn(double f, ISingleVariableFunction g)
			: this(new ConstantFxn(f), g)
		{ }

		/// <summary>
		/// Returns the derivative of either f or g.
		/// </summary>
		public ISingleVariableFunction GetDeriv()
		{
			if (f is ConstantFxn)
				return g.GetDeriv();
			else if (g is ConstantFxn)
				return f.GetDeriv();
			else
				return new AddFxn(f.GetDeriv(), g.GetDeriv());
		}

		/// <summary>
		/// Returns the evaluation of the added functions f and g.
		/// </summary>
		/// <param name="xVal">The x-coordinate of f and g.</param>
		public double GetValue(double xVal)
		{
			return f.GetValue(xVal) + g.GetValue(xVal);
		}

		/// <summary>
		/// Returns a string version of the function as f + g.
		/// </summary>
		public override string ToString()
		{
			ISingleVariableFunction nonconstant = NonConstantPortion;
			ConstantFxn constant = ConstantPortion;
			if (nonconstant == null)
				return constant.ToString();
			else if (constant != null && constant.val == 0)
				return nonconstant.ToString();
			else
				return f + " + " + g;
		}
	}
}
