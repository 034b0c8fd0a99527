/*
 * Holds algebraic expressions as trees of Symbol nodes, which callers build with operators or
 * Parse and can then substitute into, evaluate, differentiate and print. Make is the one place
 * operator nodes are created, so trees from the operators, Parse, Map and Derivative are folded
 * and simplified bottom-up as they are assembled. Evaluation substitutes numbers for variables and
 * gives a value only when the whole tree folds to a single number node. ToString writes text that
 * Parse reads back.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObroLio.SymbolicMath
{
    /// <summary>
    /// An expression tree of numbers, variables, + - * / ^, negation, exp and ln. Every node is
    /// simplified as it is built: numbers fold, 0 and 1 drop out of sums and products, a term less
    /// itself is 0, and _e^u becomes exp(u).
    /// </summary>
    public class Symbol
    {
        /// <summary>
        /// \G anchors each match at the position given to Match, so a token must start exactly at
        /// pos. Numbers carry no sign, which ParseUnary handles: 12, 12., 1.5 and .5 all match,
        /// each with an optional exponent such as e-3.
        /// </summary>
        private static readonly Regex NumberToken = new Regex(@"\G(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");
        private static readonly Regex NameToken = new Regex(@"\G[A-Za-z_][A-Za-z0-9_]*");

        // "num", "var", "neg", "exp", "ln", or the binary operator "+", "-", "*", "/", "^".
        private string _op;
        /// <summary>
        /// _value is used only by "num" nodes and _name only by "var" nodes. _a is the operand of
        /// neg, exp and ln and the left operand of a binary operator; _b is null for the unary
        /// ones.
        /// </summary>
        private double _value;
        private string _name;
        private Symbol _a, _b;

        private Symbol(string op, Symbol a, Symbol b)
        {
            _op = op;
            _a = a;
            _b = b;
        }

        /// <summary>
        /// Every number, including the doubles that Make returns when it folds, becomes a "num"
        /// node through this conversion.
        /// </summary>
        public static implicit operator Symbol(double value)
        {
            return new Symbol("num", null, null) { _value = value };
        }

        /// <summary>
        /// The variable of that one-letter name.
        /// </summary>
        public static explicit operator Symbol(char name)
        {
            return new Symbol("var", null, null) { _name = name.ToString() };
        }

        /// <summary>
        /// The parsed text, so a plain name is that variable.
        /// </summary>
        public static explicit operator Symbol(string text)
        {
            return Parse(text);
        }

        public static Symbol operator +(Symbol a, Symbol b)
        {
            return Make("+", a, b);
        }

        public static Symbol operator -(Symbol a, Symbol b)
        {
            return Make("-", a, b);
        }

        public static Symbol operator *(Symbol a, Symbol b)
        {
            return Make("*", a, b);
        }

        internal static Symbol Divide(Symbol a, Symbol b)
        {
            return Make("/", a, b);
        }

        private bool IsNumber
        {
            get { return _op == "num"; }
        }

        private bool Is(double value)
        {
            return IsNumber && _value == value;
        }

        private bool SameAs(Symbol s)
        {
            // Structural equality: op, name, value and both subtrees must match, and double.Equals
            // treats NaN as equal to NaN. x*y - x*y simplifies to 0, but x*y - y*x does not.
            return _op == s._op && _name == s._name && _value.Equals(s._value)
                && (_a == null || _a.SameAs(s._a)) && (_b == null || _b.SameAs(s._b));
        }

        /// <summary>
        /// Builds one node from its operands, simplified.
        /// </summary>
        private static Symbol Make(string op, Symbol a, Symbol b)
        {
            // For the unary ops b is null, so only a must be a number to fold: Make("+", 2, 3)
            // returns the number 5.
            bool numbers = a.IsNumber && (b == null || b.IsNumber);
            switch (op)
            {
                case "neg":
                    if (numbers) return -a._value;
                    if (a._op == "neg") return a._a;
                    break;
                case "exp":
                    if (numbers) return Math.Exp(a._value);
                    break;
                case "ln":
                    if (numbers) return Math.Log(a._value);
                    break;
                case "+":
                    if (numbers) return a._value + b._value;
                    if (a.Is(0)) return b;
                    if (b.Is(0)) return a;
                    break;
                case "-":
                    if (numbers) return a._value - b._value;
                    // x - x gives 0, x - 0 gives x, and 0 - x becomes the negation of x.
                    if (a.SameAs(b)) return 0d;
                    if (b.Is(0)) return a;
                    if (a.Is(0)) return Make("neg", b, null);
                    break;
                case "*":
                    if (numbers) return a._value * b._value;
                    if (a.Is(0) || b.Is(0)) return 0d;
                    if (a.Is(1)) return b;
                    if (b.Is(1)) return a;
                    break;
                case "/":
                    if (numbers) return a._value / b._value;
                    if (a.Is(0)) return 0d;
                    if (b.Is(1)) return a;
                    break;
                case "^":
                    if (numbers) return Math.Pow(a._value, b._value);
                    if (b.Is(0)) return 1d;
                    if (b.Is(1)) return a;
                    // _e^u is stored as an exp node, so it prints as exp(u) and is differentiated
                    // by the exp rule.
                    if (a.Is(Math.E)) return Make("exp", b, null);
                    break;
            }
            return new Symbol(op, a, b);
        }

        /// <summary>
        /// Rebuilds the tree with each variable that valueOf names replaced, simplifying again.
        /// </summary>
        private Symbol Map(Func<string, Symbol> valueOf)
        {
            // Numbers are reused unchanged. A variable takes the callback's Symbol, or stays as it
            // is when the callback returns null. Other nodes are rebuilt through Make, so
            // substitution folds upward: x + 1 with x bound to 2 becomes Make("+", 2, 1), the
            // number 3.
            if (IsNumber) return this;
            if (_op == "var") return valueOf(_name) ?? this;
            return Make(_op, _a.Map(valueOf), _b == null ? null : _b.Map(valueOf));
        }

        private static double ValueOf(Symbol s)
        {
            return s.IsNumber ? s._value : double.NaN;
        }

        /// <summary>
        /// The value; NaN while a variable is left unbound.
        /// </summary>
        public double Eval()
        {
            return ValueOf(this);
        }

        /// <summary>
        /// The value with the expression's variable set to value.
        /// </summary>
        public double Eval(double value)
        {
            // The callback ignores the name, so every variable, whatever it is called, gets the
            // same value: x*y with 3 gives 9.
            return ValueOf(Map(name => value));
        }

        public double Eval(string[] vars, double[] values)
        {
            // The doubles are boxed to objects so that Subs can be reused; any variable not named
            // in vars leaves the result NaN.
            return ValueOf(Subs(vars, Array.ConvertAll(values, v => (object)v)));
        }

        public static double[] Eval(Symbol[] symbols, string[] vars, double[] values)
        {
            return Array.ConvertAll(symbols, s => s.Eval(vars, values));
        }

        /// <summary>
        /// Each named variable replaced by the Symbol or number given for it.
        /// </summary>
        public Symbol Subs(string[] vars, object[] values)
        {
            return Map(name =>
            {
                int i = Array.IndexOf(vars, name);
                return i < 0 ? null : values[i] as Symbol ?? Convert.ToDouble(values[i]);
            });
        }

        public double ToNumber()
        {
            if (!IsNumber) throw new InvalidCastException(this + " is not a number.");
            return _value;
        }

        /// <summary>
        /// Symbolic derivative with respect to the variable v.
        /// </summary>
        internal Symbol Derivative(string v)
        {
            switch (_op)
            {
                case "num": return 0d;
                case "var": return _name == v ? 1d : 0d;
                case "neg": return Make("neg", _a.Derivative(v), null);
                // Chain rule: d exp(u) = exp(u) * u' reuses this node, and d ln(u) = u'/u.
                case "exp": return Make("*", this, _a.Derivative(v));
                case "ln": return Make("/", _a.Derivative(v), _a);
            }
            Symbol da = _a.Derivative(v), db = _b.Derivative(v);
            switch (_op)
            {
                case "+":
                case "-":
                    return Make(_op, da, db);
                case "*":
                    // Product rule here and quotient rule (u'w - uw')/w^2 below; Make removes
                    // terms that become 0 or 1.
                    return Make("+", Make("*", da, _b), Make("*", _a, db));
                case "/":
                    return Make("/", Make("-", Make("*", da, _b), Make("*", _a, db)), Make("^", _b, 2d));
                default:
                    // A number exponent takes the power rule; otherwise d(u^w) = u^w (w' ln u + w u'/u).
                    if (_b.IsNumber) return Make("*", Make("*", _b, Make("^", _a, _b._value - 1d)), da);
                    return Make("*", this, Make("+", Make("*", db, Make("ln", _a, null)), Make("/", Make("*", _b, da), _a)));
            }
        }

        private int Precedence
        {
            get
            {
                switch (_op)
                {
                    case "+": case "-": return 1;
                    case "*": case "/": return 2;
                    case "neg": return 3;
                    case "^": return 4;
                    // A negative number ranks with negation, so it is bracketed wherever a
                    // negation would be: x^(-2) prints with parentheses and parses back to the
                    // same exponent.
                    case "num": return _value < 0 ? 3 : 5;
                    default: return 5;
                }
            }
        }

        private static string Operand(Symbol s, int least)
        {
            return s.Precedence < least ? "(" + s + ")" : s.ToString();
        }

        /// <summary>
        /// Infix text that Parse reads back; a variable is its bare name.
        /// </summary>
        public override string ToString()
        {
            switch (_op)
            {
                // "R" with the invariant culture prints a double that double.Parse reads back to
                // the same value, with '.' as the separator; Math.E alone prints as the name _e.
                case "num": return _value == Math.E ? "_e" : _value.ToString("R", CultureInfo.InvariantCulture);
                case "var": return _name;
                case "neg": return "-" + Operand(_a, 3);
                case "exp": case "ln": return _op + "(" + _a + ")";
            }
            int p = Precedence;
            bool power = _op == "^";
            // ^ needs a tighter left operand and accepts an equal right one, so x^y^z needs no
            // brackets but (x^y)^z does. The other operators work the other way: (a - b) - c
            // prints as a - b - c, while a - (b - c) keeps its brackets. Spaces go only around +
            // and -, as in x + 2*y.
            return Operand(_a, power ? p + 1 : p) + (p == 1 ? " " + _op + " " : _op) + Operand(_b, power ? p : p + 1);
        }

        /// <summary>
        /// Reads numbers, names, the constant _e, + - * / ^ (^ binding tightest, right to left),
        /// unary minus, parentheses, exp(...) and ln(...).
        /// </summary>
        public static Symbol Parse(string text)
        {
            int pos = 0;
            Symbol s = ParseSum(text, ref pos);
            // ParseSum stops at the first character it cannot use, and anything but the end after
            // that is an error: in 2x, the number 2 is read and the x is rejected.
            if (Peek(text, ref pos) != '\0') throw new FormatException("Unexpected '" + text[pos] + "' at " + pos + " in \"" + text + "\".");
            return s;
        }

        /// <summary>
        /// Skips whitespace by moving pos, even when nothing is taken afterwards, and returns '\0'
        /// at the end of the text.
        /// </summary>
        private static char Peek(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        private static bool Take(char c, string text, ref int pos)
        {
            if (Peek(text, ref pos) != c) return false;
            pos++;
            return true;
        }

        private static Symbol ParseSum(string text, ref int pos)
        {
            Symbol s = ParseProduct(text, ref pos);
            // Because this is a loop, + and - group to the left: a - b - c is (a - b) - c.
            for (char op; (op = Peek(text, ref pos)) == '+' || op == '-';)
            {
                pos++;
                s = Make(op.ToString(), s, ParseProduct(text, ref pos));
            }
            return s;
        }

        private static Symbol ParseProduct(string text, ref int pos)
        {
            Symbol s = ParseUnary(text, ref pos);
            for (char op; (op = Peek(text, ref pos)) == '*' || op == '/';)
            {
                pos++;
                s = Make(op.ToString(), s, ParseUnary(text, ref pos));
            }
            return s;
        }

        private static Symbol ParseUnary(string text, ref int pos)
        {
            // A minus here is unary, since ParseSum takes binary minus. It wraps a whole
            // ParseUnary, so -x^2 is -(x^2). The exponent is again a ParseUnary, so 2^3^2 folds to
            // 2^9 = 512, and 2^-1 is allowed.
            if (Take('-', text, ref pos)) return Make("neg", ParseUnary(text, ref pos), null);
            Symbol s = ParsePrimary(text, ref pos);
            return Take('^', text, ref pos) ? Make("^", s, ParseUnary(text, ref pos)) : s;
        }

        private static Symbol ParsePrimary(string text, ref int pos)
        {
            Symbol s;
            if (Take('(', text, ref pos))
            {
                s = ParseSum(text, ref pos);
                if (!Take(')', text, ref pos)) throw new FormatException("Missing ')' at " + pos + " in \"" + text + "\".");
                return s;
            }
            // Take has already skipped whitespace, so the anchored match starts at the next token;
            // numbers are tried before names.
            Match m = NumberToken.Match(text, pos);
            if (m.Success)
            {
                pos += m.Length;
                return double.Parse(m.Value, CultureInfo.InvariantCulture);
            }
            m = NameToken.Match(text, pos);
            if (!m.Success) throw new FormatException("Expected a number, name or '(' at " + pos + " in \"" + text + "\".");
            pos += m.Length;
            if (m.Value == "_e") return Math.E;
            // exp or ln counts as a function only when "(" follows; otherwise it is an ordinary
            // variable name. The argument is read by ParsePrimary, which handles the brackets.
            if ((m.Value == "exp" || m.Value == "ln") && Peek(text, ref pos) == '(')
                return Make(m.Value, ParsePrimary(text, ref pos), null);
            return new Symbol("var", null, null) { _name = m.Value };
        }
    }

    public static class Sym
    {
        /// <summary>
        /// The partial derivative of f with respect to each named variable.
        /// </summary>
        public static Symbol[] Gradient(Symbol f, string[] vars)
        {
            return Array.ConvertAll(vars, v => f.Derivative(v));
        }
    }
}
