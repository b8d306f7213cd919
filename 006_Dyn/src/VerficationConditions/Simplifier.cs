using System.Collections.Generic;
using System.Linq;
using Dyn.Ast;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// Folds the literal true and false through logical connectives and quantifiers. It builds new
    /// nodes instead of changing its input.
    /// </summary>
    public static class Simplifier
    {
        /// <summary>
        /// A node counts as true only when it is an assertion variable named "true"; the type check
        /// by name comes before the cast so the cast cannot fail.
        /// </summary>
        public static bool IsTrue(DynAssertionExpressionNode assertion)
        {
            return (
                assertion.GetType().Name == "DynAssertionVariableNode" &&
                assertion.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable &&
                ((DynAssertionVariableNode)assertion).Name == "true"
            );
        }

        public static bool IsFalse(DynAssertionExpressionNode assertion)
        {
            return (
                assertion.GetType().Name == "DynAssertionVariableNode" &&
                assertion.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable &&
                ((DynAssertionVariableNode)assertion).Name == "false"
            );
        }

        public static DynAssertionExpressionNode Simplify(
            DynAssertionExpressionNode assertion)
        {
            DynAssertionBinaryNode     binary;
            DynAssertionExpressionNode first, second, expression;
            switch (assertion.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.And:
                    binary = (DynAssertionBinaryNode)assertion;
                    first = Simplify(binary.First);
                    second = Simplify(binary.Second);

                    // A false operand makes the conjunction false regardless of the other side, so
                    // this check must come before the true cases.
                    if (IsFalse(first) || IsFalse(second))
                        return AstExtensions.Assertions.False;

                    if (IsTrue(first) && IsTrue(second))
                        return AstExtensions.Assertions.True;

                    if (IsTrue(first))
                        return second;
                    if (IsTrue(second))
                        return first;

                    return new DynAssertionBinaryNode(binary.Location, binary.Kind, first, second);
                
                case DynAssertionExpressionNode.NodeKind.Or:
                    binary = (DynAssertionBinaryNode)assertion;
                    first = Simplify(binary.First);
                    second = Simplify(binary.Second);

                    if (IsTrue(first) || IsTrue(second))
                        return AstExtensions.Assertions.True;

                    if (IsFalse(first) && IsFalse(second))
                        return AstExtensions.Assertions.False;

                    if (IsFalse(first))
                        return second;
                    if (IsFalse(second))
                        return first;

                    return new DynAssertionBinaryNode(binary.Location, binary.Kind, first, second);
                

                case DynAssertionExpressionNode.NodeKind.Implies:
                    binary = (DynAssertionBinaryNode)assertion;
                    first = Simplify(binary.First);
                    second = Simplify(binary.Second);

                    // Applies the rules false implies anything is true and anything implies true
                    // is true.
                    if (IsFalse(first) || IsTrue(second))
                        return AstExtensions.Assertions.True;

                    if (IsTrue(first))
                        return second;

                    // p implies false reduces to not p, expressed as a negation of the first
                    // operand.
                    if (IsFalse(second))
                        return new DynAssertionUnaryNode(binary.Location, first);

                    return new DynAssertionBinaryNode(binary.Location, binary.Kind, first, second);
                

                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                    var quantifier = (DynAssertionQuantifierNode)assertion;
                    expression = Simplify(quantifier.Expression);

                    // The free-variable set stores names with a leading apostrophe, so the prefix
                    // must be added for the lookup. A quantifier whose variable does not occur
                    // free in the body is dropped.
                    if (!expression.FreeVariables().Contains("'" + quantifier.Variable))
                        return expression;

                    return new DynAssertionQuantifierNode(
                        quantifier.Location, quantifier.Kind, quantifier.Variable, quantifier.Type, expression);

                // Arithmetic and comparison nodes are rebuilt with simplified operands but are
                // never folded themselves.
                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Equality:
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                    binary = (DynAssertionBinaryNode)assertion;
                    first = Simplify(binary.First);
                    second = Simplify(binary.Second);
                    return new DynAssertionBinaryNode(binary.Location, binary.Kind, first, second);

                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                    return assertion;

                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    var instanceVariable = (DynAssertionInstanceVariableNode)assertion;
                    expression = Simplify(instanceVariable.Expression);
                    return new DynAssertionInstanceVariableNode(instanceVariable.Location, expression, instanceVariable.Name);

                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    var ifThenElse = (DynAssertionIfThenElseNode)assertion;
                    var condition = Simplify(ifThenElse.Condition);
                    var trueBranch = Simplify(ifThenElse.TrueBranch);
                    var falseBranch = Simplify(ifThenElse.FalseBranch);
                    return new DynAssertionIfThenElseNode(ifThenElse.Location, condition, trueBranch, falseBranch);

                // Negation is not folded, so not true stays as a negation node.
                case DynAssertionExpressionNode.NodeKind.Negate:
                    var unary = (DynAssertionUnaryNode)assertion;
                    expression = Simplify(unary.Expression);
                    return new DynAssertionUnaryNode(unary.Location, expression);

                case DynAssertionExpressionNode.NodeKind.Numeric:
                case DynAssertionExpressionNode.NodeKind.String:
                    return assertion;

                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    var typeCheck = (DynAssertionTypeCheckNode)assertion;
                    expression = Simplify(typeCheck.Expression);
                    return new DynAssertionTypeCheckNode(typeCheck.Location, expression, typeCheck.TypeSet);

                case DynAssertionExpressionNode.NodeKind.Predicate:
                    var predicate = (DynAssertionPredicateNode)assertion;
                    var arguments = new List<DynAssertionExpressionNode>();
                    foreach (var argument in predicate.Arguments)
                        arguments.Add(Simplify(argument));
                    return new DynAssertionPredicateNode(predicate.Location, predicate.Name, arguments);
            }

            // Reached only for a kind that none of the cases handle.
            throw Guard.EnumOutOfRangeException("value", (int)assertion.Kind);
        }
    }
}
