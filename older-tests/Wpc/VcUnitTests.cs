/*
 * Checks the assertion-expression pipeline on short inputs. Each input is tokenized and parsed as
 * an assertion expression. Simple then formats the tree in prefix s-expression form and compares
 * the exact string. SimpleTransform instead runs type inference, prints the result back as source,
 * and compares only syntax.
 */
namespace tests.Wpc
{
    using Dyn.VerficationConditions;
    using Xunit;

    public static class VcUnitTests
    {
        /// <summary>
        /// The first argument is the expected formatter output and the second is the source text.
        /// The pairs show the mapping: a quoted name 'a gets the lv_ prefix, a plain name gets pv_,
        /// and a field self.@a becomes inst_ref with iv_a. A call becomes a list headed by its
        /// name, so first() gives (first). Set membership expands into an exists over a fresh lv_u1
        /// whose value must equal the class of a and one of the listed classes.
        /// </summary>
        [Theory]
        [InlineData("Null", "null")]
        [InlineData("lv_true", "true")]
        [InlineData("lv_false", "false")]
        [InlineData("pv_a", "a")]
        [InlineData("1", "1")]
        [InlineData("lv_a", "'a")]
        [InlineData("(not pv_a)", "!a")]
        [InlineData("(+ lv_a pv_b)", "'a + b")]
        [InlineData("(- lv_a pv_b)", "'a - b")]
        [InlineData("(* lv_a pv_b)", "'a * b")]
        [InlineData("(div pv_a pv_b)", "a / b")]
        [InlineData("(mod pv_a pv_b)", "a mod b")]
        [InlineData("(< lv_a pv_b)", "'a < b")]
        [InlineData("(<= lv_a pv_b)", "'a <= b")]
        [InlineData("(> lv_a pv_b)", "'a > b")]
        [InlineData("(>= lv_a pv_b)", "'a >= b")]
        [InlineData("(= lv_a pv_b)", "'a == b")]
        [InlineData("(and lv_a pv_b)", "'a && b")]
        [InlineData("(or lv_a pv_b)", "'a || b")]
        [InlineData("(inst_ref pv_self iv_a)", "self.@a")]
        [InlineData("(ite pv_a pv_b pv_c)", "if a then b else c end")]
        [InlineData("(first)", "first()")]
        [InlineData("(second pv_a)", "second(a)")]
        [InlineData("(third pv_a pv_b)", "third(a, b)")]
        [InlineData("(forth pv_a pv_b pv_c)", "forth(a, b, c)")]
        [InlineData("(exists ( (lv_u1 Class)) (and (= lv_u1 (class pv_a)) (or (= lv_u1 class_b) (= lv_u1 class_c) (= lv_u1 class_d))))", "a in { b, c, d }")]
        [InlineData("(forall ( (lv_a b)) pv_c)", "forall 'a in b: c")]
        [InlineData("(exists ( (lv_a b)) pv_c)", "exists 'a in b: c")]
        public static void Simple(string expected, string actual)
        {
            Assert.Equal(
                expected,
                DynAssertionSmtLibFormatter.Visit(
                    Magic.Parse(Magic.Tokenize(actual), true, p => p.ParseAssertionExpression())).ToString());
        }

        [Theory]
        [InlineData("'a + 'a == 1", "'a + 'a == 1")]
        [InlineData("false implies true", "false implies true")]
        [InlineData("result == null", "result == null")]
        public static void SimpleTransform(string expected, string input)
        {
            // Type inference gets a resolver that returns null for every name and an empty string
            // as its last argument. Each of these inputs is expected to come back syntactically
            // unchanged.
            AssertExtensions.SyntaxEqual(
                expected,
                Dyn.Ast.DynNodeFormatter.ToSource(
                    DynAssertionTypeInference.Run(
                        Magic.ThrowOnDiagnostic,
                        e => null,
                        Magic.Parse(Magic.Tokenize(input), true, p => p.ParseAssertionExpression()),
                        string.Empty)
                    .Expression));
        }
    }
}
