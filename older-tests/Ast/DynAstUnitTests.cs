/*
 * Fuzz tests for the syntax tree types. Trees are generated from the shared fuzzers and printed
 * with ToSource. One test checks that lexing the printed source yields no Bad tokens. The other
 * checks that the Normal comparer calls two trees equal exactly when their printed sources are
 * identical.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Dyn;
using Dyn.Ast;
using Dyn.Lexer;

namespace tests.Ast
{
    public static class DynAstUnitTests
    {
        /// <summary>
        /// Assert.All enumerates the lexer as SyntaxToken items, so the whole source is lexed and
        /// every token's kind is checked.
        /// </summary>
        private static void TestLexerParser<T>(AstFuzzer fuzzer, Random rnd, Func<T, String> formatter)
        {
            var prog = fuzzer.Fuzzy<T>(rnd);
            var source = formatter(prog);
            var lexer = new DynLexer("Random", source);

            Assert.All<SyntaxToken>(lexer, e => Assert.NotEqual(SyntaxKind.Bad, e.Kind));
        }

        /// <summary>
        /// Each case runs the check for 64, 96 and 128 trees of every listed node type.
        /// </summary>
        [Theory]
        [InlineData(1 << 6)]
        [InlineData(96)]
        [InlineData(1 << 7)]
        public static void RandomEqualityTest(int count)
        {
            TestRandomEquality<DynProgramClassNode>(
                DynFuzzer.Programs,
                count,
                AstExtensions.Normal,
                prog => prog.ToSource());

            TestRandomEquality<DynProgramMethodDeclarationNode>(
                DynFuzzer.Programs,
                count,
                AstExtensions.Normal,
                method => method.ToSource());

            TestRandomEquality<DynProgramStatementNode>(
                DynFuzzer.Programs,
                count,
                AstExtensions.Normal,
                stm => stm.ToSource());

            TestRandomEquality<DynAssertionExpressionNode>(
                DynFuzzer.Assertions,
                count,
                AstExtensions.Normal,
                ass => ass.ToSource());
        }

        /// <summary>
        /// Unlike ComparerTests, duplicate trees are kept here. Equal trees must then print to
        /// identical text, and trees with identical text must compare equal.
        /// </summary>
        private static void TestRandomEquality<T>(
            AstFuzzer fuzzer,
            Int32 count,
            IEqualityComparer<T> comparer,
            Func<T, String> formatter)
        {
            var programs = new System.Collections.Generic.List<T>();
            var sources = new System.Collections.Generic.List<String>();
            // Seeding with count makes each test case generate the same set of trees on every run.
            var rnd = new Random(count);
            for (var i = 0; i < count; i++)
            {
                var program = fuzzer.Fuzzy<T>(new Random(rnd.Next()));
                programs.Add(program);
                sources.Add(formatter(program));
            }

            var nullCmp = StringComparer.Ordinal;
            // Both indices run over every ordered pair, including i == j. For count 64 that is
            // 4096 comparisons, and the diagonal checks that each tree equals itself.
            for (var i = 0; i < count; i++)
            {
                for (var j = 0; j < count; j++)
                {
                    var isSame = nullCmp.Equals(sources[i], sources[j]);
                    var isEqual = comparer.Equals(programs[i], programs[j]);
                    // On failure the message gives both indices and both trees.
                    Assert.True(
                        isSame == isEqual,
                        String.Format("{0} vs. {1}:\n{2}\n{3}", i, j, programs[i], programs[j]));
                }
            }
        }

        /// <summary>
        /// Each loop uses seeds 0 to count − 1, so each node kind is lexed from 1024 or 2048 fixed
        /// random trees.
        /// </summary>
        [Theory]
        [InlineData(1 << 10)]
        [InlineData(1 << 11)]
        public static void RandomLexerTest(int count)
        {
            for (var i = 0; i < count; i++)
            {
                TestLexerParser<DynProgramClassNode>(DynFuzzer.Programs, new Random(i), cl => cl.ToSource());
            }
            for (var i = 0; i < count; i++)
            {
                TestLexerParser<DynAssertionExpressionNode>(DynFuzzer.Assertions, new Random(i), ass => ass.ToSource());
            }
            for (var i = 0; i < count; i++)
            {
                TestLexerParser<DynProgramExpressionNode>(DynFuzzer.Programs, new Random(i), ex => ex.ToSource());
            }
        }
    }
}
