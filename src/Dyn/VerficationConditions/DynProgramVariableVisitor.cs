/*
 * Collects the names of local variables referenced in one statement and everything nested under
 * it, depth-first into a single list. It mirrors the instance-variable collector. The public entry
 * checks the node and creates the list, per-type Visit overloads pass the list down, and VisitAll
 * applies an overload to each child. Here only Variable-kind nodes add names, the names null and
 * self are left out, and duplicates are kept. Contract statements contribute nothing.
 */
namespace Dyn.VerficationConditions
{
  using System;
  using System.Collections.Generic;
  using Dyn.Ast;

  public static class DynProgramVariableVisitor
  {
    /// <summary>
    /// Any statement kind may be passed, including a contract kind, which yields an empty list.
    /// </summary>
    public static IList<string> Visit(DynProgramStatementNode node)
    {
      Guard.EnsureNotNull("node", node);

      var result = new List<string>();
      Visit(result, node);
      return result;
    }

    /// <summary>
    /// Applies the visitor to each element in list order; the method group resolves to the overload
    /// for T.
    /// </summary>
    private static void VisitAll<T>(List<string> result, IList<T> source, Action<List<string>, T> visitor)
    {
      foreach (var local in source)
        visitor(result, local);
    }

    private static void Visit(List<string> result, DynProgramStatementNode node)
    {
      switch (node.Kind)
      {
        case DynProgramStatementNode.NodeKind.MethodCall:
          Visit(result, (DynProgramMethodCallNode) node);
          break;

        case DynProgramStatementNode.NodeKind.ConstructorCall:
          Visit(result, (DynProgramConstructorCallNode) node);
          break;

        case DynProgramStatementNode.NodeKind.InstanceVariable:
        case DynProgramStatementNode.NodeKind.Variable:
          Visit(result, (DynProgramVariableNode) node);
          break;

        case DynProgramStatementNode.NodeKind.If:
          Visit(result, (DynProgramIfNode) node);
          break;

        case DynProgramStatementNode.NodeKind.While:
          Visit(result, (DynProgramWhileNode) node);
          break;

        case DynProgramStatementNode.NodeKind.Assignment:
          Visit(result, (DynProgramAssignmentNode) node);
          break;

        case DynProgramStatementNode.NodeKind.Assert:
        case DynProgramStatementNode.NodeKind.ByTheWay:
        case DynProgramStatementNode.NodeKind.Ensures:
        case DynProgramStatementNode.NodeKind.Invariant:
        case DynProgramStatementNode.NodeKind.Requires:
          break;

        default:
          throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
      }
    }

    /// <summary>
    /// Expressions are null-checked here, unlike statements. A contract kind reaching this switch
    /// throws rather than being skipped.
    /// </summary>
    private static void Visit(List<string> result, DynProgramExpressionNode node)
    {
      Guard.EnsureNotNull("node", node);

      switch (node.Kind)
      {
        case DynProgramStatementNode.NodeKind.MethodCall:
          Visit(result, (DynProgramMethodCallNode)node);
          break;

        case DynProgramStatementNode.NodeKind.ConstructorCall:
          Visit(result, (DynProgramConstructorCallNode)node);
          break;

        case DynProgramStatementNode.NodeKind.InstanceVariable:
        case DynProgramStatementNode.NodeKind.Variable:
          Visit(result, (DynProgramVariableNode)node);
          break;

        case DynProgramStatementNode.NodeKind.If:
          Visit(result, (DynProgramIfNode)node);
          break;

        case DynProgramStatementNode.NodeKind.While:
          Visit(result, (DynProgramWhileNode)node);
          break;

        case DynProgramStatementNode.NodeKind.Assignment:
          Visit(result, (DynProgramAssignmentNode)node);
          break;

        default:
          throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
      }
    }

    /// <summary>
    /// A null receiver is skipped; otherwise its names come before those of the arguments.
    /// </summary>
    private static void Visit(List<string> result, DynProgramMethodCallNode node)
    {
      if (node.Expression != null)
        Visit(result, node.Expression);

      VisitAll(result, node.Arguments, Visit);
    }

    private static void Visit(List<string> result, DynProgramConstructorCallNode node)
    {
      VisitAll(result, node.Arguments, Visit);
    }

    /// <summary>
    /// InstanceVariable nodes also land here but add nothing. For a Variable node, the string
    /// switch matches ordinally, so a name x is added while self or null is left out.
    /// </summary>
    private static void Visit(List<string> result, DynProgramVariableNode node)
    {
      if (node.Kind == DynProgramStatementNode.NodeKind.Variable)
      {
        switch (node.Name)
        {
          case "null":
          case "self":
            break;

          default:
            result.Add(node.Name);
            break;
        }
      }
    }

    private static void Visit(List<string> result, DynProgramIfNode node)
    {
      Visit(result, node.Condition);
      VisitAll(result, node.TrueBranch, Visit);
      VisitAll(result, node.FalseBranch, Visit);
    }

    /// <summary>
    /// Names from the condition come before those from the body.
    /// </summary>
    private static void Visit(List<string> result, DynProgramWhileNode node)
    {
      Visit(result, node.Condition);
      VisitAll(result, node.Body, Visit);
    }

    /// <summary>
    /// The target is visited before the value, so assigning local y to local x contributes x and
    /// then y.
    /// </summary>
    private static void Visit(List<string> result, DynProgramAssignmentNode node)
    {
      Visit(result, node.Variable);
      Visit(result, node.Expression);
    }
  }
}
