/*
 * Checks that randomly generated AST nodes agree across two equality comparers and their formatted
 * source. For each node type, a seeded fuzzer draws nodes until `count` distinct ones are
 * collected. Each draw must be new under the Normal comparer exactly when it is new under
 * IgnoreLocation and when its source text is new. All collected nodes are then asserted pairwise
 * unequal. A separate fact checks that a hash set lookup finds an identifier token whose text
 * differs from the stored one only in case.
 */
namespace tests.Ast
{
    using Dyn.Ast;
    using Xunit;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Testing the AST nodes
    /// </summary>
    public static class ComparerTests
    {
        private const string FILE_NAME = "ComparerTests";

        /// <summary>
        /// Checks if random generated nodes are different in hash code and equality.
        /// </summary>
        [Theory]
        [InlineData(1, 32)]
        [InlineData(2, 64)]
        [InlineData(3, 128)]
        public static void RandomHashCodeEqualityTest(int seed, int count)
        {
            // Check equality / hash code for assertions
            RandomHashCodeEqualityTestInner<DynAssertionExpressionNode>(seed, count, DynFuzzer.Assertions, DynNodeFormatter.ToSource);
            RandomHashCodeEqualityTestInner<DynProgramClassNode>(seed, count, DynFuzzer.Programs, DynNodeFormatter.ToSource);
            RandomHashCodeEqualityTestInner<DynProgramExpressionNode>(seed, count, DynFuzzer.Programs, DynNodeFormatter.ToSource);
            RandomHashCodeEqualityTestInner<DynProgramStatementNode>(seed, count, DynFuzzer.Programs, DynNodeFormatter.ToSource);
            RandomHashCodeEqualityTestInner<DynHoareNode>(seed, count, DynFuzzer.Programs, DynNodeFormatter.ToSource);
        }

        [Fact]
        public static void TokenHashCodeFollowsEquality()
        {
            // Identifiers compare ignoring case, so their hash codes must agree as well.
            var span = new Dyn.Lexer.Span(FILE_NAME, 0, 0, 0, 2);
            var set = new HashSet<Dyn.Lexer.SyntaxToken> { new Dyn.Lexer.SyntaxToken(Dyn.Lexer.SyntaxKind.IdentifierKind, span, "Ab") };
            // Both tokens share one span and kind, so only the letter case of the text differs and
            // the lookup depends on hash code and equality agreeing.
            Assert.Contains(new Dyn.Lexer.SyntaxToken(Dyn.Lexer.SyntaxKind.IdentifierKind, span, "aB"), set);
        }

        private static void RandomHashCodeEqualityTestInner<T>(int seed, int count, AstFuzzer fuzzer, Func<T, string> formatter)
        {
            // Each draw gets its own Random seeded from this one, so a given seed always yields
            // the same sequence of nodes.
            var rnd = new Random(seed);
            var eq1 = Utils.As<IEqualityComparer<T>>(AstExtensions.Normal);
            var eq2 = Utils.As<IEqualityComparer<T>>(AstExtensions.IgnoreLocation);
            var s1 = new HashSet<T>(eq1);
            var s2 = new HashSet<T>(eq2);
            var ss = new HashSet<string>();
            var l1 = new List<T>();
            var l2 = new List<string>();
            var remaining = count;

            // Pick uniqe random classes
            while (remaining > 0)
            {
                var e = fuzzer.Fuzzy<T>(new Random(rnd.Next()));
                var f = formatter(e);
                var b1 = s1.Add(e);
                var b2 = s2.Add(e);
                var b3 = ss.Add(f);
                // Requires both comparers and the formatted text to agree on whether each draw is
                // a duplicate.
                Assert.Equal(b1, b2);
                Assert.Equal(b1, b3);

                // Only when it was added to the set
                if (b1)
                {
                    // Duplicates leave `remaining` unchanged, so the loop runs until `count`
                    // distinct nodes exist and would not end if the fuzzer produced fewer distinct
                    // nodes than that.
                    l1.Add(e);
                    l2.Add(f);
                    remaining--;
                }
            }

            // Check for pairwise not equal
            for (var i = 0; i < count; i++)
            {
                // Starting at i + 1 checks each unordered pair once, for example 496 pairs when
                // count is 32.
                for (var j = i + 1; j < count; j++)
                {
                    Assert.NotEqual(l1[i], l1[j], eq2);
                    Assert.NotEqual(l1[i], l1[j], eq1);
                    Assert.NotEqual(l2[i], l2[j]);
                }
            }
        }
    }
}
