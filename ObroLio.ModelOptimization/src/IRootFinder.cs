namespace ObroLio.ModelOptimization
{
    public enum RootFinderMethod
    {
        Step,
        Bisection,
        FalsePosition,
        Newtons,
        Secant,
        Mullers,
        InvInterpolation,
        Brents
    }

    public interface IRootFinder
    {
        ISingleVariableFunction Function
        { // This is the function whose root we wish to find
            get;
            set;
        }

        /// <summary>
        /// The concrete input object depends on the method; Brent's method expects a bracket with a
        /// sign change.
        /// </summary>
        RootFinderInputs Inputs
        { // This is going to depend on what type of root-finding method is to be used. Pass in a type that implements the RootFinderInputs interface.
            get;
            set;
        }

        double RootEstimate
        { // Setter should hit the UpdateResultEvents() method
            get;
            set;
        }

        double FunctionValue
        { // Setter should hit the UpdateResultEvents() method
            get;
            set;
        }

        Bounds Bounds // The failsafe bounds.
        {
           get;
           set;
        }

        bool IsSolvable
        { // This will tell if the method can efficiently solve the root-finding problem.
            get;
        }

        int NumOfIters
        {
            get;
        }

        double GetRoot(); // Iteratively solves the function's root.

        double EstimateRoot(); // Estimates the root for a single iteration.

        bool IsConverged(); // This will check to see if we are within our requested tolerance.

        /// <summary>
        /// Runs only after a non-converged iteration, to prepare the next.
        /// </summary>
        void UpdateInfo(); // After completion of an iteration, this will move all the inputs around to get ready for the nest iteration.

        IRootFinder Copy();
    }
}
