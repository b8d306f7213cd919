/*
 * Tests that DynNodeFormatter.ToSource turns Dyn assertion and program syntax trees back into
 * source text, adding parentheses only where the grammar needs them. Some tests build trees
 * directly with the extension helpers in this class and compare the printed text; in these trees,
 * program operators become method-call nodes named through OperatorTranslation. Other tests
 * tokenize and parse a string with Magic and require the printed result to match it, by exact
 * text, by normalized whitespace or by AssertExtensions.SyntaxEqual. CalculateParenthesisRequired
 * models the parenthesis decision on packed precedence-and-associativity codes. TestDouble checks
 * that bare and parenthesized forms of one expression parse to equal trees when the parentheses
 * are redundant.
 */
using Dyn;
using Dyn.Ast;
using Dyn.Lexer;
using Dyn.Parser;
using System.Text;
using System.Collections.Generic;
using System;

namespace tests.Parser
{
	/// <summary>
	/// Static, which C# requires for the extension-method node builders declared below.
	/// </summary>
	public static class PrinterUnitTests
	{
		/// <summary>
		/// Reference-kind variable, which the formatter prints with a leading quote, as in the 'r
		/// of the Difficult expectations. Tests that want a plain r shadow this field with a local
		/// of kind Variable.
		/// </summary>
		static readonly DynAssertionExpressionNode r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.NodeReference, "r");
		/// <summary>
		/// Shared empty span for every node built in this class; tests that compare such trees with
		/// parsed ones use AstExtensions.IgnoreLocation.
		/// </summary>
		static readonly Span e = Span.Empty;
		static readonly DynAssertionExpressionNode n1 = new DynAssertionNumericNode(e, 1);
		static readonly DynAssertionExpressionNode n2 = new DynAssertionNumericNode(e, 2);
		static readonly DynAssertionExpressionNode n3 = new DynAssertionNumericNode(e, 3);
		/// <summary>
		/// Program-side leaf variables a to d, used by the program operator helpers and by Assign.
		/// </summary>
		static readonly DynProgramVariableNode a = new DynProgramVariableNode(e, DynProgramStatementNode.NodeKind.Variable, "a");
		static readonly DynProgramVariableNode b = new DynProgramVariableNode(e, DynProgramStatementNode.NodeKind.Variable, "b");
		static readonly DynProgramVariableNode c = new DynProgramVariableNode(e, DynProgramStatementNode.NodeKind.Variable, "c");
		static readonly DynProgramVariableNode d = new DynProgramVariableNode(e, DynProgramStatementNode.NodeKind.Variable, "d");

		/// <summary>
		/// Operand slot passed to CalculateParenthesisRequired: FIRST_HOLE is the first operand
		/// position of an operator, LAST_HOLE the last.
		/// </summary>
		const int FIRST_HOLE = 0;
		const int LAST_HOLE = 1;
		/// <summary>
		/// Associativity flags sit above the low 8 bits, which hold the precedence; a code is flag
		/// plus precedence, so LEFT_ASSOC + 1 = 513 means left-associative with precedence 1.
		/// </summary>
		const int LEFT_ASSOC = 512;
		const int RIGHT_ASSOC = 1024;

		/// <summary>
		/// Ordinal comparison, so OperatorPrecedence demands the printed text match character for
		/// character.
		/// </summary>
		static IEqualityComparer<string> CMP = StringComparer.Ordinal;

		/// <summary>
		/// Builds an instance-variable access on expression, printed as expression.@name.
		/// </summary>
		public static DynAssertionInstanceVariableNode InstanceVariable(this DynAssertionExpressionNode expression, string name)
		{
			return new DynAssertionInstanceVariableNode(e, expression, name);
		}

		/// <summary>
		/// Wraps first in a unary node; InstanceVariableNegation shows the printer binds it tighter
		/// than .@, so Neg(x).@r prints as !x.@r.
		/// </summary>
		public static DynAssertionExpressionNode Neg(this DynAssertionExpressionNode first)
		{
			return new DynAssertionUnaryNode(e, first);
		}

		/// <summary>
		/// Assertion &amp;&amp; is a binary node of kind And, unlike the program overload below.
		/// </summary>
		public static DynAssertionExpressionNode And(this DynAssertionExpressionNode first, DynAssertionExpressionNode second)
		{
			return new DynAssertionBinaryNode(e, DynAssertionExpressionNode.NodeKind.And, first, second);
		}

		/// <summary>
		/// Program operators have no binary node: a &amp;&amp; b becomes a method call on a, with
		/// the method name mapped from AndToken and b as the single argument, and the printer
		/// renders it back as infix.
		/// </summary>
		public static DynProgramExpressionNode And(this DynProgramExpressionNode first, DynProgramExpressionNode second)
		{
			return new DynProgramMethodCallNode(e, first, OperatorTranslation.KindToMethod(SyntaxKind.AndToken), Utilities.AsArray<DynProgramExpressionNode>(second));
		}

		[Xunit.Fact]
		public static void InstanceVariableNegation()
		{
			var r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Variable, "r");
			// rr is (!r).@r and nrr is !(r.@r); the trees differ, and the printer must add
			// parentheses only for nrr.
			var rr = InstanceVariable(Neg(r), "r");
			var nrr = Neg(InstanceVariable(r, "r"));
			Xunit.Assert.NotEqual(rr, nrr, AstExtensions.IgnoreLocation);
			Xunit.Assert.Equal("!r.@r", DynNodeFormatter.ToSource(rr));
			Xunit.Assert.Equal("!(r.@r)", DynNodeFormatter.ToSource(nrr));

			// Redundant parentheses around !r are dropped on printing, while those that put .@r
			// under the outer ! are kept.
			Xunit.Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!((!r).@r)"), true, p => p.ParseAssertionExpression())));
			Xunit.Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!r.@r)"), true, p => p.ParseAssertionExpression())));
			Xunit.Assert.Equal("!(!r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!((!r).@r)"), true, p => p.ParseAssertionExpression())));
			// Double negation over an access prints as !! followed by the parenthesized access;
			// the next row shows == binding looser than both negations.
			Xunit.Assert.Equal("!!(r.@r)", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!(r.@r))"), true, p => p.ParseAssertionExpression())));
			Xunit.Assert.Equal("!!(r.@r) == 1", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!(!(r.@r)) == 1"), true, p => p.ParseAssertionExpression())));
			// A numeric literal receiver such as 15 prints without parentheses before .@.
			Xunit.Assert.Equal("!15.@C2M", DynNodeFormatter.ToSource(Magic.Parse(Magic.Tokenize("!15.@C2M"), true, p => p.ParseAssertionExpression())));
		}

		[Xunit.Fact]
		public static void Difficult()
		{
			// Each pair holds the expected text as Key and the printed text as Value; Assert.All
			// checks every pair at the end.
			var pair = new Func<string, string, KeyValuePair<string, string>>((k, v) => new KeyValuePair<string, string>(k, v));
			// && and || print as one left-associative level: an operand in the last slot gets
			// parentheses, one in the first slot does not. The 'r rows use the reference-kind
			// field r.
			var data = Utilities.AsArray(
				pair("a && b && c && d", DynNodeFormatter.ToSource(And(And(And(a, b), c), d))),
				pair("a && (b && (c && d))", DynNodeFormatter.ToSource(And(a, And(b, And(c, d))))),

				pair("'r && 'r || ('r && 'r)", DynNodeFormatter.ToSource(Or(And(r, r), And(r, r)))),
				pair("'r && ('r && 'r)", DynNodeFormatter.ToSource(And(r, And(r, r)))),

				pair("a && b || (c && d)", DynNodeFormatter.ToSource(Or(And(a, b), And(c, d)))),
				pair("a && (b || (c && d))", DynNodeFormatter.ToSource(And(a, Or(b, And(c, d)))))
			);
			Xunit.Assert.All(data, e => Xunit.Assert.Equal(e.Key, e.Value));
		}

		[Xunit.Fact]
		public static void Simple()
		{
			// This local r of kind Variable shadows the field, so these expectations print a plain
			// r rather than 'r.
			DynAssertionVariableNode r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Variable, "r");

			var pair = new Func<string, string, KeyValuePair<string, string>>((k, v) => new KeyValuePair<string, string>(k, v));
			// Rows check that * binds tighter than +, and + tighter than ==. They also check that
			// right-nested assignments print without parentheses. For &&, + and -, only a
			// right-nested operand is parenthesized.
			var data = Utilities.AsArray(
				pair("r && r && r", DynNodeFormatter.ToSource(And(And(r, r), r))),
				pair("r == 1 + 2 * 3", DynNodeFormatter.ToSource(r.Equality(e, n1.Addition(e, n2.Multiplication(e, n3))))),
				pair("r == (1 + 2) * 3", DynNodeFormatter.ToSource(r.Equality(e, n1.Addition(e, n2).Multiplication(e, n3)))),
				pair("r == 1 * (2 + 3)", DynNodeFormatter.ToSource(r.Equality(e, n1.Multiplication(e, n2.Addition(e, n3))))),

				pair("a = b = c = d", DynNodeFormatter.ToSource(Assign(a, Assign(b, Assign(c, d))))),

				pair("a && (b && (c && d))", DynNodeFormatter.ToSource(And(a, And(b, And(c, d))))),
				pair("a && b && c && d", DynNodeFormatter.ToSource(And(And(And(a, b), c), d))),
				pair("a && (b && (c && d))", DynNodeFormatter.ToSource(And(a, And(b, And(c, d))))),

				pair("a + (b + (c + d))", DynNodeFormatter.ToSource(Add(a, Add(b, Add(c, d))))),
				pair("a + b + c + d", DynNodeFormatter.ToSource(Add(Add(Add(a, b), c), d))),
				pair("a + b == c + d", DynNodeFormatter.ToSource(Eq(Add(a, b), Add(c, d)))),
				pair("a + (b - c)", DynNodeFormatter.ToSource(Add(a, Sub(b, c)))),
				pair("a + b - c", DynNodeFormatter.ToSource(Sub(Add(a, b), c)))
			);
			Xunit.Assert.All(data, e => Xunit.Assert.Equal(e.Key, e.Value));
		}

		/// <summary>
		/// Program || is a method call mapped from OrToken, with the same shape as the program And.
		/// </summary>
		public static DynProgramExpressionNode Or(this DynProgramExpressionNode first, DynProgramExpressionNode second)
		{
			return new DynProgramMethodCallNode(e, first, OperatorTranslation.KindToMethod(SyntaxKind.OrToken), Utilities.AsArray<DynProgramExpressionNode>(second));
		}

		/// <summary>
		/// Assertion || is a binary node of kind Or.
		/// </summary>
		public static DynAssertionExpressionNode Or(this DynAssertionExpressionNode first, DynAssertionExpressionNode second)
		{
			return new DynAssertionBinaryNode(e, DynAssertionExpressionNode.NodeKind.Or, first, second);
		}

		/// <summary>
		/// A method call on first, named from PlusToken, with second as its sole argument; Sub and
		/// Eq below follow the same shape with MinusToken and EqualityToken.
		/// </summary>
		public static DynProgramExpressionNode Add(this DynProgramExpressionNode first, DynProgramExpressionNode second)
		{
			return new DynProgramMethodCallNode(e, first, OperatorTranslation.KindToMethod(SyntaxKind.PlusToken), Utilities.AsArray<DynProgramExpressionNode>(second));
		}

		public static DynProgramExpressionNode Sub(this DynProgramExpressionNode first, DynProgramExpressionNode second)
		{
			return new DynProgramMethodCallNode(e, first, OperatorTranslation.KindToMethod(SyntaxKind.MinusToken), Utilities.AsArray<DynProgramExpressionNode>(second));
		}

		public static DynProgramExpressionNode Eq(this DynProgramExpressionNode first, DynProgramExpressionNode second)
		{
			return new DynProgramMethodCallNode(e, first, OperatorTranslation.KindToMethod(SyntaxKind.EqualityToken), Utilities.AsArray<DynProgramExpressionNode>(second));
		}

		/// <summary>
		/// Assignment has its own node whose target must be a variable, so chains can only nest on
		/// the right, as in a = (b = c); Simple expects them printed without parentheses.
		/// </summary>
		public static DynProgramExpressionNode Assign(this DynProgramVariableNode variable, DynProgramExpressionNode expr)
		{
			return new DynProgramAssignmentNode(e, variable, expr);
		}

		[Xunit.Fact]
		public static void Negation()
		{
			// The same shapes as rr and nrr in InstanceVariableNegation, reached through the
			// parser: placing the parentheses differently in source must yield different trees.
			var f = Magic.Parse(Magic.Tokenize("(!a).@b"), true, p => p.ParseAssertionExpression());
			var k = Magic.Parse(Magic.Tokenize("!(a.@b)"), true, p => p.ParseAssertionExpression());
			Xunit.Assert.NotEqual(f, k, AstExtensions.IgnoreLocation);
		}

		[Xunit.Theory]
		[Xunit.InlineData("a = b = c = d")]
		[Xunit.InlineData("a + b + c + d")]
		[Xunit.InlineData("while a invariant true do b done")]
		[Xunit.InlineData("while while a invariant true do b done invariant true do while c invariant true do d done done")]
		[Xunit.InlineData("while a() invariant true do b(); c(@d) done")]
		[Xunit.InlineData("while a invariant true do @b done.c()")]
		[Xunit.InlineData("a")]
		[Xunit.InlineData("@a")]
		[Xunit.InlineData("@a.b().c().d(e(), f().g())")]
		[Xunit.InlineData("if if a then null; null end then null else null; null end")]
		[Xunit.InlineData("if if a then b end then if a then b end else if a then b end end")]
		[Xunit.InlineData("if if a then b else c end then if a then b else c end else if a then b else c end end")]
		[Xunit.InlineData("new a().b()")]
		[Xunit.InlineData("new a(b()).c().d()")]
		[Xunit.InlineData("while i < 5 invariant true do 0 done")]
		[Xunit.InlineData("r == 1 + 2 * 3")]
		[Xunit.InlineData("r == (1 + 2) * 3")]
		[Xunit.InlineData("r == 1 * (2 + 3)")]
		[Xunit.InlineData("a + b == c + d")]
		[Xunit.InlineData("\"Hello World\"")]
		[Xunit.InlineData("\"\"")]
		[Xunit.InlineData("0")]
		[Xunit.InlineData("1")]
		[Xunit.InlineData("10")]
		[Xunit.InlineData("100")]
		[Xunit.InlineData("true")]
		[Xunit.InlineData("false")]
		[Xunit.InlineData("if if 1 then 2 end then 3 else 4 end")]
		[Xunit.InlineData("1 + while a invariant true do b done")]
		[Xunit.InlineData("while a invariant true do b done + 1")]
		[Xunit.InlineData("a(while b invariant true do c done)")]
		[Xunit.InlineData("while 3 * 4 invariant true do c done")]
		[Xunit.InlineData("1 + a()")]
		[Xunit.InlineData("2 * b()")]
		[Xunit.InlineData("3 && c()")]
		[Xunit.InlineData("4 || d()")]
		[Xunit.InlineData("5 || d()")]
		[Xunit.InlineData("1 + @a")]
		[Xunit.InlineData("1 + @a.b()")]
		[Xunit.InlineData("1 + (b = 3)")]
		[Xunit.InlineData("c = 1 + (b = 3)")]
		[Xunit.InlineData("assert !(a.@b)")]
		[Xunit.InlineData("assert a || b && (c || d)")]
		[Xunit.InlineData("assert a && b || (c && d)")]
		public static void Complex(string expected)
		{

			// Each input is already in printed form, so parse-then-print must reproduce it. It is
			// parsed as a whole program statement, which accepts while, if, new, assert and
			// literals.
			var actual = Magic.Parse(Magic.Tokenize(expected), true, p => p.ParseProgramStatement());
			AssertExtensions.SyntaxEqual(expected, DynNodeFormatter.ToSource(actual));
			// Whitespace is normalized on both sides before the exact comparison, so only layout
			// differences are tolerated.
			Xunit.Assert.Equal(Magic.NormalizeWhitespace(expected), Magic.NormalizeWhitespace(DynNodeFormatter.ToSource(actual)));
		}

		[Xunit.Theory]
		[Xunit.InlineData("a")]
		[Xunit.InlineData("a = a")]
		[Xunit.InlineData("a = 1 && 1")]
		[Xunit.InlineData("a = 1 || 1")]
		[Xunit.InlineData("a = 1 is_a? 1")]
		[Xunit.InlineData("a = 1 + 1")]
		[Xunit.InlineData("a = 1 - 1")]
		[Xunit.InlineData("a = 1 * 1")]
		[Xunit.InlineData("a = 1 / 1")]
		[Xunit.InlineData("a = 1 % 1")]
		[Xunit.InlineData("a = 1 > 1")]
		[Xunit.InlineData("a = 1 >= 1")]
		[Xunit.InlineData("a = 1 < 1")]
		[Xunit.InlineData("a = 1 <= 1")]
		[Xunit.InlineData("a = 1 == 1")]
		[Xunit.InlineData("a = 1 === 1")]
		public static void OperatorPrecedence(string expected)
		{
			// Each row puts an operator under =, which must print back without parentheses, so
			// every listed operator binds tighter than assignment.
			var actual = Magic.Parse(Magic.Tokenize(expected), true, p => p.ParseProgramExpression());
			Xunit.Assert.Equal<string>(expected, DynNodeFormatter.ToSource(actual), CMP);
			AssertExtensions.SyntaxEqual(expected, DynNodeFormatter.ToSource(actual));
		}

		/// <summary>
		/// Replaces length characters from start with replacement by removing them and then
		/// inserting at the same index. start and length must lie within source, or
		/// StringBuilder.Remove throws ArgumentOutOfRangeException.
		/// </summary>
		static string Replace(this string source, string replacement, int start, int length)
		{
			var builder = new System.Text.StringBuilder(source);
			builder.Remove(start, length);
			builder.Insert(start, replacement);
			return builder.ToString();
		}

		[Xunit.Fact]
		public static void TestCalculateParenthesisRequired()
		{
			// In these rows the inner code has the higher precedence (+1), so no parentheses are
			// needed in either slot, whatever the associativities.
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, LEFT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, RIGHT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, LEFT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, RIGHT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, LEFT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, RIGHT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, LEFT_ASSOC + 1, false);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, RIGHT_ASSOC + 1, false);

			// Here the outer precedence is higher than the inner one, so parentheses are needed in
			// every slot.
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, FIRST_HOLE, LEFT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, FIRST_HOLE, RIGHT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, FIRST_HOLE, LEFT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, FIRST_HOLE, RIGHT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, LAST_HOLE, LEFT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC + 1, LAST_HOLE, RIGHT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, LAST_HOLE, LEFT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC + 1, LAST_HOLE, RIGHT_ASSOC, true);

			// At equal precedence the outer associativity decides: left needs parentheses only in
			// the last slot, as in a - (b - c), and right only in the first slot.
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, FIRST_HOLE, LEFT_ASSOC, false);
			TestCalculateParenthesisRequiredCore(LEFT_ASSOC, LAST_HOLE, LEFT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, FIRST_HOLE, RIGHT_ASSOC, true);
			TestCalculateParenthesisRequiredCore(RIGHT_ASSOC, LAST_HOLE, RIGHT_ASSOC, false);
		}

		static void TestCalculateParenthesisRequiredCore(int primary, int index, int secondary, bool expectedRequiresParenthesis)
		{
			Xunit.Assert.Equal(expectedRequiresParenthesis, CalculateParenthesisRequired(primary, index, secondary));
		}

		/// <summary>
		/// Returns whether a child with code secondary, placed in slot index of an operator with
		/// code primary, needs parentheses.
		/// </summary>
		static bool CalculateParenthesisRequired(int primary, int index, int secondary)
		{
			// The low 8 bits (mask 255) are compared first; for example, primary 512 and secondary
			// 513 give 0 < 1, so the child binds tighter and the method returns false.
			if (((primary & ((1 << 8) - 1)) < (secondary & ((1 << 8) - 1)))) return false;
			// For example, primary 513 and secondary 1024 give 1 > 0, so the child binds looser
			// and needs parentheses.
			if (((primary & ((1 << 8) - 1)) > (secondary & ((1 << 8) - 1)))) return true;
			// At equal precedence only the flag bits of primary pick the rule; the child's
			// associativity is not consulted.
			switch (primary & ~((1 << 8) - 1))
			{
				case LEFT_ASSOC:
					return index == LAST_HOLE;
				case RIGHT_ASSOC:
					return index == FIRST_HOLE;
				default:
					// At equal precedence, a primary with both flags or neither (for example 0 or
					// 1536) throws.
					throw new Exception();
			}
		}

		/// <summary>
		/// Each line of the table given to DoubleSource is a letter, a colon and comma-separated
		/// forms, and the final argument names the placeholder used in them. Each row supplies the
		/// bare text, the parenthesized text and whether the parentheses are needed.
		/// </summary>
		[Xunit.Theory]
		[Xunit.MemberData("DoubleSource", @"
R: y = x
L: x && x, x || b
R: x == x, x === x
L: x < x, x <= x, x > x, x >= x
L: x is_a? y
L: x + x, x - x
L: x * x, x / x, x % x
L: x.y()", "x")]
		public static void DoubleProgram(string without, string with, bool requiresParenthesis)
		{
			TestDouble(without, with, p => p.ParseProgramExpression(), DynNodeFormatter.ToSource, requiresParenthesis);
		}

		/// <summary>
		/// The same check for the assertion grammar, which adds quantifiers, implies, in and unary
		/// !.
		/// </summary>
		[Xunit.Theory]
		[Xunit.MemberData("DoubleSource", @"
R: exists 'y : y. blank, forall 'y : y. blank
L: blank && blank, blank || blank, blank implies blank
R: blank == blank
L: blank < blank, blank <= blank, blank > blank, blank >= blank
L: blank + blank, blank - blank
L: blank * blank, blank / blank, blank % blank
L: blank.@y
L: blank in {y}
R: !blank", "blank")]
		public static void DoubleAssertion(string without, string with, bool requiresParenthesis)
		{
			TestDouble(without, with, p => p.ParseAssertionExpression(), DynNodeFormatter.ToSource, requiresParenthesis);
		}

		/// <summary>
		/// Parses source, prints it, and requires the print to equal expected after whitespace
		/// normalization and under SyntaxEqual; returns the parsed node for further checks.
		/// </summary>
		static T TestDoubleCore<T>(string expected, string source, Func<DynParser, T> parser, Func<T, string> formatter)
		{
			var node = Magic.Parse(Magic.Tokenize(source), true, parser);
			var actual = formatter(node);
			Xunit.Assert.Equal(Magic.NormalizeWhitespace(expected), Magic.NormalizeWhitespace(actual));
			AssertExtensions.SyntaxEqual(expected, actual);
			return node;
		}

		static void TestDouble<T>(string without, string with, Func<DynParser, T> parser, Func<T, string> formatter, bool requiresParenthesis)
		{
			T expected = default(T), actual = expected;
			Exception error1 = null, error2 = null;
			// Parse failures are caught and stored instead of thrown, so both strings are
			// attempted before any assertion runs.
			try {
				expected = Magic.Parse(Magic.Tokenize(without), true, parser);
			} catch (Exception e) {
				error1 = e;
			}
			try {
				actual = Magic.Parse(Magic.Tokenize(with), true, parser);
			} catch(Exception e) {
				error2 = e;
			}
			// When parentheses are required, the two strings mean different trees, so only the
			// parenthesized form is checked to print back unchanged.
			if (requiresParenthesis) {
				Xunit.Assert.Equal(with, formatter(actual));
				return;
			}
			// Otherwise both forms must parse without error and print as the bare form, and the
			// two trees must match.
			Xunit.Assert.Equal(without, formatter(expected));
			Xunit.Assert.Equal(without, formatter(actual));
			Xunit.Assert.Null(error1);
			Xunit.Assert.Null(error2);
			Xunit.Assert.Equal(formatter(expected), formatter(actual));
			// The trees are compared ignoring location because the parenthesized source shifts the
			// spans.
			Xunit.Assert.Equal(expected, actual, Utils.As<IEqualityComparer<T>>(AstExtensions.IgnoreLocation));
		}
	}
}
