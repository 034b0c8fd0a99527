/*
 * Finds the largest value of an array together with its first position, and scores predictions
 * against observations by the coefficient of determination, working on plain double arrays passed
 * in by the caller.
 */
using System;

namespace ObroLio.ModelStatistics
{
    public static class Statistics
    {
        public static double Max(double[] values)
        {
            int index;
            return Max(values, out index);
        }

        /// <summary>
        /// The largest value; index is its first position.
        /// </summary>
        public static double Max(double[] values, out int index)
        {
            // Only a strictly larger value moves index, so ties keep the first position; an empty
            // array makes values[0] throw.
            index = 0;
            for (int i = 1; i < values.Length; i++)
                if (values[i] > values[index]) index = i;
            return values[index];
        }
    }

    /// <summary>
    /// How well predicted values match the observed ones.
    /// </summary>
    public class ModelPerformance
    {
        private double[] _observed;
        private double[] _predicted;

        public ModelPerformance(double[] observed, double[] predicted)
        {
            // The arrays are kept by reference, so later changes to them show in Rsquared;
            // predicted needs at least as many elements as observed.
            _observed = observed;
            _predicted = predicted;
        }

        /// <summary>
        /// R² = 1 - SS_res / SS_tot.
        /// </summary>
        public double Rsquared()
        {
            // Observed {1, 2, 3} with predicted {1, 2, 4} gives mean 2, SS_res 1, SS_tot 2 and R²
            // 0.5. Constant observations make SS_tot 0, so the result is NaN or negative infinity
            // rather than an exception.
            double mean = 0d, ssRes = 0d, ssTot = 0d;
            foreach (double y in _observed)
                mean += y / _observed.Length;
            for (int i = 0; i < _observed.Length; i++)
            {
                ssRes += Math.Pow(_observed[i] - _predicted[i], 2);
                ssTot += Math.Pow(_observed[i] - mean, 2);
            }
            return 1d - ssRes / ssTot;
        }

        public override string ToString()
        {
            return "R² = " + Rsquared().ToString();
        }
    }
}
