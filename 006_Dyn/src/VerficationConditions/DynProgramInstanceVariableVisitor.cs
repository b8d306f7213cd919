using System;
using System.Collections.Generic;
using Dyn.Ast;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// Collects the names of instance variables referenced by the statements of every method in a
    /// class. Names are added in visit order and duplicates are kept, so a name used twice appears
    /// twice.
    /// </summary>
    public static class DynProgramInstanceVariableVisitor
    {
        /// <summary>
        /// Throws when node is null. A class with no methods, or methods with no statements, yields
        /// an empty list.
        /// </summary>
        public static IList<string> Visit(DynProgramClassNode node)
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
        /// <summary>
        /// Only methods are walked; anything else the class node holds contributes no names.
        /// </summary>
        private static void Visit(List<string> result, DynProgramClassNode node)
        {
            VisitAll(result, node.Methods, Visit);
        }
        private static void Visit(List<string> result, DynProgramMethodDeclarationNode node)
        {
            VisitAll(result, node.Statements, Visit);
        }
        /// <summary>
        /// Specification statements (requires, ensures, invariant, by-the-way, assert) are skipped,
        /// so names used only inside assertions are never collected. An unknown kind throws rather
        /// than being silently ignored.
        /// </summary>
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
                // Both variable kinds go to the same visitor, which keeps only instance variables.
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
        /// Mirrors the statement dispatch but without the specification kinds, which therefore
        /// throw here. The casts assume each kind value is paired with the matching node class.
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
            // A call with no receiver expression, such as a call on the implicit receiver, has a
            // null Expression.
            if (node.Expression != null)
                Visit(result, node.Expression);

            VisitAll(result, node.Arguments, Visit);
        }
        private static void Visit(List<string> result, DynProgramConstructorCallNode node)
        {
            VisitAll(result, node.Arguments, Visit);
        }
        /// <summary>
        /// Plain local variables are ignored here; only the InstanceVariable kind is recorded.
        /// </summary>
        private static void Visit(List<string> result, DynProgramVariableNode node)
        {
            if (node.Kind == DynProgramStatementNode.NodeKind.InstanceVariable)
                result.Add(node.Name);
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
            // The assignment target is visited first, so an assigned instance variable is listed
            // before any names on the right-hand side.
            Visit(result, node.Variable);
            Visit(result, node.Expression);
        }
        #endregion
    }
}
