/*
 * Minimizes a symbolic objective under linear constraints by repeated linearization. In a
 * standalone iteration it solves a linear program with the current costs, line-searches between
 * that solution and the running estimate xbar, then replaces the masked costs with the gradient at
 * the new xbar. Without a model, Solve repeats SolveIter until the objective's IsConverged flag is
 * set or MaxIterations is reached. With a model, Solve only calls model.Run, and the model's Init,
 * IterBottom and Converged events drive the iterations. The objective object is shared and changed
 * in place: its decisions, costs and IsConverged are written every iteration.
 */
namespace ObroLio.ModelOptimization
{
    using System;
    using System.Threading;
    using ObroLio.ModelStatistics;
    using ObroLio.SymbolicMath;

    /// <summary>
    /// These are passed from the objective straight to LinearSolver; this class does not inspect
    /// them.
    /// </summary>
    public enum VariableType { Free, NonNegative, Negative }
    public enum ConstraintType { Equality, LeftLessThanRight, LeftGreaterThanRight }
    /// <summary>
    /// Golden is the only member, and LineSearch always uses it.
    /// </summary>
    public enum LineSearchMethod { Golden }

    public class ConditionalGradientSolver : ILineSearchSolvable
    {
        /// <summary>
        /// model is null in function-only mode. objective is the shared function whose state each
        /// iteration rewrites.
        /// </summary>
        IConditionalGradientSolvableModel model;
        IConditionalGradientSolvableFunction objective;

        /// <summary>
        /// xcurr is the latest decision vector and xbar is the running estimate. The prev fields
        /// keep the last three of each, for the pingpong check and the xbar convergence test.
        /// </summary>
        Matrix xcurr = null;
        Matrix xprev0 = null, xprev1 = null, xprev2 = null;
        Matrix xbar = null, xbarprev = null, xbarprev1 = null, xbarprev2 = null;
        Matrix _gradient;
        /// <summary>
        /// Weight that the line search puts on xcurr. It is read back through the x property after
        /// each search.
        /// </summary>
        Symbol _alpha = 1d;
        Symbol _lsFxn, _currFxn;
        double _defLStolerance = 1E-4;
        /// <summary>
        /// Halved every third iteration; Reset restores it from _defLStolerance.
        /// </summary>
        double _lstolerance = 1E-4;
        double _origtolerance = 1E-5;
        double _tolerance = 1E-5;
        int _maxIters = 1000;
        int _iter;

        double _totalOptimum = 0d;
        double _optimum = 0d;
        /// <summary>
        /// NaN marks a history slot that is not yet filled, which keeps optimumConverged false.
        /// </summary>
        double _prevOptimum = double.NaN, _prevOptimum1 = double.NaN, _prevOptimum2 = double.NaN;
        string _ConvergedComponents;
        string _logFile = "";

        public event EventHandler Init;
        public event EventHandler IterBottom;
        public event EventHandler Converged;

        System.EventHandler _initHandler;
        System.EventHandler _iterBottomHandler;
        System.EventHandler _convergedHandler;
        /// <summary>
        /// When false, model events are still re-raised, but the solver does no work in them.
        /// </summary>
        bool _handleEvents;

        /// <summary>
        /// Allows the boundary pingpong fallback in LineSearchSubstitution only once per solve or
        /// reset.
        /// </summary>
        bool _triedBoundarySolution = false;

        System.IO.StreamWriter _sw = null;
        System.Threading.Thread _thread = null;

        /// <summary>
        /// Setting this also sets the default that Reset restores after the halvings in LineSearch.
        /// </summary>
        public double LineSearchTolerance { get { return this._lstolerance; } set { this._defLStolerance = this._lstolerance = value; } }
        public double Tolerance { get { return this._tolerance; } set { this._origtolerance = this._tolerance = value; } }
        public int MaxIterations { get { return this._maxIters; } set { this._maxIters = value; } }
        public int Iteration { get { return this._iter; } }
        /// <summary>
        /// Returns the running estimate xbar, not the last linear-program decision.
        /// </summary>
        public Matrix Decisions { get { return this.xbar; } }

        public double Optimum { get { return this._optimum; } }
        public double TotalOptimum { get { return this._totalOptimum; } }

        public string LogFile { get { return this._logFile; } set { this._logFile = value; } }
        public bool IsConverged { get { return this.objective.IsConverged; } set { this.objective.IsConverged = value; } }

        /// <summary>
        /// Subscribes to the model's events so the model can drive iterations. In this mode
        /// SolveIter skips SolveLinearOptimization, so decisions come from the objective as the
        /// model leaves them.
        /// </summary>
        public ConditionalGradientSolver(IConditionalGradientSolvableModel model)
        {
            this.model = model;
            this.objective = model.objective;
            this._initHandler = new EventHandler(model_Init);
            this._iterBottomHandler = new EventHandler(model_IterBottom);
            this._convergedHandler = new EventHandler(model_Converged);
            this.model.Init += this._initHandler;
            this.model.IterBottom += this._iterBottomHandler;
            this.model.Converged += this._convergedHandler;
            this._handleEvents = true;
        }

        public ConditionalGradientSolver(IConditionalGradientSolvableFunction fxn)
        {
            this.objective = fxn; // The object will be modified with every iteration, so don't bother saving to a separate object.
            this.model = null;
        }

        #region Solve Convenience Functions
        public void Solve()
        {
            this.Solve(true);
        }
        #endregion

        #region Solvers
        /// <summary>
        /// With a model, initialize is ignored and the work happens inside model.Run through the
        /// event handlers. The log is closed afterwards in both modes.
        /// </summary>
        public void Solve(bool initialize)
        {
            if (this.model != null)
            {
                this.model.Run();
                this.CloseLog();
                return;
            }

            this._triedBoundarySolution = false;
            if (initialize)
                this.objective.Initialize();
            this._iter = 0;
            while (!this.objective.IsConverged && this._iter < this._maxIters)
            {
                SolveIter(this._iter);
                this._iter++;
            }
            this.CloseLog();
        }
        #endregion

        #region ContinueSolve
        public void Reset()
        {
            // Set to -1 because model_IterBottom increments before calling SolveIter, so the next
            // iteration runs as iteration 0, which seeds xbar without a line search.
            this._iter = -1;
            this._prevOptimum2 = double.NaN;
            this._prevOptimum1 = double.NaN;
            this._prevOptimum = double.NaN;
            this._triedBoundarySolution = false;
            this.xprev2 = null;
            this.xprev1 = null;
            this.xprev0 = null;
            this.xbarprev2 = null;
            this.xbarprev1 = null;
            this.xbarprev = null;
            this._lstolerance = this._defLStolerance;
            if (this.model != null)
                this.model.Reset();
        }

        private void SavePrevious()
        {
            this.xprev2 = this.xprev1;
            this.xprev1 = this.xprev0;
            this.xprev0 = xcurr;
            this.xbarprev2 = this.xbarprev1;
            this.xbarprev1 = this.xbarprev;
            this.xbarprev = xbar;
        }

        /// <summary>
        /// The order of steps matters: the gradient is taken at the new xbar, the convergence test
        /// reads that gradient, and the costs built from it feed the next linear program.
        /// </summary>
        private void SolveIter(int iter)
        {
            #region 1. Solve a linear optimization
            if (this.model == null)
                SolveLinearOptimization();
            #endregion

            #region 2. Line Search
            this.xcurr = this.objective.decisions;
            if (xbar != null) // Set the decisions to a previous iteration, in case Newton-Raphson or some other method complains about the boundary solution.
                this.objective.decisions = xbar;
            this._currFxn = this.objective.fxn;
            // Iteration 0 has no earlier xbar to search from. It takes the decision as it is and
            // scores it as costs transposed times xbar.
            if (iter > 0)
            {
                LineSearch();
                if (model != null)
                    this.objective.decisions = xbar;
            }
            else
            {
                this.xbar = this.xcurr;
                this._optimum = (objective.costs.Mult(xbar, TransposeOption.FirstMatrix))[0];
            }
            #endregion

            #region 3. Calculate the Derivative
            DifferentiateFunction();
            #endregion

            #region 4. Check for Convergence
            UpdateConvergence();
            #endregion

            #region 5. Update Costs
            UpdateCosts();
            #endregion

            #region 6. Log, if we need to
            WriteToLog();
            #endregion
        }

        private void SolveLinearOptimization()
        {
            // Uses the current costs, which from iteration 1 on hold the gradient in their masked
            // entries, so the linear program is built on the linearized objective.
            LinearSolver linSolver = new LinearSolver(objective.A, objective.b, objective.costs);
            linSolver.ConstraintTypes = this.objective.ConstraintTypes;
            linSolver.VariableTypes = this.objective.VariableTypes;
            linSolver.Solve();
            objective.decisions = linSolver.x;
        }

        private object[] LineSearchSubstitution()
        {
            // For each variable, builds the symbolic point a*xcurr + (1 - a)*xbar. Substituting
            // these into the objective gives a function of a alone, which is searched on [0, 1].
            object[] ret = new object[this.objective.variables.Length];
            Symbol sym_a = (Symbol)'a';
            // The test needs three saved steps. When it fires, xbar moves to the decision saved
            // one step back before the substitution is built.
            if (this.xprev2 != null && !this._triedBoundarySolution && this.xprev2 == this.xprev0 && this.xprev1 == this.xcurr)
            { // We could be about to play pingpong with a boundary decision, which happens if we try solving the function with the newly calculated x-hats, and just get the same horrible result along with the same boundary decision.
                this._triedBoundarySolution = true;
                this.xbar = this.xprev0;
            }
            for (int i = 0; i < ret.Length; i++)
                ret[i] = sym_a * xcurr[i] + (1d - sym_a) * this.xbar[i];
            return ret;
        }

        private void LineSearchUpdateVars()
        {
            // Reads the step left by the line search. History is shifted before xbar changes, so
            // xbarprev keeps the old estimate. For example, a = 0.25, xcurr = [4] and xbar = [0]
            // give xbar = [1].
            double a = this._alpha.ToNumber();
            this.SavePrevious();
            this.xbar = (a * xcurr) + ((1 - a) * xbar);
        }

        private void LineSearch()
        {
            this._lsFxn = _currFxn.Subs(this.objective.variables, LineSearchSubstitution());
            LineSearchSolver lsSolver = new LineSearchSolver(this, LineSearchMethod.Golden);
            // Halves on iterations 2, 5, 8 and so on. Starting from 1E-4, it becomes 5E-5 at
            // iteration 2 and 2.5E-5 at iteration 5.
            if ((this._iter + 1) % 3 == 0)
                this._lstolerance /= 2d;
            lsSolver.Tolerance = this._lstolerance;
            // The history shifts before the new value is stored. Iteration 0 fills only _optimum,
            // so _prevOptimum2 first holds a number at iteration 3, the earliest point at which
            // optimumConverged can pass.
            this._prevOptimum2 = this._prevOptimum1;
            this._prevOptimum1 = this._prevOptimum;
            this._prevOptimum = this._optimum;
            // Searches alpha between 0 and 1 on _lsFxn, and the returned value becomes the new
            // optimum.
            this._optimum = lsSolver.Solve(new object[] { 0d, 1d });
            LineSearchUpdateVars();
        }
        #endregion

        #region DifferentiateFunction
        private Matrix Gradient()
        {
            // Differentiates the full objective symbolically and evaluates it at xbar. The result
            // is cached for the convergence test and the cost update.
            return this._gradient = Symbol.Eval(Sym.Gradient(this._currFxn, this.objective.variables), this.objective.variables, (double[])this.xbar);
        }

        private void DifferentiateFunction()
        {
            this.Gradient();
        }
        #endregion

        #region Convergence Checks
        private bool gradientConverged()
        {
            // Only masked variables count: unmasked gradient entries are zeroed before the
            // comparison with the tolerance.
            return this._gradient.ElementwiseMult(this.objective.variableMask).Abs() <= this._tolerance;
        }

        private bool optimumConverged()
        {
            return !double.IsNaN(_prevOptimum2) && Math.Abs(this._optimum - this._prevOptimum) <= this._tolerance && Math.Abs(this._prevOptimum - this._prevOptimum1) <= this._tolerance && Math.Abs(this._prevOptimum1 - this._prevOptimum2) <= this._tolerance;
        }

        private bool xbarConverged()
        {
            // Needs three consecutive small changes in xbar. The history fills only through line
            // searches, so this can first pass at iteration 3.
            return xbarprev2 != null && (xbar - xbarprev).Abs() <= this._tolerance && (xbarprev - xbarprev1).Abs() <= this._tolerance && (xbarprev1 - xbarprev2).Abs() <= this._tolerance;
        }
        #endregion

        #region UpdateConvergence
        private void UpdateConvergence()
        {
            // The joined flags are kept only for the log's converged-components column.
            bool gradientConv = gradientConverged(), optimumConv = optimumConverged(), xConv = xbarConverged(), itermax = (_iter >= this._maxIters);
            this._ConvergedComponents = gradientConv + "," + optimumConv + "," + xConv + "," + itermax;
            this.objective.IsConverged = (gradientConv || optimumConv || xConv) ? true : itermax; // If they are all false, including itermax, then we need to set to false
        }
        #endregion

        #region Update Costs
        private void UpdateCosts()
        {
            if (!this.objective.IsConverged)
            {
                Matrix vmask = this.objective.variableMask;
                Matrix vmask_not = 1 - vmask;
                // Masked entries take the gradient and the others keep their cost. For example,
                // mask [1, 0], costs [3, 5] and gradient [0.2, 0.7] give [0.2, 5].
                this.objective.costs = this.objective.costs.ElementwiseMult(vmask_not) + this._gradient.ElementwiseMult(vmask);
            }
        }
        #endregion

        #region Log
        private void WriteToLog()
        {
            // An empty path turns logging off. A failed open clears the path, so later iterations
            // skip logging as well.
            if (this._logFile == "")
                return;
            string line;
            if (this._sw == null)
            {
                try
                {
                    this._sw = new System.IO.StreamWriter(this._logFile);
                    line = "Tolerance\tIter\tObjective value\talpha\tMax Cost Index\tMax Cost\txbar\tConverged components(gradient,optimum,xbar,itermax)\tObjective String Representation\tGradient Evaluated at xbar";
                    this._sw.WriteLine(line);
                }
                catch
                {
                    this._logFile = "";
                    this._sw = null;
                    return;
                }
            }
            double[] pi = (double[])this.objective.costs;
            // Goal: Record the index in pi with largest magnitude, and its value.
            double[] piAbs = (double[])(this.objective.variableMask.ElementwiseMult(pi).Abs());
            int ind;
            double max = Statistics.Max(piAbs, out ind);
            line = this._tolerance + "\t" + this._iter + "\t" + this.Optimum.ToString() + "\t" + this._alpha + "\t" + ind + "\t" + max.ToString() + "\t" + this.xbar.Transpose() + "\t" + this._ConvergedComponents + "\t" + this._currFxn + "\t" + String.Join("\t", Array.ConvertAll<double, string>(pi, (elem) => elem.ToString()));
            this._sw.WriteLine(line);
            this._sw.Flush();
        }

        private void CloseLog()
        {
            if (this._sw != null)
            {
                this._sw.Close();
                this._sw = null;
            }
        }
        #endregion

        #region Multithreading
        public void SolveOnNewThread()
        {
            // Initialize runs on the calling thread, so the worker calls Solve(false) to avoid
            // initializing a second time.
            this.objective.Initialize();
            this._thread = new Thread(() => Solve(false));
            this._thread.Start();
        }
        public void WaitUntilSolved()
        {
            WaitUntilSolved(0);
        }
        /// <summary>
        /// Zero waits with no time limit; any other value waits at most that many milliseconds.
        /// Returns at once if no thread was started or it has already finished.
        /// </summary>
        public void WaitUntilSolved(int milliseconds)
        {
            if (this._thread != null && this._thread.IsAlive)
                if (milliseconds == 0)
                    this._thread.Join();
                else
                    this._thread.Join(milliseconds);
        }
        #endregion

        #region Handling Model Events
        public void StopHandlingModelEvents() 
        { 
            this._handleEvents = false;
        }
        public void StartHandlingModelEvents() 
        { 
            this._handleEvents = true;
        }

        /// <summary>
        /// Reinitializes the objective and clears the history for a new model solve, then re-raises
        /// the event with this solver as sender.
        /// </summary>
        private void model_Init(object sender, EventArgs e)
        {
            if (this._handleEvents)
            {
                this.model.objective.Initialize();
                this.Reset();
            }
            if (Init != null)
                Init(this, e);
        }

        /// <summary>
        /// Increments the counter before the iteration, which matches the -1 start that Reset sets.
        /// </summary>
        private void model_IterBottom(object sender, EventArgs e)
        {
            if (this._handleEvents)
            {
                this._iter++;
                SolveIter(this._iter);
            }
            if (IterBottom != null)
                IterBottom(this, e);
        }

        /// <summary>
        /// Adds this solve's optimum to the running total before Reset. Reset does not clear
        /// _totalOptimum.
        /// </summary>
        private void model_Converged(object sender, EventArgs e)
        {
            if (this._handleEvents)
            {
                this._totalOptimum += this._optimum;
                this.Reset();
            }
            if (Converged != null)
                Converged(this, e);
        }
        #endregion

        /// <summary>
        /// Exposes alpha through ILineSearchSolvable; LineSearchUpdateVars reads the value left
        /// here after the search.
        /// </summary>
        public double x {
            get
            {
                return _alpha.Eval();
            }
            set
            {
                this._alpha = value;
            }
        }
        /// <summary>
        /// The function of alpha alone that LineSearch builds, exposed to the line-search solver.
        /// </summary>
        public Symbol fxn { 
            get {
                return this._lsFxn;
            }
            set {
                this._lsFxn = value;
            }
        }
    }
}
