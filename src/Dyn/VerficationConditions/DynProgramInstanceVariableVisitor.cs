/*
 * Collects the names of instance-variable references in every method body of a class, walking
 * statements and nested expressions depth-first and appending them to one shared list. The public
 * entry checks the node and creates the list. Each private Visit overload handles one node type
 * and passes the list down, and VisitAll applies an overload to each element of a child list.
 * Names are added in visit order and duplicates are kept, so a field read twice appears twice.
 * Contract statements such as asserts and invariants are skipped entirely.
 */
namespace Dyn.VerficationConditions
{
  using System;
  using System.Collections.Generic;
  using Dyn.Ast;

  public static class DynProgramInstanceVariableVisitor
  {
    public static IList<string> Visit(DynProgramClassNode node)
    {
      Guard.EnsureNotNull("node", node);

      var result = new List<string>();
      Visit(result, node);
      return result;
    }

    /// <summary>
    /// Runs the given overload on every element in list order. Overload resolution on the method
    /// group picks the visitor that matches T, and an empty list adds nothing.
    /// </summary>
    private static void VisitAll<T>(List<string> result, IList<T> source, Action<List<string>, T> visitor)
    {
      foreach (var local in source)
        visitor(result, local);
    }

    private static void Visit(List<string> result, DynProgramClassNode node)
    {
      VisitAll(result, node.Methods, Visit);
    }

    private static void Visit(List<string> result, DynProgramMethodDeclarationNode node)
    {
      VisitAll(result, node.Statements, Visit);
    }

    /// <summary>
    /// The casts follow Kind, so a node whose Kind disagrees with its runtime class raises an
    /// InvalidCastException. An unlisted kind throws through Guard.
    /// </summary>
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
    /// Dispatches like the statement overload, but the contract kinds are not accepted here: they
    /// fall to the default branch and throw.
    /// </summary>
    private static void Visit(List<string> result, DynProgramExpressionNode node)
    {
      Guard.EnsureNotNull("node", node);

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

        default:
          throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
      }
    }

    /// <summary>
    /// A null receiver is skipped. Otherwise the receiver is walked before the arguments, so its
    /// names come first.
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
    /// Both variable kinds arrive here, but only InstanceVariable adds its name, so plain locals
    /// are ignored.
    /// </summary>
    private static void Visit(List<string> result, DynProgramVariableNode node)
    {
      if (node.Kind == DynProgramStatementNode.NodeKind.InstanceVariable)
        result.Add(node.Name);
    }

    /// <summary>
    /// Visits the condition, then the true branch, then the false branch, which fixes the order of
    /// names in the result.
    /// </summary>
    private static void Visit(List<string> result, DynProgramIfNode node)
    {
      Visit(result, node.Condition);
      VisitAll(result, node.TrueBranch, Visit);
      VisitAll(result, node.FalseBranch, Visit);
    }

    private static void Visit(List<string> result, DynProgramWhileNode node)
    {
      Visit(result, node.Condition);
      VisitAll(result, node.Body, Visit);
    }

    private static void Visit(List<string> result, DynProgramAssignmentNode node)
    {
      Visit(result, node.Variable);
      Visit(result, node.Expression);
    }
  }
}
