/*
 * Checks the lexer's SyntaxToken type through xUnit tests. KINDS is the reference list of token
 * kinds, and three tests use it. SelfTest ties it to the SyntaxKind enum, Simple runs once per
 * entry through TEST_KINDS, and ToSourceTests checks the fixed-text kinds against a table of
 * expected source text. Together the tests pin down which constructor each kind accepts, which of
 * the Number and String accessors throw, and the exact format of ToSource and ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Dyn.Lexer;
using Xunit;

namespace tests.Lexer {
    public static class SyntaxTokenUnitTests {
        /// <summary>
        /// Must hold every SyntaxKind value: SelfTest fails when the enum gains or loses a member
        /// without this array being updated, and each entry also becomes one case of the Simple
        /// theory.
        /// </summary>
        public static readonly SyntaxKind[] KINDS = {
            SyntaxKind.EndOfSource,
            SyntaxKind.EndOfLine,
            SyntaxKind.Comment,
            SyntaxKind.Identifier,
            SyntaxKind.NonTerminalIdentifier,
            SyntaxKind.Number,
            SyntaxKind.Assignment,
            SyntaxKind.LogicalEqual,
            SyntaxKind.Same,
            SyntaxKind.Add,
            SyntaxKind.Subtract,
            SyntaxKind.Multiply,
            SyntaxKind.Divide,
            SyntaxKind.LessThan,
            SyntaxKind.GreaterThan,
            SyntaxKind.LessThanEqual,
            SyntaxKind.GreaterThanEqual,
            SyntaxKind.Mod,
            SyntaxKind.LogicalAnd,
            SyntaxKind.LogicalOr,
            SyntaxKind.OpenParen,
            SyntaxKind.CloseParen,
            SyntaxKind.OpenBracket,
            SyntaxKind.CloseBracket,
            SyntaxKind.OpenBrace,
            SyntaxKind.CloseBrace,
            SyntaxKind.At,
            SyntaxKind.Dot,
            SyntaxKind.Comma,
            SyntaxKind.Semicolon,
            SyntaxKind.QuestionMark,
            SyntaxKind.Exclamation,
            SyntaxKind.Colon,
            SyntaxKind.Apostrophe,
            SyntaxKind.Self,
            SyntaxKind.NewKeyword,
            SyntaxKind.IfKeyword,
            SyntaxKind.ThenKeyword,
            SyntaxKind.ElseKeyword,
            SyntaxKind.EndKeyword,
            SyntaxKind.WhileKeyword,
            SyntaxKind.DoKeyword,
            SyntaxKind.DoneKeyword,
            SyntaxKind.MethodKeyword,
            SyntaxKind.RenameKeyword,
            SyntaxKind.Null,
            SyntaxKind.ClassKeyword,
            SyntaxKind.IsA,
            SyntaxKind.True,
            SyntaxKind.False,
            SyntaxKind.RequiresKeyword,
            SyntaxKind.EnsuresKeyword,
            SyntaxKind.ForallKeyword,
            SyntaxKind.ExistsKeyword,
            SyntaxKind.InKeyword,
        };

        [Fact]
        public static void SelfTest() {
            var symbols = Utils.GetAllValuesEnum<SyntaxKind>();
            var tests = KINDS;
            AssertExtensions.SetEqual(symbols, tests, e => Enum.GetName(typeof(SyntaxKind), e));
        }

        [Fact]
        public static void EmptyConstructorIsEos() {
            // A default token must behave as end of source with empty source text. Its ToString is
            // just the span suffix, which shows that the default Span prints as 0:0, and neither
            // payload accessor may be read.
            var empty = default(SyntaxToken);
            Assert.Equal(SyntaxKind.EndOfSource, empty.Kind);
            Assert.Equal("", empty.ToSource());
            Assert.Equal(" (0:0)", empty.ToString());
            Assert.Throws<InvalidOperationException>(() => empty.Number);
            Assert.Throws<InvalidOperationException>(() => empty.String);
        }

        [Fact]
        public static void StringConstructorThrows() {
            // A kind that carries text must reject a null string with ArgumentNullException
            // instead of accepting it.
            Assert.Throws<ArgumentNullException>(
                () => new SyntaxToken(SyntaxKind.Identifier, default(Span), null));
        }

        /// <summary>
        /// Wraps each kind in a one-element object array, the row shape MemberData needs to feed
        /// Simple's single parameter.
        /// </summary>
        public static readonly IEnumerable<object[]> TEST_KINDS = 
            KINDS.Select(e => new object[] { e });
        [Theory]
        [MemberData(nameof(TEST_KINDS))]
        public static void Simple(SyntaxKind kind) {
            // Every ToString checked below ends with a space and the span in parentheses, the same
            // suffix ToSourceTests builds from default(Span).
            Func<Span, string> SPAN_CONV = span => $" ({span})";
            var SPAN = default(Span);
            switch (kind) {
                // These kinds carry text, Number included. For them the int constructor must
                // throw, ToSource returns the text, ToString is the kind name, a colon, the text
                // and the span suffix, and reading Number throws. For an Identifier with text abc
                // the expected string starts with "Identifier: abc".
                case SyntaxKind.Number:
                case SyntaxKind.Identifier:
                case SyntaxKind.NonTerminalIdentifier:
                case SyntaxKind.Comment:
                case SyntaxKind.StringLiteral:
                    Assert.Throws<InvalidOperationException>(() => new SyntaxToken(kind, SPAN, 0));
                    foreach (var str in Tokens.GetStringSamples(kind)) {
                        // The span length is set to the sample's length so each token covers
                        // exactly its own text.
                        var span = new Span(string.Empty, 0, 0, 0, str.Length);
                        var current = new SyntaxToken(kind, span, str);
                        Assert.Equal(span, current.Span);
                        Assert.Equal(kind, current.Kind);
                        Assert.Equal(str, current.ToSource());
                        Assert.Equal(
                            kind.ToString() + ": " + str.ToString() + SPAN_CONV(span),
                            current.ToString());
                        Assert.Equal(str, current.String);
                        Assert.Throws<InvalidOperationException>(() => current.Number);
                    }
                    break;
                // Integer carries an int, so the string constructor must throw and String throws.
                // Unlike the text kinds, its ToString has no kind name, only the number followed
                // by the span suffix.
                case SyntaxKind.Integer:
                    Assert.Throws<InvalidOperationException>(() => new SyntaxToken(kind, SPAN, ""));
                    foreach (var number in Tokens.GetIntSamples(kind)) {
                        var span = new Span(string.Empty, 0, 0, 0, number.ToString().Length);
                        var current = new SyntaxToken(kind, span, number);
                        Assert.Equal(span, current.Span);
                        Assert.Equal(kind, current.Kind);
                        Assert.Equal(number.ToString(), current.ToSource());
                        Assert.Equal(
                            number.ToString() + SPAN_CONV(span),
                            current.ToString());
                        Assert.Equal(number, current.Number);
                        Assert.Throws<InvalidOperationException>(() => current.String);
                    }
                    break;
                // Every other kind has fixed text and takes only a span, so both payload
                // constructors must throw. Its ToString must end with the span suffix without
                // naming the kind, and ToSourceTests shows it starts with the token's fixed text
                // instead.
                default:
                    Assert.Throws<InvalidOperationException>(() => new SyntaxToken(kind, SPAN, 0));
                    Assert.Throws<InvalidOperationException>(() => new SyntaxToken(kind, SPAN, ""));
                    var sp = new Span(string.Empty, 0, 0, 0, 13);
                    var cur = new SyntaxToken(kind, sp);
                    Assert.Equal(kind, cur.Kind);
                    Assert.Equal(sp, cur.Span);
                    Assert.EndsWith(SPAN_CONV(sp), cur.ToString());
                    Assert.DoesNotContain(kind.ToString(), cur.ToString());
                    Assert.Throws<InvalidOperationException>(() => cur.Number);
                    Assert.Throws<InvalidOperationException>(() => cur.String);
                    break;
            }
        }

        [Fact]
        public static void ToSourceTests() {

            Func<string, SyntaxKind, KeyValuePair<string, SyntaxKind>> MAKE = (k, v) =>
                new KeyValuePair<string, SyntaxKind>(k, v);
            // Maps each fixed-text kind to the exact string ToSource must return for it; kinds
            // carrying text or a number, and EndOfLine, are not listed.
            var SAMPLES = new KeyValuePair<string, SyntaxKind>[] {
                MAKE("", SyntaxKind.EndOfSource),
                MAKE("=", SyntaxKind.Assignment),
                MAKE("==", SyntaxKind.LogicalEqual),
                MAKE("===", SyntaxKind.Same),
                MAKE("+", SyntaxKind.Add),
                MAKE("-", SyntaxKind.Subtract),
                MAKE("*", SyntaxKind.Multiply),
                MAKE("/", SyntaxKind.Divide),
                MAKE("<", SyntaxKind.LessThan),
                MAKE(">", SyntaxKind.GreaterThan),
                MAKE("<=", SyntaxKind.LessThanEqual),
                MAKE(">=", SyntaxKind.GreaterThanEqual),
                MAKE("&&", SyntaxKind.LogicalAnd),
                MAKE("||", SyntaxKind.LogicalOr),
                MAKE("(", SyntaxKind.OpenParen),
                MAKE(")", SyntaxKind.CloseParen),
                MAKE("[", SyntaxKind.OpenBracket),
                MAKE("]", SyntaxKind.CloseBracket),
                MAKE("{", SyntaxKind.OpenBrace),
                MAKE("}", SyntaxKind.CloseBrace),
                MAKE("@", SyntaxKind.At),
                MAKE(".", SyntaxKind.Dot),
                MAKE(",", SyntaxKind.Comma),
                MAKE(";", SyntaxKind.Semicolon),
                MAKE("?", SyntaxKind.QuestionMark),
                MAKE("!", SyntaxKind.Exclamation),
                MAKE(":", SyntaxKind.Colon),
                MAKE("'", SyntaxKind.Apostrophe),
                MAKE("%", SyntaxKind.Mod),
                MAKE("self", SyntaxKind.Self),
                MAKE("new", SyntaxKind.NewKeyword),
                MAKE("if", SyntaxKind.IfKeyword),
                MAKE("then", SyntaxKind.ThenKeyword),
                MAKE("else", SyntaxKind.ElseKeyword),
                MAKE("end", SyntaxKind.EndKeyword),
                MAKE("while", SyntaxKind.WhileKeyword),
                MAKE("do", SyntaxKind.DoKeyword),
                MAKE("done", SyntaxKind.DoneKeyword),
                MAKE("method", SyntaxKind.MethodKeyword),
                MAKE("rename", SyntaxKind.RenameKeyword),
                MAKE("null", SyntaxKind.Null),
                MAKE("class", SyntaxKind.ClassKeyword),
                MAKE("requires", SyntaxKind.RequiresKeyword),
                MAKE("ensures", SyntaxKind.EnsuresKeyword),
                MAKE("forall", SyntaxKind.ForallKeyword),
                MAKE("exists", SyntaxKind.ExistsKeyword),
                MAKE("in", SyntaxKind.InKeyword),
                MAKE("is_a", SyntaxKind.IsA),
                MAKE("true", SyntaxKind.True),
                MAKE("false", SyntaxKind.False),
            };
            // Checks the table itself first: a sample whose kind is missing from KINDS fails here
            // before any token is built.
            Assert.All(SAMPLES, e =>Assert.Contains(e.Value, KINDS));
            Assert.All(SAMPLES, e => {
                var s = e.Key;
                var current = new SyntaxToken(e.Value, default(Span));
                Assert.Equal(s, current.ToSource());
            });
            // The expected ToString is the text plus this suffix, so Add gives "+ (0:0)" and
            // EndOfSource gives " (0:0)", matching EmptyConstructorIsEos.
            var postfix = " (" + default(Span) + ")";
            Assert.All(SAMPLES, e => {
                var s = e.Key + postfix;
                var current = new SyntaxToken(e.Value, default(Span));
                Assert.Equal(s, current.ToString());
            });
        }
    }
}
