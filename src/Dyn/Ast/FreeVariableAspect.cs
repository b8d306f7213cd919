/*
 * Computes the free variables of an assertion expression as a list of names, recursing over the
 * tree and switching on Kind. Variable leaves contribute their name, and literals contribute
 * nothing. Composite nodes concatenate their children's lists, while quantifiers remove their
 * bound name from the list for their body. Duplicates are kept and the list is not sorted.
 */
using System;
using System.Collections.Generic;

namespace Dyn.Ast
{
    public static class FreeVariableAspect
    {
        /// <summary>
        /// Every branch returns either a new List&lt;string&gt; or a list obtained from recursion,
        /// which is what makes the casts below valid. It also lets a caller change the result
        /// without affecting any other call.
        /// </summary>
        public static IList<string> FreeVariables(this DynAssertionExpressionNode node)
        {
            Guard.EnsureNotNull("node", node);
            List<string> free = null;
            switch (node.Kind)
            {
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
                {
                    var binaryNode = (DynAssertionBinaryNode)node;
                    free = (List<string>) FreeVariables(binaryNode.First);
                    // Appends rather than merges: for x + x with program variables the result is
                    // x, x.
                    free.AddRange(FreeVariables(binaryNode.Second));
                    return free;
                }
                case DynAssertionExpressionNode.NodeKind.Negate:
                    return FreeVariables(((DynAssertionUnaryNode)node).Expression);
                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                    // The apostrophe prefix keeps assertion variable x, listed as 'x, apart from
                    // program variable x, listed as x.
                    return new List<string> { "'" + ((DynAssertionVariableNode)node).Name };
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                    return new List<string> { ((DynAssertionVariableNode)node).Name };
                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                {
                    
                    var nodeQ = (DynAssertionQuantifierNode)node;
                    free = (List<string>)FreeVariables(nodeQ.Expression);
                    // Removes every entry equal to Variable, compared as whole strings including
                    // any apostrophe. For example, a quantifier over x whose body is x > y, with
                    // both as program variables, gives x, y from the body and then y after
                    // removal.
                    free.RemoveAll(item => item.Equals(nodeQ.Variable));
                    return free;
                }
                    
                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                {
                    var ifThenElse = (DynAssertionIfThenElseNode)node;
                    free = (List<string>)FreeVariables(ifThenElse.Condition);
                    free.AddRange(FreeVariables(ifThenElse.TrueBranch));
                    free.AddRange(FreeVariables(ifThenElse.FalseBranch));
                    return free;
                }
                // An instance-variable access contributes the variables of its target expression.
                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    return FreeVariables(((DynAssertionInstanceVariableNode)node).Expression);
                case DynAssertionExpressionNode.NodeKind.Numeric:
                case DynAssertionExpressionNode.NodeKind.String:
                    // Literals have no variables, so an empty list is returned rather than null,
                    // keeping the casts and AddRange calls in callers valid.
                    return new List<string>();
                case DynAssertionExpressionNode.NodeKind.Predicate:
                    free = new List<string>();
                    foreach (var arg in ((DynAssertionPredicateNode)node).Arguments)
                    {
                        free.AddRange(FreeVariables(arg));
                    }
                    return free;
                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    return FreeVariables(((DynAssertionTypeCheckNode)node).Expression);
            }
            // Reached only for a Kind with no case above, such as an undefined enum value.
            throw new ArgumentOutOfRangeException();
        }
    }
}
