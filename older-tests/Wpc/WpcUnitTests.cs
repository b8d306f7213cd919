/*
 * Checks the weakest-precondition calculus against Hoare triples written as {pre} statements
 * {post}. A fixed three-class program is parsed once into SOURCE_CLASSES and shared by every case.
 * Each case builds a generator over those classes and computes wp of the statements against the
 * postcondition. The result must equal the stated precondition. Diagnostics from both objects are
 * wired to throw, so any reported problem fails the case.
 */
namespace tests.Wpc
{
    using System.Collections.Generic;
    using System.Linq;

    using Dyn.Ast;
    using Dyn.VerficationConditions;

    using Xunit;

    public static class WpcUnitTests
    {
        /// <summary>
        /// The contracts here drive the call cases. A call self.a(null, null) yields a disjunction
        /// with one branch per class declaring a, each guarded by its requires clause with
        /// arguments substituted and a quantified ensures clause. A new of test1 with null needs
        /// only init's null == null.
        /// </summary>
        public static string SOURCE =
@"
class dyn_lang_builtin
{
    method a(b, c) requires b == c ensures result == null
    { }

    method d(e) requires e == null ensures result == 1
    { }
}
class x2
{
    method a(b, c) requires b == null && 1 > 2 ensures result == null
    { }

    method d(e, f, g) requires e == (f == g) ensures result == 3
    { }
}
class test1
{
    method init(b) requires b == null
    { }
}";

        /// <summary>
        /// Built at class load from SOURCE, which is declared above it and so is already
        /// initialized.
        /// </summary>
        public static DynProgramClassNode[] SOURCE_CLASSES =
            Magic.ParseAll(
                Magic.Tokenize(SOURCE),
                true,
                p => p.ParseClass())
            .ToArray();

        [Theory]
        [InlineData("{result == null}\n\n{result == null}")]
        [InlineData("{result == null}\n\n{result == null}")]
        [InlineData("{x < 5}\n\n{x < 5}")]
        [InlineData("{null == null}\nx = null\n{x == null}")]
        [InlineData("{if self == self then null else @x end == null}\n@x = null\n{@x == null}")]
        [InlineData("{if self == self then null else @x end == null}\n@x = null\n{self.@x == null}")]
        [InlineData("{@y == null}\n@x = null\n{@y == null}")]
        [InlineData("{@x == null}\n@y = null\n{@x == null}")]
        [InlineData("{self.@y == null}\n@x = null\n{self.@y == null}")]
        [InlineData(@"{
self in {dyn_lang_builtin} && (null == null && (
    forall '_a2 : object. forall '_a1 : object. forall '_a0 : object.
    forall '_result : object. '_result == null implies self.@y == null)) || 
(
    self in {x2} && (null == null && 1 > 2 && (
    forall '_a2 : object. forall '_a1 : object. forall '_a0 : object.
    forall '_result : object. '_result == null implies self.@y == null)))}
self.a(null, null)
{self.@y == null}")]
        [InlineData(@"{}
while a invariant true do null done
{}")]
        [InlineData(@"{false}
new test123(null) # no constructor found
{}")]
        [InlineData(@"{null == null}
new test1(null) # no constructor found
{}")]
        public static void Postive(string hoareSource)
        {
            var hoare = Magic.Parse(Magic.Tokenize(hoareSource), true, p => p.ParseHoare());
            Assert.NotNull(hoare);

            var requests = new List<VerificationRequest>();
            var vc = new VerficationConditionGenerator(SOURCE_CLASSES);
            vc.DiagnosticInfo += Magic.ThrowOnDiagnostic;
            // The calculus gets requests.Add as the callback for any VerificationRequest it
            // produces.
            var wpc = new WeakestPreconditionCalculus(vc, requests.Add);
            wpc.DiagnosticInfo += Magic.ThrowOnDiagnostic;
            var res = wpc.Wp(hoare.Statements, hoare.PostCondition);

            Assert.Equal(hoare.PreCondition.ToSource(), res.ToSource());
            AssertExtensions.SyntaxEqual(hoare.PreCondition.ToSource(), res.ToSource());
        }
    }
}
