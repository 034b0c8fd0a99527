/*
 * Computes Newton divided differences f[x0..xn-1] recursively, either from sample arrays or by
 * sampling a single-variable function.
 */
namespace ObroLio.ModelOptimization
{
    using System;

    public class DividedDifference
    {
        public static double Calculate(double[] xvals, double[] yvals)
        {
            int n = yvals.Length;
            if (n != xvals.Length)
                throw new Exception("In order to calculate divided differences, the xvals and yvals arrays must be the same length.");
            if (n == 0)
                throw new Exception("There needs to be some data within the arrays.");
            if (n == 1) // Simple case - we only have single data point, so return the single value
                return yvals[0];
            else
            {
                double[] xTop = new double[n - 1];
                double[] xBot = new double[n - 1];
                double[] yTop = new double[n - 1];
                double[] yBot = new double[n - 1];
                for (int i = 0; i + 1 < n; i++)
                {
                    xTop[i] = xvals[i];
                    yTop[i] = yvals[i];
                    xBot[i] = xvals[i + 1];
                    yBot[i] = yvals[i + 1];
                }
                // Drops the last point for one sub-difference and the first point for the other.
                // For x {0,1,2} and y {0,1,4}: f[0,1] = 1 and f[1,2] = 3, so the result is
                // (3-1)/(2-0) = 1. Equal first and last x values make the divisor zero.
                return (Calculate(xBot, yBot) - Calculate(xTop, yTop)) / (xvals[n - 1] - xvals[0]);
            }
        }

        /// <summary>
        /// Evaluates fxn at each x, then applies the same recursion.
        /// </summary>
        public static double Calculate(double[] xvals, ISingleVariableFunction fxn)
        {
            return DividedDifference.Calculate(xvals, Array.ConvertAll<double, double>(xvals, (element) => fxn.GetValue(element)));
        }
    }
}
