/*
 * Substitution over assertion trees, exposed as three Substitute extension methods that each build
 * a one-use transformer. A local substitution replaces matching variable nodes and respects
 * shadowing by quantifiers, renaming a bound variable when the replacement would be captured. An
 * instance-variable substitution turns each access to the same field into a conditional on whether
 * the accessed object is the assigned one. The class-name form resolves equalities and type checks
 * involving AstExtensions.Assertions.r, pushing equalities through conditionals.
 */
namespace Dyn.VerficationConditions
{
  using System;
  using System.Linq;
  using Dyn.Ast;
  using Dyn.Lexer;

  public static class SubstitutionExtensions
  {
    /// <summary>
    /// Ordinal comparison: names match only when identical, case included.
    /// </summary>
    private static readonly StringComparer CMP = StringComparer.Ordinal;

    private sealed class SubstituteLocalVariable : DynAssertionNodeTransformer
    {
      private readonly DynAssertionVariableNode _element;
      private readonly DynAssertionExpressionNode _replacement;

      public SubstituteLocalVariable(DynAssertionVariableNode element, DynAssertionExpressionNode replacement)
      {
        Guard.EnsureNotNull("element", element);
        Guard.EnsureNotNull("replacement", replacement);

        _element = element;
        _replacement = replacement;
      }

      /// <summary>
      /// Kind and name must both match, so a node of another kind with the same name stays
      /// untouched. The same replacement object is returned at every hit.
      /// </summary>
      public override DynAssertionExpressionNode Transform(DynAssertionVariableNode node)
      {
        return node.Kind == _element.Kind && CMP.Equals(node.Name, _element.Name)
          ? _replacement
          : node;
      }

      public override DynAssertionExpressionNode Transform(DynAssertionQuantifierNode node)
      {
        // A quantifier binding the substituted name shadows it, so the quantifier is returned
        // unchanged.
        if (CMP.Equals(node.Variable, _element.Name))
          return node;

        // A replacement of the bound name would be captured: the bound variable is renamed first.
        var replacement = _replacement as DynAssertionVariableNode;
        if (replacement != null && replacement.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable && CMP.Equals(node.Variable, replacement.Name))
        {
          // Example: substituting x for y inside a quantifier over x first renames the bound x to
          // x_1 (on the first renaming) throughout its body. The renamed quantifier is then passed
          // to the base transformer.
          var fresh = new DynAssertionVariableNode(Span.Empty, replacement.Kind, node.Variable + "_" + System.Threading.Interlocked.Increment(ref _renamed));
          node = new DynAssertionQuantifierNode(node.Location, node.Kind, fresh.Name, node.Type,
            node.Expression.Substitute(new DynAssertionVariableNode(Span.Empty, replacement.Kind, node.Variable), fresh));
        }

        return base.Transform(node);
      }

      /// <summary>
      /// Shared by all instances and incremented atomically, so each renaming in the process gets a
      /// new suffix.
      /// </summary>
      private static int _renamed;
    }

    private sealed class SubstituteInstanceVariable : DynAssertionNodeTransformer
    {
      private readonly DynAssertionInstanceVariableNode _element;
      private DynAssertionExpressionNode _replacement;

      public SubstituteInstanceVariable(
        DynAssertionInstanceVariableNode element, DynAssertionExpressionNode replacement)
      {
        Guard.EnsureNotNull("element", element);
        Guard.EnsureNotNull("replacement", replacement);

        _element = element;
        _replacement = replacement;
      }

      /// <summary>
      /// Example: substituting e for o.f turns p.f into (p == o) ? e : p.f, because p and o may be
      /// the same object. An access to a different field is returned as is.
      /// </summary>
      public override DynAssertionExpressionNode Transform(DynAssertionInstanceVariableNode node)
      {
        if (CMP.Equals(node.Name, _element.Name))
        {
          return new DynAssertionIfThenElseNode(node.Location,
            new DynAssertionBinaryNode(node.Location, DynAssertionExpressionNode.NodeKind.Equality,
              node.Expression, _element.Expression), _replacement, node);
        }

        return node;
      }
    }

    public static DynAssertionExpressionNode Substitute(
      this DynAssertionExpressionNode post, DynAssertionVariableNode element, DynAssertionExpressionNode replacement)
    {
      return new SubstituteLocalVariable(element, replacement).Transform(post);
    }

    public static DynAssertionExpressionNode Substitute(
      this DynAssertionExpressionNode post, DynAssertionInstanceVariableNode element, DynAssertionExpressionNode replacement)
    {
      return new SubstituteInstanceVariable(element, replacement).Transform(post);
    }

    private sealed class SubstituteObjectCreation : DynAssertionNodeTransformer
    {
      private readonly string _className;

      public SubstituteObjectCreation(string className)
      {
        Guard.EnsureNotNull("className", className);

        _className = className;
      }

      /// <summary>
      /// Comparisons that include equality are split into a strict comparison or an equality, so
      /// the equality rule below sees them. The rebuilt Or is passed through Transform again.
      /// </summary>
      public override DynAssertionExpressionNode Transform(DynAssertionBinaryNode node)
      {
        switch (node.Kind)
        {
          case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
            return Transform(AstExtensions.Or(
              new DynAssertionBinaryNode(node.Location, DynAssertionExpressionNode.NodeKind.GreaterThan, node.First, node.Second),
              node.Location,
              new DynAssertionBinaryNode(node.Location, DynAssertionExpressionNode.NodeKind.Equality, node.First, node.Second)));

          case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
            return Transform(AstExtensions.Or(
              new DynAssertionBinaryNode(node.Location, DynAssertionExpressionNode.NodeKind.LessThan, node.First, node.Second),
              node.Location,
              new DynAssertionBinaryNode(node.Location, DynAssertionExpressionNode.NodeKind.Equality, node.First, node.Second)));

          // r equals only itself: r == r is true, and r against any other non-conditional
          // expression is false. A conditional on either side is distributed, so (c ? a : b) == s
          // becomes c ? (a == s) : (b == s), and the result is transformed again. When both sides
          // are conditionals, the first one is distributed.
          case DynAssertionExpressionNode.NodeKind.Equality:
            var v = AstExtensions.Assertions.r;
            var isResultFirst = AstExtensions.IgnoreLocation.Equals(v, node.First);
            var isResultSecond = AstExtensions.IgnoreLocation.Equals(v, node.Second);
            if (isResultFirst && isResultSecond)
              return AstExtensions.Assertions.True;
            else if (isResultFirst && !isResultSecond && node.Second.Kind != DynAssertionExpressionNode.NodeKind.IfThenElse)
              return AstExtensions.Assertions.False;
            else if (!isResultFirst && isResultSecond && node.First.Kind != DynAssertionExpressionNode.NodeKind.IfThenElse)
              return AstExtensions.Assertions.False;
            else if (node.First.Kind == DynAssertionExpressionNode.NodeKind.IfThenElse)
            {
              var firstIfElse = (DynAssertionIfThenElseNode) node.First;
              return Transform(
                new DynAssertionIfThenElseNode(firstIfElse.Location, firstIfElse.Condition,
                  firstIfElse.TrueBranch.Equality(Span.Empty, node.Second),
                  firstIfElse.FalseBranch.Equality(Span.Empty, node.Second)));
            }
            else if (node.Second.Kind == DynAssertionExpressionNode.NodeKind.IfThenElse)
            {
              var secondIfElse = (DynAssertionIfThenElseNode) node.Second;
              return Transform(
                new DynAssertionIfThenElseNode(secondIfElse.Location, secondIfElse.Condition,
                  secondIfElse.TrueBranch.Equality(Span.Empty, node.First),
                  secondIfElse.FalseBranch.Equality(Span.Empty, node.First)));
            }
            else
              return base.Transform(node);

          // These kinds need no special handling and go to the base transformer; any other binary
          // kind throws.
          case DynAssertionExpressionNode.NodeKind.Addition:
          case DynAssertionExpressionNode.NodeKind.And:
          case DynAssertionExpressionNode.NodeKind.Division:
          case DynAssertionExpressionNode.NodeKind.GreaterThan:
          case DynAssertionExpressionNode.NodeKind.Implies:
          case DynAssertionExpressionNode.NodeKind.LessThan:
          case DynAssertionExpressionNode.NodeKind.Modulus:
          case DynAssertionExpressionNode.NodeKind.Multiplication:
          case DynAssertionExpressionNode.NodeKind.Or:
          case DynAssertionExpressionNode.NodeKind.Subtraction:
            return base.Transform(node);

          default:
            throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
        }
      }

      /// <summary>
      /// A type check on r becomes true exactly when the class name is in the type set under
      /// ordinal comparison, so class A against {A, B} gives true. Other type checks are returned
      /// unchanged.
      /// </summary>
      public override DynAssertionExpressionNode Transform(DynAssertionTypeCheckNode node)
      {
        if (AstExtensions.IgnoreLocation.Equals(
          node.Expression, AstExtensions.Assertions.r))
        {
          return Enumerable.Contains(node.TypeSet, _className, CMP)
            ? AstExtensions.Assertions.True
            : AstExtensions.Assertions.False;
        }

        return node;
      }
    }

    public static DynAssertionExpressionNode Substitute(
      this DynAssertionExpressionNode post, string className)
    {
      return new SubstituteObjectCreation(className).Transform(post);
    }
  }
}
