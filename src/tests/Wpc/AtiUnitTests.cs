/*
 * Types single assertion expressions with DynAssertionTypeInference, using an empty class name and
 * a lookup that answers null for every name. Positive rows must stay off the False assertion and
 * format back to their own source. Negative expects a comparison such as 1 == null to be replaced
 * by False, with at least one diagnostic raised.
 */
namespace tests.Wpc
{
  using System;
  using Xunit;
  using Dyn.VerficationConditions;
  using Dyn.Diagnostics;
  using Dyn.Ast;
  using tests.Utilities;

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
      // A null expectation means the expression must come back unchanged.
      if (expected == null)
      {
        expected = actual;
      }
      var parserInput = actual;
      var ast = Magic.Parse(Magic.Tokenize(parserInput), true, p => p.ParseAssertionExpression());
      var vc = DynAssertionTypeInference.Run(Magic.ThrowOnDiagnostic, e => null, ast, string.Empty).Expression;
      // Location is ignored, so only the expression's shape is compared.
      Assert.NotEqual(AstExtensions.Assertions.False, vc, AstExtensions.IgnoreLocation);
      Assert.Equal(expected, DynNodeFormatter.ToSource(vc));
      AssertExtensions.SyntaxEqual(expected, DynNodeFormatter.ToSource(vc));
    }

    [Theory]
    [InlineData("1 == null")]
    public static void Negative(string actual)
    {
      int counter = 0;
      EventHandler<DiagnosticEventArgs> eh = (sender, args) => counter++;
      var parserInput = actual;
      var ast = Magic.Parse(Magic.Tokenize(parserInput), true, p => p.ParseAssertionExpression());
      var vc = DynAssertionTypeInference.Run(eh, e => null, ast, string.Empty).Expression;
      Assert.Equal(AstExtensions.Assertions.False, vc, AstExtensions.IgnoreLocation);
      Assert.True(counter > 0);
    }
  }
}
