// Stand-in for Microsoft Solver Foundation's OML reader: it reads only linear models of the form
// Model[ Decisions[ Reals[lo, hi] | Integers[lo, hi], names... ], Goals[ Minimize|Maximize[ expr ] ],
// Constraints[ expr (<=|>=|==) expr, ... ] ], each goal and constraint optionally labelled "name ->",
// into a Google.OrTools model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Google.OrTools.ModelBuilder;
using OrModel = Google.OrTools.ModelBuilder.Model;

namespace Microsoft.SolverFoundation.Services
{
    internal class OmlReader
    {
        private static readonly Regex Token = new Regex(@"\d+\.?\d*|\.\d+|[A-Za-z_][A-Za-z0-9_]*|->|<=|>=|==|\S");

        private readonly string[] _tokens;
        private int _pos;
        private readonly OrModel _model;
        private readonly Dictionary<string, Variable> _decisions = new Dictionary<string, Variable>();

        private OmlReader(string text, OrModel model)
        {
            _tokens = Token.Matches(text).Cast<Match>().Select(m => m.Value).ToArray();
            _model = model;
        }

        public static void Read(string text, OrModel model)
        {
            OmlReader reader = new OmlReader(text, model);
            reader.Expect("Model");
            reader.List(reader.Section);
            if (reader._pos < reader._tokens.Length) throw new FormatException("Unexpected '" + reader._tokens[reader._pos] + "' after the model.");
        }

        private string Peek(int ahead = 0)
        {
            return _pos + ahead < _tokens.Length ? _tokens[_pos + ahead] : "";
        }

        private string Next()
        {
            string token = Peek();
            if (token == "") throw new FormatException("The OML text ends too early.");
            _pos++;
            return token;
        }

        private void Expect(string token)
        {
            if (Next() != token) throw new FormatException("Expected '" + token + "' before token " + _pos + " of the OML text.");
        }

        /// <summary>
        /// [ item, item, ... ]
        /// </summary>
        private void List(Action item)
        {
            Expect("[");
            do item(); while (Peek() == "," && Next() == ",");
            Expect("]");
        }

        private void Section()
        {
            switch (Next())
            {
                case "Decisions":
                    Expect("[");
                    // Any domain name but Integers gives a continuous decision, unbounded unless
                    // brackets follow, so Booleans is not limited to 0 and 1 here, unlike Solver
                    // Foundation, where a Booleans decision takes only 0 or 1.
                    bool integers = Next() == "Integers";
                    double lo = double.NegativeInfinity, hi = double.PositiveInfinity;
                    if (Peek() == "[")
                    {
                        Next();
                        lo = Number();
                        Expect(",");
                        hi = Number();
                        Expect("]");
                    }
                    while (Peek() == ",")
                    {
                        Next();
                        string name = Next();
                        _decisions[name] = _model.NewVar(lo, hi, integers, name);
                    }
                    Expect("]");
                    break;
                case "Goals":
                    List(Goal);
                    break;
                case "Constraints":
                    List(Constraint);
                    break;
                default:
                    // Any other section, such as the Parameters sections that Solver Foundation's
                    // OML accepts, is rejected here.
                    throw new FormatException("Only Decisions, Goals and Constraints sections are read.");
            }
        }

        private void Goal()
        {
            bool maximize = Next() == "Maximize";
            Expect("[");
            Label();
            Dictionary<string, double> goal = Sum();
            Expect("]");
            _model.Optimize(Build(goal), maximize);
        }

        private void Constraint()
        {
            Label();
            Dictionary<string, double> lhs = Sum();
            string op = Next();
            Dictionary<string, double> expr = Combine(lhs, Sum(), -1d);
            double bound = -Constant(expr);
            expr.Remove("");
            double lo = op == "<=" ? double.NegativeInfinity : bound;
            double hi = op == ">=" ? double.PositiveInfinity : bound;
            if (op != "<=" && op != ">=" && op != "==") throw new FormatException("Unknown comparison '" + op + "'.");
            _model.AddLinearConstraint(Build(expr), lo, hi);
        }

        private void Label()
        {
            if (Peek(1) == "->") _pos += 2;
        }

        private double Number()
        {
            Dictionary<string, double> value = Factor();
            if (HasDecisions(value)) throw new FormatException("Expected a number.");
            return Constant(value);
        }

        // A linear expression is held as coefficients by decision name; "" holds the constant.
        private static double Constant(Dictionary<string, double> expr)
        {
            double c;
            return expr.TryGetValue("", out c) ? c : 0d;
        }

        private static bool HasDecisions(Dictionary<string, double> expr)
        {
            return expr.Keys.Any(k => k != "");
        }

        private static Dictionary<string, double> Combine(Dictionary<string, double> a, Dictionary<string, double> b, double scale)
        {
            Dictionary<string, double> sum = new Dictionary<string, double>(a);
            foreach (KeyValuePair<string, double> term in b)
                sum[term.Key] = (sum.ContainsKey(term.Key) ? sum[term.Key] : 0d) + scale * term.Value;
            return sum;
        }

        private Dictionary<string, double> Sum()
        {
            Dictionary<string, double> sum = Product();
            while (Peek() == "+" || Peek() == "-")
            {
                double sign = Next() == "-" ? -1d : 1d;
                sum = Combine(sum, Product(), sign);
            }
            return sum;
        }

        private Dictionary<string, double> Product()
        {
            Dictionary<string, double> product = Factor();
            while (Peek() == "*")
            {
                Next();
                Dictionary<string, double> factor = Factor();
                if (HasDecisions(factor))
                {
                    if (HasDecisions(product)) throw new FormatException("Only linear OML is read.");
                    Dictionary<string, double> swap = product;
                    product = factor;
                    factor = swap;
                }
                product = Combine(new Dictionary<string, double>(), product, Constant(factor));
            }
            return product;
        }

        private Dictionary<string, double> Factor()
        {
            string token = Next();
            if (token == "-") return Combine(new Dictionary<string, double>(), Factor(), -1d);
            if (token == "(")
            {
                Dictionary<string, double> inner = Sum();
                Expect(")");
                return inner;
            }
            if (token == "Infinity") return new Dictionary<string, double> { { "", double.PositiveInfinity } };
            if (_decisions.ContainsKey(token)) return new Dictionary<string, double> { { token, 1d } };
            return new Dictionary<string, double> { { "", double.Parse(token, CultureInfo.InvariantCulture) } };
        }

        private LinearExpr Build(Dictionary<string, double> expr)
        {
            LinearExprBuilder builder = LinearExpr.NewBuilder();
            foreach (KeyValuePair<string, double> term in expr)
                builder.Add(term.Key == "" ? LinearExpr.Constant(term.Value) : LinearExpr.Term(_decisions[term.Key], term.Value));
            return builder;
        }
    }
}
