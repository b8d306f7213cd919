/*
 * Tokenizes each valid sample with Magic.Tokenize, turns comments into assertions with
 * Compatibility, and requires that no resulting token is a syntax error.
 */
using System.Linq;

using Dyn.Lexer;

using Xunit;
using Dyn.Parser;

namespace tests.Lexer {
	public static class DynLexerSampleUnitTests {
		
		[Theory]
		[MemberData( "Valid", MemberType = typeof(SampleHelpers) )]
		public static void SampleTests(Sample sample)
		{
			var tokens = Compatibility.TransformCommentToAssertion(Magic.Tokenize(sample, "sampletests").ToList());
			Assert.All(tokens, e => Assert.NotEqual(e.Kind, SyntaxKind.SyntaxErrorToken));
		}
	}
}
