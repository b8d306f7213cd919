/*
 * Checks that DynNodeFormatter.ToSource prints source text that parses back to the same tree, with
 * parentheses exactly where precedence and associativity need them. Fixed cases either build trees
 * by hand through the extension helpers below or parse strings through Magic.Tokenize and
 * Magic.Parse, and then compare the printed text. DoubleSource reads a precedence table and nests
 * every operator template inside every other one. CalculateParenthesisRequired predicts whether
 * the inner operator needs parentheses, and TestDouble checks the printer against that prediction.
 * Hand-built nodes carry Span.Empty, and tree comparisons use AstExtensions.IgnoreLocation, so
 * only structure counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Xunit;
using System.Text.RegularExpressions;

using Dyn;
using Dyn.Ast;
using Dyn.Lexer;
using Dyn.Parser;

namespace tests.Parser
{
    public static class PrinterUnitTests
    {
        [Fact]
        public static void InstanceVariableNegation()
        {
            // The ProgramVariable kind prints as a bare "r". The AssertionVariable field of the
            // same name below prints as "'r".
            var r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, "r");

            // lhs is (!r).@r and rhs is !(r.@r): the same parts nested differently, so the trees
            // must differ even though both spans are empty.
            var lhs = r.Neg().InstanceVariable("r");
            var rhs = r.InstanceVariable("r").Neg();

            Assert.NotEqual(lhs, rhs, AstExtensions.IgnoreLocation);

            // Negation binds tighter than .@, so (!r).@r prints with no parentheses while !(r.@r)
            // keeps them.
            Assert.Equal("!r.@r", DynNodeFormatter.ToSource(lhs));
            Assert.Equal("!(r.@r)", DynNodeFormatter.ToSource(rhs));

            // Redundant input parentheses are dropped: the inner (!r) loses its pair, and only the
            // pair around the .@ access stays.
            Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!((!r).@r)"), true, p => p.ParseAssertionExpression())));
            Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!r.@r)"), true, p => p.ParseAssertionExpression())));
            Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!((!r).@r)"), true, p => p.ParseAssertionExpression())));
            // A double negation of an access prints as !! plus one parenthesized access, and the
            // whole negation still binds tighter than ==, so nothing is added around it.
            Assert.Equal("!!(r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!(r.@r))"), true, p => p.ParseAssertionExpression())));
            Assert.Equal("!!(r.@r) == 1", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!(r.@r)) == 1"), true, p => p.ParseAssertionExpression())));

            // A numeric literal can be the receiver of an instance-variable access, and the text
            // round-trips unchanged.
            Assert.Equal("!15.@C2M", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!15.@C2M"), true, p => p.ParseAssertionExpression())));
        }

        [Fact]
        public static void MethodBodyMultiLine()
        {
            // Each statement of a body, branch or loop stands on its own indented line.
            var method = Magic.Parse(Magic.Tokenize("method m(a) { x = 1; if a then x = 2; x = 3 else x = 4 end; x }"), true, p => p.ParseMethodDeclaration());
            // Carriage returns are stripped so the comparison holds whatever newline sequence the
            // formatter emits. Each nesting level indents by three spaces.
            Assert.Equal("method m(a)\n{\n   x = 1;\n   if a then\n      x = 2;\n      x = 3\n   else\n      x = 4\n   end;\n   x\n}",
                DynNodeFormatter.ToSource(method).Replace("\r", string.Empty));
        }

        /// <summary>
        /// An assertion-kind variable, which prints with a leading apostrophe as 'r (see
        /// Difficult).
        /// </summary>
        private static readonly DynAssertionExpressionNode r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "r");

        /// <summary>
        /// Shared operands reused across the tests; each one is built with the empty span.
        /// </summary>
        private static readonly Span emptySpan = Span.Empty;
        private static readonly DynAssertionExpressionNode n1 = new DynAssertionNumericNode(emptySpan, 1);
        private static readonly DynAssertionExpressionNode n2 = new DynAssertionNumericNode(emptySpan, 2);
        private static readonly DynAssertionExpressionNode n3 = new DynAssertionNumericNode(emptySpan, 3);
        private static readonly DynProgramVariableNode a = new DynProgramVariableNode(emptySpan, DynProgramStatementNode.NodeKind.Variable, "a");
        private static readonly DynProgramVariableNode b = new DynProgramVariableNode(emptySpan, DynProgramStatementNode.NodeKind.Variable, "b");
        private static readonly DynProgramVariableNode c = new DynProgramVariableNode(emptySpan, DynProgramStatementNode.NodeKind.Variable, "c");
        private static readonly DynProgramVariableNode d = new DynProgramVariableNode(emptySpan, DynProgramStatementNode.NodeKind.Variable, "d");

        /// <summary>
        /// Ordinal comparison makes OperatorPrecedence require the exact characters, spacing
        /// included.
        /// </summary>
        static IEqualityComparer<string> CMP = StringComparer.Ordinal;

        [Fact]
        public static void Difficult()
        {
            // __ pairs the expected text (Key) with the printed tree (Value), so Assert.All can
            // check each row and report the one that fails.
            Func<string, string, KeyValuePair<string, string>> __ = (k, v) => new KeyValuePair<string, string>(k, v);

            // Left-nested chains print flat and right-nested ones keep their parentheses, so &&
            // and || print as left-associative. The right operand of || after && also keeps
            // parentheses, because both operators share one level in the DoubleProgram table.
            Assert.All(Dyn.Utilities.AsArray(new[] {
                __("a && b && c && d", a.And(b).And(c).And(d).ToSource()),
                __("a && (b && (c && d))", a.And(b.And(c.And(d))).ToSource()),

                __("'r && 'r || ('r && 'r)", r.And(r).Or(r.And(r)).ToSource()),
                __("'r && ('r && 'r)", r.And(r.And(r)).ToSource()),

                __("a && b || (c && d)", a.And(b).Or(c.And(d)).ToSource()),
                __("a && (b || (c && d))", a.And(b.Or(c.And(d))).ToSource())
            }), e => Assert.Equal(e.Key, e.Value));
        }

        [Fact]
        public static void Simple()
        {
            // Shadows the field r with the ProgramVariable kind, so the expected strings use a
            // plain r.
            var r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, "r");

            Func<string, string, KeyValuePair<string, string>> __ = (k, v) => new KeyValuePair<string, string>(k, v);

            // * stays above +, so 1 + 2 * 3 needs no parentheses while (1 + 2) * 3 does.
            // Assignment is right-associative, so a = b = c = d prints flat. + and - share a
            // level, so only the right-nested a + (b - c) keeps parentheses.
            Assert.All(Dyn.Utilities.AsArray(new[] {
                __("r && r && r", r.And(r).And(r).ToSource()),
                __("r == 1 + 2 * 3", r.Equality(emptySpan, n1.Addition(emptySpan, n2.Multiplication(emptySpan, n3))).ToSource()),
                __("r == (1 + 2) * 3", r.Equality(emptySpan, n1.Addition(emptySpan, n2).Multiplication(emptySpan, n3)).ToSource()),
                __("r == 1 * (2 + 3)", r.Equality(emptySpan, n1.Multiplication(emptySpan, n2.Addition(emptySpan, n3))).ToSource()),

                __("a = b = c = d", a.Assign(b.Assign(c.Assign(d))).ToSource()),
                __("a && (b && (c && d))", a.And(b.And(c.And(d))).ToSource()),
                __("a && b && c && d", a.And(b).And(c).And(d).ToSource()),
                __("a && (b && (c && d))", a.And(b.And(c.And(d))).ToSource()),
                __("a + (b + (c + d))", a.Add(b.Add(c.Add(d))).ToSource()),
                __("a + b + c + d", a.Add(b).Add(c).Add(d).ToSource()),
                __("a + b == c + d", a.Add(b).Eq(c.Add(d)).ToSource()),
                __("a + (b - c)", a.Add(b.Sub(c)).ToSource()),
                __("a + b - c", a.Add(b).Sub(c).ToSource()),
            }), e => Assert.Equal(e.Key, e.Value));
        }    

        /// <summary>
        /// A program-level binary operator is modelled as a method call on the left operand: the
        /// method name comes from OperatorTranslation.KindToMethod and the right operand is the
        /// single argument. DebuggerHidden makes the debugger step over these builders.
        /// </summary>
        [DebuggerHidden]
        public static DynProgramExpressionNode And(this DynProgramExpressionNode first, DynProgramExpressionNode second)
        {
            return new DynProgramMethodCallNode(emptySpan, first, OperatorTranslation.KindToMethod(SyntaxKind.AndOperator), Dyn.Utilities.AsArray(second));
        }
        [DebuggerHidden]
        public static DynProgramExpressionNode Or(this DynProgramExpressionNode first, DynProgramExpressionNode second)
        {
            return new DynProgramMethodCallNode(emptySpan, first, OperatorTranslation.KindToMethod(SyntaxKind.OrOperator), Dyn.Utilities.AsArray(second));
        }
        /// <summary>
        /// Same shape as And, for addition. Sub and Eq below differ only in the operator kind.
        /// </summary>
        public static DynProgramExpressionNode Add(this DynProgramExpressionNode first, DynProgramExpressionNode second)
        {
            return new DynProgramMethodCallNode(emptySpan, first, OperatorTranslation.KindToMethod(SyntaxKind.AdditionOperator), Dyn.Utilities.AsArray(second));
        }
        public static DynProgramExpressionNode Sub(this DynProgramExpressionNode first, DynProgramExpressionNode second)
        {
            return new DynProgramMethodCallNode(emptySpan, first, OperatorTranslation.KindToMethod(SyntaxKind.SubtractionOperator), Dyn.Utilities.AsArray(second));
        }
        public static DynProgramExpressionNode Eq(this DynProgramExpressionNode first, DynProgramExpressionNode second)
        {
            return new DynProgramMethodCallNode(emptySpan, first, OperatorTranslation.KindToMethod(SyntaxKind.EqualityOperator), Dyn.Utilities.AsArray(second));
        }
        /// <summary>
        /// Assertion-level operators, unlike program ones, are a dedicated binary node that holds
        /// the kind and both operands.
        /// </summary>
        [DebuggerHidden]
        public static DynAssertionExpressionNode And(this DynAssertionExpressionNode first, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(emptySpan, DynAssertionExpressionNode.NodeKind.And, first, second);
        }
        [DebuggerHidden]
        public static DynAssertionExpressionNode Or(this DynAssertionExpressionNode first, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(emptySpan, DynAssertionExpressionNode.NodeKind.Or, first, second);
        }
        /// <summary>
        /// Assignment takes a variable node as its target, not an arbitrary expression.
        /// </summary>
        public static DynProgramExpressionNode Assign(this DynProgramVariableNode variable, DynProgramExpressionNode expr)
        {
            return new DynProgramAssignmentNode(emptySpan, variable, expr);
        }
        /// <summary>
        /// Wraps the operand in a unary node, which the tests above print with a leading !.
        /// </summary>
        [DebuggerHidden]
        public static DynAssertionExpressionNode Neg(this DynAssertionExpressionNode first)
        {
            return new DynAssertionUnaryNode(emptySpan, first);
        }
        /// <summary>
        /// Builds expression.@name, the instance-variable access used in the negation tests.
        /// </summary>
        [DebuggerHidden]
        public static DynAssertionInstanceVariableNode InstanceVariable(this DynAssertionExpressionNode expression, string name)
        {
            return new DynAssertionInstanceVariableNode(emptySpan, expression, name);
        }

        [Fact]
        public static void Negation()
        {
            // Same parts, different parentheses: m1 negates before the access and m2 after it, so
            // the parser must keep the two apart.
            var m1 = Magic.Parse(Magic.Tokenize("(!a).@b"), true, p => p.ParseAssertionExpression());
            var m2 = Magic.Parse(Magic.Tokenize("!(a.@b)"), true, p => p.ParseAssertionExpression());

            Assert.NotEqual(m1, m2, AstExtensions.IgnoreLocation);
        }

        /// <summary>
        /// Each string must survive parse then print, meaning the printed output has the same
        /// syntax and differs at most in whitespace.
        /// </summary>
        [Theory]
        [InlineData("a = b = c = d")]
        [InlineData("a + b + c + d")]
        [InlineData("while a invariant true do b done")]
        [InlineData("while while a invariant true do b done invariant true do while c invariant true do d done done")]
        [InlineData("while a() invariant true do b(); c(@d) done")]
        [InlineData("while a invariant true do @b done.c()")]
        [InlineData("a")]
        [InlineData("@a")]
        [InlineData("@a.b().c().d(e(), f().g())")]
        [InlineData("if if a then null; null end then null else null; null end")]
        [InlineData("if if a then b end then if a then b end else if a then b end end")]
        [InlineData("if if a then b else c end then if a then b else c end else if a then b else c end end")]
        [InlineData("new a().b()")]
        [InlineData("new a(b()).c().d()")]
        [InlineData("while i < 5 invariant true do 0 done")]
        [InlineData("r == 1 + 2 * 3")]
        [InlineData("r == (1 + 2) * 3")]
        [InlineData("r == 1 * (2 + 3)")]
        [InlineData("a + b == c + d")]
        [InlineData("\"Hello World\"")]
        [InlineData("\"\"")]
        [InlineData("0")]
        [InlineData("1")]
        [InlineData("10")]
        [InlineData("100")]
        [InlineData("true")]
        [InlineData("false")]
        [InlineData("if if 1 then 2 end then 3 else 4 end")]
        [InlineData("1 + while a invariant true do b done")]
        [InlineData("while a invariant true do b done + 1")]
        [InlineData("a(while b invariant true do c done)")]
        [InlineData("while 3 * 4 invariant true do c done")]
        [InlineData("1 + a()")]
        [InlineData("2 * b()")]
        [InlineData("3 && c()")]
        [InlineData("4 || d()")]
        [InlineData("5 || d()")]
        [InlineData("1 + @a")]
        [InlineData("1 + @a.b()")]
        [InlineData("1 + (b = 3)")]
        [InlineData("c = 1 + (b = 3)")]
        [InlineData("assert !(a.@b)")]
        [InlineData("assert a || b && (c || d)")]
        [InlineData("assert a && b || (c && d)")]
        public static void Complex(string expected)
        {
            // Parsed as a full statement, so while, if, new and assert forms are accepted as well
            // as plain expressions.
            var m = Magic.Parse(Magic.Tokenize(expected), true, p => p.ParseProgramStatement());

            // SyntaxEqual checks the syntax, and the normalized comparison below checks the text
            // apart from whitespace. Together they allow only layout differences, such as the line
            // breaks seen in MethodBodyMultiLine.
            AssertExtensions.SyntaxEqual(expected, DynNodeFormatter.ToSource(m));

            Assert.Equal(
                Magic.NormalizeWhitespace(expected), 
                Magic.NormalizeWhitespace(DynNodeFormatter.ToSource(m)));
        }

        /// <summary>
        /// One binary operator per row, each inside an assignment. The exact ordinal check means
        /// each operator must print with single spaces and with no parentheses on the right side,
        /// since assignment binds loosest.
        /// </summary>
        [Theory]
        [InlineData("a")]
        [InlineData("a = a")]
        [InlineData("a = 1 && 1")]
        [InlineData("a = 1 || 1")]
        [InlineData("a = 1 is_a? 1")]
        [InlineData("a = 1 + 1")]
        [InlineData("a = 1 - 1")]
        [InlineData("a = 1 * 1")]
        [InlineData("a = 1 / 1")]
        [InlineData("a = 1 % 1")]
        [InlineData("a = 1 > 1")]
        [InlineData("a = 1 >= 1")]
        [InlineData("a = 1 < 1")]
        [InlineData("a = 1 <= 1")]
        [InlineData("a = 1 == 1")]
        [InlineData("a = 1 === 1")]
        public static void OperatorPrecedence(string expected)
        {
            var m = Magic.Parse(Magic.Tokenize(expected), true, p => p.ParseProgramExpression());

            Assert.Equal(expected, DynNodeFormatter.ToSource(m), CMP);
            AssertExtensions.SyntaxEqual(expected, DynNodeFormatter.ToSource(m));
        }

        /// <summary>
        /// A four-argument overload, distinct from string.Replace: it removes length characters at
        /// start and inserts replacement there. Example: Replace("x + x", "(a)", 4, 1) gives "x +
        /// (a)".
        /// </summary>
        static string Replace(this string source, string replacement, int start, int length)
        {
            var builder = new StringBuilder(source);

            builder.Remove(start, length);
            builder.Insert(start, replacement);

            return builder.ToString();
        }
        /// <summary>
        /// An operator code packs associativity into the bits above the low byte and precedence
        /// into the low byte, so precedence must stay within 0..255. For example, LEFT_ASSOC | 6 is
        /// a left-associative operator of level 6.
        /// </summary>
        const int LEFT_ASSOC = 512;
        const int RIGHT_ASSOC = 1024;
        /// <summary>
        /// Which operand slot of the outer operator receives the inner expression.
        /// </summary>
        const int FIRST_HOLE = 0;
        const int LAST_HOLE = 1;

        [Fact]
        public static void TestCalculateParenthesisRequired()
        {
           // The inner operator is one level tighter than the outer one, so it is never
           // parenthesized, whatever the slot or associativity.
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, LEFT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, RIGHT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, LEFT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, RIGHT_ASSOC + 1, false);

           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, LEFT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, RIGHT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, LEFT_ASSOC + 1, false);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, RIGHT_ASSOC + 1, false);

           // The inner operator is one level looser, so it is always parenthesized.
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, FIRST_HOLE, LEFT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, FIRST_HOLE, RIGHT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, FIRST_HOLE, LEFT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, FIRST_HOLE, RIGHT_ASSOC, true);

           TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, LAST_HOLE, LEFT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, LAST_HOLE, RIGHT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, LAST_HOLE, LEFT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, LAST_HOLE, RIGHT_ASSOC, true);

           // Equal levels fall back on the outer operator's associativity: a left-associative one
           // needs parentheses only in its last slot, as in x - (x - x).
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, LEFT_ASSOC, false);
           TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, LEFT_ASSOC, true);

           // Right-associative is the mirror case, with parentheses only in the first slot.
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, RIGHT_ASSOC, true);
           TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, RIGHT_ASSOC, false);
        }

        static void TestCalculateParenthesisRequiredCore(int primary, int index, int secondary, bool expectedRequiresParenthesis)
        {
            Assert.Equal(expectedRequiresParenthesis, CalculateParenthesisRequired(primary, index, secondary));
        }

        /// <summary>
        /// Returns whether an inner operator (secondary) placed in slot index of an outer operator
        /// (primary) must be parenthesized. A higher precedence number binds tighter, and on a tie
        /// only primary's associativity is consulted. Example: primary LEFT_ASSOC|7 (*), secondary
        /// LEFT_ASSOC|6 (+), LAST_HOLE; 7 &gt; 6, so the result is true, giving x * (x + x).
        /// </summary>
        static bool CalculateParenthesisRequired(int primary, int index, int secondary)
        {
            if ((primary & 0xFF) < (secondary & 0xFF))
            {
                return false;
            }
            else if ((primary & 0xFF) > (secondary & 0xFF))
            {
                return true;
            }
            else
            {
                // Associativity bits that are not exactly one of the two flags match neither case
                // and reach the throw. This includes a precedence above 255 spilling past the low
                // byte, e.g. 256.
                switch (primary & ~0xFF)
                {
                    case LEFT_ASSOC: return index == LAST_HOLE;
                    case RIGHT_ASSOC: return index == FIRST_HOLE;
                }

                throw new Exception();
            }
        }

        /// <summary>
        /// Builds MemberData rows from a precedence table. The table has one line per level,
        /// loosest first, each prefixed R: for right-associative or any other two characters for
        /// left, followed by comma-separated templates in which holeVariable marks the operand
        /// slots. Every template is paired with every template, itself included, once per hole.
        /// Each row holds the text without parentheses, the text with them, and the predicted need.
        /// </summary>
        public static IEnumerable<object[]> DoubleSource(string data, string holeVariable)
        {
            // Word boundaries make only whole-word occurrences count as holes, so the hole name
            // inside a longer identifier is not replaced.
            var regex = new Regex("\\b" + Regex.Escape(holeVariable) + "\\b");

            var precedences = new Dictionary<string, int>(StringComparer.Ordinal);

            var precedence = 0;

            // RemoveEmptyEntries drops the blank entry created by the table's leading newline.
            // Lines shorter than two characters are skipped and do not use up a precedence level.
            foreach (var line in data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = line.Trim();

                if (trimmed.Length < 2)
                {
                    continue;
                }

                // Any line not starting with R: counts as left-associative. Substring(2) drops the
                // two-character prefix either way.
                var associativity = trimmed.StartsWith("R:") ? RIGHT_ASSOC : LEFT_ASSOC;

                // Levels are numbered from 1 in table order, so later lines bind tighter.
                precedence += 1;

                foreach (var expression in trimmed.Substring(2).Split(','))
                {
                    // A template that appears twice keeps the code from its last line.
                    precedences[expression.Trim()] = associativity | precedence;
                }
            }

            foreach (var primary in precedences)
            {
                foreach (var secondary in precedences)
                {
                    foreach (var match in regex.Matches(primary.Key).Cast<Match>())
                    {
                        // A hole at offset 0 is the first slot. Any other offset is treated as the
                        // last slot, which for a prefix form such as !blank is its only operand.
                        var index = match.Index == 0 ? FIRST_HOLE : LAST_HOLE;

                        // Both strings are built from the original template, so each row changes
                        // exactly one hole. Example: primary x * x, secondary x + x, hole at 4
                        // gives without = x * x + x and with = x * (x + x), required since 7 > 6.
                        var without = primary.Key.Replace(secondary.Key, match.Index, match.Length);
                        var with = primary.Key.Replace("(" + secondary.Key + ")", match.Index, match.Length);

                        yield return new object[] { without, with, CalculateParenthesisRequired(primary.Value, index, secondary.Value) };
                    }
                }
            }
        }

        /// <summary>
        /// Program table, from loosest to tightest: assignment, &amp;&amp;/||, ==/===, comparisons,
        /// is_a?, additive, multiplicative, method call. y is not the hole, so it is never
        /// replaced.
        /// </summary>
        [Theory]
        [MemberData("DoubleSource", "\nR: y = x\nL: x && x, x || x\nR: x == x, x === x\nL: x < x, x <= x, x > x, x >= x\nL: x is_a? y\nL: x + x, x - x\nL: x * x, x / x, x % x\nL: x.y()", "x")]
        public static void DoubleProgram(string without, string with, bool requiresParenthesis)
        {
            TestDouble(without, with, p => p.ParseProgramExpression(), DynNodeFormatter.ToSource, requiresParenthesis);
        }

        /// <summary>
        /// Assertion table with blank as the hole, quantifiers loosest and negation tightest. 'y, y
        /// and {y} are fixed text.
        /// </summary>
        [Theory]
        [MemberData("DoubleSource", "\nR: exists 'y : y. blank, forall 'y : y. blank\nL: blank && blank, blank || blank, blank implies blank\nR: blank == blank\nL: blank < blank, blank <= blank, blank > blank, blank >= blank\nL: blank + blank, blank - blank\nL: blank * blank, blank / blank, blank % blank\nL: blank.@y\nL: blank in {y}\nR: !blank", "blank")]
        public static void DoubleAssertion(string without, string with, bool requiresParenthesis)
        {
            TestDouble(without, with, p => p.ParseAssertionExpression(), DynNodeFormatter.ToSource, requiresParenthesis);
        }

        /// <summary>
        /// Parses source and prints it, requiring the result to match expected both apart from
        /// whitespace and by SyntaxEqual, then returns the tree.
        /// </summary>
        static T TestDoubleCore<T>(string expected, string source, Func<DynParser, T> parser, Func<T, string> formatter)
        {
            var m = Magic.Parse(Magic.Tokenize(source), true, parser);

            var result = formatter.Invoke(m);

            Assert.Equal(Magic.NormalizeWhitespace(expected), Magic.NormalizeWhitespace(result));
            AssertExtensions.SyntaxEqual(expected, result);

            return m;
        }

        /// <summary>
        /// When parentheses are required, only the parenthesized form is checked to print
        /// unchanged; the bare form may parse another way or throw, and that outcome is not
        /// asserted. Otherwise both forms must parse and both must print as the bare form. The two
        /// trees must also match ignoring location, which shows the parentheses were redundant.
        /// </summary>
        static void TestDouble<T>(string without, string with, 
            Func<DynParser, T> parser, Func<T, string> formatter, 
            bool requiresParenthesis)
        {
            T m1 = default(T), m2 = default(T);

            Exception e1 = null, e2 = null;

            // Parse failures are captured instead of thrown, so the branch below decides whether a
            // failure matters.
            try { m1 = Magic.Parse(Magic.Tokenize(without), true, parser); }
            catch (Exception e) { e1 = e; }

            try { m2 = Magic.Parse(Magic.Tokenize(with), true, parser); }
            catch (Exception e) { e2 = e; }

            if (requiresParenthesis)
            {
                Assert.Equal(with, formatter.Invoke(m2));
            }
            else
            {
                Assert.Equal(without, formatter.Invoke(m1));
                Assert.Equal(without, formatter.Invoke(m2));

                Assert.Null(e1);
                Assert.Null(e2);

                Assert.Equal(formatter.Invoke(m1), formatter.Invoke(m2));
                // The location-insensitive comparer is passed as IEqualityComparer<T>, so trees of
                // the generic type are compared by structure only.
                Assert.Equal(m1, m2, Utils.As<IEqualityComparer<T>>(AstExtensions.IgnoreLocation));
            }
        }
    }
}
