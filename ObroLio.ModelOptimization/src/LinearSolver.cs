using System;
using System.Collections.Generic;
using System.Text;
using A2CM;

namespace ObroLio.ModelOptimization
{
	/// <summary>
	/// An object to solve minimization problems using the Simplex LP method. Uses finite iterations and checks known constraints to solve.
	/// </summary>
	public class LinearSolver
	{
		private Matrix _A;
		private Matrix _b;
		private Matrix _c;
		private Matrix _cT;
		private Matrix _cNT;
		private Matrix _cBT;
		private Matrix _cRed;
		private Matrix _AOrig;
		private Matrix _bOrig;
		private Matrix _cOrig;
		private Matrix _x;
		private Matrix _xB;
		private Matrix _tableau;
		private Matrix _APhaseII;
		private Matrix _N;
		private Matrix _Binv;
		private Matrix _yT;
		private List<int> _Bcols;
		private List<int> _Ncols;
		private bool _PhaseI;
		private bool _solved;
		private bool _noFeasSol;
		private bool _unBounded;
		private bool _nonUniqueSol;
		private double _z;
		private int[] _negCounterpart;
		private VariableType[] _vTypes;
		private ConstraintType[] _cTypes;

		/// <summary>
		/// Throws a non-fatal exception, if true, when the solver fails to find a solution because the supplied matrices and arrays indicate
		/// that there is no feasible solution to solve the LP problem. If false, this property sets the no feasible solution flag to
		/// true for the current <see cref="LinearSolver"/> instance.
		/// </summary>
		public static bool throwExceptionOnNoSolution = true;

		/// <summary>
		/// Throws a non-fatal exception, if true, when the solver fails to a find a solution because the supplied matrices and arrays indicate
		/// that the set of all feasible solutions is undefined (i.e. goes to infinitely positive or infinitely negative infinity. If false,
		/// this property sets the unbounded flag to true for the current <see cref="LinearSolver"/> instance.
		/// </summary>
		public static bool throwExceptionOnUnboundedSolution = false;

		#region Public Properties
		/// <summary>
		/// Returns the optimum solution to the minimization problem.
		/// </summary>
		public Matrix x
		{
			get { return _x; }
		}

		/// <summary>
		/// Returns the matrix that reflects the coefficients of each variable in each of the constraints.
		/// Stored as (constraint index, variable index).
		/// </summary>
		public Matrix A
		{
			get { return _A; }
		}

		/// <summary>
		/// Returns the matrix that reflects the constraints on the variables. The size of the row vector
		/// matches the rows of A.
		/// </summary>
		public Matrix b
		{
			get { return _b; }
		}

		/// <summary>
		/// Returns the matrix that reflects the objective function for each variable. The size of the column
		/// vector matches the columns of A.
		/// </summary>
		public Matrix c
		{
			get { return _c; }
		}

		/// <summary>
		/// Returns the optimum value of the objective function.
		/// </summary>
		public double Optimum
		{
			get { return _z; }
		}

		/// <summary>
		/// Returns true if the solver has solved the linear problem.
		/// </summary>
		public bool SolutionFound
		{
			get { return _solved; }
		}

		/// <summary>
		/// Returns true if the solver was not able to find a feasible solution.
		/// </summary>
		public bool NoFeasibleSolution
		{
			get { return _noFeasSol; }
		}

		/// <summary>
		/// Returns true if the solver was not able to find a solution because the set of all feasible
		/// solutions is undefined.
		/// </summary>
		public bool UnBounded
		{
			get { return _unBounded; }
		}

		/// <summary>
		/// Returns true if the solver discovered that the solution to the LP problem is not unique.
		/// </summary>
		public bool NonUniqueSol
		{
			get { return _nonUniqueSol; }
		}

		/// <summary>
		/// Gets or sets the VariableTypes for each of the variables in <see cref="x"/>.
		/// </summary>
		public VariableType[] VariableTypes
		{
			get { return _vTypes; }
			set
			{
				if (value.Length == _A.NumOfCols)
					_vTypes = value;
				else
					throw new Exception("The number of specified variable types needs to be the same as the number of columns in 'A' and 'c'.");
			}
		}

		/// <summary>
		/// Gets or sets the ConstraintTypes for each of the constraints in <see cref="A"/> and <see cref="b"/>.
		/// </summary>
		public ConstraintType[] ConstraintTypes
		{
			get { return _cTypes; }
			set
			{
				if (value.Length == _A.NumOfRows)
					_cTypes = value;
				else
					throw new Exception("The number of specified constraint types needs to be the same as the number of rows in 'A' and 'b'.");
			}
		}
		#endregion

		/// <summary>
		/// Constructs the LP Solver application object.
		/// </summary>
		/// <param name="A">The coefficients of the constraint equations.</param>
		/// <param name="b">The values of the constraints. Size must equal A.NumOfRows.</param>
		/// <param name="c">The coefficients of the objective function. Size must equal A.NumOfCols.</param>
		/// <remarks>
		/// The problem will automatically convert into a canonical LP problem in the form of Ax = b, x &gt; 0.
		/// </remarks>
		public LinearSolver(Matrix A, Matrix b, Matrix c)
		{
			_A = A.Copy();
			_b = (b.NumOfRows == 1 ? b.Transpose() : b.Copy());
			_c = (c.NumOfRows == 1 ? c.Transpose() : c.Copy());
		}

		private void InitializeTypes()
		{
			int i;
			if (_vTypes == null)
			{
				_vTypes = new VariableType[_A.NumOfCols];
				for (i = 0; i < _A.NumOfCols; i++)
					_vTypes[i] = VariableType.NonNegative;
			}
			_negCounterpart = new int[_A.NumOfCols];
			if (_cTypes == null)
			{
				_cTypes = new ConstraintType[_A.NumOfRows];
				for (i = 0; i < _A.NumOfRows; i++)
					_cTypes[i] = ConstraintType.Equality;
			}
		}

		private void DefineVariableTypes()
		{
			int i, j;
			for (i = 0; i < _vTypes.Length; i++)
			{
				switch (_vTypes[i])
				{
					case VariableType.NonNegative: continue;
					case VariableType.Negative:
						for (j = 0; j < _A.NumOfRows; j++)
							_A[j, i] = -_A[j, i];
						_c[i] = -_c[i];
						break;
					case VariableType.Free:
						_A.AppendCols(1);
						for (j = 0; j < _A.NumOfRows; j++)
							if (_A[j, i] != 0)
								_A[j, _A.NumOfCols - 1] = -_A[j, i];
						_c.AppendRows(1);
						_c[_c.NumOfRows - 1] = -_c[i];
						_negCounterpart[i] = _c.NumOfRows - 1;
						break;
					default: throw new NotImplementedException("variable type " + _vTypes[i].ToString() + " not implemented.");
				}
			}
		}

		private void DefineConstraints()
		{
			for (int i = 0; i < _cTypes.Length; i++)
			{
				switch (_cTypes[i])
				{
					case ConstraintType.Equality: break;
					case ConstraintType.LeftGreaterThanRight:
						_A.AppendCols(1);
						_A[i, _A.NumOfCols - 1] = -1;
						_c.AppendRows(1);
						break;
					case ConstraintType.LeftLessThanRight:
						_A.AppendCols(1);
						_A[i, _A.NumOfCols - 1] = 1;
						_c.AppendRows(1);
						break;
					default: throw new NotImplementedException("constraint type " + _cTypes[i].ToString() + " not implemented.");
				}
				if (_b[i] < 0)
				{
					_b[i] = -_b[i];
					_A.ReplaceRow(i, -1 * A.GetRow(i));
				}
			}
		}

		private void Checks()
		{
			if (_A == null || _b == null || _c == null)
				throw new NullReferenceException("One of the required matrices is null. Check inputs.");
			if (_A.NumOfRows != _b.NumOfRows)
				throw new Exception("'A' must have the same number of rows as elements in 'b'.");
			if (_A.NumOfCols != _c.NumOfRows)
				throw new Exception("'A' must have the same number of columns as elements in 'c'.");
		}

		private void BuildTableau()
		{
			if (_PhaseI)
			{
				// Create Identity matrix and build the tableau for Phase I
				Matrix I = Matrix.Identity(_A.NumOfRows);
				_A.AppendCols(I);
				I.AppendCols(_b);
				Matrix ones = new Matrix(1, _A.NumOfRows, 1);
				_cT = new Matrix(1, _c.NumOfRows, 0);
				_cT.AppendCols(ones);
				Matrix zeros = new Matrix(1, _A.NumOfRows, 0);
				Matrix wBArow = zeros.Copy();
				wBArow.AppendCols(new Matrix(1, 1, -(ones * _b)[0]));
				I.InsertRowsAt(wBArow, 0);
				_tableau = I;
			}
			else
			{
				// Build the tableau for Phase II
				Matrix z = new Matrix(1, _tableau.NumOfCols, 0);
				Matrix cbTop = Matrix.Identity(_tableau.NumOfRows - 1);
				_cT = _c.Transpose();
				z[z.NumOfCols - 1] = -(_cT * _x)[0];
				_tableau.ReplaceRow(0, z);
				for (int j = 1; j < _tableau.NumOfRows; j++)
					for (int k = 0; k < _tableau.NumOfCols - 1; k++)
						_tableau[j, k] = cbTop[j - 1, k];

				_b = _Binv * _b;
				_A = _Binv * _APhaseII;
			}
		}

		private void Initialize()
		{
			int i;
			if (_PhaseI)
			{
				// Initial setup for Phase I
				_xB = _b;
				_Bcols = new List<int>(_APhaseII.NumOfRows);
				for (i = 0; i < _APhaseII.NumOfRows; i++)
					_Bcols.Add(_APhaseII.NumOfCols + i);
				_Ncols = new List<int>(_APhaseII.NumOfCols);
				for (i = 0; i < _APhaseII.NumOfCols; i++)
					_Ncols.Add(i);
			}
			else
			{
				// Initial setup for Phase II
				for (i = _A.NumOfCols; i < (_A.NumOfRows + _A.NumOfCols); i++)
				{
					if (_Bcols.Contains(i))
						_noFeasSol = true;
					if (_Ncols.Contains(i))
						_Ncols.Remove(i);
				}
			}
		}

		private void UpdateBasis()
		{
			_Binv = _tableau.Copy();
			_Binv.RemoveRowAt(0);
			_Binv.RemoveColAt(_tableau.NumOfCols - 1);
			_cBT = _cT.GetCols(_Bcols.ToArray());
			_xB = _Binv * _b;
			_yT = _cBT * _Binv;
		}

		private void UpdateNonBasis()
		{
			_N = _A.GetCols(_Ncols.ToArray());
			_cNT = _cT.GetCols(_Ncols.ToArray());

			_cRed = _cNT - _yT * _N;
		}

		private int RatioTest(Matrix A_j)
		{
			double ratio, minrat = double.MaxValue;
			int minindex = -1;
			for (int i = 0; i < A_j.NumOfRows; i++)
			{
				if (A_j[i] > 0 && (ratio = _b[i] / A_j[i]) < minrat)
				{
					minrat = ratio;
					minindex = i;
				}
			}
			return minindex;
		}

		private void SwitchingVariables()
		{
			double minreducedcost;
			int minindexRow, minindexCol, initMinindex;

			// Find the minimum reduced cost for the non-basis vars. if it is non-negative, optimal solution has been found. Else, switch some nonbasis row.
			minreducedcost = _cRed.Min(out minindexRow, out initMinindex);
			int initialswitchinx = _Ncols[initMinindex];

			// Perform a minimum ratio test to determine the minimum values to put into the basis
			Matrix A_nonBasisvc = _Binv * _A.GetCol(initialswitchinx);
			Matrix basisvals = _xB.Copy();
			for (int k = 0; k < basisvals.NumOfRows; k++)
				basisvals[k] = (A_nonBasisvc[k] > 0 ? basisvals[k] / A_nonBasisvc[k] : double.MaxValue);

			int[] tempbasis, tempbasisCols;
			List<int> S;
			double leasteligibility = basisvals.Min(out minindexRow, out minindexCol, out tempbasis, out tempbasisCols);
			if (leasteligibility != double.MaxValue)
			{
				// Go through every other optimal value
				S = new List<int>(tempbasis);
				for (int l = 0; S.Count > 1 && l < _A.NumOfCols; l++)
				{
					for (int k = 0; k < basisvals.Length; k++)
						basisvals[k] = (S.Contains(k) ? _A[k, l] / A_nonBasisvc[k] : double.MaxValue);
					basisvals.Min(out minindexRow, out minindexCol, out tempbasis, out tempbasisCols);
					S = new List<int>(tempbasis);
				}
				if (S.Count > 1)
					throw new Exception("There is a redundant constraint within the LP setup.");
			}

			int tempcolswitch = _Bcols[minindexRow];
			if (minreducedcost < 0)
			{
				// Negative value becomes column 0 in tableau
				Matrix col0 = new double[] { minreducedcost };
				col0.AppendRows(A_nonBasisvc);
				_tableau.InsertColsAt(col0, 0);
				if (leasteligibility == double.MaxValue)
				{
					// No more solutions
					_unBounded = true;
				}
				else
				{
					// Pivot then switch columns
					_tableau.Pivot(minindexRow + 1, 0);
					_tableau.RemoveColAt(0);
					_Bcols.RemoveAt(minindexRow);
					_Bcols.Insert(minindexRow, initialswitchinx);
					_Ncols.RemoveAt(initMinindex);
					_Ncols.Insert(initMinindex, tempcolswitch);
				}
			}
			else if (minreducedcost == 0)
			{
				// Possibly multiple solutions
				if (!_PhaseI)
				{
					if (leasteligibility == double.MaxValue) _unBounded = true;
					_nonUniqueSol = true;
				}
				_solved = true;
			}
			else // Done
				_solved = true;
		}

		private void GetOutputFromTableau()
		{
			Matrix temp = _tableau.GetCol(_tableau.NumOfCols - 1);
			_xB = temp.GetRows(1, temp.NumOfRows - 1);
			if (_PhaseI)
			{
				_x = new double[_APhaseII.NumOfCols];
				for (int i = 0; i < _Bcols.Count; i++)
					if (_Bcols[i] < _x.Length) _x[_Bcols[i]] = _xB[i];
			}
			else
			{
				_x = new double[_AOrig.NumOfCols];
				for (int i = 0; i < _x.Length; i++)
				{
					int o = _Bcols.IndexOf(i);
					switch (_vTypes[i])
					{
						case VariableType.NonNegative:
							if (o != -1) _x[i] = _xB[o]; break;
						case VariableType.Negative:
							if (o != -1) _x[i] = -_xB[o]; break;
						case VariableType.Free:
							if (o != -1) _x[i] = _xB[o];
							o = _Bcols.IndexOf(_negCounterpart[i]);
							if (o != -1) _x[i] = -_xB[o]; break;
						default: throw new NotImplementedException("variable type " + _vTypes[i].ToString() + " not implemented.");
					}
				}
			}
			_z = -temp.GetRows(0, 0)[0];
		}

		private void SolveLP()
		{
			BuildTableau();
			Initialize();
			while (!_solved && !_unBounded && !_noFeasSol)
			{
				UpdateBasis();
				UpdateNonBasis();
				SwitchingVariables();
			}
			if (throwExceptionOnNoSolution && _noFeasSol)
				throw new Exception("No feasible solution could be found for the LP problem.");
			if (throwExceptionOnUnboundedSolution && _unBounded)
				throw new Exception("The solution to the LP problem is unbounded.");

			UpdateBasis();
			UpdateNonBasis();
			GetOutputFromTableau();
		}

		private void PhaseI()
		{
			_solved = false;
			_noFeasSol = false;
			_nonUniqueSol = false;
			_unBounded = false;
			_PhaseI = true;
			SolveLP();
		}

		private void PhaseII()
		{
			_solved = false;
			_noFeasSol = false;
			_nonUniqueSol = false;
			_unBounded = false;
			_PhaseI = false;
			SolveLP();
		}

		/// <summary>
		/// Conducts the solver to solve the minimization problem.
		/// </summary>
		public void Solve()
		{
			Checks();
			_AOrig = _A.Copy();
			_bOrig = _b.Copy();
			_cOrig = _c.Copy();
			InitializeTypes();
			DefineVariableTypes();
			DefineConstraints();
			_APhaseII = _A.Copy();
			PhaseI();
			PhaseII();
			_A = _AOrig;
			_b = _bOrig;
			_c = _cOrig;
		}

		/// <summary>
		/// Returns the problem in an algebraic form.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("Solve: z = ");
			for (int i = 0; i < _c.NumOfRows; i++)
			{
				if (_c[i] != 0)
				{
					sb.Append((_c[i] == 1 ? "" : _c[i].ToString()) + "x_" + (i + 1).ToString());
					if (i != _c.NumOfRows - 1) sb.Append(" + ");
				}
			}
			sb.Append("\nConstraints:\n");
			for (int i = 0; i < _A.NumOfRows; i++)
			{
				for (int j = 0; j < _A.NumOfCols; j++)
				{
					if (_A[i, j] != 0)
					{
						sb.Append((_A[i, j] == 1 ? "" : _A[i, j].ToString()) + "x_" + (j + 1).ToString());
						if (j != _A.NumOfCols - 1) sb.Append(" + ");
					}
				}
				sb.Append(" = " + _b[i].ToString() + "\n");
			}
			return sb.ToString();
		}
	}
}
