/*
 * Rebuilds an assertion expression tree node by node, by default producing a structurally equal
 * copy. The Transform overload that takes the base node type dispatches on Kind to one overload
 * per node class. Each of those overloads builds a new node of the same class and recurses through
 * the dispatcher for every child expression. A subclass overrides the overload for the node class
 * it wants to rewrite and inherits plain copying for everything else.
 */
using System;

namespace Dyn.Ast
{
    public class DynAssertionNodeTransformer
    {
        public DynAssertionNodeTransformer()
        {
        }

        /// <summary>
        /// Child properties are typed as the base node, so every recursive call binds to this
        /// dispatcher. As a result, an override of a specific overload also applies to matching
        /// nodes nested at any depth.
        /// </summary>
        public virtual DynAssertionExpressionNode Transform(DynAssertionExpressionNode node)
        {
            Guard.EnsureNotNull("node", node);
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Universal:
                case DynAssertionExpressionNode.NodeKind.Existential:
                    return Transform((DynAssertionQuantifierNode)node);
                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    return Transform((DynAssertionTypeCheckNode)node);
                case DynAssertionExpressionNode.NodeKind.Predicate:
                    return Transform((DynAssertionPredicateNode)node);
                case DynAssertionExpressionNode.NodeKind.Negate:
                    return Transform((DynAssertionUnaryNode)node);
                case DynAssertionExpressionNode.NodeKind.And:
                case DynAssertionExpressionNode.NodeKind.Or:
                case DynAssertionExpressionNode.NodeKind.Implies:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                case DynAssertionExpressionNode.NodeKind.Equality:
                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                    return Transform((DynAssertionBinaryNode)node);
                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    return Transform((DynAssertionIfThenElseNode)node);
                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    return Transform((DynAssertionInstanceVariableNode)node);
                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                    return Transform((DynAssertionVariableNode)node);
                case DynAssertionExpressionNode.NodeKind.Numeric:
                    return Transform((DynAssertionNumericNode)node);
                case DynAssertionExpressionNode.NodeKind.String:
                    return Transform((DynAssertionStringNode)node);
                default:
                    // Reached only for a Kind value with no case here, such as an undefined enum
                    // value; a new kind needs its own case.
                    throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
            }
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionQuantifierNode node)
        {
            // Rebuilding through the constructor re-runs its checks, so a transformed body must
            // still satisfy the same Guard checks as the original.
            return new DynAssertionQuantifierNode(node.Location, node.Kind, node.Variable, node.Type, Transform(node.Expression));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionTypeCheckNode node)
        {
            // Only the checked expression is rewritten; the type set is passed through as it is,
            // without being transformed.
            return new DynAssertionTypeCheckNode(node.Location, Transform(node.Expression), node.TypeSet);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionPredicateNode node)
        {
            // Keeps the name and hands the Transform method group to Utilities.Transform to
            // rebuild the argument list.
            return new DynAssertionPredicateNode(node.Location, node.Name, Utilities.Transform(node.Arguments, Transform));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionUnaryNode node)
        {
            return new DynAssertionUnaryNode(node.Location, Transform(node.Expression));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionBinaryNode node)
        {
            // Both operands are transformed, First before Second, and Kind is carried over so the
            // operator stays the same.
            return new DynAssertionBinaryNode(node.Location, node.Kind, Transform(node.First), Transform(node.Second));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionIfThenElseNode node)
        {
            return new DynAssertionIfThenElseNode(node.Location, Transform(node.Condition), Transform(node.TrueBranch), Transform(node.FalseBranch));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionNumericNode node)
        {
            // Leaf nodes are rebuilt as well rather than returned as they are, so an override of a
            // leaf overload sees every occurrence of that leaf.
            return new DynAssertionNumericNode(node.Location, node.Value);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionStringNode node)
        {
            return new DynAssertionStringNode(node.Location, node.Value);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionInstanceVariableNode node)
        {
            return new DynAssertionInstanceVariableNode(node.Location, Transform(node.Expression), node.Name);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionVariableNode node)
        {
            // Carrying Kind over keeps assertion variables and program variables distinct in the
            // copy.
            return new DynAssertionVariableNode(node.Location, node.Kind, node.Name);
        }
    }
}
