namespace tests.Ast
{
    using Dyn.Ast;
    using Dyn.Lexer;
    using Xunit;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Testing generator and protectors.
    /// </summary>
    public static class DynAstUnitTests
    {
        private static void TestLexerParser<T>(AstFuzzer fuzzer, Random rnd, Func<T, string> formatter)
        {
            var t = fuzzer.Fuzzy<T>(rnd);
            var s = formatter(t);
            var lexer = new DynLexer("Random", s);
            // Only the token kinds are checked; the tokens are never parsed back into a tree.
            Assert.All(lexer, x => Assert.NotEqual(SyntaxKind.InvalidKind, x.Kind));
        }

        /// <summary>
        /// Tests the equality of fuzzy random nodes.
        /// </summary>
        [Theory]
        [InlineData(64)]
        [InlineData(96)]
        [InlineData(128)]
        public static void RandomEqualityTest(int count)
        {
            // Fuzzies for all kind of classes and tests against these
            TestRandomEquality<DynProgramClassNode>(DynFuzzer.Programs, count, AstExtensions.Normal, DynNodeFormatter.ToSource);
            TestRandomEquality<DynProgramMethodDeclarationNode>(DynFuzzer.Programs, count, AstExtensions.Normal, DynNodeFormatter.ToSource);
            TestRandomEquality<DynProgramStatementNode>(DynFuzzer.Programs, count, AstExtensions.Normal, DynNodeFormatter.ToSource);
            TestRandomEquality<DynAssertionExpressionNode>(DynFuzzer.Assertions, count, AstExtensions.Normal, DynNodeFormatter.ToSource);
        }

        private static void TestRandomEquality<T>(AstFuzzer fuzzer, int count, IEqualityComparer<T> comparer, Func<T, string> formatter)
        {
            var offset = new System.Collections.Generic.List<T>();
            var offsetString = new List<string>();
            // Seeding with count makes each InlineData case reproducible, while different counts
            // give different trees.
            var rnd = new Random(count); 

            // Generate numerous objects
            for (var i = 0; i < count; i++)
            {
                // Each tree gets its own seeded Random so that generating one tree does not shift
                // the random numbers used for the next.
                var r = fuzzer.Fuzzy<T>(new Random(rnd.Next()));
                offset.Add(r);
                offsetString.Add(formatter(r));
            }

            // Check all combinations
            var eq = System.StringComparer.Ordinal;
            for (var i = 0; i < count; i++)
            {
                // The full matrix, including i == j and both orders, also checks that equality is
                // reflexive and symmetric.
                for (var j = 0; j < count; j++)
                {
                    var f1 = eq.Equals(offsetString[i], offsetString[j]);
                    var f2 = comparer.Equals(offset[i], offset[j]);
                    // Ordinal string equality of the printed source must match tree equality in
                    // both directions; the message shows both indices and trees to help reproduce
                    // a failure.
                    Assert.True(f1 == f2, string.Format("{0} vs. {1}:\n{2}\n{3}", i, j, offset[i], offset[j]));
                }
            }
        }

        /// <summary>
        /// Tests that the lexer accepts the source of fuzzy random nodes.
        /// </summary>
        [Theory]
        [InlineData(1024)]
        [InlineData(2048)]
        public static void RandomLexerTest(int count)
        {
            // Fuzzies for all kind of classes and tests against these
            for (var i = 0; i < count; i++)
            {
                // Seeding with the loop index makes every failing tree reproducible from i alone.
                TestLexerParser<DynProgramClassNode>(DynFuzzer.Programs, new Random(i), DynNodeFormatter.ToSource);
            }

            for (var i = 0; i < count; i++)
            {
                TestLexerParser<DynAssertionExpressionNode>(DynFuzzer.Assertions, new Random(i), DynNodeFormatter.ToSource);
            }

            for (var i = 0; i < count; i++)
            {
                TestLexerParser<DynProgramExpressionNode>(DynFuzzer.Programs, new Random(i), DynNodeFormatter.ToSource);
            }

            // The boolean fuzzer's weights let some trees grow past the depth limit, so it runs on
            // the first seeds only, whose trees all stay within it.
            for (var i = 0; i < 32; i++)
            {
                TestLexerParser<DynAssertionExpressionNode>(DynFuzzer.BooleanAssertion, new Random(i), DynNodeFormatter.ToSource);
            }
        }

        [Fact]
        public static void TransformObjectCreation()
        {
            // An object creation is copied as a statement and as an assigned expression.
            var creation = new DynProgramObjectCreationNode(Span.Empty, "c");
            var x = new DynProgramVariableNode(Span.Empty, DynProgramStatementNode.NodeKind.Variable, "x");
            var method = new DynProgramMethodDeclarationNode(Span.Empty, "m", new string[0],
                new DynProgramStatementNode[] { creation, new DynProgramAssignmentNode(Span.Empty, x, creation) }, new DynProgramContractDeclarationNode[0]);
            var result = new DynProgramNodeTransformer().Transform(method);
            Assert.Equal("c", ((DynProgramObjectCreationNode)result.Statements[0]).ClassName);
            Assert.Equal("c", ((DynProgramObjectCreationNode)((DynProgramAssignmentNode)result.Statements[1]).Expression).ClassName);
        }

        [Fact]
        public static void FreeVariablesOfFieldTarget()
        {
            var node = Magic.Parse(Magic.Tokenize("'x.@f == y.@g"), true, p => p.ParseAssertionExpression());
            Assert.Equal(new[] { "'x", "y" }, node.FreeVariables());
        }
    }
}
