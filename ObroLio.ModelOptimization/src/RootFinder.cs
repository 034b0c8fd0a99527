/*
 * Wraps one of several root-finding strategies picked by a RootFinderMethod and forwards every
 * property and solve call to that inner finder. The factory maps each enum value to a concrete
 * finder. Its inputs-aware overload falls back to a secant finder when the chosen one reports it
 * cannot solve the given inputs, and returns the method actually used through an out parameter.
 * Because of this, the constructor may record a different method than the one requested. Copy
 * clones the wrapper and then copies the inner finder as well, so the two objects iterate
 * independently.
 */
using System;

namespace ObroLio.ModelOptimization
{
	public class RootFinder : RootFinderBase, IRootFinder
	{
		public static IRootFinder GetRootFinder(RootFinderMethod method)
		{
			switch (method)
			{
				case RootFinderMethod.Step:
					return new RootFinderBase();
				case RootFinderMethod.Bisection:
					return new BisectionRootFinder();
				case RootFinderMethod.FalsePosition:
					return new FalsePositionRootFinder();
				case RootFinderMethod.Newtons:
					return new NewtonsRootFinder();
				case RootFinderMethod.Secant:
					return new SecantRootFinder();
				case RootFinderMethod.Mullers:
					return new MullersRootFinder();
				case RootFinderMethod.InvInterpolation:
					return new InvInterpolationRootFinder();
				case RootFinderMethod.Brents:
					return new BrentsRootFinder();
				default:
					// Any enum value without a case here throws instead of returning null.
					throw new Exception("The specified root finder method (\"" + method.ToString() + "\") is undefined.");
			}
		}

		public static IRootFinder GetRootFinder(RootFinderMethod method, RootFinderInputs Inputs, out RootFinderMethod newmethod)
		{
			IRootFinder finder = RootFinder.GetRootFinder(method);
			finder.Inputs = Inputs;
			newmethod = method;
			// Solvability is checked only after the inputs are assigned to the new finder.
			if (!finder.IsSolvable)
			{
				newmethod = RootFinderMethod.Secant;
				return new SecantRootFinder();
			}
			return finder;
		}

		public RootFinderMethod Method
		{
			get { return this.method; }
			set
			{
				this.method = value;
				// Swapping strategies creates a fresh inner finder, so any Function, Inputs or
				// estimates set earlier are dropped, because they are stored only in the inner
				// instance.
				this.rootFinder = RootFinder.GetRootFinder(value);
			}
		}

		private RootFinderMethod method = RootFinderMethod.Brents;
		private IRootFinder rootFinder = new BisectionRootFinder();

		public RootFinder(RootFinderMethod method, RootFinderInputs InitialInputs)
			: this(method, InitialInputs, null)
		{ }

		public RootFinder(RootFinderMethod method, RootFinderInputs InitialInputs, ISingleVariableFunction fxn)
		{
			this.method = method;
			// The out argument overwrites the requested method on fallback; asking for Newtons
			// with inputs it cannot solve leaves Method as Secant.
			this.rootFinder = RootFinder.GetRootFinder(method, InitialInputs, out this.method);
			// Inputs are assigned again here because the secant fallback is a new instance that
			// never received them.
			this.Inputs = InitialInputs;
			this.Function = fxn;
		}

		public override ISingleVariableFunction Function
		{
			get
			{
				return this.rootFinder.Function;
			}
			set
			{
				this.rootFinder.Function = value;
			}
		}

		public override double RootEstimate
		{
			get
			{
				return this.rootFinder.RootEstimate;
			}
			set
			{
				this.rootFinder.RootEstimate = value;
			}
		}

		public override double FunctionValue
		{
			get
			{
				return this.rootFinder.FunctionValue;
			}
			set
			{
				this.rootFinder.FunctionValue = value;
			}
		}

		public override RootFinderInputs Inputs
		{
			get
			{
				return this.rootFinder.Inputs;
			}
			set
			{
				this.rootFinder.Inputs = value;
			}
		}

		public override Bounds Bounds
		{
			get
			{
				return this.rootFinder.Bounds;
			}
			set
			{
				this.rootFinder.Bounds = value;
			}
		}

		public override bool IsSolvable
		{
			get
			{
				return this.rootFinder.IsSolvable;
			}
		}

		public override int NumOfIters
		{
			get
			{
				return this.rootFinder.NumOfIters;
			}
		}

		public override double GetRoot()
		{
			return this.rootFinder.GetRoot();
		}

		public override double EstimateRoot()
		{
			return this.rootFinder.EstimateRoot();
		}

		public override bool IsConverged()
		{
			return this.rootFinder.IsConverged();
		}

		public override void UpdateInfo()
		{
			this.rootFinder.UpdateInfo();
		}

		public override IRootFinder Copy()
		{
			RootFinder copy = (RootFinder)this.MemberwiseClone();
			GC.SuppressFinalize(copy);
			// Copies the inner finder too, so the clone does not share its estimates or iteration
			// count with the original.
			copy.rootFinder = this.rootFinder.Copy();
			return copy;
		}
	}
}
