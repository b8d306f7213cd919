/*
 * Supplies random building blocks for fuzz tests of the Dyn syntax tree: identifiers, small
 * integers, short strings and shared AstFuzzer instances that build random program and assertion
 * nodes. Each fuzzer is created once in a static field and exposed through a read-only property.
 * Node generators pass depth + 1 to each recursive Fuzzy call, and the object fuzzer refers back
 * to itself, to BooleanAssertion and to FuzzyIdentifier.
 */
using Dyn;
using Dyn.Ast;
using Dyn.Lexer;
using System;
using System.Linq;
using System.Text;


namespace tests.Ast
{
    public static partial class DynFuzzer
    {
        /// <summary>
        /// Builds one uppercase head character followed by one to three tail characters, so every
        /// identifier is 2 to 4 characters long and never starts with a digit or underscore. The
        /// depth argument is not read.
        /// </summary>
        private static string FuzzyIdentifier(Random r, int depth)
        {
            var sb = new StringBuilder();
            sb.Append(IDENTIFIER_HEAD[r.Next(IDENTIFIER_HEAD.Length)]);
            var end = 1 + r.Next(3);
            for (int i = 0; i < end; i++)
            {
                sb.Append(IDENTIFIER_TAIL[r.Next(IDENTIFIER_TAIL.Length)]);
            }
           
            return sb.ToString();
        }

        /// <summary>
        /// Random identifier generator
        /// </summary>
        public static Func<Random, int, object> Identifier()
        {
            // Always passes depth 0, which has no effect because FuzzyIdentifier ignores depth.
            return (r, d) => FuzzyIdentifier(r, 0);
        }

        readonly static string IDENTIFIER_TAIL = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
        readonly static string IDENTIFIER_HEAD = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Default program leaves: false, true, zero, the variables "r" and "self", and null.
        /// </summary>
        static DynProgramExpressionNode[] DEFAULT_PROG_VARS = Utilities.AsArray<DynProgramExpressionNode>(AstExtensions.Programs.False, AstExtensions.Programs.True, AstExtensions.Programs.Zero, new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "r"), new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "self"), AstExtensions.Programs.Null);
        /// <summary>
        /// The array is created as DynAssertionVariableNode[] and stored through array covariance,
        /// so writing any other kind of expression node into it would throw
        /// ArrayTypeMismatchException.
        /// </summary>
        static DynAssertionExpressionNode[] DEFAULT_ASRT_VARS = Utilities.AsArray<DynAssertionVariableNode>(AstExtensions.Assertions.False, AstExtensions.Assertions.True, AstExtensions.Assertions.Null, AstExtensions.Assertions.Self, AstExtensions.Assertions.r);

        private static readonly AstFuzzer _P = CreateProgramFuzzer();
        private static readonly AstFuzzer _A = CreateAssertionFuzzer();
        private static readonly AstFuzzer _BA = CreateBooleanAssertionFuzzer();
        private static readonly AstFuzzer _NA = CreateNumericAssertionFuzzer();
        private static readonly AstFuzzer _SA = CreateStringAssertionFuzzer();
        private static readonly AstFuzzer _OA = CreateObjectAssertionFuzzer();
        private static readonly object _ = null;

        /// <summary>
        /// Here the AST fuzzer
        /// </summary>
        public static AstFuzzer Programs { get { return _P; } }

        /// <summary>
        /// AST FUZZER
        /// </summary>
        public static AstFuzzer Assertions { get { return _A; } }


        /// <summary>
        /// Boolean assertions
        /// </summary>
        public static AstFuzzer BooleanAssertion { get { return _BA; } }

        /// <summary>
        /// numeric
        /// </summary>
        public static AstFuzzer NumericAssertion { get { return _NA; } }

        /// <summary>
        /// String
        /// </summary>
        public static AstFuzzer StringAssertion { get { return _SA; } }

        /// <summary>
        /// Object assertion fuzzer
        /// </summary>
        public static AstFuzzer ObjectAssertion { get { return _OA; } }

        const int MAX_DEPTH = 200;

        public static int FuzzyNumeric(Random r, int depth)
        {
            // Always returns a value from 0 to 19, whatever the depth.
            return r.Next(20);
        }


        public static string FuzzyString(Random r, int depth)
        {
            var sb = new StringBuilder();
            // Adding two draws from 0 to 3 gives lengths from 2 to 8, most often the middle
            // values. For example, draws 1 and 3 give 1 + 2 + 3 = 6.
            var length = r.Next(4) + 2 + r.Next(4);
            for (int i = 0; i < length; i++)
            {
                // The upper bound is exclusive, so characters run from '#' to '}', which leaves
                // out space, '!', '"' and '~'.
                sb.Append((char)r.Next(35, 126));
            }
            return sb.ToString();
        }


        static AstFuzzer CreateObjectAssertionFuzzer()
        {
            var defaultObjects = Utilities.AsArray<DynAssertionVariableNode>(AstExtensions.Assertions.Null, AstExtensions.Assertions.Self);
            // The lambda reads ObjectAssertion only when called, because _OA is still null while
            // this method runs and is assigned only after it returns.
            var builder = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => ObjectAssertion);
            // The null in _ is cast to each subtype, so these calls pass no actual node instance.
            builder.Add<DynAssertionIfThenElseNode>((DynAssertionIfThenElseNode)_, 1);
            builder.Add<DynAssertionInstanceVariableNode>((DynAssertionInstanceVariableNode)_, 4);
            builder.Add<DynAssertionVariableNode>((DynAssertionVariableNode)_, 3);
            var subtype = builder.ToFunc();
            var fuzzers = new AstFuzzer();
            fuzzers.Add<DynAssertionExpressionNode>(subtype);
            // The condition comes from the boolean fuzzer and both branches come from the object
            // fuzzer, each one level deeper.
            fuzzers.Add<DynAssertionIfThenElseNode>((r, d) => new DynAssertionIfThenElseNode(Span.Empty, BooleanAssertion.Fuzzy<DynAssertionExpressionNode>(r, d + 1), ObjectAssertion.Fuzzy<DynAssertionExpressionNode>(r, d + 1), ObjectAssertion.Fuzzy<DynAssertionExpressionNode>(r, d + 1)));
            fuzzers.Add<DynAssertionInstanceVariableNode>((r, d) => new DynAssertionInstanceVariableNode(Span.Empty, ObjectAssertion.Fuzzy<DynAssertionExpressionNode>(r, d + 1), FuzzyIdentifier(r, d)));
            // With equal odds, returns a shared Null or Self node or a new variable with a random
            // identifier.
            fuzzers.Add<DynAssertionVariableNode>((r, d) => r.Next(2) != 0 ? Utils.Random(defaultObjects, r) : new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Variable, FuzzyIdentifier(r, d)));
            return fuzzers;
        }


        static int Cubic(Random r, int maximum)
        {
            // Multiplying three uniform draws pulls results toward zero. With maximum 100 and
            // draws of 0.5 each, the result is 12.5, truncated to 12. For a positive maximum, the
            // result stays below maximum.
            return (int)(maximum * r.NextDouble() * r.NextDouble() * r.NextDouble());
        }


    }
}
