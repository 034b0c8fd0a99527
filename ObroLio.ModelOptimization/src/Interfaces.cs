/*
 * Contracts that link the optimizers to their problems: a one-variable function, a model that
 * drives a conditional gradient solve through events, the objective state that solver reads and
 * rewrites, and a line-search target.
 */
namespace ObroLio.ModelOptimization
{
    using System;

    public interface ISingleVariableFunction
    {
        ISingleVariableFunction GetDeriv(); // Get the derivative of the current ISingleVariableFunction instance
        double GetValue(double xVal); // Get the function value at xVal
        string ToString(); // Typically a string representation of the function. Useful for printouts and such.
    }

    /// <summary>
    /// The solver calls Run and does its iteration work inside handlers for these events.
    /// </summary>
    public interface IConditionalGradientSolvableModel
    {
        event EventHandler Init;
        event EventHandler IterBottom;
        event EventHandler Converged;
        void Run();
        void Reset();
        int Iteration { get; }
        IConditionalGradientSolvableFunction objective { get; set; }
    }

    public interface ILineSearchSolvable
    {
        double x { get; set; }
        SymbolicMath.Symbol fxn { get; set; }
    }

    /// <summary>
    /// The solver writes decisions, costs and IsConverged every iteration. variableMask picks which
    /// variables take gradient costs.
    /// </summary>
    public interface IConditionalGradientSolvableFunction
    {
        void Initialize();
        SymbolicMath.Symbol fxn { get; }
        Matrix variableMask { get; }
        Matrix costs { get; set; }
        Matrix decisions { get; set; }
        string[] variables { get; }
        Matrix A { get; }
        Matrix b { get; }
        VariableType[] VariableTypes { get; }
        ConstraintType[] ConstraintTypes { get; }
        bool IsConverged { get; set; }
    }

    public interface LinearMapper
    {
        int SampleIndex { get; }
        string[] Variables { get; }
        double[] Values { get; }
        SymbolicMath.Symbol[] Symbols { get; }
    }
}
