// Stand-in for mXparser (not served): evaluates the expressions the app builds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace org.mariuszgromada.math.mxparser
{
    /// <summary>A parsed expression: 'n' number, 'v' name, 'o' operator, 'c' function call.</summary>
    internal sealed class Node
    {
        public char Kind;
        public string Name;
        public double Num;
        public Node[] Kids = new Node[0];
    }

    /// <summary>
    /// Recursive-descent parser and evaluator. Precedence, lowest first:
    ///   | || ~| (+)   (or, nor, xor)
    ///   &amp; &amp;&amp; ~&amp;        (and, nand)
    ///   = == != &lt;&gt; ~= &lt; &gt; &lt;= &gt;=
    ///   + -
    ///   * / #          (# is modulo)
    ///   unary - + ~    (~ is boolean not)
    ///   ^ ^^           (power, tetration; right associative)
    ///   postfix ! %    (factorial, percent)
    /// Booleans are 1/0; any non-zero value is true. NaN operands give NaN.
    /// </summary>
    internal sealed class Evaluator
    {
        private static readonly string[] Symbols =
        {
            "(+)", "~|", "~&", "~=", "&&", "||", "==", "!=", "<>", "<=", ">=", "^^",
            "+", "-", "*", "/", "#", "^", "!", "%", "(", ")", ",", "=", "<", ">", "&", "|", "~",
        };

        /// <summary>
        /// Only these eight constants resolve here; mXparser defines many more, and any other name
        /// fails Check in this stub.
        /// </summary>
        private static readonly Dictionary<string, double> Consts = new Dictionary<string, double>(StringComparer.Ordinal)
        {
            ["pi"] = Math.PI,
            ["e"] = Math.E,
            ["[phi]"] = (1 + Math.Sqrt(5)) / 2,   // golden ratio
            ["[PN]"] = 1.324717957244746,         // plastic number, real root of x^3 = x + 1
            ["[Om]"] = 0.5671432904097838,        // omega constant, W(1)
            ["[c]"] = 299792458,                  // speed of light, m/s
            ["[g]"] = 9.80665,                    // standard gravity, m/s^2
            ["[ly]"] = 9460730472580800,          // light year, m
        };

        /// <summary>
        /// Beside if, sum, prod, der and int, only these functions exist here; mXparser defines
        /// many others, such as sinh, and a call to one of them fails Check in this stub.
        /// </summary>
        private static readonly Dictionary<string, (int Min, int Max, Func<double[], double> F)> Funcs =
            new Dictionary<string, (int, int, Func<double[], double>)>(StringComparer.Ordinal)
        {
            ["sqrt"] = (1, 1, a => Math.Sqrt(a[0])),
            ["ln"] = (1, 1, a => Math.Log(a[0])),
            ["log2"] = (1, 1, a => Math.Log2(a[0])),
            ["log10"] = (1, 1, a => Math.Log10(a[0])),
            ["log"] = (2, 2, a => Math.Log(a[1]) / Math.Log(a[0])),   // log(base, x)
            ["exp"] = (1, 1, a => Math.Exp(a[0])),
            ["abs"] = (1, 1, a => Math.Abs(a[0])),
            ["not"] = (1, 1, a => B(a[0] == 0)),
            ["sgn"] = (1, 1, a => Math.Sign(a[0])),
            ["floor"] = (1, 1, a => Math.Floor(a[0])),
            ["ceil"] = (1, 1, a => Math.Ceiling(a[0])),
            ["rad"] = (1, 1, a => a[0] * Math.PI / 180),
            ["deg"] = (1, 1, a => a[0] * 180 / Math.PI),
            ["ispr"] = (1, 1, a => IsPrime(a[0])),
            ["isNaN"] = (1, 1, a => B(double.IsNaN(a[0]))),
            ["mod"] = (2, 2, a => a[0] % a[1]),
            ["sin"] = (1, 1, a => Math.Sin(a[0])),
            ["cos"] = (1, 1, a => Math.Cos(a[0])),
            ["tan"] = (1, 1, a => Math.Tan(a[0])),
            ["cot"] = (1, 1, a => 1 / Math.Tan(a[0])),
            ["sec"] = (1, 1, a => 1 / Math.Cos(a[0])),
            ["csc"] = (1, 1, a => 1 / Math.Sin(a[0])),
            ["asin"] = (1, 1, a => Math.Asin(a[0])),
            ["acos"] = (1, 1, a => Math.Acos(a[0])),
            ["atan"] = (1, 1, a => Math.Atan(a[0])),
            ["acot"] = (1, 1, a => Math.PI / 2 - Math.Atan(a[0])),    // range (0, pi)
            ["max"] = (1, int.MaxValue, a => a.Max()),
            ["min"] = (1, int.MaxValue, a => a.Min()),
            ["add"] = (1, int.MaxValue, a => a.Sum()),
            ["mean"] = (1, int.MaxValue, a => a.Average()),
            ["med"] = (1, int.MaxValue, Median),
            ["mode"] = (1, int.MaxValue, a => a.GroupBy(x => x).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).First().Key),
            ["var"] = (1, int.MaxValue, Variance),
            ["std"] = (1, int.MaxValue, a => Math.Sqrt(Variance(a))),
        };

        private readonly List<string> _toks = new List<string>();
        private int _p;

        public Evaluator(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int s = i;
                // Only decimal numbers with an optional exponent are read; mXparser's other
                // literal forms, such as hexadecimal h.FF, end in a FormatException here.
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                    if (i < text.Length && text[i] == '.') { i++; while (i < text.Length && char.IsDigit(text[i])) i++; }
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < text.Length && (text[j] == '+' || text[j] == '-')) j++;
                        if (j < text.Length && char.IsDigit(text[j])) { i = j; while (i < text.Length && char.IsDigit(text[i])) i++; }
                    }
                }
                else if (char.IsLetter(c))
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                }
                else if (c == '[')
                {
                    i = text.IndexOf(']', i);
                    if (i < 0) throw new FormatException("unclosed [");
                    i++;
                }
                else
                {
                    var sym = Symbols.FirstOrDefault(x => string.CompareOrdinal(text, i, x, 0, x.Length) == 0);
                    if (sym == null) throw new FormatException("bad character " + c);
                    i += sym.Length;
                }
                _toks.Add(text.Substring(s, i - s));
            }
        }

        public static bool IsName(string s) =>
            !string.IsNullOrEmpty(s) && char.IsLetter(s[0]) && s.All(ch => char.IsLetterOrDigit(ch) || ch == '_');

        // ---- parsing ----

        public Node ParseAll()
        {
            var n = Or();
            if (_p != _toks.Count) throw new FormatException("unexpected " + _toks[_p]);
            return n;
        }

        private string Peek => _p < _toks.Count ? _toks[_p] : null;

        private bool Accept(params string[] ops)
        {
            if (Peek != null && ops.Contains(Peek)) { _p++; return true; }
            return false;
        }

        private static Node Op(string op, params Node[] kids) => new Node { Kind = 'o', Name = op, Kids = kids };

        private Node Binary(Func<Node> next, params string[] ops)
        {
            var l = next();
            while (Accept(ops)) { var op = _toks[_p - 1]; l = Op(op, l, next()); }
            return l;
        }

        private Node Or() => Binary(And, "|", "||", "~|", "(+)");
        private Node And() => Binary(Cmp, "&", "&&", "~&");
        private Node Cmp() => Binary(Add, "=", "==", "!=", "<>", "~=", "<", ">", "<=", ">=");
        private Node Add() => Binary(Mul, "+", "-");
        private Node Mul() => Binary(Unary, "*", "/", "#");

        private Node Unary()
        {
            if (Accept("-")) return Op("neg", Unary());
            if (Accept("+")) return Unary();
            if (Accept("~")) return Op("~", Unary());
            return Pow();
        }

        private Node Pow()
        {
            var b = Postfix();
            if (Accept("^", "^^")) { var op = _toks[_p - 1]; return Op(op, b, Unary()); }
            return b;
        }

        private Node Postfix()
        {
            var x = Primary();
            while (Accept("!", "%")) x = Op(_toks[_p - 1], x);
            return x;
        }

        private Node Primary()
        {
            var t = Peek ?? throw new FormatException("unexpected end");
            _p++;
            if (char.IsDigit(t[0]) || t[0] == '.')
                return new Node { Kind = 'n', Num = double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture) };
            if (t == "(")
            {
                var inner = Or();
                if (!Accept(")")) throw new FormatException("missing )");
                return inner;
            }
            if (t[0] == '[') return new Node { Kind = 'v', Name = t };
            if (!char.IsLetter(t[0])) throw new FormatException("unexpected " + t);
            if (!Accept("(")) return new Node { Kind = 'v', Name = t };
            var args = new List<Node>();
            if (!Accept(")"))
            {
                do { args.Add(Or()); } while (Accept(","));
                if (!Accept(")")) throw new FormatException("missing )");
            }
            return new Node { Kind = 'c', Name = t, Kids = args.ToArray() };
        }

        // ---- checking: every name must be an argument, a constant or a bound index ----

        public static bool Check(Node n, HashSet<string> bound)
        {
            var k = n.Kids;
            switch (n.Kind)
            {
                case 'n': return true;
                case 'v': return bound.Contains(n.Name) || Consts.ContainsKey(n.Name);
                case 'o': return k.All(x => Check(x, bound));
            }
            bool All(params int[] idx) => idx.All(i => Check(k[i], bound));
            bool Body(int body, int index) => k[index].Kind == 'v' && IsName(k[index].Name)
                && Check(k[body], new HashSet<string>(bound, StringComparer.Ordinal) { k[index].Name });
            switch (n.Name)
            {
                case "if": return k.Length == 3 && All(0, 1, 2);
                case "sum":
                case "prod": return (k.Length == 4 || k.Length == 5) && Body(3, 0) && All(1, 2) && (k.Length == 4 || All(4));
                case "der": return (k.Length == 2 || k.Length == 3) && Body(0, 1) && (k.Length == 3 ? All(2) : bound.Contains(k[1].Name));
                case "int": return k.Length == 4 && Body(0, 1) && All(2, 3);
            }
            return Funcs.TryGetValue(n.Name, out var f) && k.Length >= f.Min && k.Length <= f.Max && k.All(x => Check(x, bound));
        }

        // ---- evaluation ----

        private static double B(bool c) => c ? 1 : 0;

        private static bool Eq(double a, double b) =>
            a == b || Math.Abs(a - b) <= 1e-14 * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));

        public static double Eval(Node n, Dictionary<string, double> v)
        {
            switch (n.Kind)
            {
                case 'n': return n.Num;
                case 'v': return v.TryGetValue(n.Name, out var x) ? x : Consts[n.Name];
                case 'o': return Operator(n, v);
                default: return Call(n, v);
            }
        }

        private static double Operator(Node n, Dictionary<string, double> v)
        {
            double a = Eval(n.Kids[0], v), b = n.Kids.Length > 1 ? Eval(n.Kids[1], v) : 0;
            switch (n.Name)
            {
                case "neg": return -a;
                case "+": return a + b;
                case "-": return a - b;
                case "*": return a * b;
                case "/": return b == 0 ? double.NaN : a / b;
                case "#": return a % b;
                case "^": return Math.Pow(a, b);
                case "^^": return Tetration(a, b);
                case "!": return Factorial(a);
                case "%": return a / 100;
            }
            if (double.IsNaN(a) || double.IsNaN(b)) return double.NaN;
            switch (n.Name)
            {
                case "~": return B(a == 0);
                case "=": case "==": return B(Eq(a, b));
                case "!=": case "<>": case "~=": return B(!Eq(a, b));
                case "<": return B(a < b && !Eq(a, b));
                case ">": return B(a > b && !Eq(a, b));
                case "<=": return B(a < b || Eq(a, b));
                case ">=": return B(a > b || Eq(a, b));
                case "&": case "&&": return B(a != 0 && b != 0);
                case "~&": return B(!(a != 0 && b != 0));
                case "|": case "||": return B(a != 0 || b != 0);
                case "~|": return B(!(a != 0 || b != 0));
                case "(+)": return B((a != 0) != (b != 0));
            }
            throw new InvalidOperationException(n.Name);
        }

        private static double Call(Node n, Dictionary<string, double> v)
        {
            var k = n.Kids;
            switch (n.Name)
            {
                case "if":
                {
                    double c = Eval(k[0], v);
                    return double.IsNaN(c) ? double.NaN : Eval(c != 0 ? k[1] : k[2], v);
                }
                case "sum":
                case "prod":
                {
                    // sum(i, from, to, expr[, step]): i runs from..to by step (default 1).
                    double from = Eval(k[1], v), to = Eval(k[2], v), step = k.Length == 5 ? Eval(k[4], v) : 1;
                    double count = Math.Floor((to - from) / step + 1e-9) + 1;
                    if (double.IsNaN(count) || double.IsInfinity(count) || step == 0 || count > 1e7) return double.NaN;
                    double acc = n.Name == "sum" ? 0 : 1;
                    for (long i = 0; i < count; i++)
                    {
                        double y = With(v, k[0].Name, from + i * step, k[3]);
                        acc = n.Name == "sum" ? acc + y : acc * y;
                    }
                    return acc;
                }
                case "der":
                {
                    // der(expr, x) at the current value of argument x, or der(expr, x, x0).
                    string name = k[1].Name;
                    double x0 = k.Length == 3 ? Eval(k[2], v) : v[name];
                    double h = 1e-3 * Math.Max(1, Math.Abs(x0));
                    double F(double t) => With(v, name, t, k[0]);
                    return (-F(x0 + 2 * h) + 8 * F(x0 + h) - 8 * F(x0 - h) + F(x0 - 2 * h)) / (12 * h);
                }
                case "int":
                {
                    // int(expr, x, a, b): composite Simpson rule.
                    double a = Eval(k[2], v), b = Eval(k[3], v);
                    if (double.IsNaN(a) || double.IsNaN(b) || double.IsInfinity(a) || double.IsInfinity(b)) return double.NaN;
                    const int N = 2000;
                    double h = (b - a) / N, s = 0;
                    for (int i = 0; i <= N; i++)
                        s += (i == 0 || i == N ? 1 : i % 2 == 1 ? 4 : 2) * With(v, k[1].Name, a + i * h, k[0]);
                    return s * h / 3;
                }
            }
            var args = k.Select(x => Eval(x, v)).ToArray();
            if (n.Name != "isNaN" && args.Any(double.IsNaN)) return double.NaN;
            return Funcs[n.Name].F(args);
        }

        private static double With(Dictionary<string, double> v, string name, double value, Node body)
        {
            bool had = v.TryGetValue(name, out var old);
            v[name] = value;
            try { return Eval(body, v); }
            finally { if (had) v[name] = old; else v.Remove(name); }
        }

        // ---- math helpers ----

        private static double Median(double[] a)
        {
            var s = a.OrderBy(x => x).ToArray();
            int m = s.Length / 2;
            return s.Length % 2 == 1 ? s[m] : (s[m - 1] + s[m]) / 2;
        }

        // Sample variance (n - 1); NaN for a single value.
        private static double Variance(double[] a)
        {
            if (a.Length < 2) return double.NaN;
            double mean = a.Average();
            return a.Sum(x => (x - mean) * (x - mean)) / (a.Length - 1);
        }

        private static double IsPrime(double x)
        {
            if (x < 2 || x != Math.Floor(x) || x > 9007199254740992) return 0;   // above 2^53 doubles are even
            if (x % 2 == 0) return B(x == 2);
            for (double d = 3; d * d <= x; d += 2) if (x % d == 0) return 0;
            return 1;
        }

        // n! for whole n; Gamma(n + 1) for fractional n; NaN for negative n.
        private static double Factorial(double n)
        {
            if (double.IsNaN(n) || n < 0) return double.NaN;
            if (n != Math.Floor(n)) return Gamma(n + 1);
            if (n > 170) return double.PositiveInfinity;
            double r = 1;
            for (int i = 2; i <= n; i++) r *= i;
            return r;
        }

        // Gamma for x > 0: shift x up to 15, then the Stirling series for ln Gamma.
        private static double Gamma(double x)
        {
            double shift = 1;
            for (; x < 15; x++) shift *= x;
            double lnG = (x - 0.5) * Math.Log(x) - x + 0.5 * Math.Log(2 * Math.PI)
                + 1 / (12 * x) - 1 / (360 * Math.Pow(x, 3)) + 1 / (1260 * Math.Pow(x, 5)) - 1 / (1680 * Math.Pow(x, 7));
            return Math.Exp(lnG) / shift;
        }

        // a^^n = a^(a^(...^a)) with n copies of a; n must be a whole number >= 0.
        private static double Tetration(double a, double n)
        {
            if (double.IsNaN(a) || double.IsNaN(n) || n < 0 || n != Math.Floor(n)) return double.NaN;
            double r = 1, prev = double.NaN;
            for (double k = 0; k < n && k < 1e6; k++)
            {
                double next = Math.Pow(a, r);
                if (next == r || double.IsInfinity(next) || double.IsNaN(next)) return next;   // fixed point or overflow
                if (next == prev) return (n - k - 1) % 2 == 0 ? next : r;                       // 2-cycle (e.g. a = 0)
                prev = r;
                r = next;
            }
            return r;
        }
    }
}
