/*
 * Loads a linear model from a weights file and evaluates it over a comma-separated data file,
 * either at every row or at one row with chosen variables swapped for symbols. The constructor
 * reads the model first, because its variable names decide which data columns are kept. ReadData
 * then matches header names to columns, builds X with a leading column of ones followed by those
 * columns, and computes Y. GetCurrent rewrites the row at the mapper's SampleIndex symbolically
 * and substitutes it into the model, and EvaluateCurrent evaluates one output of that with the
 * mapper's variables and values, storing it in CurrEval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using A2CM;
using MathSym = ObroLio.SymbolicMath;
using Stats = ObroLio.ModelStatistics.Statistics;

namespace ObroLio.ModelOptimization
{
	/// <summary>
	/// A class to perform a few optimization routines dependent on a comma-separated data file.
	/// </summary>
	public class LinearModeler
	{
		char[] _delims = new char[] { ',' };
		/// <summary>
		/// Its Keys and Values enumerate in matching order, which lets GetCurrent find the X column
		/// filled from a given variable.
		/// </summary>
		Dictionary<string, int> _varNamesToCols = new Dictionary<string, int>();

		Matrix _X;
		Matrix _Y;
		MathSym.SymbolicMatrix _SymX;
		MathSym.SymbolicMatrix _SymY;
		double _currEval;


		string _commentStart;
		LinearModel _linModel;
		LinearMapper _mapper;

		/// <summary>
		/// Constructs the LinearModeler object to enable minimization/maximization routines of an independent variable.
		/// </summary>
		/// <param name="WeightsFile">The file that stores information about the weights used to perform the given linear model.</param>
		/// <param name="DataFile">The data file arranged as a spreadsheet with variable names on top the columns and comma-separated values.</param>
		/// <param name="mapper">The LinearMapper object that maps the symbols used in the weights file to the values in the data file.</param>
		/// <param name="CommentStart">The string value that denotes a comment when starting a line.</param>
		public LinearModeler(string WeightsFile, string DataFile, LinearMapper mapper, string CommentStart = "#")
		{
			_commentStart = CommentStart;
			_mapper = mapper;
			_linModel = LinearModel.FromFile(WeightsFile);
			ReadData(DataFile);
		}

		#region Properties
		/// <summary>
		/// Gets the independent variable matrix.
		/// </summary>
		public Matrix X
		{
			get { return _X; }
		}

		/// <summary>
		/// Gets the dependent variable matrix.
		/// </summary>
		public Matrix Y
		{
			get { return _Y; }
		}

		/// <summary>
		/// Gets the current evaluation (after <see cref="EvaluateCurrent"/> is called).
		/// </summary>
		public double CurrEval
		{
			get { return _currEval; }
		}

		/// <summary>
		/// Gets the current symbolic value matrix, replacing the independent variable substituted at the point of mapping
		/// with its specified symbol.
		/// </summary>
		public MathSym.SymbolicMatrix CurrSymX
		{
			get { return _SymX.GetRow(_mapper.SampleIndex); }
		}

		/// <summary>
		/// Gets the current symbolic dependent variable matrix after <see cref="EvaluateCurrent"/> and
		/// <see cref="GetCurrent"/> are called.
		/// </summary>
		public MathSym.SymbolicMatrix CurrSymY
		{
			get { return _SymY; }
		}

		/// <summary>
		/// Gets the linear mapper for the problem.
		/// </summary>
		public LinearMapper Mapper
		{
			get { return _mapper; }
		}

		/// <summary>
		/// Gets the linear model.
		/// </summary>
		public LinearModel Model
		{
			get { return _linModel; }
		}
		#endregion

		private void ReadData(string DataFile)
		{
			using StreamReader sr = new StreamReader(DataFile);
			// The header must be read before the rows, since GetData needs the column map.
			GetNames(sr);
			GetData(sr);
		}

		private string[] ReadLine(StreamReader sr)
		{
			// Blank lines and lines starting with the comment marker are skipped; at the end of
			// the stream an empty array is returned, which GetData treats as a row too short to
			// use. Individual cells are not trimmed.
			string temp;
			do
			{
				string raw = sr.ReadLine();
				if (raw == null) return new string[0];
				temp = raw.Trim();	
			} while (temp=="" || temp.StartsWith(_commentStart));
			return temp.Split(_delims);
		}

		private void GetNames(StreamReader sr)
		{
			List<string> line = new List<string>(ReadLine(sr));
			foreach (string name in _linModel.VariableNames)
				if (line.Contains(name)) _varNamesToCols.Add(name, line.IndexOf(name));
		}

		private void GetData(StreamReader sr)
		{
			double[,] newline; int i;
			int[] cols = new int[_varNamesToCols.Count]; _varNamesToCols.Values.CopyTo(cols, 0);
			// expectedcols is the highest column index needed, so a usable row must have more
			// cells than this; shorter rows are skipped.
			int expectedcols = Convert.ToInt32(Stats.Max(Array.ConvertAll(cols, j => (double)j)));
			// holder starts with one zero row of the right width so rows can be appended, and that
			// row is removed after reading.
			Matrix holder = new Matrix(1, _varNamesToCols.Count, 0d);
			newline = new double[1, _varNamesToCols.Count];
			while (!(sr.EndOfStream))
			{
				string[] line = ReadLine(sr);
				if (line.Length <= expectedcols) continue;
				for (i = 0; i < cols.Length; i++)
					newline[0, i] = Convert.ToDouble(line[cols[i]]);
				holder.AppendRows(newline);
			}
			holder.RemoveRowAt(0);
			// Column 0 of X holds ones, so the variable at position k of the map sits in X column
			// k+1. Example: header y,a,b with model variables a and b gives columns 1 and 2, and a
			// row 3,4,5 becomes the X row [1,4,5].
			_X = new Matrix(holder.NumOfRows, 1, 1);
			_X.AppendCols(holder);
			_SymX = (MathSym.SymbolicMatrix)_X;
			EvaluateAll();
		}

		private void EvaluateAll()
		{
			_Y = _linModel.Evaluate(_X, false);
		}

		/// <summary>
		/// Evaluates the currently-specified value in the <see cref="Mapper"/> and returns its evaluation.
		/// </summary>
		/// <param name="targetIndex">The target index of the variable in <see cref="CurrSymY"/> to return.</param>
		public double EvaluateCurrent(int targetIndex)
		{
            // GetCurrent is called with variable names as symbols so they match the names in
            // Mapper.Variables passed to Eval.
            return _currEval = GetCurrent(targetIndex, false).Eval(_mapper.Variables, _mapper.Values);
		}

		/// <summary>
		/// Intializes the range identified in <see cref="CurrSymY"/> and returns the target variable in that range.
		/// </summary>
		/// <param name="targetIndex">The target index of the variable in <see cref="CurrSymY"/> to return.</param>
		/// <param name="useMapperSymbols">Determines whether or not to use the symbols defined with the
		/// <see cref="LinearMapper"/>. If not, the variable names from the original variable name matrix are used.</param>
		public MathSym.Symbol GetCurrent(int targetIndex, bool useMapperSymbols)
		{
			// _SymX is reassigned from _X on each call before the sample row is overwritten.
			_SymX = (MathSym.SymbolicMatrix)_X;
			int expectedcol;
			MathSym.Symbol[] vals = _mapper.Symbols;
			string[] vars = _mapper.Variables;
			List<string> foundvars = new List<string>(_varNamesToCols.Keys);
			// For each mapper variable that is a data column, its cell in the sample row is
			// replaced by the mapper's symbol or by a symbol made from the variable's name; the +1
			// skips the column of ones.
			for (int i = 0; i < vars.Length; i++)
				if ((expectedcol = foundvars.IndexOf(vars[i])) != -1)
					_SymX[_mapper.SampleIndex, expectedcol + 1] = (useMapperSymbols ? vals[i] : (MathSym.Symbol)vars[i]);
            // Only the sample row is substituted, so CurrSymY holds the model's outputs for that
            // row and targetIndex selects one of them.
            _SymY = _linModel.Substitute(_SymX.GetRow(_mapper.SampleIndex), false);
			return _SymY[targetIndex];
		}
	}
}
