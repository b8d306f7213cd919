/*
 * Tests the weakest precondition calculus against Hoare triples written as {pre} statements
 * {post}. SOURCE is parsed once into SOURCE_CLASSES, which the verification condition generator
 * uses to look up methods and constructors. Postive computes Wp of the statements against the post
 * and requires it to print exactly as the written pre. Any diagnostic throws, and the verification
 * requests produced along the way are only collected.
 */
namespace tests.Wpc
{
	using System.Collections.Generic;
	using System.Linq;
	using Xunit;
	using Dyn.VerficationConditions;
	using Dyn.Diagnostics;
	using Dyn.Ast;
  using tests.Utilities;

	public static class WpcUnitTests
	{
    /// <summary>
    /// Method a is declared in both dyn_lang_builtin and x2 with different requires clauses. So the
    /// self.a(null, null) row expects one self in {...} branch per class, joined by a disjunction.
    /// </summary>
    public static string SOURCE = @"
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

    public static DynProgramClassNode[] SOURCE_CLASSES =
      Magic.ParseAll(Magic.Tokenize(SOURCE), true, p => p.ParseClass()).ToArray();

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
    [InlineData("{}\nwhile a invariant true do null done\n{}")]
	[InlineData("{false}\nnew test123(null) # no constructor found\n{}")]
	[InlineData("{null == null}\nnew test1(null) # no constructor found\n{}")]
    public static void Postive(string hoareSource)
    {
      var hoare = Magic.Parse(Magic.Tokenize(hoareSource), true, p => p.ParseHoare());
      Assert.NotNull(hoare);
      List<VerificationRequest> requests = new List<VerificationRequest>();
      var VcGenerator = new VerficationConditionGenerator(WpcUnitTests.SOURCE_CLASSES);
      VcGenerator.DiagnosticInfo += Magic.ThrowOnDiagnostic;
      var Wpc = new WeakestPreconditionCalculus(VcGenerator, requests.Add);
      Wpc.DiagnosticInfo += Magic.ThrowOnDiagnostic;
      var actual = Wpc.Wp(hoare.Statements, hoare.PostCondition);

      Assert.Equal(DynNodeFormatter.ToSource(hoare.PreCondition), DynNodeFormatter.ToSource(actual));
  		AssertExtensions.SyntaxEqual(DynNodeFormatter.ToSource(hoare.PreCondition), DynNodeFormatter.ToSource(actual));
    }

    [Fact]
    public static void ObjectCreationResult()
    {
      // A fresh object equals only itself, whatever location the parsed result variable has.
      var post = Magic.Parse(Magic.Tokenize("result == self && result == result"), true, p => p.ParseAssertionExpression());
      Assert.Equal("false && true", DynNodeFormatter.ToSource(post.Substitute("test1")));
    }
	}
}
