/*
 * Generates random Dyn abstract syntax trees (programs, untyped assertions, and boolean, numeric,
 * string and object assertions) for tests. Six AstFuzzer instances are built once by static field
 * initializers, each from a set of lambdas that take a Random and a depth and build one node
 * shape, usually by asking other fuzzers for children through Fuzzy<T> with depth d + 1. The
 * fuzzers reference each other cyclically, so every cross-reference reads the static field inside
 * a lambda at generation time rather than while the fields are being initialized. Cubic keeps list
 * lengths small, and program expressions fall back to fixed leaves once depth passes MAX_DEPTH.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dyn.Ast;
using Dyn.Lexer;

namespace tests.Ast
{
    /// <summary>
    /// Holds no per-call state: all variation comes from the Random passed in, and the fuzzer
    /// instances are shared by every caller through the properties at the end.
    /// </summary>
    public static class DynFuzzer
    {

        #region Constants

        /// <summary>
        /// Only the program-expression entry checks this; once d is above 200 it returns one of
        /// DEFAULT_PROG_VARS instead of building a deeper node.
        /// </summary>
        private const int MAX_DEPTH = 200;

        /// <summary>
        /// Any of these 63 characters may follow the first letter, so digits and underscores appear
        /// only after position zero.
        /// </summary>
        private static readonly string IDENTIFIER_TAIL = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
        /// <summary>
        /// Holds only uppercase letters, so every generated identifier starts with a capital.
        /// </summary>
        private static readonly string IDENTIFIER_HEAD = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Fixed program leaves (false, true, zero, the variables r and self, and null) returned
        /// when the depth limit is exceeded; they are declared before the fuzzer fields, so they
        /// are already set when CreateProgramFuzzer runs.
        /// </summary>
        private static Dyn.Ast.DynProgramExpressionNode[] DEFAULT_PROG_VARS =
            Dyn.Utilities.AsArray<Dyn.Ast.DynProgramExpressionNode>(
                Dyn.Ast.AstExtensions.Programs.False,
                Dyn.Ast.AstExtensions.Programs.True,
                Dyn.Ast.AstExtensions.Programs.Zero,
                new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "r"),
                new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "self"),
                Dyn.Ast.AstExtensions.Programs.Null
                );

        /// <summary>
        /// Fixed assertion leaves: the two booleans, null, self and r.
        /// </summary>
        private static Dyn.Ast.DynAssertionExpressionNode[] DEFAULT_ASRT_VARS =
            Dyn.Utilities.AsArray(
                Dyn.Ast.AstExtensions.Assertions.False,
                Dyn.Ast.AstExtensions.Assertions.True,
                Dyn.Ast.AstExtensions.Assertions.Null,
                Dyn.Ast.AstExtensions.Assertions.Self,
                Dyn.Ast.AstExtensions.Assertions.r
                );

        /// <summary>
        /// Static readonly fields are initialized in textual order, so while _P is being built, _A
        /// through _OA are still null; the builders below therefore only read these fields inside
        /// lambdas or through Func&lt;AstFuzzer&gt; wrappers, which run after all six are assigned.
        /// </summary>
        private static readonly AstFuzzer _P = CreateProgramFuzzer();
        private static readonly AstFuzzer _A = CreateAssertionFuzzer();
        private static readonly AstFuzzer _BA = CreateBooleanAssertionFuzzer();
        private static readonly AstFuzzer _NA = CreateNumericAssertionFuzzer();
        private static readonly AstFuzzer _SA = CreateStringAssertionFuzzer();
        private static readonly AstFuzzer _OA = CreateObjectAssertionFuzzer();

        /// <summary>
        /// Always null; casts such as (DynAssertionIfThenElseNode)_ in the builder initializers
        /// pass no object, only a static type for InheritanceBuilder to work with.
        /// </summary>
        private static readonly object _ = null;

        #endregion Fields

        #region Methods

        /// <summary>
        /// The result is one uppercase letter followed by 1 to 3 tail characters, so it is 2 to 4
        /// characters long. depth is not used. r.Next(Length) yields indices 0..Length-1.
        /// </summary>
        private static string FuzzyIdentifier(Random r, int depth)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(IDENTIFIER_HEAD[r.Next(IDENTIFIER_HEAD.Length)]);
            for (int i = 0, min = 1 + r.Next(3); i < min; i++)
            {
                sb.Append(IDENTIFIER_TAIL[r.Next(IDENTIFIER_TAIL.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps identifier generation as a boxed-object delegate; the depth argument d is
        /// discarded and 0 is passed, which FuzzyIdentifier ignores anyway.
        /// </summary>
        public static Func<Random, int, object> Identifier() {
            return (r, d) => FuzzyIdentifier(r, 0);
         }

        /// <summary>
        /// Returns 0 through 19, since the upper bound of Random.Next is exclusive; depth is not
        /// used.
        /// </summary>
        public static int FuzzyNumeric(Random r, int depth)
        {
            return r.Next(20);
        }

        /// <summary>
        /// Builds a short random string from character codes 35 through 125; depth is not used.
        /// </summary>
        public static string FuzzyString(Random r, int depth)
        {
            StringBuilder sb = new StringBuilder();
            // Two independent draws of 0..3 plus 2 give lengths 2 to 8, with middle lengths around
            // 5 more likely than the ends.
            int length = r.Next(4) + 2 + r.Next(4);
            for (int i = 0; i < length; i++) {
                // Random.Next(35, 126) excludes 126, so the highest code produced is 125.
                sb.Append((char)r.Next(35, 126));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an integer from 0 to maximum - 1 that is strongly skewed toward 0, used for list
        /// counts so most generated lists are short.
        /// </summary>
        private static int Cubic(Random r, int maximum)
        {
            // Each NextDouble is below 1, so the product stays below maximum and truncation gives
            // at most maximum - 1; the mean is maximum / 8, e.g. maximum 4 with draws 0.9, 0.8 and
            // 0.5 gives 4 * 0.36 = 1.44, truncated to 1.
            return (int)(maximum * r.NextDouble() * r.NextDouble() * r.NextDouble());
        }

        /// <summary>
        /// Builds the fuzzer for object-valued assertions, whose children that must also be objects
        /// come from _OA and whose conditions come from _BA.
        /// </summary>
        private static AstFuzzer CreateObjectAssertionFuzzer()
        {
            // Leaves for the object case: the null and self assertion variables.
            DynAssertionVariableNode[] defaultObjects = new DynAssertionVariableNode[]
            {
                Dyn.Ast.AstExtensions.Assertions.Null,
                Dyn.Ast.AstExtensions.Assertions.Self,
            };

            // Pairs each object node type with an integer for InheritanceBuilder; the () => _OA
            // lambda defers reading _OA, which is still null while this method runs during its own
            // initializer.
            Func<Random, int, DynAssertionExpressionNode> subtype = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => _OA)
            {
                { (DynAssertionIfThenElseNode)_, 1 },
                { (DynAssertionInstanceVariableNode)_, 4 },
                { (DynAssertionVariableNode)_, 3 },
            }.ToFunc();

            // The first entry answers NodeKind requests with Equality only, so when the boolean
            // fuzzer picks _OA for a binary node, objects are only ever compared for equality.
            var fuzzers = new AstFuzzer
            {
                { (r, d) => DynAssertionExpressionNode.NodeKind.Equality },
                { subtype },
                { (r, d) => new DynAssertionIfThenElseNode(Span.Empty, _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _OA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _OA.Fuzzy<DynAssertionExpressionNode>(r, d + 1)) },
                { (r, d) => new DynAssertionInstanceVariableNode(Span.Empty, _OA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), FuzzyIdentifier(r, d)) },
                {
                    (r, d) =>
                    {
                        // Half the time a fresh program variable with a random identifier,
                        // otherwise null or self.
                        if (r.Next(2) == 0)
                        {
                            return new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, FuzzyIdentifier(r, d));
                        }
                        // Utils.Random picks one element of defaultObjects using r.
                        return Utils.Random(defaultObjects, r);
                    }
                },
            };
            return fuzzers;
        }

        /// <summary>
        /// Builds the fuzzer for boolean-valued assertions; its binary and if-then-else entries
        /// first choose one operand fuzzer and take every operand and the operator from that same
        /// fuzzer, keeping the two sides of one type.
        /// </summary>
        private static AstFuzzer CreateBooleanAssertionFuzzer()
        {
            // Pairs each boolean node type with an integer for InheritanceBuilder; () => _BA
            // defers the read of _BA, which is assigned only after this method returns.
            Func<Random, int, DynAssertionExpressionNode> subtype = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => _BA)
            {
                { (DynAssertionBinaryNode)_, 6 },
                { (DynAssertionUnaryNode)_, 7 },
                { (DynAssertionIfThenElseNode)_, 3 },
                { (DynAssertionQuantifierNode)_, 4 },
                { (DynAssertionTypeCheckNode)_, 5 },
                { (DynAssertionVariableNode)_, 6 },
            }.ToFunc();

            // Duplicates encode the odds of each operand type: string 1 in 10, object 2, numeric
            // 3, boolean 4; the entries are lambdas because _SA, _OA and _NA are still null when
            // this runs.
            Func<AstFuzzer>[] notBooleanTypes = new Func<AstFuzzer>[]
            {
                () => _SA,
                () => _OA, () => _OA,
                () => _NA, () => _NA, () => _NA,
                () => _BA, () => _BA, () => _BA, () => _BA,
            };

            // The two quantifier kinds a boolean quantifier node can take.
            DynAssertionExpressionNode.NodeKind[] quantifierKind = new Dyn.Ast.DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Existential,
                DynAssertionExpressionNode.NodeKind.Universal,
            };

            // Type names attached to the bound variable of a quantifier; this fuzzer picks one of
            // these four, while the untyped assertion fuzzer uses a random identifier instead.
            string[] quantifierVariableType = new string[]
            {
                "object",
                "boolean",
                "numeric",
                "string",
            };

            // True and False serve as the leaf values for this generator.
            DynAssertionVariableNode[] defaultBoolean = new DynAssertionVariableNode[]
            {
                Dyn.Ast.AstExtensions.Assertions.True,
                Dyn.Ast.AstExtensions.Assertions.False,
            };

            // Returned when another fuzzer asks _BA for an operator, e.g. a boolean binary node
            // whose operands came from _BA.
            DynAssertionExpressionNode.NodeKind[] booleanOperator = new DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.And,
                DynAssertionExpressionNode.NodeKind.Equality,
                DynAssertionExpressionNode.NodeKind.Implies,
                DynAssertionExpressionNode.NodeKind.Or
            };

            // Beyond the binary, unary and if-then-else entries, quantifiers bind a random
            // identifier of a listed type over a boolean body, and type checks pair an object
            // expression with 1 to 6 identifiers, the count being Cubic(r, 6) + 1.
            var fuzzers = new AstFuzzer
            {
                { (r, d) => Utils.Random(booleanOperator, r) },
                { subtype },
                {
                    (r, d) =>
                    {
                        // The chosen fuzzer is used for three calls below, so operator and both
                        // operands come from one type; e.g. picking _NA gives a numeric operator
                        // over two numeric expressions.
                        var subSubType = Utils.Random(notBooleanTypes, r)();
                        // The operator is requested as a NodeKind from the same fuzzer; for _NA
                        // that list includes comparisons, which is how comparisons reach boolean
                        // binary nodes.
                        return new DynAssertionBinaryNode(
                            Span.Empty,
                            subSubType.Fuzzy<DynAssertionExpressionNode.NodeKind>(r, d + 1),
                            subSubType.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            subSubType.Fuzzy<DynAssertionExpressionNode>(r, d + 1));
                    }
                },
                {
                    (r, d) =>
                        new DynAssertionUnaryNode(
                            Span.Empty,
                            _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                    {
                        // Condition is always boolean, but both branches come from the one chosen
                        // fuzzer so they share a type.
                        var subSubType = Utils.Random(notBooleanTypes, r)();
                        return new DynAssertionIfThenElseNode(
                            Span.Empty,
                            _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            subSubType.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            subSubType.Fuzzy<DynAssertionExpressionNode>(r, d + 1));
                    }
                },
                {
                    (r, d) =>
                        new DynAssertionQuantifierNode(
                            Span.Empty,
                            Utils.Random(quantifierKind, r),
                            FuzzyIdentifier(r, d),
                            Utils.Random(quantifierVariableType, r),
                            _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionTypeCheckNode(
                            Span.Empty,
                            _OA.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            (Cubic(r, 6) + 1).List(r, d, (Func<Random, int, string>)FuzzyIdentifier))
                },
                {
                    (r, d) =>
                        Utils.Random(defaultBoolean, r)
                },
            };
            
            // Only the True/False entry builds no children, so recursion through _BA stops when
            // that leaf or another childless node is chosen.
            return fuzzers;
        }

        private static AstFuzzer CreateNumericAssertionFuzzer()
        {
            // Numeric literals carry the largest integer here, against 3 each for if-then-else and
            // binary nodes.
            Func<Random, int, DynAssertionExpressionNode> subtype = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => _NA)
            {
                { (DynAssertionNumericNode)_, 9 },
                { (DynAssertionIfThenElseNode)_, 3 },
                { (DynAssertionBinaryNode)_, 3 },
            }.ToFunc();

            // Arithmetic operators used inside numeric binary nodes, so a numeric binary node
            // never holds a comparison.
            DynAssertionExpressionNode.NodeKind[] bop = new DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Addition,
                DynAssertionExpressionNode.NodeKind.Subtraction,
                DynAssertionExpressionNode.NodeKind.Multiplication,
                DynAssertionExpressionNode.NodeKind.Division,
                DynAssertionExpressionNode.NodeKind.Modulus,
            };

            // Answers NodeKind requests from the boolean fuzzer; comparisons and arithmetic are
            // both listed, and the boolean binary node uses whatever is drawn here.
            DynAssertionExpressionNode.NodeKind[] numericOperators = new DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Equality,
                DynAssertionExpressionNode.NodeKind.GreaterThan,
                DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual,
                DynAssertionExpressionNode.NodeKind.LessThan,
                DynAssertionExpressionNode.NodeKind.LessThanOrEqual,
                DynAssertionExpressionNode.NodeKind.Addition,
                DynAssertionExpressionNode.NodeKind.Subtraction,
                DynAssertionExpressionNode.NodeKind.Multiplication,
                DynAssertionExpressionNode.NodeKind.Division,
                DynAssertionExpressionNode.NodeKind.Modulus,
            };

            // Numeric children always come from _NA and if-then-else conditions from _BA, so
            // subtrees stay numeric except for their conditions.
            var fuzzers = new AstFuzzer
            {
                {
                    (r, d) => Utils.Random(numericOperators, r)
                },
                {
                    subtype
                },
                {
                    (r, d) => new DynAssertionNumericNode(Span.Empty, FuzzyNumeric(r, d))
                },
                {
                    (r, d) => new DynAssertionIfThenElseNode(Span.Empty, _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _NA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _NA.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionBinaryNode(
                            Span.Empty,
                            Utils.Random(bop, r),
                            _NA.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            _NA.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
            };
           
            // Literal values come from FuzzyNumeric, so every numeric leaf is 0 through 19.
            return fuzzers;
        }

        private static AstFuzzer CreateStringAssertionFuzzer()
        {
            // Strings have only two shapes here: literals and if-then-else over strings.
            Func<Random, int, DynAssertionExpressionNode> subtype = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => _SA)
            {
                { (DynAssertionStringNode)_, 5 },
                { (DynAssertionIfThenElseNode)_, 3 },
            }.ToFunc();

            // Answers NodeKind requests made by the boolean fuzzer when it picks _SA for a binary
            // node; this fuzzer builds no binary node itself.
            DynAssertionExpressionNode.NodeKind[] stringOperators = new DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Addition,
                DynAssertionExpressionNode.NodeKind.Subtraction,
                DynAssertionExpressionNode.NodeKind.Multiplication,
                DynAssertionExpressionNode.NodeKind.Division,
                DynAssertionExpressionNode.NodeKind.Modulus,
            };

            // String literals come from FuzzyString, 2 to 8 characters each; if-then-else takes a
            // boolean condition and two string branches.
            var fuzzers = new AstFuzzer
            {
                {
                    (r, d) => Utils.Random(stringOperators, r)
                },
                {
                    subtype
                },
                {
                    (r, d) => new DynAssertionStringNode(Span.Empty, FuzzyString(r, d))
                },
                {
                    (r, d) => new DynAssertionIfThenElseNode(Span.Empty, _BA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _SA.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _SA.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                }
            };

            // Returns the fuzzer that _SA holds once static initialization finishes.
            return fuzzers;
        }

        private static AstFuzzer CreateAssertionFuzzer()
        {
            // Untyped assertion fuzzer: children come from _A without type matching, with numeric
            // literals given the largest integer, 20.
            Func<Random, int, DynAssertionExpressionNode> subtype = new AstFuzzerExtensions.InheritanceBuilder<DynAssertionExpressionNode>(() => _A)
            {
                { (DynAssertionPredicateNode)_, 3 },
                { (DynAssertionBinaryNode)_, 10 },
                { (DynAssertionUnaryNode)_, 7 },
                { (DynAssertionIfThenElseNode)_, 3 },
                { (DynAssertionQuantifierNode)_, 4 },
                { (DynAssertionTypeCheckNode)_, 5 },
                { (DynAssertionNumericNode)_, 20 },
                { (DynAssertionStringNode)_, 5 },
                { (DynAssertionInstanceVariableNode)_, 10 },
                { (DynAssertionVariableNode)_, 10 },
            }.ToFunc();

            var kinds = Enum.GetValues(typeof(DynAssertionExpressionNode.NodeKind)).Cast<DynAssertionExpressionNode.NodeKind>().ToList();

            DynAssertionExpressionNode.NodeKind[] quantifierKind = new Dyn.Ast.DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Existential,
                DynAssertionExpressionNode.NodeKind.Universal,
            };

            // Operators for untyped binary nodes, mixing logical, arithmetic and comparison kinds
            // freely since operands are not typed.
            DynAssertionExpressionNode.NodeKind[] binaryOperator = new Dyn.Ast.DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.Or,
                DynAssertionExpressionNode.NodeKind.Implies,
                DynAssertionExpressionNode.NodeKind.Addition,
                DynAssertionExpressionNode.NodeKind.Subtraction,
                DynAssertionExpressionNode.NodeKind.Multiplication,
                DynAssertionExpressionNode.NodeKind.Division,
                DynAssertionExpressionNode.NodeKind.Modulus,
                DynAssertionExpressionNode.NodeKind.GreaterThan,
                DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual,
                DynAssertionExpressionNode.NodeKind.LessThan,
                DynAssertionExpressionNode.NodeKind.LessThanOrEqual,
                DynAssertionExpressionNode.NodeKind.Equality,
            };

            // Variables in untyped assertions may refer to either assertion-level or program-level
            // names.
            DynAssertionExpressionNode.NodeKind[] varKind = new DynAssertionExpressionNode.NodeKind[]
            {
                DynAssertionExpressionNode.NodeKind.AssertionVariable,
                DynAssertionExpressionNode.NodeKind.ProgramVariable,
            };

            // The quantifier entry below uses a random identifier as the bound variable's type
            // name, unlike the boolean fuzzer's fixed list of four.
            var fuzzers = new AstFuzzer
            {
                { subtype },
                {
                    (r, d) =>
                    {
                        // Predicate arguments number Cubic(r, 4), so 0 to 3, and a predicate with
                        // no arguments is common.
                        return new DynAssertionPredicateNode(
                            Span.Empty,
                            FuzzyIdentifier(r, d),
                            Cubic(r, 4).List(r, d, _A.Fuzzy<DynAssertionExpressionNode>));
                    }
                },
                {
                    (r, d) => new DynAssertionIfThenElseNode(Span.Empty, _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionQuantifierNode(
                            Span.Empty,
                            Utils.Random(quantifierKind, r),
                            FuzzyIdentifier(r, d),
                            FuzzyIdentifier(r, d),
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionBinaryNode(
                            Span.Empty,
                            Utils.Random(binaryOperator, r),
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionUnaryNode(
                            Span.Empty,
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynAssertionTypeCheckNode(
                            Span.Empty,
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            (Cubic(r, 6) + 1).List(r, d, (Func<Random, int, string>)FuzzyIdentifier))
                },
                {
                    (r, d) =>
                        new DynAssertionInstanceVariableNode(
                            Span.Empty,
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            FuzzyIdentifier(r, d))
                },
                {
                    (r, d) =>
                        new DynAssertionVariableNode(
                            Span.Empty,
                            Utils.Random(varKind, r),
                            FuzzyIdentifier(r, d))
                },
                {
                    (r, d) =>
                        new DynAssertionNumericNode(
                            Span.Empty,
                            FuzzyNumeric(r, d))
                },
                {
                    (r, d) =>
                        new DynAssertionStringNode(
                            Span.Empty,
                            FuzzyString(r, d))
                },
            };
            
            // The type-check entry always carries at least one identifier, since its count is
            // Cubic(r, 6) + 1.
            return fuzzers;
        }

        private static AstFuzzer CreateProgramFuzzer()
        {
            // Weights program expression subtypes, with variables at 10 and while loops at 1; ()
            // => _P defers the read of _P, which is assigned only when this method returns.
            var prog_expr_subtype = new AstFuzzerExtensions.InheritanceBuilder<DynProgramExpressionNode>(() => _P)
            {
                { (DynProgramMethodCallNode)_, 3 },
                { (DynProgramConstructorCallNode)_, 2 },
                { (DynProgramAssignmentNode)_, 7 },
                { (DynProgramIfNode)_, 3 },
                { (DynProgramWhileNode)_, 1 },
                { (DynProgramVariableNode)_, 10 },
            }.ToFunc();

            // Contract kinds allowed on class and method declarations.
            DynProgramStatementNode.NodeKind[] expectations = new DynProgramStatementNode.NodeKind[]
            {
                DynProgramStatementNode.NodeKind.Ensures,
                DynProgramStatementNode.NodeKind.Requires,
                DynProgramStatementNode.NodeKind.Invariant,
            };

            // Contract kinds allowed as statements inside bodies.
            DynProgramStatementNode.NodeKind[] assertions = new DynProgramStatementNode.NodeKind[]
            {
                DynProgramStatementNode.NodeKind.Assert,
                DynProgramStatementNode.NodeKind.ByTheWay,
            };

            // Program variables are either plain or instance variables.
            DynProgramStatementNode.NodeKind[] variableKind = new Dyn.Ast.DynProgramStatementNode.NodeKind[]
            {
                DynProgramStatementNode.NodeKind.Variable,
                DynProgramStatementNode.NodeKind.InstanceVariable,
            };

            // Entries cover Hoare triples (2 to 5 statements between two assertions), classes (1
            // to 2 renames, 1 to 4 methods, 1 to 10 contracts), renames, and methods (0 to 3
            // parameter names, 1 to 16 statements, 1 to 8 contracts).
            var fuzzers = new AstFuzzer
            {
                {
                    (r, d) =>
                        new DynHoareNode(
                            Span.Empty,
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1),
                            (Cubic(r, 4) + 2).List(r, d, _P.Fuzzy<DynProgramStatementNode>),
                            _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))
                },
                {
                    (r, d) => new DynProgramClassNode(Span.Empty,
                        FuzzyIdentifier(r, d),
                        FuzzyIdentifier(r, d),
                        (Cubic(r, 2) + 1).List(r, d, _P.Fuzzy<DynProgramRenameDeclarationNode>),
                        (Cubic(r, 4) + 1).List(r, d, _P.Fuzzy<DynProgramMethodDeclarationNode>),
                        (Cubic(r, 10) + 1).List(r, d, (r2, d2) =>
                            new DynProgramContractDeclarationNode(Span.Empty, Utils.Random(expectations, r), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))))
                },
                {
                    (r, d) => new DynProgramRenameDeclarationNode(Span.Empty, FuzzyIdentifier(r, d), FuzzyIdentifier(r, d))
                },
                {
                    (r, d) =>
                        new DynProgramMethodDeclarationNode(
                            Span.Empty,
                            FuzzyIdentifier(r, d),
                            Cubic(r, 4).List(r, d, (Func<Random, int, string>)FuzzyIdentifier),
                            (Cubic(r, 16) + 1).List(r, d, _P.Fuzzy<DynProgramStatementNode>),
                            (Cubic(r, 8) + 1).List(r, d, (r2, d2) =>
                                new DynProgramContractDeclarationNode(Span.Empty, Utils.Random(expectations, r), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1))))
                },
                {
                    new Func<Random, int, DynProgramStatementNode>((r, d) =>
                    {
                        // One statement in three is an assert or ByTheWay contract; the explicit
                        // Func type lets the lambda return either that contract or an expression
                        // as DynProgramStatementNode.
                        if (r.Next(3) == 0)
                        {
                            // The asserted condition comes from the untyped assertion fuzzer.
                            return new DynProgramContractDeclarationNode(Span.Empty, Utils.Random(assertions, r), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1));
                        }
                        // Two thirds of statements delegate to the expression entry, which applies
                        // the depth limit.
                        return _P.Fuzzy<DynProgramExpressionNode>(r, d + 1);
                    })
                },
                {
                    (r, d) =>
                    {
                        // Strictly greater, so depth 200 still expands and 201 is the first depth
                        // to return a fixed leaf.
                        if (d > MAX_DEPTH)
                        {
                            // Utils.Random picks one of the six fixed expressions in
                            // DEFAULT_PROG_VARS.
                            return Utils.Random(DEFAULT_PROG_VARS, r);
                        }
                        // Passes d + 1 straight to the weighted subtype chooser, so depth grows on
                        // this step as well as on the child calls.
                        return prog_expr_subtype(r, d + 1);
                    }
                },
                {
                    (r, d) =>
                        new DynProgramMethodCallNode(
                            Span.Empty,
                            r.Next(8) == 0 ? _P.Fuzzy<DynProgramExpressionNode>(r, d + 1) : Dyn.Ast.AstExtensions.Programs.Global,
                            FuzzyIdentifier(r, d),
                            Cubic(r, 4).List(r, d, _P.Fuzzy<DynProgramExpressionNode>))
                },
                {
                    (r, d) =>
                        new DynProgramConstructorCallNode(
                            Span.Empty,
                            FuzzyIdentifier(r, d),
                            Cubic(r, 4).List(r, d, _P.Fuzzy<DynProgramExpressionNode>))
                },
                {
                    (r, d) => new DynProgramAssignmentNode(Span.Empty, _P.Fuzzy<DynProgramVariableNode>(r, d + 1), _P.Fuzzy<DynProgramExpressionNode>(r, d + 1))
                },
                {
                    (r, d) =>
                        new DynProgramIfNode(
                            Span.Empty,
                            _P.Fuzzy<DynProgramExpressionNode>(r, d + 1),
                            Cubic(r, 4).List(r, d, _P.Fuzzy<DynProgramStatementNode>),
                            r.Next(3) == 0 ? (1 + Cubic(r, 4)).List(r, d, _P.Fuzzy<DynProgramStatementNode>) : null)
                },
                {
                    (r, d) => new DynProgramWhileNode(Span.Empty, _P.Fuzzy<DynProgramExpressionNode>(r, d + 1), _A.Fuzzy<DynAssertionExpressionNode>(r, d + 1), (1 + Cubic(r, 8)).List(r, d, _P.Fuzzy<DynProgramStatementNode>))
                },
                {
                    (r, d) =>
                        new DynProgramVariableNode(Span.Empty, Utils.Random(variableKind, r), FuzzyIdentifier(r, d))
                },
            };

            // Further entries build method calls (receiver random one time in eight, otherwise
            // Global, with 0 to 3 arguments), constructor calls, assignments, if statements with
            // an else list only a third of the time, while loops with an invariant, and variables.
            return fuzzers;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Properties expose the shared fuzzer instances; each returns the same object on every
        /// call.
        /// </summary>
        public static AstFuzzer Programs { get { return _P; } }

        public static AstFuzzer Assertions { get { return _A; } }

        public static AstFuzzer BooleanAssertion { get { return _BA; } }

        public static AstFuzzer NumericAssertion { get { return _NA; } }

        public static AstFuzzer ObjectAssertion { get { return _OA; } }

        public static AstFuzzer StringAssertion { get { return _SA; } }

        #endregion Properties
    }
}
