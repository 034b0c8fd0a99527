/*
 * Predicts a target from standardized inputs. Each variable is z-scored with its mean and standard
 * deviation and combined with the weights, and the standardized result is mapped back with the
 * target's standard deviation and mean. Evaluate applies this to numeric rows of data, and
 * Substitute builds the same expressions symbolically. Function is only the weighted sum of the
 * variable symbols, with no standardization. FromFile reads the names, weights and statistics from
 * a comma-separated file.
 */
namespace ObroLio.ModelOptimization
{
    using System;
    using System.Collections.Generic;
    using ObroLio.SymbolicMath;
    using System.IO;

    public class LinearModel
    {
        private Matrix _weights;
        private string[] _varNames;
        private SymbolicMatrix _vars; // 1 x m, to use with transposition
        private SymbolicMatrix _tvars;
        private Symbol _fxn;
        private Matrix _means;
        private Matrix _stdevs;
        private Matrix _tmeans;
        private Matrix _tstdevs;

        /// <summary>
        /// Means and standard deviations are turned into rows, so that a column of ones times them
        /// repeats them on every data row. The target statistics are stored as given.
        /// </summary>
        public LinearModel(Matrix weights, SymbolicMatrix Vars, Matrix means, Matrix stdevs, SymbolicMatrix targetVars, Matrix targetMeans, Matrix targetStdevs)
        {
            this._weights = weights;
            this._vars = Vars;
            this._varNames = Array.ConvertAll<Symbol, string>(this._vars.To1DArray(), (var) => var.ToString());
            // The symbolic function is the variables (1 x m) times the weights (m x 1); element 0
            // is the single product.
            this._fxn = (_vars.Mult((SymbolicMatrix)this._weights, TransposeOption.None))[0];
            this._means = means.ToRow();
            this._stdevs = stdevs.ToRow();
            this._tvars = targetVars;
            this._tmeans = targetMeans;
            this._tstdevs = targetStdevs;
        }

        public SymbolicMatrix Variables { get { return this._vars; } }
        public string[] VariableNames { get { return this._varNames; } }
        public SymbolicMatrix TargetVariables { get { return this._tvars; } }
        public Matrix Weights { get { return this._weights; } }
        public Matrix Means { get { return this._means; } }
        public Matrix StandardDeviations { get { return this._stdevs; } }
        public Matrix TargetMeans { get { return this._tmeans; } }
        public Matrix TargetStandardDeviations { get { return this._tstdevs; } }
        public Symbol Function { get { return this._fxn; } }

        /// <summary>
        /// X has one row per sample and one column per variable. For example, mean 10, stdev 2,
        /// weight 0.5, target mean 100 and target stdev 20: x = 14 gives z = 2, yz = 1, and a
        /// result of 1*20 + 100 = 120. With AreStandardized true, only the z-scoring is skipped;
        /// the output is still mapped back.
        /// </summary>
        public Matrix Evaluate(Matrix X, bool AreStandardized)
        {
            Matrix ones = new Matrix(X.NumOfRows, 1, 1d);
            Matrix Xz;
            if (!AreStandardized)
                Xz = (X - (ones * this._means)).ElementwiseDivide(ones * this._stdevs);
            else
                Xz = X;
            // An n x m matrix times an m x 1 matrix gives one standardized prediction per row.
            Matrix yz = Xz * this._weights;
            return (yz.ElementwiseMult(ones * this._tstdevs)) + (ones * this._tmeans);
        }

        /// <summary>
        /// Runs the same steps as Evaluate on symbolic entries and returns one expression per row
        /// of X.
        /// </summary>
        public SymbolicMatrix Substitute(SymbolicMatrix X, bool AreStandardized)
        {
            Matrix ones = new Matrix(X.NumberOfRows, 1, 1d);
            SymbolicMatrix Xz;
            if (!AreStandardized)
                Xz = (X - (SymbolicMatrix)(ones * this._means)).ElementwiseDivide((SymbolicMatrix)(ones * this._stdevs));
            else
                Xz = X;
            SymbolicMatrix yz = Xz * (SymbolicMatrix)this._weights;
            return (yz.ElementwiseMult((SymbolicMatrix)(ones * this._tstdevs))) + (SymbolicMatrix)(ones * this._tmeans);
        }

        /// <summary>
        /// Each non-empty row is name, weight, mean, stdev. A row starting with targetvar, in any
        /// letter case, instead gives name, mean and stdev in columns 1 to 3, and such rows may
        /// appear anywhere in the file.
        /// </summary>
        public static LinearModel FromFile(string csvfile)
        {
            StreamReader rdr = new StreamReader(csvfile);
            string text = rdr.ReadToEnd();
            string[] lines = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); // Split the CSV into the different rows
            rdr.Close();
            // Now we need to make the symbolic matrix, the weights, the means, the standard deviations
            List<double> weights = new List<double>(lines.Length); // There will probably never be more weights than lines in the file (unless we possibly had a row with *no* weights, in which case this is just a little too big - but no exceptions thrown)
            List<Symbol> vars = new List<Symbol>(lines.Length);
            List<double> means = new List<double>(lines.Length);
            List<double> stdevs = new List<double>(lines.Length);

            List<Symbol> targetVars = new List<Symbol>(1);
            List<double> targetMeans = new List<double>(1);
            List<double> targetStdevs = new List<double>(1);

            char[] delimiter = new char[] { ',' };
            
            for (int i = 0; i < lines.Length; i++)
            {
                // Trim also removes the carriage return left over from splitting on newline alone.
                lines[i] = lines[i].Trim();
                if (lines[i].Equals("")) // An empty line - skip it
                    continue;
                // Read in the line
                string[] vals = lines[i].Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                if (lines[i].ToLower().StartsWith("targetvar"))
                {
                    // It's the target explanatory variable's info
                    targetVars.Add((Symbol)(vals[1].Trim()));
                    targetMeans.Add(Convert.ToDouble(vals[2].Trim()));
                    targetStdevs.Add(Convert.ToDouble(vals[3].Trim()));
                }
                else
                {
                    vars.Add((Symbol)(vals[0].Trim()));
                    weights.Add(Convert.ToDouble(vals[1].Trim()));
                    means.Add(Convert.ToDouble(vals[2].Trim()));
                    stdevs.Add(Convert.ToDouble(vals[3].Trim()));
                }
            }
            // The lists are turned into arrays and passed where the constructor expects Matrix and
            // SymbolicMatrix values.
            return new LinearModel(weights.ToArray(), (SymbolicMatrix)vars.ToArray(), means.ToArray(), stdevs.ToArray(), (SymbolicMatrix)targetVars.ToArray(), targetMeans.ToArray(), targetStdevs.ToArray());
        }
    }
}
