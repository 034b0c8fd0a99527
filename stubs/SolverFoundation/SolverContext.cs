// Stand-in for Microsoft Solver Foundation, which no registry serves: only the members that
// SampleModel calls. Models are held and solved by Google.OrTools' ModelBuilder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Google.OrTools.ModelBuilder;
using OrModel = Google.OrTools.ModelBuilder.Model;

namespace Microsoft.SolverFoundation.Services
{
    public enum FileFormat { FreeMPS, OML }

    /// <summary>
    /// Holds the current model and solves it.
    /// </summary>
    public class SolverContext
    {
        private Model _current;

        public Model CurrentModel { get { return _current; } }

        /// <summary>
        /// A new empty model, which becomes the current one.
        /// </summary>
        public Model CreateModel()
        {
            return _current = new Model();
        }

        /// <summary>
        /// Reads a model from the text, and makes it the current one.
        /// </summary>
        public void LoadModel(FileFormat format, TextReader reader)
        {
            Model model = new Model();
            string text = reader.ReadToEnd();
            if (format == FileFormat.OML)
                OmlReader.Read(text, model.Inner);
            else if (!model.Inner.Helper.ImportFromMpsString(text))
                throw new FormatException("The text is not a valid MPS model.");
            _current = model;
        }

        public Solution Solve(Directive directive)
        {
            Solver solver = new Solver(directive.SolverName);
            SolveStatus status = solver.Solve(_current.Inner);
            Dictionary<string, double> decisions = new Dictionary<string, double>();
            bool solved = solver.HasSolution();
            for (int i = 0; i < _current.Inner.VariablesCount(); i++)
            {
                Variable v = _current.Inner.VarFromIndex(i);
                decisions[v.Name] = solved ? solver.Value(v) : double.NaN;
            }
            return new Solution(status == SolveStatus.OPTIMAL, solved ? solver.ObjectiveValue : double.NaN, decisions);
        }
    }

    public class Model
    {
        internal readonly OrModel Inner = new OrModel();
    }

    /// <summary>
    /// Names the OR-Tools solver that a solve runs on.
    /// </summary>
    public class Directive
    {
        internal readonly string SolverName;

        protected Directive(string solverName)
        {
            SolverName = solverName;
        }
    }

    public class SimplexDirective : Directive
    {
        public SimplexDirective() : base("glop") { }
    }

    public class InteriorPointMethodDirective : Directive
    {
        public InteriorPointMethodDirective() : base("pdlp") { }
    }

    public class MixedIntegerProgrammingDirective : Directive
    {
        public MixedIntegerProgrammingDirective() : base("scip") { }
    }

    /// <summary>
    /// What a solve returned: whether it is optimal, the goal value and each decision's value.
    /// </summary>
    public class Solution
    {
        public bool IsOptimal { get; private set; }
        public double Goal { get; private set; }
        public IReadOnlyDictionary<string, double> Decisions { get; private set; }

        internal Solution(bool isOptimal, double goal, IReadOnlyDictionary<string, double> decisions)
        {
            IsOptimal = isOptimal;
            Goal = goal;
            Decisions = decisions;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder((IsOptimal ? "Optimal" : "Not optimal") + "\nGoal: " + Goal + "\nDecisions:");
            foreach (KeyValuePair<string, double> d in Decisions)
                sb.Append("\n  " + d.Key + ": " + d.Value);
            return sb.ToString();
        }
    }
}
