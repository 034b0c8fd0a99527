using System;
using Microsoft.SolverFoundation.Services;
using ModelSolver;
using ObroLio.ModelOptimization;

namespace Example
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // The AFIRO model built into SampleModel, solved with the simplex directive.
            SolverContext context = new SolverContext();
            SampleModel.LoadModelFromMps(context);
            Console.WriteLine(new SampleModel().SolveLP(context));

            // The root of x^2 - 2 by Brent's method, bracketed by 1 and 2.
            PolynomialFxn f = new PolynomialFxn(new double[] { -2, 0, 1 });
            RootFinderInputs inputs = new RootFinderInputs();
            inputs.rootInit = 1;
            inputs.fxnValInit = f.GetValue(1);
            inputs.rootPrev1 = 2;
            inputs.fxnValPrev1 = f.GetValue(2);
            Console.WriteLine("Root of " + f + ": " + new RootFinder(RootFinderMethod.Brents, inputs, f).GetRoot());
        }
    }
}
