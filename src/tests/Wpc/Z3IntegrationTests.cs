/*
 * Sends single assertions to Z3 through Z3Adapter and checks the solver's answer. Each expression
 * is typed in class numeric of a small parsed context and run by a fresh adapter. The rows pair
 * statements that hold for every value, such as 1 == 1 or 'x < 5 implies 'x < 10, with
 * Unsatisfiable. Statements with a counterexample, such as 1 == 2, are paired with Satisfiable.
 */
using System.Collections.Generic;
using Xunit;
using Dyn.Ast;
using Dyn.VerficationConditions;
using Z3Adapter = Dyn.VerficationConditions.Z3Adapter;

namespace tests.Wpc
{
  using tests.Utilities;
  using Z3 = Dyn.VerficationConditions.Z3Adapter.Z3Result;
  [Collection("z3")]
  public static class Z3IntegrationTests
  {
    /// <summary>
    /// numeric supplies the class the expressions are typed in; nullclass is an empty class.
    /// </summary>
    private static string CONTEXT_SOURCE = "class numeric { method test() { @pred; } } class nullclass { }";
    private static IEnumerable<DynProgramClassNode> CONTEXT =
      Magic.ParseAll(Magic.Tokenize(CONTEXT_SOURCE), true, p => p.ParseClass());
    [Theory]
    [InlineData(Z3.Unsatisfiable, "1 == 1")]
    [InlineData(Z3.Satisfiable, "1 == 2")]
    [InlineData(Z3.Unsatisfiable, "(1 + 1) == 2")]
    [InlineData(Z3.Satisfiable, "(1 + 1) == 3")]
    [InlineData(Z3.Unsatisfiable, "('x > 0) implies ('x + 'x >= 'x)")]
    [InlineData(Z3.Unsatisfiable, "('x < 5 implies 'x < 10)")]
    [InlineData(Z3.Satisfiable, "('x < 10 implies 'x < 5)")]
    [InlineData(Z3.Unsatisfiable, "\"ab\" == \"ab\"")]
    public static void Simple(Z3 expected, string input)
    {
      var expression = Magic.Parse(Magic.Tokenize(input), true, p => p.ParseAssertionExpression());
      AssertSimple(CONTEXT, expression, expected);
    }

    public static void AssertSimple(IEnumerable<DynProgramClassNode> context, DynAssertionExpressionNode expression, Z3Adapter.Z3Result expectedResult)
    {
      // Same solver setting as the console tests; each call starts a new adapter with the shared
      // context classes, and the condition is checked in the context's class numeric.
      var z3 = new Z3Adapter(Constants.PATH_TO_Z3, context, string.Empty);
      var typedVcExpression = DynAssertionTypeInference.Run(Magic.ThrowOnError, e => null, expression, "numeric");
      z3.DiagnosticInfo += Magic.ThrowOnError;
      // On a mismatch, the message shows the expression after typing.
      Assert.True(expectedResult == z3.Run(typedVcExpression),
        "Input: " + DynNodeFormatter.ToSource(typedVcExpression.Expression));
    }
  }
}
