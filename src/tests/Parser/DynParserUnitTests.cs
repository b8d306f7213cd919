/*
 * Round-trip tests for the Dyn parser. Each test checks that the printer, lexer and parser agree,
 * in one of two directions. Fuzzed AST nodes are printed, re-tokenized and re-parsed. Sample token
 * streams are parsed, printed and parsed again. Both helpers compare tokens and nodes, and the
 * comparers ignore source locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Dyn.Ast;
using Dyn.Lexer;
using Dyn.Parser;
using Dyn.Diagnostics;
using tests.Ast;

namespace tests.Parser
{
    public static class DynParserUnitTests
    {
        [Theory,
         InlineData("class a {}"),
         InlineData("class a < b {}"),
         InlineData("class a < b { rename c d method e (f, g, h, i, j) { }}"),
        ]
        public static void TestClass(string source)
        {
            Assert.NotNull(Magic.Parse(Magic.Tokenize(source), true, parser => parser.ParseClass()));
        }

        /// <summary>
        /// Draws one seed from the master Random for each item and builds a fresh Random from it,
        /// so item i depends only on the seed and its position; for example, seed -100 with count
        /// 100 yields the same 100 nodes on every run.
        /// </summary>
        public static IEnumerable<T> Fuzzy<T>(this AstFuzzer fuzzer, int count, int seed)
        {
            var r = new Random(seed);
            for (var i = 0; i < count; ++i)
            {
                yield return fuzzer.Fuzzy<T>(new Random(r.Next()));
            }
        }

        /// <summary>
        /// Compares sequences element by element with the inner comparer, so order matters and
        /// nodes are matched ignoring locations.
        /// </summary>
        private class EnumerableEqualityComparer<T> : IEqualityComparer<IEnumerable<T>>
        {
            private readonly IEqualityComparer<T> _inner;

            public EnumerableEqualityComparer(IEqualityComparer<T> inner)
            {
                _inner = inner;
            }

            public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
            {
                return x.SequenceEqual(y, _inner);
            }

            public int GetHashCode(IEnumerable<T> obj)
            {
                // The hash is order-sensitive and agrees with SequenceEqual; for element hashes 1
                // then 2 it gives (13*127+1)*127+2 = 209806.
                return obj.Aggregate(13, (result, e) => result * 127 + _inner.GetHashCode(e));
            }
        }

        [Theory,
         InlineData(100),
         InlineData(200),
        ]
        public static void Random(int count)
        {
            // The seed is -count, so each InlineData value gets its own fixed, reproducible set of
            // fuzzed nodes.
            Assert.All(Fuzzy<DynProgramClassNode>(DynFuzzer.Programs, count, -count), element =>
                AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseClass(), Dyn.Ast.AstExtensions.IgnoreLocation));
            Assert.All(Fuzzy<DynProgramExpressionNode>(DynFuzzer.Programs, count, -count), element =>
                AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseProgramExpression(), Dyn.Ast.AstExtensions.IgnoreLocation));
            Assert.All(Fuzzy<DynAssertionExpressionNode>(DynFuzzer.Assertions, count, -count), element =>
                AssertPrinterLexerParser(element, DynNodeFormatter.ToSource, p => p.ParseAssertionExpression(), Dyn.Ast.AstExtensions.IgnoreLocation));
        }

        /// <summary>
        /// Starts from a node: it prints the node, tokenizes and parses the text, then prints the
        /// result again.
        /// </summary>
        public static void AssertPrinterLexerParser<T>(T node, Func<T, string> formatter, Func<DynParser, T> parser, IEqualityComparer<T> comparer)
        {
            var sourceText = formatter(node);
            var sourceToken = Magic.Tokenize(sourceText);
            var result = Magic.Parse(sourceToken, true, parser);
            var resultText = formatter(result);
            var resultToken = Magic.Tokenize(resultText);
            // Three checks must all hold: matching tokens, equal text up to whitespace, and
            // structurally equal nodes under the supplied comparer.
            AssertExtensions.TokensEqual(sourceToken, resultToken);
            Assert.Equal(Magic.NormalizeWhitespace(sourceText), Magic.NormalizeWhitespace(resultText));
            Assert.Equal(node, result, comparer);
        }

        /// <summary>
        /// Starts from tokens: it parses them, prints the node, re-tokenizes and re-parses; the
        /// printed tokens must equal the input tokens.
        /// </summary>
        public static void AssertLexerParserPrinter<T>(IEnumerable<SyntaxToken> sourceToken, Func<DynParser, T> parser, IEqualityComparer<T> comparer, Func<T, string> formatter)
        {
            var node = Magic.Parse(sourceToken, true, parser);
            var resultText = formatter(node);
            var resultToken = Magic.Tokenize(resultText);
            var result = Magic.Parse(resultToken, true, parser);
            AssertExtensions.TokensEqual(sourceToken, resultToken);
            Assert.Equal(node, result, comparer);
        }

        [Theory, MemberData("Valid", MemberType = typeof(SampleHelpers))]
        public static void SampleTests(Sample sample)
        {
            // Comment-to-assertion, while-invariant and simplify steps rewrite the sample tokens
            // first, and ToList materializes them because they are enumerated twice, once for
            // parsing and once for comparison.
            AssertLexerParserPrinter<IEnumerable<DynProgramClassNode>>(Magic.Simplify(Compatibility.AddWhileInvariant(Compatibility.TransformCommentToAssertion(Magic.Tokenize(sample)))).ToList(),
                                     p => Magic.ParseAll(p, q => q.ParseClass()).ToList(),
                                     new EnumerableEqualityComparer<DynProgramClassNode>(Dyn.Ast.AstExtensions.IgnoreLocation),
                                     e => Magic.FormatAll(e, DynNodeFormatter.ToSource));
        }
    }
}
