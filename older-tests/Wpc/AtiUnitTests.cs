/*
 * Tests type inference on assertion expressions. Each case is tokenized, parsed as an assertion
 * expression and given to DynAssertionTypeInference.Run, with a resolver that returns null for
 * every input. Positive cases must not reduce to the constant false and must print back as the
 * expected source, and any diagnostic fails them. Negative cases must reduce to false and raise at
 * least one diagnostic.
 */
namespace tests.Wpc
{
    using System;

    using Dyn;
    using Dyn.Ast;
    using Dyn.Diagnostics;
    using Dyn.VerficationConditions;
    using Xunit;

    public static class AtiUnitTests
    {
        [Theory]
        [InlineData(null, "1 == 1")]
        [InlineData(null, "1 == 2")]
        [InlineData(null, "null == null")]
        [InlineData(null, "true == false")]
        [InlineData(null, "2 + 5 == 5")]
        [InlineData(null, "(1 == 2) == 3 < 4")]
        public static void Positive(string expected, string actual)
        {
            // A null expected value means the expression must come back unchanged.
            if (expected == null)
            {
                expected = actual;
            }
            // Passing true skips Parse's end-of-stream assertion.
            var ast = Magic.Tokenize(actual).Parse(true, p => p.ParseAssertionExpression());
            EventHandler<DiagnosticEventArgs> callback = Magic.ThrowOnDiagnostic;
            var resolved = DynAssertionTypeInference.Run(callback, e => null, ast, string.Empty).Expression;
            Assert.NotEqual<DynAssertionExpressionNode>(AstExtensions.Assertions.False, resolved, AstExtensions.IgnoreLocation);
            Assert.Equal(expected, resolved.ToSource());
            AssertExtensions.SyntaxEqual(expected, resolved.ToSource());
        }

        [Theory]
        [InlineData("1 == null")]
        public static void Negative(string actual)
        {
            int counter = 0;
            // A counting callback is used instead of throwing, so a diagnostic doesn't end
            // inference early and the test can still check that one was raised.
            EventHandler<DiagnosticEventArgs> callback = (sender, args) => counter++;
            var ast = Magic.Tokenize(actual).Parse(true, p => p.ParseAssertionExpression());

            var resolved = DynAssertionTypeInference.Run(callback, e => null, ast, string.Empty).Expression;
            Assert.Equal<DynAssertionExpressionNode>(AstExtensions.Assertions.False, resolved, AstExtensions.IgnoreLocation);
            Assert.True(counter > 0);
        }
    }
}
