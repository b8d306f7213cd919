/*
 * Checks that two structural comparers and the printed source agree on which randomly generated
 * trees are duplicates, for several node types. Each type is generated from a seeded fuzzer until
 * the requested number of distinct trees is collected. Every pair of kept trees is then checked as
 * unequal under both comparers and as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;
using Dyn.Ast;

namespace tests.Ast
{
    public static class ComparerTests
    {
        private const String FILE_NAME = ("ComparerTests");

        /// <summary>
        /// The three cases collect 32, 64 and 128 distinct trees per node type.
        /// </summary>
        [Theory]
        [InlineData(1, 1 << 5)]
        [InlineData(2, 1 << 6)]
        [InlineData(3, 1 << 7)]
        public static void RandomHashCodeEqualityTest(int seed, int count)
        {
            RandomHashCodeEqualityTestInner<DynAssertionExpressionNode>(
                seed,
                count,
                DynFuzzer.Assertions,
                assert => assert.ToSource());

            RandomHashCodeEqualityTestInner<DynProgramClassNode>(
                seed,
                count,
                DynFuzzer.Programs,
                cl => cl.ToSource());

            RandomHashCodeEqualityTestInner<DynProgramExpressionNode>(
                seed,
                count,
                DynFuzzer.Programs,
                ex => ex.ToSource());

            RandomHashCodeEqualityTestInner<DynProgramStatementNode>(
                seed,
                count,
                DynFuzzer.Programs,
                st => st.ToSource());

            RandomHashCodeEqualityTestInner<DynHoareNode>(
                seed,
                count,
                DynFuzzer.Programs,
                ho => ho.ToSource());
        }

        private static void RandomHashCodeEqualityTestInner<T>(
            Int32 seed,
            Int32 count,
            AstFuzzer fuzzer,
            Func<T, String> formatter)
        {
            // Each tree gets its own Random seeded from rnd. The tree produced for a given draw
            // therefore does not depend on how many numbers earlier trees used.
            var rnd = new Random(seed);
            var comparer1 = Utils.As<IEqualityComparer<T>>(AstExtensions.Normal);
            var comparer2 = Utils.As<IEqualityComparer<T>>(AstExtensions.IgnoreLocation);
            var entries1 = new HashSet<T>(comparer1);
            var entries2 = new HashSet<T>(comparer2);
            var formatted = new HashSet<string>();

            var formattedList = new List<string>();
            var entriesList = new List<T>();

            var remaining = count;
            // A duplicate tree does not lower remaining, so the loop keeps generating until count
            // distinct trees are found.
            while (remaining > 0)
            {
                var entry = fuzzer.Fuzzy<T>(new Random(rnd.Next()));
                var value = formatter(entry);
                var isAdded1 = entries1.Add(entry);
                var isAdded2 = entries2.Add(entry);
                var isAdded3 = formatted.Add(value);

                // A tree counts as new under Normal exactly when it is new under IgnoreLocation
                // and exactly when its source text is new.
                Assert.Equal(isAdded1, isAdded2);
                Assert.Equal(isAdded1, isAdded3);

                if (isAdded1)
                {
                    entriesList.Add(entry);
                    formattedList.Add(value);
                    remaining--;
                }
            }

            // All unordered pairs are checked. For count 32 that is 32 × 31 / 2 = 496 pairs, each
            // under three comparisons.
            for (var i = 0; i < count; i++)
            {
                for (var j = i + 1; j < count; j++)
                {
                    Assert.NotEqual(entriesList[i], entriesList[j], comparer2);
                    Assert.NotEqual(entriesList[i], entriesList[j], comparer1);
                    Assert.NotEqual(formattedList[i], formattedList[j]);
                }
            }
        }
    }
}
