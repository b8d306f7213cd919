/*
 * Checks the Dyn parser through round trips between printing, tokenizing and parsing. Random
 * builds fuzzed class, program-expression and assertion nodes through Fuzzy and hands each to
 * AssertPrinterLexerParser, which prints, re-lexes and re-parses it. SampleTests sends the valid
 * sample files through a token pipeline into AssertLexerParserPrinter, which parses first and
 * prints afterwards. TestClass only checks that a few class sources parse to a non-null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dyn.Ast;
using Dyn.Lexer;
using Dyn.Parser;
using Xunit;

namespace tests
{
    namespace Parser
    {
        public static class DynParserUnitTests
        {
            /// <summary>
            /// Compares two sequences element by element, in order, with the inner comparer, so
            /// whole lists of parsed classes can be matched while the inner comparer decides per
            /// node what counts as equal.
            /// </summary>
            private class EnumerableEqualityComparer<T> : IEqualityComparer<IEnumerable<T>>
            {
                private readonly IEqualityComparer<T> _inner;

                public EnumerableEqualityComparer(IEqualityComparer<T> inner)
                    => _inner = inner;

                public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
                    => x.SequenceEqual(y, _inner);

                /// <summary>
                /// Folds the element hashes starting from 13 and multiplies by 127 before each
                /// addition, so order matters: an empty sequence hashes to 13, and a single element
                /// hashing to 5 gives 13 * 127 + 5 = 1656.
                /// </summary>
                public int GetHashCode(IEnumerable<T> obj)
                    => obj.Aggregate(13, (result, e) => (result * 127) + _inner.GetHashCode(e));
            }

            [Theory]
            [InlineData("class a {}")]
            [InlineData("class a < b {}")]
            [InlineData("class a < b { rename c d method e (f, g, h, i, j) { }}")]
            public static void TestClass(string source)
                => Assert.NotNull(Magic.Parse(Magic.Tokenize(source), true, p => p.ParseClass()));

            public static IEnumerable<T> Fuzzy<T>(tests.Ast.AstFuzzer fuzzer, int count, int seed)
            {
                // Each item gets its own Random seeded from this one, so an item's random stream
                // depends only on the seed and its position, not on how many draws earlier items
                // used.
                var seeder = new Random(seed);

                for (int i = 0; i < count; ++i)
                    yield return fuzzer.Fuzzy<T>(new Random(seeder.Next()));
            }

            [Theory]
            [InlineData(100)]
            [InlineData(200)]
            public static void Random(int count)
            {
                // The seed is -count, so each InlineData case fuzzes a fixed, repeatable set of
                // nodes, and node comparison ignores locations.
                Assert.All(Fuzzy<DynProgramClassNode>(tests.Ast.DynFuzzer.Programs, count, -count), element => AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseClass(), AstExtensions.IgnoreLocation));
                Assert.All(Fuzzy<DynProgramExpressionNode>(tests.Ast.DynFuzzer.Programs, count, -count), element => AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseProgramExpression(), AstExtensions.IgnoreLocation));
                Assert.All(Fuzzy<DynAssertionExpressionNode>(tests.Ast.DynFuzzer.Assertions, count, -count), element => AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseAssertionExpression(), AstExtensions.IgnoreLocation));
            }

            public static void AssertPrinterLexerParser<T>(T node, Func<T, string> formatter, Func<DynParser, T> parser, IEqualityComparer<T> comparer)
            {
                string printed = formatter(node);
                var retokenized = Magic.Tokenize(printed);
                var reparsed = Magic.Parse(retokenized, true, parser);
                string reprinted = formatter(reparsed);
                var reretokenized = Magic.Tokenize(reprinted);

                retokenized.TokensEqual(reretokenized);
                // Whitespace is normalized first, so the first and second printing may differ only
                // in layout; the node check then compares the original against its reparse.
                Assert.Equal(Magic.NormalizeWhitespace(printed), Magic.NormalizeWhitespace(reprinted));
                Assert.Equal(node, reparsed, comparer);
            }

            public static void AssertLexerParserPrinter<T>(IEnumerable<SyntaxToken> sourceToken, Func<DynParser, T> parser, IEqualityComparer<T> comparer, Func<T, string> formatter)
            {
                var parsed = Magic.Parse(sourceToken, true, parser);
                string printed = formatter(parsed);
                var retokenized = Magic.Tokenize(printed);
                var reparsed = Magic.Parse(retokenized, true, parser);

                sourceToken.TokensEqual(retokenized);
                Assert.Equal(parsed, reparsed, comparer);
            }

            [Theory]
            [MemberData("Valid", MemberType = typeof(SampleHelpers))]
            public static void SampleTests(Sample sample)
            {
                // Comment-to-assertion and while-invariant transforms, then simplification, run
                // before the round trip; ToList fixes the token list because
                // AssertLexerParserPrinter enumerates it twice, once to parse and once to compare
                // tokens.
                AssertLexerParserPrinter(
                    Magic.Simplify(Compatibility.AddWhileInvariant(Compatibility.TransformCommentToAssertion(Magic.Tokenize(sample)))).ToList(), 
                    p => Magic.ParseAll(p, q => q.ParseClass()).ToList(),
                    new EnumerableEqualityComparer<DynProgramClassNode>(AstExtensions.IgnoreLocation),
                    e => Magic.FormatAll(e, DynNodeFormatter.ToSource));
            }
        }
    }
}
