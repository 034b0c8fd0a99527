/*
 * Iterative solvers that search for an x where a single-variable function is zero. All of them
 * follow the same loop: estimate a point, evaluate the function there, test for convergence, then
 * shift the stored history. RootFinderInputs carries that history, with the latest point in
 * rootInit/fxnValInit, older points in the Prev1 and Prev2 pairs, plus a step and a derivative.
 * Each subclass reads and rewrites these in EstimateRoot and UpdateInfo. Every estimate passes
 * through the RootEstimate setter, which counts iterations against MaxIterations, clamps into
 * Bounds and logs. Callers set Function, Bounds and Inputs before GetRoot, because setting Inputs
 * resets the iteration count.
 */
using System;

namespace ObroLio.ModelOptimization
{
    /// <summary>
    /// Working state passed to a finder, which mutates this instance in place. Each method reads a
    /// different subset. Bisection and false position use the Init and Prev1 pairs as bracket ends.
    /// Newton's method uses Init and derivVal, secant uses Init and Prev1, and Müller's and inverse
    /// interpolation use all three points. The base step search uses step and fxnValPrev1.
    /// </summary>
    public class RootFinderInputs
    {
        public RootFinderInputs() {}
        public double step = double.NaN;
        public double derivVal = double.NaN;
        public double rootInit = double.NaN;
        public double fxnValInit = double.NaN;
        public double rootPrev1 = double.NaN;
        public double fxnValPrev1 = double.NaN;
        public double rootPrev2 = double.NaN;
        public double fxnValPrev2 = double.NaN;
        /// <summary>
        /// Every field is a double, so the memberwise clone is a full independent copy.
        /// </summary>
        public RootFinderInputs Copy()
        {
            return (RootFinderInputs)this.MemberwiseClone();
        }
    }
    /// <summary>
    /// Its own algorithm is a step search with step reversal. Subclasses replace EstimateRoot and
    /// UpdateInfo, and some also replace IsConverged, IsSolvable and GetRoot.
    /// </summary>
    public class RootFinderBase : IRootFinder
    {
        #region Logging Table Stuff
        /// <summary>
        /// Writes nothing unless a log stream was opened. Flushing after each line keeps the file
        /// current if the process stops.
        /// </summary>
        public void WriteLog(string message)
        {
            if (logStream != null)
            {
                logStream.WriteLine(message);
                logStream.Flush();
            }
        }
        private string logfile = string.Empty;
        private System.IO.StreamWriter logStream = null;
        #endregion
        /// <summary>
        /// Logging turns on only when rf_log.csv already exists in the executing assembly's
        /// directory. Otherwise, or if opening the file fails, logStream stays null and WriteLog
        /// does nothing.
        /// </summary>
        public RootFinderBase()
        {
            if (string.IsNullOrEmpty(logfile))
            {
                logfile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().Location)), "rf_log.csv");
                if (System.IO.File.Exists(logfile))
                {
                    try
                    {
                        // Create truncates the file, so it holds only this run's lines.
                        System.IO.Stream logopen = new System.IO.FileStream(logfile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                        logStream = new System.IO.StreamWriter(logopen);
                    }
                    catch
                    {
                        logStream = null;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the log stream when the finder is collected. Clones made by Copy skip this
        /// finalizer because they share the stream.
        /// </summary>
        ~RootFinderBase()
        {
            if (logStream != null)
            {
                try
                {
                    logStream.Close();
                }
                catch { }
                logStream = null;
            }
        }
        #region IRootFinder Members
        /// <summary>
        /// Threshold on |f(x)| for the base convergence test. The bracketing subclasses also apply
        /// it to the half-width of the bracket.
        /// </summary>
        private double tolerance = 1e-3;
        public double Tolerance
        {
            get { return tolerance; }
            set { tolerance = value; }
        }
        /// <summary>
        /// Caps both the loop in GetRoot and the counter in the RootEstimate setter.
        /// </summary>
        private int maxIterations = 50;
        public int MaxIterations
        {
            get { return maxIterations; }
            set { maxIterations = value; }
        }
        private ISingleVariableFunction fxn = null;
        public virtual ISingleVariableFunction Function
        {
            get { return fxn; }
            set { fxn = value; }
        }
        /// <summary>
        /// Every assignment counts as one iteration and is clamped into Bounds. An exception is
        /// thrown once the count passes MaxIterations. The counter restarts when new Inputs are
        /// set.
        /// </summary>
        private double root = 0.0;
        public virtual double RootEstimate
        {
            get { return root; }
            set {
                root = value;
                noOfIters++;
                if (noOfIters > maxIterations) throw new Exception("The root-finding algorithm stopped because the maximum number of iterations was reached.");
                // The clamp comes after the count, so an estimate outside Bounds still uses up an
                // iteration before it is replaced by the nearest bounded value.
                root = Bounds.ClosestBoundedValue(root);
                WriteLog("root," + noOfIters.ToString() + "," + root.ToString());
            }
        }
        private double fxnVal = 0.0;
        public virtual double FunctionValue
        {
            get { return fxnVal; }
            set { 
                fxnVal = value;
                WriteLog("fxnVal," + noOfIters.ToString() + "," + fxnVal);
            }
        }
        private RootFinderInputs inputs;
        /// <summary>
        /// Setting Inputs is the only way to reset the iteration counter. A finder reused for a
        /// second GetRoot needs a fresh assignment, or the setter's count carries on and can throw
        /// early. Every field is logged as iteration 0.
        /// </summary>
        public virtual RootFinderInputs Inputs
        {
            get { return inputs; }
            set { inputs = value;
                noOfIters = 0;
                WriteLog("rootInit," + noOfIters.ToString() + "," + inputs.rootInit.ToString());
                WriteLog("rootPrev1," + noOfIters.ToString() + "," + inputs.rootPrev1.ToString());
                WriteLog("rootPrev2," + noOfIters.ToString() + "," + inputs.rootPrev2.ToString());
                WriteLog("fxnValInit," + noOfIters.ToString() + "," + inputs.fxnValInit.ToString());
                WriteLog("fxnValPrev1," + noOfIters.ToString() + "," + inputs.fxnValPrev1.ToString());
                WriteLog("fxnValPrev2," + noOfIters.ToString() + "," + inputs.fxnValPrev2.ToString());
                WriteLog("derivVal," + noOfIters.ToString() + "," + inputs.derivVal.ToString());
                WriteLog("step," + noOfIters.ToString() + "," + inputs.step.ToString());
            }
        }
        private Bounds privBounds = new Bounds();
        public virtual Bounds Bounds
        {
            get { return privBounds; }
            set { privBounds = value; }
        }
        /// <summary>
        /// The base and the open methods accept any start. The bracketing subclasses override this
        /// to require a sign change.
        /// </summary>
        public virtual bool IsSolvable { get { return true; } }
        private int noOfIters = 0;
        public virtual int NumOfIters { get { return noOfIters; } }
        /// <summary>
        /// Loop shared in form by every subclass: estimate, evaluate, test, update. After Inputs is
        /// set, the setter counts one iteration per pass and throws only above MaxIterations, so a
        /// full run ends with this method's exception rather than the setter's.
        /// </summary>
        public virtual double GetRoot()
        {
            for (int i = 0; i < maxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = fxn.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        /// <summary>
        /// Moves from the current RootEstimate by Inputs.step. The first estimate is therefore
        /// whatever RootEstimate holds before the call (0 for a new finder) plus step.
        /// </summary>
        public virtual double EstimateRoot() { return RootEstimate + Inputs.step; }
        public virtual bool IsConverged() { return Math.Abs(FunctionValue) < Tolerance; }
        /// <summary>
        /// If |f| grew since the last pass, the step is halved and reversed. For example, step 1
        /// with |f| rising from 2 to 3 becomes -0.5. While fxnValPrev1 is still NaN the comparison
        /// is false and the step is kept.
        /// </summary>
        public virtual void UpdateInfo()
        {
            if (Math.Abs(FunctionValue) > Math.Abs(Inputs.fxnValPrev1))
                Inputs.step /= -2.0;//line search to prevent function from going outside of region
            //bounding
            if (((Inputs.step < 0.0) && (this.Bounds.IsOnLowerBound(RootEstimate))) || ((Inputs.step > 0.0) && (this.Bounds.IsOnUpperBound(RootEstimate))))
                Inputs.step = -Inputs.step;//wobble back the other direction
            // Recorded after the step checks, so the next pass compares against this pass's value.
            Inputs.fxnValPrev1 = FunctionValue;
        }
        public virtual IRootFinder Copy()
        {
            // The memberwise clone shares the log stream and the function. Bounds and Inputs are
            // copied so the clone can iterate without disturbing the original. The stream stays
            // the original's, so the clone's finalizer must not close it.
            RootFinderBase retval = (RootFinderBase)this.MemberwiseClone();
            GC.SuppressFinalize(retval);
            retval.Bounds = this.Bounds.Copy();
            retval.Inputs = this.Inputs.Copy();
            return retval;
        }
        #endregion

        /// <summary>
        /// Case-insensitive enum parse. Any failure, such as an unknown or null name, falls back to
        /// Secant.
        /// </summary>
        public static RootFinderMethod GetMethod(string rfmethod)
        {
            try { return (RootFinderMethod)Enum.Parse(typeof(RootFinderMethod), rfmethod, true); }
            catch { return RootFinderMethod.Secant; }
        }
        public static RootFinderMethod[] GetMethods()
        {
            return (RootFinderMethod[])Enum.GetValues(typeof(RootFinderMethod));
        }
        /// <summary>
        /// Names come back in the order Enum.GetValues returns the values.
        /// </summary>
        public static string[] GetMethodNames()
        {
            return Array.ConvertAll<RootFinderMethod, string>(GetMethods(), delegate(RootFinderMethod method) { return method.ToString(); });
        }
        //check out http://en.wikipedia.org/wiki/Root-finding_algorithms
    }
    /// <summary>
    /// Bracketing method. rootInit and rootPrev1 are the ends of an interval whose function values
    /// must differ in sign or include zero.
    /// </summary>
    public class BisectionRootFinder : RootFinderBase, IRootFinder
    {
        public override bool IsSolvable
        {
            // A product of zero or less means a sign change or an exact zero. NaN values left from
            // unset inputs make the product NaN, the test false, and GetRoot throw.
            get { return (Inputs.fxnValInit * Inputs.fxnValPrev1 <= 0.0); }
        }
        public override double GetRoot()
        {
            if (!IsSolvable) throw new Exception("This root-finding method requires an interval that contains the function root value.");
            // An exact zero at either end is returned without iterating.
            if (Inputs.fxnValInit == 0.0) return Inputs.rootInit;
            if (Inputs.fxnValPrev1 == 0.0) return Inputs.rootPrev1;
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            return (Inputs.rootInit + Inputs.rootPrev1) / 2.0;
        }
        public override bool IsConverged()
        {
            // The half-width is measured on the bracket before UpdateInfo shrinks it, which is the
            // bracket whose midpoint was just evaluated.
            return ((Math.Abs(FunctionValue) < Tolerance) || (Math.Abs((Inputs.rootPrev1 - Inputs.rootInit) / 2.0) < Tolerance));
        }
        /// <summary>
        /// Replaces whichever end has the same sign as the new value, keeping the sign change
        /// inside. Example for f(x) = x - 1.5 on [0, 2]: f(0) = -1.5 and f(2) = 0.5. Midpoint 1
        /// gives -0.5, the same sign as the rootInit end, so rootInit becomes 1. The next midpoint,
        /// 1.5, gives 0 and converges.
        /// </summary>
        public override void UpdateInfo()
        {
            if (FunctionValue * Inputs.fxnValInit >= 0.0)
            {
                Inputs.rootInit = RootEstimate;
                Inputs.fxnValInit = FunctionValue;
            }
            else
            {
                Inputs.rootPrev1 = RootEstimate;
                Inputs.fxnValPrev1 = FunctionValue;
            }
        }
    }
    /// <summary>
    /// Uses the same bracket handling as BisectionRootFinder, but the new point is where the
    /// straight line through the two ends crosses zero.
    /// </summary>
    public class FalsePositionRootFinder : RootFinderBase, IRootFinder
    {
        public override bool IsSolvable
        {
            get { return (Inputs.fxnValInit * Inputs.fxnValPrev1 <= 0.0); }
        }
        public override double GetRoot()
        {
            if (!IsSolvable) throw new Exception("This root-finding method requires an interval that contains the function root value.");
            if (Inputs.fxnValInit == 0.0) return Inputs.rootInit;
            if (Inputs.fxnValPrev1 == 0.0) return Inputs.rootPrev1;
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            // Example: ends 0 and 2 with values -1.5 and 0.5 give (0*0.5 - 2*(-1.5)) / (0.5 -
            // (-1.5)) = 1.5, exact for a linear function. IsSolvable, the early zero returns and
            // the sign-keeping update hold the two end values at opposite signs, so the
            // denominator is never zero.
            return (Inputs.rootInit * Inputs.fxnValPrev1 - Inputs.rootPrev1 * Inputs.fxnValInit) / (Inputs.fxnValPrev1 - Inputs.fxnValInit);
        }
        public override bool IsConverged()
        {
            return ((Math.Abs(FunctionValue) < Tolerance) || (Math.Abs((Inputs.rootPrev1 - Inputs.rootInit) / 2.0) < Tolerance));
        }
        public override void UpdateInfo()
        {
            if (FunctionValue * Inputs.fxnValInit >= 0.0)
            {
                Inputs.rootInit = RootEstimate;
                Inputs.fxnValInit = FunctionValue;
            }
            else
            {
                Inputs.rootPrev1 = RootEstimate;
                Inputs.fxnValPrev1 = FunctionValue;
            }
        }
    }
    /// <summary>
    /// Newton's method from rootInit, with derivVal as the slope there. Convergence uses the base
    /// |f| test only.
    /// </summary>
    public class NewtonsRootFinder : RootFinderBase, IRootFinder 
    {
        public override double GetRoot()
        {
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            // A zero slope is replaced by 0.1 so the step stays finite. Example: rootInit 2,
            // fxnValInit 1 and derivVal 4 give 2 - 1/4 = 1.75.
            return Inputs.rootInit - Inputs.fxnValInit / (Inputs.derivVal == 0.0 ? 0.1 : Inputs.derivVal);
        }
        /// <summary>
        /// The next slope comes from the symbolic derivative of Function at the new estimate, and
        /// that tree is rebuilt on every call. If GetDeriv returns null, it falls back to the slope
        /// between the previous and new points. Both run before rootInit and fxnValInit are
        /// overwritten, because the fallback needs the old point.
        /// </summary>
        public override void UpdateInfo()
        {
            ISingleVariableFunction f;
            if ((Function != null) && ((f = Function.GetDeriv()) != null)) Inputs.derivVal = f.GetValue(RootEstimate);
            else Inputs.derivVal = (Inputs.fxnValInit - FunctionValue) / (Inputs.rootInit - RootEstimate);
            Inputs.rootInit = RootEstimate;
            Inputs.fxnValInit = FunctionValue;
        }
    }
    /// <summary>
    /// Secant method over the two most recent points, with rootInit as the newest and rootPrev1 as
    /// the one before.
    /// </summary>
    public class SecantRootFinder : RootFinderBase, IRootFinder
    {
        public override double GetRoot()
        {
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            if (Inputs.fxnValInit == 0.0) return Inputs.rootInit;
            if (Inputs.fxnValPrev1 == 0.0) return Inputs.rootPrev1;
            // Equal function values would divide by zero, so the step falls back to subtracting
            // fxnValInit, as if the slope were 1.
            if (Inputs.fxnValInit == Inputs.fxnValPrev1) return Inputs.rootInit - Inputs.fxnValInit;
            // Example: points 2 and 0 with values 1 and -1 give 2 - 1*(2 - 0)/(1 - (-1)) = 1.
            return Inputs.rootInit - Inputs.fxnValInit * (Inputs.rootInit - Inputs.rootPrev1) / (Inputs.fxnValInit - Inputs.fxnValPrev1);
        }
        /// <summary>
        /// Shifts the window: the newest point becomes rootPrev1 and the fresh estimate becomes
        /// rootInit. Copying before overwriting keeps the older point from being lost.
        /// </summary>
        public override void UpdateInfo()
        {
            // from literature
            Inputs.rootPrev1 = Inputs.rootInit;
            Inputs.fxnValPrev1 = Inputs.fxnValInit;
            Inputs.rootInit = RootEstimate;
            Inputs.fxnValInit = FunctionValue;
        }
    }
    /// <summary>
    /// Müller's method over the three most recent points, with rootInit as the newest, then
    /// rootPrev1 and rootPrev2.
    /// </summary>
    public class MullersRootFinder : RootFinderBase, IRootFinder
    {
        public override double GetRoot()
        {
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            /*
             * fourAi = fourAi-2 + (xi-xi-2) fourAi-1,i-2
               threeAi = fourAi-1 + (xi-xi-1) fourAi,i-1 - (xi-2-xi-1) fourAi-1,i-2
               twoAi = threeAi
               Ai = twoAi
             * */
            double firstTerm = DividedDifference.Calculate(new double[] { Inputs.rootInit, Inputs.rootPrev1 },new double[] { Inputs.fxnValInit, Inputs.fxnValPrev1 });
            // Let D(a,b) be the DividedDifference.Calculate result for two points, with x0 =
            // rootInit, x1 = rootPrev1 and x2 = rootPrev2. Then threeAi = D(x0,x1) + D(x0,x2) -
            // D(x1,x2), and fourAi is only an intermediate.
            double fourAi = firstTerm + DividedDifference.Calculate(new double[] { Inputs.rootInit, Inputs.rootPrev2 }, new double[] { Inputs.fxnValInit, Inputs.fxnValPrev2 });
            double threeAi = fourAi - DividedDifference.Calculate(new double[] { Inputs.rootPrev1, Inputs.rootPrev2 }, new double[] { Inputs.fxnValPrev1, Inputs.fxnValPrev2 });
            double twoAi = DividedDifference.Calculate(new double[] { Inputs.rootInit, Inputs.rootPrev1, Inputs.rootPrev2 }, new double[] { Inputs.fxnValInit, Inputs.fxnValPrev1, Inputs.fxnValPrev2 });
            // Ai is threeAi² - 4*f(x0)*twoAi. When it is negative, a secant step through the two
            // newest points is taken instead of the square root of a negative number.
            double denom, Ai = Math.Pow(threeAi, 2.0) - 4.0 * Inputs.fxnValInit * twoAi;
            if (Ai < 0.0) return Inputs.rootInit - Inputs.fxnValInit * (Inputs.rootInit - Inputs.rootPrev1) / (Inputs.fxnValInit - Inputs.fxnValPrev1);
            denom = Math.Sqrt(Ai);
            // Picks whichever of threeAi ± sqrt(Ai) is larger in magnitude, so the step
            // 2*f(x0)/denom is the smaller of the two.
            if (Math.Abs(threeAi + denom) < Math.Abs(threeAi - denom)) denom = threeAi - denom;
            else denom = threeAi + denom;
            return (Inputs.rootInit - 2.0 * Inputs.fxnValInit / denom);
        }
        /// <summary>
        /// Ages the three-point history oldest first, so each value is copied before it is
        /// overwritten.
        /// </summary>
        public override void UpdateInfo()
        {
            //from literature
            Inputs.rootPrev2 = Inputs.rootPrev1;
            Inputs.fxnValPrev2 = Inputs.fxnValPrev1;
            Inputs.rootPrev1 = Inputs.rootInit;
            Inputs.fxnValPrev1 = Inputs.fxnValInit;
            Inputs.rootInit = RootEstimate;
            Inputs.fxnValInit = FunctionValue;
        }
    }
    /// <summary>
    /// Inverse quadratic interpolation: treats x as a quadratic in y through the three latest
    /// points and evaluates it at y = 0.
    /// </summary>
    public class InvInterpolationRootFinder : RootFinderBase, IRootFinder
    {
        public override double GetRoot()
        {
            for (int i = 0; i < MaxIterations; i++)
            {
                RootEstimate = EstimateRoot();
                FunctionValue = Function.GetValue(RootEstimate);
                if (IsConverged()) return RootEstimate;
                UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }
        public override double EstimateRoot()
        {
            // Lagrange form in y: each x is weighted by the product of the other two function
            // values over its differences from them. Two equal function values among the three
            // give a zero denominator.
            return Inputs.rootPrev2 * Inputs.fxnValPrev1 * Inputs.fxnValInit / ((Inputs.fxnValPrev2-Inputs.fxnValPrev1)*(Inputs.fxnValPrev2-Inputs.fxnValInit))
                + Inputs.rootPrev1 * Inputs.fxnValPrev2 * Inputs.fxnValInit / ((Inputs.fxnValPrev1 - Inputs.fxnValPrev2) * (Inputs.fxnValPrev1 - Inputs.fxnValInit))
                + Inputs.rootInit * Inputs.fxnValPrev1 * Inputs.fxnValPrev2 / ((Inputs.fxnValInit - Inputs.fxnValPrev1) * (Inputs.fxnValInit - Inputs.fxnValPrev2));
        }
        /// <summary>
        /// Ages the three points in the same order as MullersRootFinder.
        /// </summary>
        public override void UpdateInfo()
        {
            //from literature
            Inputs.rootPrev2 = Inputs.rootPrev1;
            Inputs.fxnValPrev2 = Inputs.fxnValPrev1;
            Inputs.rootPrev1 = Inputs.rootInit;
            Inputs.fxnValPrev1 = Inputs.fxnValInit;
            Inputs.rootInit = RootEstimate;
            Inputs.fxnValInit = FunctionValue;
        }
    }
}
