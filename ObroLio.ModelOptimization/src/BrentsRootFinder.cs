namespace ObroLio.ModelOptimization
{
    using System;

    /// <summary>
    /// Brent's method: keeps a sign-changing bracket (rootInit, rootPrev1) with rootPrev1 the
    /// better end, and tries interpolation before falling back to bisection.
    /// </summary>
    public class BrentsRootFinder : RootFinderBase, IRootFinder
    {
        private double d;
        private bool mflag = true; // Bit of a hack to make sure that the first step in root estimation is a bisection, not an interpolation

        // This will tell if the method can efficiently solve the root-finding problem.
        public override bool IsSolvable
        {
            get
            {
                // True when the two end values differ in sign or either is zero; a bracket with
                // both ends of the same sign is rejected by GetRoot.
                return !(this.Inputs.fxnValInit * this.Inputs.fxnValPrev1 > 0);
            }
        }

        public override RootFinderInputs Inputs
        {
            get
            {
                return base.Inputs;
            }
            set
            {
                base.Inputs = value;
                // Swaps so rootPrev1 holds the end with the smaller |f|, which is the point the
                // interpolation steps from and the one returned as the estimate.
                if (Math.Abs(base.Inputs.fxnValInit) < Math.Abs(base.Inputs.fxnValPrev1))
                {
                    this.swap(ref base.Inputs.rootInit, ref base.Inputs.rootPrev1);
                    this.swap(ref base.Inputs.fxnValInit, ref base.Inputs.fxnValPrev1);
                }
                // The third point starts equal to the first; with equal function values
                // EstimateRoot falls back to the secant formula on the first step.
                this.Inputs.rootPrev2 = this.Inputs.rootInit;
                this.Inputs.fxnValPrev2 = this.Inputs.fxnValInit;
                // Resetting the flag makes the first step after new inputs be judged against
                // bisection-step rules.
                this.mflag = true;
            }
        }

        private void swap(ref double val1, ref double val2)
        {
            double tempVal = val2;
            val2 = val1;
            val1 = tempVal;
        }

        // Iteratively solves the function's root.
        public override double GetRoot()
        {
            if (!IsSolvable)
                throw new Exception("This root-finding method requires an interval that contains the function root value.");

            // An exact zero at either end is returned at once, before the loop would divide by a
            // zero difference.
            if (this.Inputs.fxnValInit == 0) // This value is (or at least, appears to be) the root.
                return this.Inputs.rootInit;
            else if (this.Inputs.fxnValPrev1 == 0)
                return this.Inputs.rootPrev1;

            for (int i = 0; i < this.MaxIterations; i++)
            {
                this.RootEstimate = EstimateRoot();
                this.FunctionValue = this.Function.GetValue(this.RootEstimate); // We'll use this to check various convergences.
                if (this.IsConverged())
                    return (this.RootEstimate);
                else
                    UpdateInfo();
            }
            throw new Exception("The root-finding method failed to achieve a solution.");
        }

        // This uses interpolation, falling back to bisection, to estimate the root.
        public override double EstimateRoot()
        {
            double s; // This is going to become the return value
            // Inverse quadratic interpolation needs three distinct function values; otherwise the
            // secant step through the two bracket ends is used.
            if (this.Inputs.fxnValInit != this.Inputs.fxnValPrev2 && this.Inputs.fxnValPrev1 != this.Inputs.fxnValPrev2)
                s = (Inputs.rootInit * this.Inputs.fxnValPrev1 * this.Inputs.fxnValPrev2) / ((this.Inputs.fxnValInit - this.Inputs.fxnValPrev1) * (this.Inputs.fxnValInit - this.Inputs.fxnValPrev2)) + (this.Inputs.rootPrev1 * this.Inputs.fxnValInit * this.Inputs.fxnValPrev2) / ((this.Inputs.fxnValPrev1 - this.Inputs.fxnValInit) * (this.Inputs.fxnValPrev1 - this.Inputs.fxnValPrev2)) + (this.Inputs.rootPrev2 * this.Inputs.fxnValPrev1 * this.Inputs.fxnValInit) / ((this.Inputs.fxnValPrev2 - this.Inputs.fxnValPrev1) * (this.Inputs.fxnValPrev2 - this.Inputs.fxnValInit));
            else
                s = this.Inputs.rootPrev1 - ((this.Inputs.fxnValPrev1 * (this.Inputs.rootPrev1 - this.Inputs.rootInit)) / (this.Inputs.fxnValPrev1 - this.Inputs.fxnValInit));

            // Pass it through the first two checks - and be done if it passes both!
            double low = (3 * this.Inputs.rootInit + this.Inputs.rootPrev1) / 4;
            double high = this.Inputs.rootPrev1;
            if (low > high)
                swap(ref low, ref high);

            // Bisect when the estimate leaves [(3a+b)/4, b], or when it would not shrink at least
            // half as fast as the previous step (or the two step before) under the current flag.
            if (!(low <= s && s <= high) || (mflag && (Math.Abs(s - this.Inputs.rootPrev1) >= Math.Abs(this.Inputs.rootPrev1 - this.Inputs.rootPrev2) / 2 || (Math.Abs(this.Inputs.rootPrev1 - this.Inputs.rootPrev2) < this.Tolerance))) || (!mflag && (Math.Abs(s - this.Inputs.rootPrev1) >= Math.Abs(this.Inputs.rootPrev2 - d) / 2 || (Math.Abs(this.Inputs.rootPrev2 - d) < this.Tolerance))))
            {
                s = (this.Inputs.rootInit + this.Inputs.rootPrev1) / 2;
                this.mflag = true;
            }
            else
                this.mflag = false;

            return s;
        }

        // This will check to see if we are within our requested tolerance.
        public override bool IsConverged()
        {
            // Converges on a small residual or on a bracket narrower than Tolerance, whichever
            // comes first.
            return Math.Abs(this.FunctionValue) < this.Tolerance || Math.Abs(this.Inputs.rootPrev1 - this.Inputs.rootInit) < this.Tolerance;
        }

        // After completion of an iteration, this will move all the inputs around to get ready for the nest iteration.
        public override void UpdateInfo()
        {
            // d keeps the point from two iterations back, used by the non-bisection test in
            // EstimateRoot.
            this.d = this.Inputs.rootPrev2;
            this.Inputs.rootPrev2 = this.Inputs.rootPrev1;
            this.Inputs.fxnValPrev2 = this.Inputs.fxnValPrev1;
            // Replaces whichever end has the same sign as the new value, so the bracket keeps its
            // sign change.
            if (this.FunctionValue * this.Inputs.fxnValInit >= 0)
            {
                this.Inputs.rootInit = this.RootEstimate;
                this.Inputs.fxnValInit = this.FunctionValue;
            }
            else
            {
                this.Inputs.rootPrev1 = this.RootEstimate;
                this.Inputs.fxnValPrev1 = this.FunctionValue;
            }

            // Restores the invariant that rootPrev1 has the smaller |f| after the replacement.
            if (Math.Abs(this.Inputs.fxnValInit) < Math.Abs(this.Inputs.fxnValPrev1))
            {
                swap(ref this.Inputs.rootInit, ref this.Inputs.rootPrev1);
                swap(ref this.Inputs.fxnValInit, ref this.Inputs.fxnValPrev1);
            }
            // RootEstimate and FunctionValue are reset to the best end, so they match the bracket
            // between iterations.
            this.RootEstimate = this.Inputs.rootPrev1;
            this.FunctionValue = this.Inputs.fxnValPrev1;
        }
    }
}
