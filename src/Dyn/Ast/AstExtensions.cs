/*
 * Builds syntax-tree nodes for two languages: an assertion language, through extension methods
 * that wrap operands in unary or binary nodes tagged with a kind and a source span, and a program
 * language, whose literals become constructor and method-call chains. Numbers start from a
 * "numeric" object built from null and take one "succ" call per unit. Strings start from a
 * "string" object built from null and take one "addchar" call per character. Booleans nest: false
 * is "boolean" built from null, and true is "boolean" built from false. The shared static nodes in
 * Programs and Assertions are reused directly, so one instance such as Programs.Zero can appear in
 * many trees.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Dyn.Lexer;
using static Dyn.Utilities;

namespace Dyn.Ast
{
    public static class AstExtensions
    {
        // this is the name of the root class
        public const string RootClass = "object";

        /// <summary>
        /// Shared comparer instances that callers can pass wherever node equality is needed,
        /// without creating their own.
        /// </summary>
        public static readonly DynNodeEqualityComparer Normal = new DynNodeEqualityComparer();
        public static readonly DynNodeIgnoreLocationEqualityComparer IgnoreLocation = new DynNodeIgnoreLocationEqualityComparer();

        /// <summary>
        /// Each combinator below stores its operands as the children of a new node and does not
        /// change them.
        /// </summary>
        public static DynAssertionExpressionNode Negate(this DynAssertionExpressionNode value, Span span)
        {
            return new DynAssertionUnaryNode(span, value);
        }

        public static DynAssertionExpressionNode And(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.And, first, second);
        }

        /// <summary>
        /// Unlike the other binary combinators, Implies takes no span, so its node carries
        /// Span.Empty and has no source location of its own.
        /// </summary>
        public static DynAssertionExpressionNode Implies(this DynAssertionExpressionNode first, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Implies, first, second);
        }

        public static DynAssertionExpressionNode Addition(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.Addition, first, second);
        }

        public static DynAssertionExpressionNode Multiplication(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.Multiplication, first, second);
        }

        public static DynAssertionExpressionNode Or(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.Or, first, second);
        }

        public static DynAssertionExpressionNode Equality(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.Equality, first, second);
        }

        public static DynAssertionExpressionNode GreaterThan(this DynAssertionExpressionNode first, Span span, DynAssertionExpressionNode second)
        {
            return new DynAssertionBinaryNode(span, DynAssertionExpressionNode.NodeKind.GreaterThan, first, second);
        }

        /// <summary>
        /// Encodes a nonnegative integer as a chain of succ calls, e.g. 3 becomes
        /// Zero.succ().succ().succ(), so node depth grows linearly with the value.
        /// </summary>
        public static DynProgramExpressionNode TransformNumber(Span span, int value)
        {
            Guard.EnsureNonnegative("value", value);
            // Zero gets a fresh node carrying the span; any positive value starts from the shared
            // Programs.Zero, which has an empty span.
            DynProgramExpressionNode n = value == 0 ? new DynProgramConstructorCallNode(span, "numeric", AsArray(Programs.Null)) : Programs.Zero;
            // The post-decrement runs the loop exactly value times; for 3 the counter is 2, 1,
            // then 0 when each succ node is built.
            while (value-- > 0)
                n = new DynProgramMethodCallNode(value == 0 ? span : Span.Empty, n, "succ", null);
            return n;
        }

        /// <summary>
        /// Matches the encoding of Programs.True and Programs.False, but builds a fresh node each
        /// call so the result can carry the given span.
        /// </summary>
        public static DynProgramExpressionNode TransformBoolean(Span span, bool isTrue)
        {
            return isTrue ? new DynProgramConstructorCallNode(span, "boolean", AsArray(Programs.False)) : new DynProgramConstructorCallNode(span, "boolean", AsArray(Programs.Null));
        }

        /// <summary>
        /// An empty string yields just the constructor node carrying the span, structurally the
        /// same as Programs.EmptyString.
        /// </summary>
        public static DynProgramExpressionNode TransformString(Span span, string value)
        {
            Guard.EnsureNotNull("value", value);
            DynProgramExpressionNode n = new DynProgramConstructorCallNode(span, "string", AsArray(Programs.Null));
            // Characters are appended in order, each wrapping the previous node, so the first
            // character ends up innermost.
            foreach (var ch in value)
                n = new DynProgramMethodCallNode(span, n, "addchar", AsArray(TransformNumber(Span.Empty, ch)));
            return n;
        }

        public static class Programs
        {
            /// <summary>
            /// name of the variable representing the global class
            /// </summary>
            public static readonly DynProgramVariableNode Global = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "_Global");

            /// <summary>
            /// name of the variable used as default parameter, i.e. the null reference
            /// </summary>
            public static readonly DynProgramVariableNode Null = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "null");

            /// <summary>
            /// expression representing the boolean value false
            /// </summary>
            public static readonly DynProgramConstructorCallNode False = new DynProgramConstructorCallNode(Span.Empty, "boolean", AsArray(Null));

            /// <summary>
            /// expression representing the boolean value true
            /// </summary>
            public static readonly DynProgramConstructorCallNode True = new DynProgramConstructorCallNode(Span.Empty, "boolean", AsArray(False));

            /// <summary>
            /// expression representing the numeric value 0
            /// </summary>
            public static readonly DynProgramConstructorCallNode Zero = new DynProgramConstructorCallNode(Span.Empty, "numeric", AsArray(Null));

            /// <summary>
            /// expression representing an empty string
            /// </summary>
            public static readonly DynProgramConstructorCallNode EmptyString = new DynProgramConstructorCallNode(Span.Empty, "string", AsArray(Null));

            /// <summary>
            /// name of the variable representing the undefined value
            /// </summary>
            public static readonly DynProgramVariableNode Undefined = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "undefined");

            /// <summary>
            /// name of the variable representing the result variable
            /// </summary>
            public static readonly DynProgramVariableNode r = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "result");

            /// <summary>
            /// name of the variable representing the hidden 'this' parameter
            /// </summary>
            public static readonly DynProgramVariableNode Self = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "self");

            /// <summary>
            /// name of the constructor method
            /// </summary>
            public static readonly string ConstructorMethodName = "init";
        }

        /// <summary>
        /// Assertion-side nodes with empty spans. Null, Self and r are tagged as program variables,
        /// while True and False are tagged as assertion variables.
        /// </summary>
        public static class Assertions
        {
            public static readonly DynAssertionVariableNode Null = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, "null");
            public static readonly DynAssertionVariableNode True = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "true");
            public static readonly DynAssertionVariableNode False = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "false");
            public static readonly DynAssertionVariableNode Self = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, "self");
            public static readonly DynAssertionVariableNode r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, "result");
            /// <summary>
            /// Instance variable "c" read on the shared Self node, so every use refers to the same
            /// Self instance.
            /// </summary>
            public static readonly DynAssertionInstanceVariableNode ClassInstanceGhost = new DynAssertionInstanceVariableNode(Span.Empty, Self, "c");
        }
    }
}
