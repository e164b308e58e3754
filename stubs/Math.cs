// Stand-in for the host program (SMath Studio): the store of definitions and numeric evaluation.
// Worked out from what src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using SMath.Manager;
using SMath.Math.Numeric;

namespace SMath.Math
{
    public class Definition
    {
        public string Name;
        public Term[] Arguments;
        public Entry Result;
    }

    /// <summary>The definitions made so far in one evaluation, in order.</summary>
    public class Store
    {
        private readonly List<Definition> definitions = new List<Definition>();

        public int Count { get { return definitions.Count; } }

        public Definition this[int index] { get { return definitions[index]; } }

        public void AddDefinition(string name, Term[] arguments, Entry result)
        {
            definitions.Add(new Definition { Name = name, Arguments = arguments, Result = result });
        }
    }

    public static class Computation
    {
        public static TNumber NumericCalculation(Entry entry, Store store)
        {
            return new TNumber { obj = Calculate(entry, store, store.Count) };
        }

        // Names refer to the latest definition among the first 'visible' ones of the store.
        private static TDouble Calculate(Entry entry, Store store, int visible)
        {
            if (entry.Type == TermType.Operand)
            {
                double number;
                if (entry.Text.StartsWith("\""))
                    return new TDouble(double.NaN, entry.Text);
                if (double.TryParse(entry.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return new TDouble(number, entry.Text);
                for (int i = visible - 1; i >= 0; i--)
                    if (store[i].Name == entry.Text)
                        return Calculate(store[i].Result, store, i);
                throw new MathException(Errors.VariableNotDefined);
            }
            if (entry.Type == TermType.Bracket)
                return Calculate(entry.Items[0], store, visible);
            // Function terms, such as a call to sin, throw Errors.Unknown in this stub, and Apply
            // below knows only unary minus and the binary +, -, *, / and ^, whereas SMath Studio's
            // own numeric evaluation computes built-in functions as well.
            if (entry.Type != TermType.Operator)
                throw new MathException(Errors.Unknown);
            var operands = new double[entry.ArgsCount];
            for (int i = 0; i < operands.Length; i++)
            {
                var operand = Calculate(entry.Items[i], store, visible);
                if (operand.Text.StartsWith("\""))
                    throw new MathException(Errors.ArgumentMustBeNumber);
                operands[i] = operand.ToDouble();
            }
            return TDouble.FromValue(Apply(entry.Text, operands));
        }

        private static double Apply(string op, double[] operands)
        {
            if (operands.Length == 1 && op == "-")
                return -operands[0];
            if (operands.Length == 2)
                switch (op)
                {
                    case "+": return operands[0] + operands[1];
                    case "-": return operands[0] - operands[1];
                    case "*": return operands[0] * operands[1];
                    case "/": return operands[0] / operands[1];
                    case "^": return System.Math.Pow(operands[0], operands[1]);
                }
            throw new MathException(Errors.Unknown);
        }
    }
}

namespace SMath.Math.Numeric
{
    public class TNumber
    {
        public TDouble obj;
    }

    public class TDouble
    {
        private readonly double value;
        public readonly string Text;

        public TDouble(double value, string text) { this.value = value; Text = text; }

        public static TDouble FromValue(double value)
        {
            return new TDouble(value, value.ToString(CultureInfo.InvariantCulture));
        }

        public double ToDouble() { return value; }
    }
}
