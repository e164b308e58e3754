// Stand-in for the host program (SMath Studio): expression trees and the parser of infix text into
// postfix terms. Worked out from what src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMath.Manager
{
    /// <summary>An expression tree node: a term with its operands.</summary>
    public class Entry
    {
        public string Text;
        public TermType Type;
        public int ArgsCount;
        public Entry[] Items;

        /// <summary>Builds the tree from terms in postfix order; each term takes its ArgsCount operands.</summary>
        public static Entry Create(IEnumerable<Term> terms)
        {
            var stack = new Stack<Entry>();
            foreach (var term in terms)
            {
                if (stack.Count < term.ArgsCount)
                    throw new MathException(Errors.SyntaxError);
                var items = new Entry[term.ArgsCount];
                for (int i = items.Length - 1; i >= 0; i--)
                    items[i] = stack.Pop();
                stack.Push(new Entry { Text = term.Text, Type = term.Type, ArgsCount = term.ArgsCount, Items = items });
            }
            if (stack.Count != 1)
                throw new MathException(Errors.SyntaxError);
            return stack.Pop();
        }

        public List<Term> ToTermsList()
        {
            var terms = new List<Term>();
            foreach (var item in Items)
                terms.AddRange(item.ToTermsList());
            terms.Add(new Term(Text, Type, ArgsCount));
            return terms;
        }
    }

    public static class Expression
    {
        /// <summary>The postfix terms of each operand of terms[index], left operand first.</summary>
        public static Term[][] Split(Term[] terms, int index)
        {
            var operands = new Term[terms[index].ArgsCount][];
            int end = index - 1;
            for (int i = operands.Length - 1; i >= 0; i--)
            {
                int start = end, needed = 1;
                for (; ; start--)
                {
                    needed += terms[start].ArgsCount - 1;
                    if (needed == 0)
                        break;
                }
                operands[i] = terms.Skip(start).Take(end - start + 1).ToArray();
                end = start - 1;
            }
            return operands;
        }
    }

    /// <summary>Parses infix text into postfix terms.</summary>
    public static class TermsConverter
    {
        // Binary operators by precedence, lowest first.
        private static readonly string[][] Levels = { new[] { ":=" }, new[] { "≡" }, new[] { "+", "-" }, new[] { "*", "/" } };

        public static Term[] ToTerms(string text)
        {
            var parser = new Parser(text);
            parser.ParseLevel(0);
            if (parser.Position != text.Length)
                throw new MathException(Errors.SyntaxError);
            return parser.Output.ToArray();
        }

        private class Parser
        {
            private readonly string text;
            public int Position;
            public readonly List<Term> Output = new List<Term>();

            public Parser(string text) { this.text = text; }

            private char Current { get { return Position < text.Length ? text[Position] : '\0'; } }

            private void SkipSpaces()
            {
                while (Current == ' ')
                    Position++;
            }

            private bool Take(string token)
            {
                SkipSpaces();
                if (string.CompareOrdinal(text, Position, token, 0, token.Length) != 0)
                    return false;
                Position += token.Length;
                return true;
            }

            private void Expect(string token)
            {
                if (!Take(token))
                    throw new MathException(Errors.SyntaxError);
            }

            public void ParseLevel(int level)
            {
                if (level == Levels.Length)
                {
                    ParseUnary();
                    return;
                }
                ParseLevel(level + 1);
                for (string op = Next(level); op != null; op = Next(level))
                {
                    ParseLevel(level + 1);
                    Output.Add(new Term(op, TermType.Operator, 2));
                }
            }

            private string Next(int level)
            {
                return Levels[level].FirstOrDefault(Take);
            }

            private void ParseUnary()
            {
                if (Take("-"))
                {
                    ParseUnary();
                    Output.Add(new Term("-", TermType.Operator, 1));
                    return;
                }
                ParsePrimary();
                if (Take("^"))
                {
                    ParseUnary();
                    Output.Add(new Term("^", TermType.Operator, 2));
                }
            }

            private void ParsePrimary()
            {
                SkipSpaces();
                int start = Position;
                if (Take("("))
                {
                    ParseLevel(0);
                    Expect(")");
                    Output.Add(new Term("(", TermType.Bracket, 1));
                }
                else if (Current == '"')
                {
                    int close = text.IndexOf('"', Position + 1);
                    if (close < 0)
                        throw new MathException(Errors.SyntaxError);
                    Position = close + 1;
                    Output.Add(new Term(text.Substring(start, Position - start), TermType.Operand, 0));
                }
                else if (char.IsDigit(Current))
                {
                    while (char.IsDigit(Current) || Current == '.')
                        Position++;
                    Output.Add(new Term(text.Substring(start, Position - start), TermType.Operand, 0));
                }
                else if (char.IsLetter(Current))
                {
                    while (char.IsLetterOrDigit(Current) || Current == '_')
                        Position++;
                    string name = text.Substring(start, Position - start);
                    if (!Take("("))
                    {
                        Output.Add(new Term(name, TermType.Operand, 0));
                        return;
                    }
                    int count = 0;
                    do
                    {
                        ParseLevel(0);
                        count++;
                    } while (Take(","));
                    Expect(")");
                    Output.Add(new Term(name, TermType.Function, count));
                }
                else
                    throw new MathException(Errors.SyntaxError);
            }
        }
    }
}
