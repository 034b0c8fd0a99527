/*
 * Represents a function that returns the same stored value for any argument. Its derivative is the
 * zero constant, and arithmetic between two instances folds into a new constant, so such
 * expressions are evaluated right away.
 */
using System;

namespace ObroLio.ModelOptimization
{
	public class ConstantFxn : ISingleVariableFunction
	{
		public double val;

		public ConstantFxn(double value)
		{
			this.val = value;
		}

		/// <summary>
		/// Lets a plain double stand in for either operand of the operators below, so c + 2.0
		/// yields a constant holding c.val + 2.
		/// </summary>
		public static implicit operator ConstantFxn(double value)
		{
			return new ConstantFxn(value);
		}

		public ISingleVariableFunction GetDeriv()
		{
			return new ConstantFxn(0.0);
		}

		public double GetValue(double xVal)
		{
			return this.val;
		}

		public double GetValue()
		{
			return this.val;
		}

		public override string ToString()
		{
			return this.val.ToString();
		}

		public static ConstantFxn operator +(ConstantFxn a, ConstantFxn b)
		{
			return new ConstantFxn(a.val + b.val);
		}

		public static ConstantFxn operator -(ConstantFxn a, ConstantFxn b)
		{
			return new ConstantFxn(a.val - b.val);
		}

		public static ConstantFxn operator *(ConstantFxn a, ConstantFxn b)
		{
			return new ConstantFxn(a.val * b.val);
		}

		public static ConstantFxn operator /(ConstantFxn a, ConstantFxn b)
		{
			// Uses double division, so a zero divisor gives infinity or NaN instead of throwing.
			return new ConstantFxn(a.val / b.val);
		}

		public ConstantFxn Pow(double pow)
		{
			return new ConstantFxn(Math.Pow(this.val, pow));
		}
	}
}
