/*
 * Folds the constants true and false out of assertion trees. Conjunctions, disjunctions and
 * implications are simplified after their operands. A quantifier whose simplified body no longer
 * mentions its bound variable is dropped. Other binary kinds go to the base transformer.
 */
namespace Dyn.VerficationConditions
{
  using System;
  using Dyn.Ast;
  using Dyn.Lexer;

  public class SimplifierTransform : DynAssertionNodeTransformer
  {
    /// <summary>
    /// Compares structurally with location ignored, so a true constant from any source position
    /// matches.
    /// </summary>
    public bool IsTrue(DynAssertionExpressionNode assertion)
    {
      return AstExtensions.IgnoreLocation.Equals(
        assertion, AstExtensions.Assertions.True);
    }

    public bool IsFalse(DynAssertionExpressionNode assertion)
    {
      return AstExtensions.IgnoreLocation.Equals(
        assertion, AstExtensions.Assertions.False);
    }

    public override DynAssertionExpressionNode Transform(DynAssertionBinaryNode node)
    {
      DynAssertionExpressionNode lhs = null;
      DynAssertionExpressionNode rhs = null;
      // Operands are simplified first, so folding works bottom-up: (true and x) or false reduces
      // to x.
      switch (node.Kind)
      {
        case DynAssertionExpressionNode.NodeKind.And:
          lhs = Transform(node.First);
          rhs = Transform(node.Second);
          if (IsFalse(lhs) || IsFalse(rhs))
            return AstExtensions.Assertions.False;
          else if (IsTrue(lhs) && IsTrue(rhs))
            return AstExtensions.Assertions.True;
          else if (IsTrue(lhs))
            return rhs;
          else if (IsTrue(rhs))
            return lhs;
          return new DynAssertionBinaryNode(node.Location, node.Kind, lhs, rhs);

        case DynAssertionExpressionNode.NodeKind.Or:
          lhs = Transform(node.First);
          rhs = Transform(node.Second);
          if (IsTrue(lhs) || IsTrue(rhs))
            return AstExtensions.Assertions.True;
          else if (IsFalse(lhs) && IsFalse(rhs))
            return AstExtensions.Assertions.False;
          else if (IsFalse(lhs))
            return rhs;
          else if (IsFalse(rhs))
            return lhs;
          return new DynAssertionBinaryNode(node.Location, node.Kind, lhs, rhs);

        // Implications fold as follows: false implies p and p implies true become true, true
        // implies p becomes p, and p implies false becomes the unary node over p.
        case DynAssertionExpressionNode.NodeKind.Implies:
          lhs = Transform(node.First);
          rhs = Transform(node.Second);
          if (IsFalse(lhs) || IsTrue(rhs))
            return AstExtensions.Assertions.True;
          else if (IsTrue(lhs))
            return rhs;
          else if (IsFalse(rhs))
            return new DynAssertionUnaryNode(node.Location, lhs);
          return new DynAssertionBinaryNode(node.Location, node.Kind, lhs, rhs);

        default:
          return base.Transform(node);
      }
    }

    /// <summary>
    /// The bound name is looked up with a leading apostrophe added. When the simplified body does
    /// not contain it, the quantifier is dropped, so a quantifier whose body reduces to true
    /// becomes true.
    /// </summary>
    public override DynAssertionExpressionNode Transform(DynAssertionQuantifierNode node)
    {
      var expression = Transform(node.Expression);
      if (!expression.FreeVariables().Contains("'" + node.Variable))
        return expression;

      return new DynAssertionQuantifierNode(
        node.Location, node.Kind, node.Variable, node.Type, expression);
    }
  }
}
