using System;
using System.Collections.Generic;
using Dyn.Ast;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// Collects local variable names referenced in a statement tree, in visit order and with
    /// duplicates. Instance variables and the reserved names "null" and "self" are left out.
    /// </summary>
    public static class DynProgramVariableVisitor
    {

        /// <summary>
        /// Takes a single statement, not a class or method. Throws when node is null.
        /// </summary>
        public static IList<string> Visit(DynProgramStatementNode node)
        {
            Guard.EnsureNotNull("node", node);

            var result = new List<string>();
            Visit(result, node);

            return result;
        }

        #region Helper Methods

        private static void VisitAll<T>(
            List<string> result, 
            IList<T> source, 
            Action<List<string>, T> visitor)
        {
            foreach (var value in source)
                visitor(result, value);
        }

        #endregion

        #region Private Methods

        private static void Visit(List<string> result, DynProgramStatementNode node)
        {
            switch (node.Kind)
            {
                case DynProgramStatementNode.NodeKind.MethodCall:
                    Visit(result, (DynProgramMethodCallNode)node);
                    break;
                case DynProgramStatementNode.NodeKind.ConstructorCall:
                    Visit(result, (DynProgramConstructorCallNode)node);
                    break;
                case DynProgramStatementNode.NodeKind.Variable:
                case DynProgramStatementNode.NodeKind.InstanceVariable:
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

                // Specification statements contribute no names; only executable code is scanned.
                case DynProgramStatementNode.NodeKind.Requires:
                case DynProgramStatementNode.NodeKind.Ensures:
                case DynProgramStatementNode.NodeKind.Invariant:
                case DynProgramStatementNode.NodeKind.ByTheWay:
                case DynProgramStatementNode.NodeKind.Assert:
                    break;
                default:
                    throw Guard.EnumOutOfRangeException(
                        "node.Kind", (int)node.Kind);
            }
        }
        /// <summary>
        /// Expressions share the statement kind enum, so the specification kinds are not valid here
        /// and reach the default branch, which throws.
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
                case DynProgramStatementNode.NodeKind.Variable:
                case DynProgramStatementNode.NodeKind.InstanceVariable:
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
                    throw Guard.EnumOutOfRangeException(
                        "node.Kind", (int)node.Kind);
            }
        }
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
        /// Only the Variable kind is recorded; instance variables are handled by the other visitor.
        /// </summary>
        private static void Visit(List<string> result, DynProgramVariableNode node)
        {
            if (node.Kind == DynProgramStatementNode.NodeKind.Variable)
            {
                // "null" and "self" arrive as ordinary variable nodes but are not locals, so they
                // must not be reported.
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
        private static void Visit(List<string> result, DynProgramWhileNode node)
        {
            Visit(result, node.Condition);
            VisitAll(result, node.Body, Visit);
        }
        private static void Visit(List<string> result, DynProgramAssignmentNode node)
        {
            // The target is recorded before the right-hand side, so in x := y the result is [x,
            // y].
            Visit(result, node.Variable);
            Visit(result, node.Expression);
        }
        #endregion
    }
}
