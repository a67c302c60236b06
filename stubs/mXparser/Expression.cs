// Stand-in for mXparser (not served): evaluates the expressions the app builds.
using System;
using System.Collections.Generic;

namespace org.mariuszgromada.math.mxparser
{
    /// <summary>
    /// A named value defined as "name=expression", e.g. "x1=3.5". The right side is evaluated
    /// once, without arguments; when it is not a valid expression the value is NaN.
    /// </summary>
    public class Argument
    {
        internal readonly string Name;
        internal readonly double Value;

        public Argument(string argumentDefinitionString)
        {
            var s = argumentDefinitionString ?? string.Empty;
            int eq = s.IndexOf('=');
            Name = (eq < 0 ? s : s.Substring(0, eq)).Trim();
            Value = eq < 0 ? double.NaN : new Expression(s.Substring(eq + 1)).calculate();
        }
    }

    /// <summary>
    /// A math expression in mXparser syntax, optionally with arguments. calculate() returns the
    /// value, or NaN when the text is not valid, uses an unknown name, or cannot be computed.
    /// </summary>
    public class Expression
    {
        private readonly string _text;
        private readonly Argument[] _arguments;

        public Expression(string expressionString) : this(expressionString, new Argument[0]) { }

        public Expression(string expressionString, params Argument[] arguments)
        {
            _text = expressionString ?? string.Empty;
            _arguments = arguments ?? new Argument[0];
        }

        public double calculate()
        {
            try
            {
                var vars = new Dictionary<string, double>(StringComparer.Ordinal);
                foreach (var a in _arguments)
                {
                    if (a != null && Evaluator.IsName(a.Name)) { vars[a.Name] = a.Value; }
                }
                var root = new Evaluator(_text).ParseAll();
                if (!Evaluator.Check(root, new HashSet<string>(vars.Keys, StringComparer.Ordinal))) { return double.NaN; }
                return Evaluator.Eval(root, vars);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
