/*
 * Simplifies an assertion by running a fresh SimplifierTransform over it and returning the result.
 */
namespace Dyn.VerficationConditions
{
  using Dyn.Ast;

  public static class Simplifier
  {
    public static DynAssertionExpressionNode Simplify(DynAssertionExpressionNode assertion)
    {
      return new SimplifierTransform().Transform(assertion);
    }
  }
}
