/*
 * Round-trip tests for DynLexer. Sample tokens are rendered back to source and concatenated, the
 * text is lexed again, and the result must equal the original tokens followed by end of file.
 * IncompatibilityEquivalenceGroups and AreCompatible decide which kinds may stand next to each
 * other, and they filter the pairs, triples and random sequences the tests build. ALL_TOKENS holds
 * the sample tokens that the exhaustive tests walk. GenerateTokens makes a reproducible random
 * chain of compatible kinds, and AssertLexer does the lexing and comparison for every test except
 * EmptyString and KeywordsUpperCase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using Dyn.Lexer;

using Xunit;

namespace tests.Lexer {
	public static class DynLexerUnitTests {
		
		/// <summary>
		/// Flattens the samples of every kind in Tokens.KINDS into one static array, built once
		/// when the class is initialized; Single and Double iterate over it, and Triple would too.
		/// </summary>
		public static SyntaxToken[] ALL_TOKENS = Tokens.KINDS.SelectMany(Tokens.GetSamples).ToArray();
		
		/// <summary>
		/// Maps a kind to a signed group key, and only the sign is read, by AreCompatible. A
		/// negative key marks a kind that may not sit next to its own kind or next to another
		/// negative kind. A positive key marks a kind that may neighbour anything. Every group key
		/// is the kind's own numeric value, with or without a sign.
		/// </summary>
		private static int IncompatibilityEquivalenceGroups(SyntaxKind kind)
		{
			switch(kind) {
				// Identifiers, literals and every keyword are negative, so two identifiers, or an
				// identifier and a keyword, are never paired.
				case SyntaxKind.IdentifierToken                       : return -((int)kind);
				case SyntaxKind.EndOfFileToken                        : return -((int)kind);
				case SyntaxKind.IntegerLiteralToken                   : return -((int)kind);
				case SyntaxKind.RealLiteralToken                      : return -((int)kind);
				case SyntaxKind.StringLiteralToken                    : return -((int)kind);
				case SyntaxKind.AsKeyword                             : return -((int)kind);
				case SyntaxKind.ValueKeyword                          : return -((int)kind);
				case SyntaxKind.YieldKeyword                          : return -((int)kind);
				case SyntaxKind.DeclarationKeyword                    : return -((int)kind);
				case SyntaxKind.IfKeyword                             : return -((int)kind);
				case SyntaxKind.ElseKeyword                           : return -((int)kind);
				case SyntaxKind.BreakKeyword                          : return -((int)kind);
				case SyntaxKind.AssertKeyword                         : return -((int)kind);
				case SyntaxKind.AssumeKeyword                         : return -((int)kind);
				case SyntaxKind.AssignmentKeyword                     : return -((int)kind);
				case SyntaxKind.BeginKeyword                          : return -((int)kind);
				case SyntaxKind.EndKeyword                            : return -((int)kind);
				case SyntaxKind.WhileKeyword                          : return -((int)kind);
				case SyntaxKind.WithKeyword                           : return -((int)kind);
				case SyntaxKind.InKeyword                             : return -((int)kind);
				case SyntaxKind.ProgramKeyword                        : return -((int)kind);
				case SyntaxKind.LetKeyword                            : return -((int)kind);
				case SyntaxKind.VarKeyword                            : return -((int)kind);
				case SyntaxKind.ClassKeyword                          : return -((int)kind);
				case SyntaxKind.SpecificationKeyword                  : return -((int)kind);
				case SyntaxKind.RunKeyword                            : return -((int)kind);
				case SyntaxKind.MainKeyword                           : return -((int)kind);
				case SyntaxKind.ModuleKeyword                         : return -((int)kind);
				case SyntaxKind.PredKeyword                           : return -((int)kind);
				case SyntaxKind.VarianteKeyword                       : return -((int)kind);
				case SyntaxKind.FunctionKeyword                       : return -((int)kind);
				case SyntaxKind.InvariantKeyword                      : return -((int)kind);
				case SyntaxKind.InvokeKeyword                         : return -((int)kind);
				case SyntaxKind.InitializeKeyword                     : return -((int)kind);
				case SyntaxKind.ThisKeyword                           : return -((int)kind);
				case SyntaxKind.RequiresKeyword                       : return -((int)kind);
				case SyntaxKind.EnsuresKeyword                        : return -((int)kind);
				case SyntaxKind.ModifiesKeyword                       : return -((int)kind);
				case SyntaxKind.AccessesKeyword                       : return -((int)kind);
				case SyntaxKind.OrKeyword                             : return -((int)kind);
				case SyntaxKind.AndKeyword                            : return -((int)kind);
				case SyntaxKind.NotKeyword                            : return -((int)kind);
				case SyntaxKind.InstanceofKeyword                     : return -((int)kind);
				case SyntaxKind.TypeofKeyword                         : return -((int)kind);
				case SyntaxKind.TypeKeyword                           : return -((int)kind);
				case SyntaxKind.ObjectKeyword                         : return -((int)kind);
				case SyntaxKind.UninterpretedKeyword                  : return -((int)kind);
				case SyntaxKind.NumericKeyword                        : return -((int)kind);
				case SyntaxKind.SetKeyword                            : return -((int)kind);
				
				// The syntax error token, brackets, operators and other punctuation are positive,
				// so any of them may follow itself or any other kind.
				case SyntaxKind.SyntaxErrorToken                      : return ((int)kind);
				case SyntaxKind.OpenParenthesisToken                  : return ((int)kind);
				case SyntaxKind.CloseParenthesisToken                 : return ((int)kind);
				case SyntaxKind.OpenBraceToken                        : return ((int)kind);
				case SyntaxKind.CloseBraceToken                       : return ((int)kind);
				case SyntaxKind.OpenBracketToken                      : return ((int)kind);
				case SyntaxKind.CloseBracketToken                     : return ((int)kind);
				case SyntaxKind.NotGreaterThanToken                   : return ((int)kind);
				case SyntaxKind.NotLessThanToken                      : return ((int)kind);
				case SyntaxKind.NotEqualToken                         : return ((int)kind);
				case SyntaxKind.NotEqual2Token                        : return ((int)kind);
				case SyntaxKind.LessThanToken                         : return ((int)kind);
				case SyntaxKind.LessThanEqualToken                    : return ((int)kind);
				case SyntaxKind.LessThanEqual2Token                   : return ((int)kind);
				case SyntaxKind.ShiftLeftToken                        : return ((int)kind);
				case SyntaxKind.GreaterThanToken                      : return ((int)kind);
				case SyntaxKind.GreaterThanEqualToken                 : return ((int)kind);
				case SyntaxKind.GreaterThanEqual2Token                : return ((int)kind);
				case SyntaxKind.ShiftRightToken                       : return ((int)kind);
				case SyntaxKind.BangToken                             : return ((int)kind);
				case SyntaxKind.AmpersandToken                        : return ((int)kind);
				case SyntaxKind.AmpersandAmpersandToken               : return ((int)kind);
				case SyntaxKind.AsteriskToken                         : return ((int)kind);
				case SyntaxKind.AsteriskAsteriskToken                 : return ((int)kind);
				case SyntaxKind.PlusToken                             : return ((int)kind);
				case SyntaxKind.PlusPlusToken                         : return ((int)kind);
				case SyntaxKind.MinusToken                            : return ((int)kind);
				case SyntaxKind.ArrowToken                            : return ((int)kind);
				case SyntaxKind.MinusMinusToken                       : return ((int)kind);
				case SyntaxKind.PercentToken                          : return ((int)kind);
				case SyntaxKind.SemicolonToken                        : return ((int)kind);
				case SyntaxKind.SlashToken                            : return ((int)kind);
				case SyntaxKind.BackSlashToken                        : return ((int)kind);
				case SyntaxKind.TildeToken                            : return ((int)kind);
				case SyntaxKind.VerticalBarToken                      : return ((int)kind);
				case SyntaxKind.VerticalBarVerticalBarToken           : return ((int)kind);
				case SyntaxKind.ColonToken                            : return ((int)kind);
				case SyntaxKind.ColonColonToken                       : return ((int)kind);
				case SyntaxKind.ColonEqualsToken                      : return ((int)kind);
				case SyntaxKind.EqualsEqualToken                      : return ((int)kind);
				case SyntaxKind.EqualsEquals2Token                    : return ((int)kind);
				case SyntaxKind.EqualsGreaterThanToken                : return ((int)kind);
				case SyntaxKind.DotToken                              : return ((int)kind);
				case SyntaxKind.DotDotToken                           : return ((int)kind);
				case SyntaxKind.CommaToken                            : return ((int)kind);
				case SyntaxKind.CaretToken                            : return ((int)kind);
				case SyntaxKind.QuestionMarkToken                     : return ((int)kind);
				case SyntaxKind.AtToken                               : return ((int)kind);
				case SyntaxKind.AtAtToken                             : return ((int)kind);
				
				// Comment trivia joins the negative side, so a comment is never paired with an
				// identifier, a keyword or another comment.
				case SyntaxKind.SameLineCommentTriviaToken            : return -(int)kind;
				case SyntaxKind.YieldLineCommentTriviaToken           : return -(int)kind;
				case SyntaxKind.NormalLineCommentTriviaToken          : return -(int)kind;
				
				case SyntaxKind.WhitespaceTriviaToken                 : return ((int)kind);
				
				// Any kind without a case here throws, so a SyntaxKind added later fails every
				// test that reaches this switch until it is placed in a group.
				default                                               : throw Dyn.Guard.EnumOutOfRangeException<SyntaxKind>("kind", (int)kind);
			}
		}
		
		/// <summary>
		/// Decides whether next may directly follow current in a generated sequence. For example,
		/// identifier then identifier gives false, identifier then PlusToken gives true because
		/// Plus is positive, and semicolon then semicolon gives true.
		/// </summary>
		public static bool AreCompatible(SyntaxKind current, SyntaxKind next)
		{
			// Nothing may follow end of file, so it can only appear last.
			if (current == SyntaxKind.EndOfFileToken)
				return false;
			
			// For a repeated kind, only the sign of its own group counts.
			if (current == next)
				return IncompatibilityEquivalenceGroups(current) > 0;
			
			// Different kinds clash when both are in negative groups, such as an identifier next to
			// a keyword.
			return IncompatibilityEquivalenceGroups(current) > 0 || IncompatibilityEquivalenceGroups(next) > 0;
		}
		
		/// <summary>
		/// Lexes the concatenated source of the given tokens and requires end of file at the end
		/// and the given tokens, unchanged, at the front. Whole tokens are compared, so callers
		/// first pass their tokens through Tokens.ModifySpan with the same file name the lexer
		/// gets.
		/// </summary>
		private static void AssertLexer(string fileName, params SyntaxToken[] source)
		{
			var allSource = new StringBuilder();
			
			foreach(var token in source)
				allSource.Append(token.ToSource());
			
			using (var reader  = new StringReader(allSource.ToString())) {
				var expected = source.Length;
				var tokens = new DynLexer(fileName, reader).ToList();
				
				// The end-of-file check runs first, so a lexer that stops early fails here rather
				// than in the comparison of tokens.
				Assert.Equal(SyntaxKind.EndOfFileToken, tokens.Last().Kind );
				// Take limits the comparison to the inputs, leaving out the trailing end-of-file
				// token.
				Assert.Equal(source, tokens.Take(source.Length).ToArray() );
			}
		}
		
		
		/// <summary>
		/// Empty input must produce exactly one end-of-file token with an all-zero span under the
		/// given file name.
		/// </summary>
		[Fact]
		public static void EmptyString()
		{
			using (var reader = new StringReader( "" )) {
				Assert.Equal(
					new[] { new SyntaxToken( SyntaxKind.EndOfFileToken, new Span( "EmptyString", 0, 0, 0, 0 ) ) },
					new DynLexer( "EmptyString", reader )
				);
			}
		}
		
		/// <summary>
		/// End of file is skipped because AssertLexer already expects the lexer to add one after
		/// the input.
		/// </summary>
		[Fact]
		public static void Single()
		{
			foreach(var token in ALL_TOKENS)
				if (token.Kind == SyntaxKind.EndOfFileToken)
					continue;
				else
					AssertLexer("Single", Tokens.ModifySpan("Single", token ));
		}
		
		/// <summary>
		/// Tries every ordered pair of sample tokens that AreCompatible allows, so the cost is the
		/// square of the sample count in compatibility checks.
		/// </summary>
		[Fact]
		public static void Double()
		{
			foreach(var parentToken in ALL_TOKENS)
				foreach(var childToken in ALL_TOKENS)
					if (AreCompatible(parentToken.Kind, childToken.Kind) )
						AssertLexer("Double", Tokens.ModifySpan("Double", parentToken, childToken ) );
		}
		
		/// <summary>
		/// Same as Double but for compatible chains of three, where each neighbouring pair is
		/// checked; the cost grows with the cube of the sample count.
		/// </summary>
		[Fact(Skip="Method became too slow, because there are too many combinations since Operator & Symbol & Keyword inlining.")]
		public static void Triple()
		{
            foreach (var token1 in ALL_TOKENS)						
                foreach (var token2 in ALL_TOKENS)							
					if (AreCompatible( token1.Kind, token2.Kind) )			
						foreach (var token3 in ALL_TOKENS)						
							if (AreCompatible( token2.Kind, token3.Kind) )			
								AssertLexer("Triple", Tokens.ModifySpan("Triple", token1, token2, token3 ) );
		}

		/// <summary>
		/// For each kind whose enum name ends in "Keyword", lexes its upper-case spelling and
		/// requires the result to keep that exact text over its full length under a kind other than
		/// the keyword, so keywords are matched by case.
		/// </summary>
		public static void KeywordsUpperCase()
		{
			foreach (var kind in Tokens.KINDS.Where(e => Enum.GetName(typeof(SyntaxKind), e).EndsWith("Keyword")))
			{
				var src = new SyntaxToken(kind, new Span(string.Empty,0,0,0,Enum.GetName(typeof(SyntaxKind), kind).Length));
				var srcUpper = src.ToSource().ToUpperInvariant();
				
				var result = new DynLexer(srcUpper).ToList();
				Assert.True(result.Count == 1);
				
				Assert.Equal( new Span(string.Empty,0,0,0,srcUpper.Length), result[0].Span);
				Assert.NotEqual(kind, result[0].Kind);
				Assert.NotEqual(src.ToSource(), result[0].ToSource());
				Assert.Equal(srcUpper, result[0].ToSource());
			}
		}
		
		/// <summary>
		/// Yields count tokens lazily from a random walk over kinds seeded by seed, so the same
		/// seed always gives the same sequence. followUpDict stores the allowed successors of each
		/// non-end-of-file kind, computed once with followUp. Each step picks a successor kind and
		/// then one of its samples.
		/// </summary>
		public static IEnumerable<SyntaxToken> GenerateTokens(string fileName, int seed, int count, Func<SyntaxKind, SyntaxKind, bool> followUp)
		{
			var mt = new Random(seed);
            var normalKinds = Tokens.KINDS.Where(e => e != SyntaxKind.EndOfFileToken).ToArray();
			// The first kind is never end of file, which has no entry in followUpDict.
			var currentKind = normalKinds.Random(mt);
            var followUpDict = normalKinds.ToDictionary(e => e, e => normalKinds.Where(f => followUp(e,f)).ToArray() );

            for (var index = 0; index < count; index ++) {
				var newKind = followUpDict[currentKind].Random(mt);
				// This holds only when followUp allows no more than AreCompatible does; a looser
				// predicate makes the walk fail here.
				Assert.True(AreCompatible(currentKind, newKind) );
				
				var newToken = Tokens.GetSamples(newKind).ToArray().Random(mt);
				
				yield return newToken;
				
				currentKind = newKind;
			}
		}
		
		/// <summary>
		/// count is both the sequence length and the seed, so each case is reproducible: 2 &lt;&lt;
		/// 12 gives 8192 tokens, 2 &lt;&lt; 13 gives 16384 and 2 &lt;&lt; 14 gives 32768.
		/// </summary>
		[Theory]
		[InlineData(2 << 12)]
		[InlineData(2 << 13)]
		[InlineData(2 << 14)]
		public static void Random(int count)
		{
			AssertLexer(
				"Random",
				Tokens.ModifySpan("Random", GenerateTokens("Random", count, count, AreCompatible).ToArray())
			);
		}
		
		/// <summary>
		/// Checks one fixed pair, "||" followed by "-". The two tokens are built without spans, and
		/// ModifySpan then sets their positions.
		/// </summary>
		[Fact]
		public static void HelpSpecial()
		{
			AssertLexer(
				"HelpSpecial",
				Tokens.ModifySpan("HelpSpecial", new SyntaxToken( SyntaxKind.VerticalBarVerticalBarToken ), new SyntaxToken( SyntaxKind.MinusToken ) )
			);
		}
	}
}
