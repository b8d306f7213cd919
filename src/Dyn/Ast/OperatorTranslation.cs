namespace Dyn.Ast
{
    using System;
    using System.Diagnostics;
    using Dyn.Lexer;

    /// <summary>
    /// Provides facility for translating back and forth between dyn's internal syntax trees and
    /// .NET expression trees.
    /// </summary>
    [DebuggerStepThrough]
    internal static class OperatorTranslation
    {
        /// <summary>
        /// Defines the precedence of all known backup operators.
        /// </summary>
        private enum AssertionOperatorPrecedence
        {
            /// <summary>
            /// Default operator that is used in conventional contexts; for example, service calls
            /// are always within parenthesis, this is means we need to pass the validation in
            /// <see cref="DynAssertionParser.CheckAssertionExpression(DynAssertionExpressionNode)"/>
            /// since it expects serviceCalls to have None as precedence.
            /// </summary>
            None = 0,

            /// <summary>For example: forall and exists.</summary>
            Quantifier = 10,

            /// <summary>For example: if x then y else z.</summary>
            IfThenElse = 20,

            /// <summary>For example: and, or and implies.</summary>
            Boolean = 30,

            /// <summary>For example: equality.</summary>
            Equality = 40,

            /// <summary>For example: less than, greater than etc.</summary>
            Relational = 50,

            /// <summary>For example: addition and subtraction.</summary>
            Addition = 60,

            /// <summary>For example: multiplications, division and modulos.</summary>
            Multiplication = 70,

            /// <summary>Used for the dot productions (x.y.z.w).</summary>
            InstanceVariable = 80,

            /// <summary>For example: is a.</summary>
            TypeCheck = 90,

            /// <summary>For example: unary negation.</summary>
            Negation = 100,

            /// <summary>Nested expression in parenthesis.</summary>
            Parenthesis = 200,
        }

        /// <summary>
        /// Defines the precedence of all known backup operators.
        /// </summary>
        private enum ProgramOperatorPrecedence
        {
            /// <summary>
            /// Default operator that is used in conventional contexts; for example, service calls
            /// are always within parenthesis, this is means we need to pass the validation in
            /// <see cref="DynProgramParser.CheckProgramStatement(DynProgramStatementNode)"/>
            /// since it expects serviceCalls to have None as precedence.
            /// </summary>
            None = 0,

            /// <summary>The assignment operator.</summary>
            Assignment = 10,

            /// <summary>For example: and, or and implies.</summary>
            Boolean = 20,

            /// <summary>For example: equality.</summary>
            Equality = 30,

            /// <summary>For example: less than, greater than etc.</summary>
            Relational = 40,

            /// <summary>Used for type checking (x is a)</summary>
            TypeCheck = 50,

            /// <summary>For example: addition and subtraction.</summary>
            Addition = 60,

            /// <summary>For example: multiplications, division and modulos.</summary>
            Multiplication = 70,

            /// <summary>Used for both the dot notation and service calls.</summary>
            MethodCall = 80,

            /// <summary>Nested expression in parenthesis.</summary>
            Parenthesis = 200,
        }

        /// <summary>
        /// Gets the operator precedence for the given <paramref name="kind"/>.
        /// </summary>
        /// <param name="kind">The kind to lookup.</param>
        /// <returns>The expected operator precedence.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="kind"/> is out of range.</exception>
        public static int AssertionPrecedence(DynAssertionExpressionNode.NodeKind kind)
        {
            // Higher values bind tighter; a parser that climbs precedence treats 0 (None) as "not
            // a binary operator", so atoms and service calls must stay at None or they would be
            // taken as infix operators.
            switch (kind)
            {
                // Leaves of the tree have no operator and so carry the lowest value, the same as a
                // service call in parenthesis.
                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                case DynAssertionExpressionNode.NodeKind.Numeric:
                case DynAssertionExpressionNode.NodeKind.Predicate:
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                case DynAssertionExpressionNode.NodeKind.String:
                    return (int)AssertionOperatorPrecedence.None;

                // Quantifiers bind loosest of all real operators, so a body such as "forall x. a
                // and b" takes the whole conjunction rather than just "a".
                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                    return (int)AssertionOperatorPrecedence.Quantifier;

                // Sits between quantifiers and boolean operators, so each branch of an
                // if-then-else can hold an unparenthesised conjunction.
                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    return (int)AssertionOperatorPrecedence.IfThenElse;

                // And, implies and or share one level, so mixing them without parenthesis is
                // grouped only by the parser's associativity rule.
                case DynAssertionExpressionNode.NodeKind.And:
                case DynAssertionExpressionNode.NodeKind.Implies:
                case DynAssertionExpressionNode.NodeKind.Or:
                    return (int)AssertionOperatorPrecedence.Boolean;

                case DynAssertionExpressionNode.NodeKind.Equality:
                    return (int)AssertionOperatorPrecedence.Equality;

                // Relational binds tighter than equality, so "a < b = c < d" compares two boolean
                // results.
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                    return (int)AssertionOperatorPrecedence.Relational;

                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                    return (int)AssertionOperatorPrecedence.Addition;

                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                    return (int)AssertionOperatorPrecedence.Multiplication;

                // The dot binds tighter than arithmetic, so "x.y + 1" adds 1 to the field rather
                // than reading a field of "y + 1".
                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    return (int)AssertionOperatorPrecedence.InstanceVariable;

                // Type checks bind tighter than the dot, and only negation and parenthesis bind
                // tighter still.
                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    return (int)AssertionOperatorPrecedence.TypeCheck;

                case DynAssertionExpressionNode.NodeKind.Negate:
                    return (int)AssertionOperatorPrecedence.Negation;
            }

            // Reached for any node kind without a case, including a value added to the enum later
            // without a precedence here.
            throw Guard.EnumOutOfRangeException("kind", kind);
        }

        /// <summary>
        /// Gets the operator precedence for the given <paramref name="kind"/>.
        /// </summary>
        /// <param name="kind">The kind to lookup.</param>
        /// <returns>The expected operator precedence.</returns>
        /// <remarks><paramref name="kind"/> may be out of range.</remarks>
        public static int AssertionPrecedence(SyntaxKind kind)
        {
            // Token-level counterpart of the node overload; the two must give the same value for
            // the same operator, or parsed trees and printed trees would group differently.
            switch (kind)
            {
                case SyntaxKind.ForAllKeyword:
                case SyntaxKind.ExistsKeyword:
                    return (int)AssertionOperatorPrecedence.Quantifier;

                case SyntaxKind.IfKeyword:
                    return (int)AssertionOperatorPrecedence.IfThenElse;

                case SyntaxKind.AndOperator:
                case SyntaxKind.OrOperator:
                case SyntaxKind.ImpliesOperator:
                    return (int)AssertionOperatorPrecedence.Boolean;

                case SyntaxKind.EqualityOperator:
                    return (int)AssertionOperatorPrecedence.Equality;

                case SyntaxKind.LessThanOperator:
                case SyntaxKind.GreaterThanOperator:
                case SyntaxKind.LessThanOrEqualOperator:
                case SyntaxKind.GreaterThanOrEqualOperator:
                    return (int)AssertionOperatorPrecedence.Relational;

                case SyntaxKind.AdditionOperator:
                case SyntaxKind.SubtractionOperator:
                    return (int)AssertionOperatorPrecedence.Addition;

                case SyntaxKind.MultiplicationOperator:
                case SyntaxKind.DivisionOperator:
                case SyntaxKind.ModulosOperator:
                    return (int)AssertionOperatorPrecedence.Multiplication;

                case SyntaxKind.DotSymbol:
                    return (int)AssertionOperatorPrecedence.InstanceVariable;

                // In the assertion language the "in" token carries type-check precedence, while
                // the program language uses the "is a" keyword for the same level.
                case SyntaxKind.InKeyword:
                    return (int)AssertionOperatorPrecedence.TypeCheck;

                // Prefix "!" gets the highest operator level, so "!a and b" negates only "a".
                case SyntaxKind.ExclamationMarkSymbol:
                    return (int)AssertionOperatorPrecedence.Negation;

                // Parenthesis outranks every operator so that a nested expression is always parsed
                // as one operand.
                case SyntaxKind.ParenthesisLeftSymbol:
                    return (int)AssertionOperatorPrecedence.Parenthesis;

                // Any other token.
                default:
                    // Unknown tokens give 0 instead of throwing, which a precedence-climbing loop
                    // reads as "stop here".
                    return (int)AssertionOperatorPrecedence.None;
            }
        }

        /// <summary>
        /// Gets the operator precedence for the given <paramref name="kind"/>.
        /// </summary>
        /// <param name="kind">The kind to lookup.</param>
        /// <returns>The expected operator precedence.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="kind"/> is out of range.</exception>
        public static int ProgramPrecedence(DynProgramStatementNode.NodeKind kind)
        {
            // Statement kinds other than assignment and method call are not operators, so they
            // report None.
            switch (kind)
            {
                case DynProgramStatementNode.NodeKind.Assert:
                case DynProgramStatementNode.NodeKind.ByTheWay:
                case DynProgramStatementNode.NodeKind.Ensures:
                case DynProgramStatementNode.NodeKind.Invariant:
                case DynProgramStatementNode.NodeKind.Requires:
                    return (int)ProgramOperatorPrecedence.None;

                case DynProgramStatementNode.NodeKind.Assignment:
                    return (int)ProgramOperatorPrecedence.Assignment;

                case DynProgramStatementNode.NodeKind.ConstructorCall:
                case DynProgramStatementNode.NodeKind.If:
                case DynProgramStatementNode.NodeKind.InstanceVariable:
                case DynProgramStatementNode.NodeKind.Variable:
                case DynProgramStatementNode.NodeKind.While:
                    return (int)ProgramOperatorPrecedence.None;

                case DynProgramStatementNode.NodeKind.MethodCall:
                    return (int)ProgramOperatorPrecedence.MethodCall;
            }

            throw Guard.EnumOutOfRangeException("kind", kind);
        }

        /// <summary>
        /// Gets the operator precedence for the given <paramref name="kind"/>.
        /// </summary>
        /// <param name="kind">The kind to lookup.</param>
        /// <returns>The expected operator precedence.</returns>
        /// <remarks><paramref name="kind"/> may be out of range.</remarks>
        public static int ProgramPrecedence(SyntaxKind kind)
        {
            // The program language orders levels differently from assertions: type checks bind
            // tighter than relational operators, and assignment binds loosest.
            switch (kind)
            {
                // Prefix and keyword tokens, literals and identifiers start an operand rather than
                // join two, so they report None.
                case SyntaxKind.ExclamationMarkSymbol:
                case SyntaxKind.RequiresKeyword:
                case SyntaxKind.EnsuresKeyword:
                case SyntaxKind.InvariantKeyword:
                case SyntaxKind.AssertKeyword:
                case SyntaxKind.InKeyword:
                case SyntaxKind.StringKind:
                case SyntaxKind.NumericKind:
                case SyntaxKind.NewKeyword:
                case SyntaxKind.IfKeyword:
                case SyntaxKind.WhileKeyword:
                case SyntaxKind.IdentifierKind:
                case SyntaxKind.AtSymbol:
                    return (int)ProgramOperatorPrecedence.None;

                // The dot and service calls share the tightest operator level, so "a.b(c) + d"
                // calls first, then adds.
                case SyntaxKind.DotSymbol:
                    return (int)ProgramOperatorPrecedence.MethodCall;

                case SyntaxKind.ParenthesisLeftSymbol:
                    return (int)ProgramOperatorPrecedence.Parenthesis;

                case SyntaxKind.AssignmentOperator:
                    return (int)ProgramOperatorPrecedence.Assignment;

                case SyntaxKind.AndOperator:
                case SyntaxKind.OrOperator:
                case SyntaxKind.ImpliesOperator:
                    return (int)ProgramOperatorPrecedence.Boolean;

                // Identity shares the equality level in programs; the assertion overload gives
                // identity no level and returns None for it.
                case SyntaxKind.EqualityOperator:
                case SyntaxKind.IdentityOperator:
                    return (int)ProgramOperatorPrecedence.Equality;

                case SyntaxKind.LessThanOperator:
                case SyntaxKind.GreaterThanOperator:
                case SyntaxKind.LessThanOrEqualOperator:
                case SyntaxKind.GreaterThanOrEqualOperator:
                    return (int)ProgramOperatorPrecedence.Relational;

                case SyntaxKind.AdditionOperator:
                case SyntaxKind.SubtractionOperator:
                    return (int)ProgramOperatorPrecedence.Addition;

                case SyntaxKind.MultiplicationOperator:
                case SyntaxKind.DivisionOperator:
                case SyntaxKind.ModulosOperator:
                    return (int)ProgramOperatorPrecedence.Multiplication;

                case SyntaxKind.IsAKeyword:
                    return (int)ProgramOperatorPrecedence.TypeCheck;
            }

            return (int)ProgramOperatorPrecedence.None;
        }

        /// <summary>
        /// Converts a method name to a dyn syntax-kind.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <returns>The dyn syntax-kind of the method name.</returns>
        /// <remarks>The parameter <paramref name="methodName"/> may be null.</remarks>
        public static SyntaxKind MethodToKind(string methodName)
        {
            // Must stay the exact inverse of KindToMethod; a name added to one switch and not the
            // other breaks round-tripping between method calls and operators.
            switch (methodName)
            {
                case "op_add":
                    return SyntaxKind.AdditionOperator;
                case "op_and":
                    return SyntaxKind.AndOperator;
                case "op_div":
                    return SyntaxKind.DivisionOperator;
                case "op_equal":
                    return SyntaxKind.EqualityOperator;
                case "op_gt":
                    return SyntaxKind.GreaterThanOperator;
                case "op_ge":
                    return SyntaxKind.GreaterThanOrEqualOperator;
                case "op_identical":
                    return SyntaxKind.IdentityOperator;
                case "op_isa":
                    return SyntaxKind.IsAKeyword;
                case "op_lt":
                    return SyntaxKind.LessThanOperator;
                case "op_le":
                    return SyntaxKind.LessThanOrEqualOperator;
                case "op_multiply":
                    return SyntaxKind.MultiplicationOperator;
                case "op_or":
                    return SyntaxKind.OrOperator;
                // The method name is spelled "op_substract", matching KindToMethod; both spellings
                // must change together.
                case "op_substract":
                    return SyntaxKind.SubtractionOperator;
                case "op_mod":
                    return SyntaxKind.ModulosOperator;
            }

            // End-of-stream means "not an operator", also for a null name, since a switch on a
            // null string matches no case.
            return SyntaxKind.EndOfStreamKind;
        }

        /// <summary>
        /// Converts a dyn kind to a .NET function/method name.
        /// </summary>
        /// <param name="kind">The kind to lookup.</param>
        /// <returns>The .NET method name.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="kind"/> is out of range.</exception>
        public static string KindToMethod(SyntaxKind kind)
        {
            // Only binary operators and "is a" have method names; implies, negation and the
            // assertion-only keywords reach the throw below.
            switch (kind)
            {
                case SyntaxKind.AdditionOperator:
                    return "op_add";
                case SyntaxKind.AndOperator:
                    return "op_and";
                case SyntaxKind.DivisionOperator:
                    return "op_div";
                case SyntaxKind.EqualityOperator:
                    return "op_equal";
                case SyntaxKind.GreaterThanOperator:
                    return "op_gt";
                case SyntaxKind.GreaterThanOrEqualOperator:
                    return "op_ge";
                case SyntaxKind.IdentityOperator:
                    return "op_identical";
                case SyntaxKind.IsAKeyword:
                    return "op_isa";
                case SyntaxKind.LessThanOperator:
                    return "op_lt";
                case SyntaxKind.LessThanOrEqualOperator:
                    return "op_le";
                case SyntaxKind.MultiplicationOperator:
                    return "op_multiply";
                case SyntaxKind.OrOperator:
                    return "op_or";
                case SyntaxKind.SubtractionOperator:
                    return "op_substract";
                case SyntaxKind.ModulosOperator:
                    return "op_mod";
            }

            throw Guard.EnumOutOfRangeException("kind", kind);
        }
    }
}
