using System;
using System.Linq;

namespace Dyn.Ast
{
    /// <summary>
    /// Rebuilds an assertion tree bottom-up. By default it returns a structural copy with new
    /// nodes. To rewrite one kind, override the matching overload; the others still recurse into
    /// children.
    /// </summary>
    public class DynAssertionNodeTransformer
    {
        /// <summary>
        /// Routes a node by its Kind to the typed overload. A subclass that misreports its Kind
        /// fails with an InvalidCastException here.
        /// </summary>
        public virtual DynAssertionExpressionNode Transform(DynAssertionExpressionNode node)
        {
            Guard.EnsureNotNull("node", node);

            // Each new NodeKind needs a case here as well as a typed overload, or it will fall
            // through to the throw.
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                    return this.Transform((DynAssertionQuantifierNode)node);

                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    return this.Transform((DynAssertionTypeCheckNode)node);

                case DynAssertionExpressionNode.NodeKind.Predicate:
                    return this.Transform((DynAssertionPredicateNode)node);

                case DynAssertionExpressionNode.NodeKind.Negate:
                    return this.Transform((DynAssertionUnaryNode)node);

                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.And:
                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Equality:
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.Implies:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                case DynAssertionExpressionNode.NodeKind.Or:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                    return this.Transform((DynAssertionBinaryNode)node);

                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    return this.Transform((DynAssertionIfThenElseNode)node);

                case DynAssertionExpressionNode.NodeKind.Numeric:
                    return this.Transform((DynAssertionNumericNode)node);

                case DynAssertionExpressionNode.NodeKind.String:
                    return this.Transform((DynAssertionStringNode)node);

                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    return this.Transform((DynAssertionInstanceVariableNode)node);

                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                    return this.Transform((DynAssertionVariableNode)node);

                default:
                    throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
            }
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionQuantifierNode node)
        {
            // Only the body is transformed. The bound variable and its type are copied unchanged,
            // so renaming a bound variable needs an override.
            return new DynAssertionQuantifierNode(node.Location, node.Kind, node.Variable, node.Type,
                Transform(node.Expression));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionTypeCheckNode node)
        {
            // TypeSet is passed along as it is; the new node's constructor takes its own read-only
            // copy.
            return new DynAssertionTypeCheckNode(node.Location, Transform(node.Expression), node.TypeSet); 
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionPredicateNode node)
        {
            // Each argument goes through the generic dispatcher, which sends it on to its typed
            // overload.
            return new DynAssertionPredicateNode(node.Location, node.Name, Utilities.Transform<DynAssertionExpressionNode>(node.Arguments, Transform)); 
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionUnaryNode node)
        {
            return new DynAssertionUnaryNode(node.Location, Transform(node.Expression));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionBinaryNode node)
        {
            return new DynAssertionBinaryNode(node.Location, node.Kind, Transform(node.First), Transform(node.Second));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionIfThenElseNode node)
        {
            return
                new DynAssertionIfThenElseNode(
                    node.Location,
                    Transform(node.Condition),
                    Transform(node.TrueBranch),
                    Transform(node.FalseBranch));
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionNumericNode node)
        {
            return new DynAssertionNumericNode(node.Location, node.Value);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionStringNode node)
        {
            return new DynAssertionStringNode(node.Location, node.Value);
        }

        public virtual DynAssertionExpressionNode Transform(DynAssertionInstanceVariableNode node)
        {
            // The target expression is transformed; the member name is kept unchanged.
            return new DynAssertionInstanceVariableNode(node.Location, Transform(node.Expression), node.Name); 
        }

        /// <summary>
        /// Leaf nodes (variables and the constants above) are copied, not returned as they are. The
        /// result is therefore never the same object as the input.
        /// </summary>
        public virtual DynAssertionExpressionNode Transform(DynAssertionVariableNode node)
        {
            return new DynAssertionVariableNode(node.Location, node.Kind, node.Name);
        }
    }
}
