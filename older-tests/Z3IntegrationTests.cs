/*
 * Sends assertion expressions to an external Z3 solver and checks whether each is proved or fails.
 * Each input is parsed, type-inferred into a translation, and then run against a one-class context
 * program.
 */
namespace tests
{
    using System.Collections.Generic;

    using Dyn.Ast;
    using Dyn.VerficationConditions;
    using Z3 = Dyn.VerficationConditions.Z3Adapter;

    using Xunit;

    public static class Z3IntegrationTests
    {
        private static string CONTEXT_SOURCE = "class numeric { method test() { @pred; } }";

        private static IEnumerable<DynProgramClassNode> CONTEXT =
            Magic.ParseAll(
            Magic.Tokenize(CONTEXT_SOURCE),
            true,
            p => p.ParseClass());

        /// <summary>
        /// Quoted variables such as 'x are free, so a case is proved only if it holds for every
        /// value. For example, 'x &lt; 5 implies 'x &lt; 10 is proved, while its converse fails.
        /// </summary>
        [Theory]
        [InlineData(Z3.Z3Result.Proved, "1 == 1")]
        [InlineData(Z3.Z3Result.Failed, "1 == 2")]
        [InlineData(Z3.Z3Result.Proved, "(1 + 1) == 2")]
        [InlineData(Z3.Z3Result.Failed, "(1 + 1) == 3")]
        [InlineData(Z3.Z3Result.Proved, "('x > 0) implies ('x + 'x >= 'x)")]
        [InlineData(Z3.Z3Result.Proved, "('x < 5 implies 'x < 10)")]
        [InlineData(Z3.Z3Result.Failed, "('x < 10 implies 'x < 5)")]
        public static void Simple(Z3.Z3Result expected, string input)
        {
            AssertSimple(CONTEXT, Magic.Parse(Magic.Tokenize(input), true, p => p.ParseAssertionExpression()), expected);
        }

        public static void AssertSimple(IEnumerable<DynProgramClassNode> context, DynAssertionExpressionNode expression, Z3.Z3Result expectedResult)
        {
            var z3 = new Z3("/mnt/private/install/z3-4.3.2.e8b04790cf20-x86-ubuntu-13.10/bin/z3", context, string.Empty);
            var translation = DynAssertionTypeInference.Run(Magic.ThrowOnError, e => null, expression, string.Empty);
            // The adapter's diagnostics are routed to the same error handler as type inference, so
            // a solver-side problem throws.
            z3.DiagnosticInfo += Magic.ThrowOnError;
            Assert.True(expectedResult == z3.Run(translation), "Input: " + translation.Expression.ToSource());
        }
    }
}
