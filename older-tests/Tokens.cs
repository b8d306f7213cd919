/*
 * Provides token test data and helpers keyed by SyntaxKind. The mock arrays feed GetSamples, which
 * wraps each value in a token with an empty Span, and GetIntSamples and GetStringSamples, which
 * return the raw values. ModifySpan lays a sequence of tokens out end to end. Through ReplaceSpan
 * and CountLineAndColumn it gives each token a fresh span computed from the source text of the
 * tokens before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace tests
{
    using static Utils;
    using static Dyn.Guard;
    using Dyn.Lexer;

    static class Tokens
    {
        #region Mock data

        public static readonly int[] NUMBERS = new[]
        {
            0, 1, 10, 11, 2, 4, 8
        };

        public static readonly string[] INVALIDS = new[]
        {
            "§", "^", "\\", "~", "üäö"
        };

        public static readonly string[] IDENTIFIERS = new[]
        {
            "something", "some_identifier", "identifier", "tmp", "foobar", "long_class_name", "CamelCaseIdentifier", "Mixed_Camel_With_Snake"
        };

        /// <summary>
        /// Both line-break orders are included: after CountLineAndColumn, "\r\n" ends at column 0
        /// of the next line while "\n\r" ends at column 1, since only '\n' starts a line.
        /// </summary>
        public static readonly string[] WHITESPACES = new[]
        {
            " ", "  ", "   ", "    ", "\t", "\n", "\n\r", "\r\n"
        };

        /// <summary>
        /// The last entry holds a line break and a double slash inside the quotes, so one string
        /// token spans two lines.
        /// </summary>
        public static readonly string[] STRINGS = new[]
        {
            "\"\"", "\" \"", "\"String\"", "\"42\"", "\"&$|~\"", "\"Badger\"", "\"\n\t\r\t\r\"", "\"" + 
"\n//        " + "\""
        };

        /// <summary>
        /// Each comment ends in a line break, so a token laid out after one by ModifySpan starts at
        /// column 0 of the next line.
        /// </summary>
        public static readonly string[] COMMENTS = new[]
        {
            "#\n", "##\n", "### \n", "# In a galaxy ...\n", "# Placeholder\n", "# &%$~|\n"
        };

        #endregion

        #region Utilities

        public static readonly SyntaxKind[] KINDS = GetAllValuesEnum<SyntaxKind>();

        public static void CountLineAndColumn(string value, ref int line, ref int column)
        {
            foreach (var ch in value)
            {
                if (ch == '\n')
                {
                    ++line;
                    column = 0;
                }
                else
                {
                    ++column;
                }
            }
        }

        public static SyntaxToken[] ModifySpan(string fileName, params SyntaxToken[] tokens)
        {
            // The array is cloned and each slot gets a new token, so the caller's array keeps its
            // original tokens.
            var clone = (SyntaxToken[])tokens.Clone();
            
            int line = 0;
            int column = 0;
            int offset = 0;

            for (int i = 0; i < clone.Length; ++i)
            {
                var str = clone[i].ToSource();
                var length = str.Length;

                clone[i] = ReplaceSpan(clone[i], new Span(fileName, offset, line, column, length));
                CountLineAndColumn(str, ref line, ref column);
                offset += length;
            }

            return clone;
        }

        /// <summary>
        /// Rebuilds the token with the new span and the same payload: string-carrying kinds keep
        /// String, NumberToken keeps Number, and every other kind carries only kind and span.
        /// </summary>
        private static SyntaxToken ReplaceSpan(SyntaxToken source, Span span)
        {
            switch (source.Kind)
            {
                case SyntaxKind.InvalidToken:
                case SyntaxKind.IdentifierToken:
                case SyntaxKind.WhitespaceToken:
                case SyntaxKind.StringToken:
                case SyntaxKind.CommentToken:
                    return new SyntaxToken(source.Kind, span, source.String);
                case SyntaxKind.NumberToken:
                    return new SyntaxToken(source.Kind, span, source.Number);
                default:
                    return new SyntaxToken(source.Kind, span);
            }
        }

        public static IEnumerable<SyntaxToken> GetSamples(SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.InvalidToken:
                    return INVALIDS.Select(e => new SyntaxToken(kind, new Span(), e));
                case SyntaxKind.WhitespaceToken:
                    return WHITESPACES.Select(e => new SyntaxToken(kind, new Span(), e));
                case SyntaxKind.IdentifierToken:
                    return IDENTIFIERS.Select(e => new SyntaxToken(kind, new Span(), e));
                case SyntaxKind.StringToken:
                    return STRINGS.Select(e => new SyntaxToken(kind, new Span(), e));
                case SyntaxKind.CommentToken:
                    return COMMENTS.Select(e => new SyntaxToken(kind, new Span(), e));
                case SyntaxKind.NumberToken:
                    return NUMBERS.Select(e => new SyntaxToken(kind, new Span(), e));

                // These kinds carry no payload, so one token with an empty Span is their only
                // sample.
                case SyntaxKind.FileEndToken:
                case SyntaxKind.IfKeyword:
                case SyntaxKind.ElseKeyword:
                case SyntaxKind.ForKeyword:
                case SyntaxKind.WhileKeyword:
                case SyntaxKind.FunKeyword:
                case SyntaxKind.VarKeyword:
                case SyntaxKind.ClassKeyword:
                case SyntaxKind.ReturnKeyword:
                case SyntaxKind.ImportKeyword:
                case SyntaxKind.NewKeyword:
                case SyntaxKind.NullKeyword:
                case SyntaxKind.PatternKeyword:
                case SyntaxKind.DoKeyword:
                case SyntaxKind.ValueKeyword:
                case SyntaxKind.MethodKeyword:
                case SyntaxKind.RenameKeyword:
                case SyntaxKind.InspectKeyword:
                case SyntaxKind.ImportExternKeyword:
                case SyntaxKind.TrueKeyword:
                case SyntaxKind.FalseKeyword:
                case SyntaxKind.LeftParenToken:
                case SyntaxKind.RightParenToken:
                case SyntaxKind.LeftBraceToken:
                case SyntaxKind.RightBraceToken:
                case SyntaxKind.LeftAngleToken:
                case SyntaxKind.RightAngleToken:
                case SyntaxKind.DotToken:
                case SyntaxKind.CommaToken:
                case SyntaxKind.ColonToken:
                case SyntaxKind.SemicolonToken:
                case SyntaxKind.ArrowToken:
                case SyntaxKind.AssignToken:
                case SyntaxKind.EqualToken:
                case SyntaxKind.PlusToken:
                case SyntaxKind.MinusToken:
                case SyntaxKind.TildeToken:
                case SyntaxKind.NotToken:
                case SyntaxKind.StarToken:
                case SyntaxKind.SlashToken:
                case SyntaxKind.PercentToken:
                case SyntaxKind.AppendToken:
                case SyntaxKind.PrependToken:
                case SyntaxKind.NotEqualToken:
                case SyntaxKind.LessThanEqualToken:
                case SyntaxKind.GreaterThanEqualToken:
                case SyntaxKind.AndToken:
                case SyntaxKind.OrToken:
                case SyntaxKind.XorToken:
                case SyntaxKind.ShiftLeftToken:
                case SyntaxKind.ShiftRightToken:
                case SyntaxKind.UnlessKeyword:
                case SyntaxKind.InvariantKeyword:
                case SyntaxKind.AssertKeyword:
                    return new[] { new SyntaxToken(kind, new Span()) };
                // Any kind not listed above throws an out-of-range exception built by the Guard
                // helper.
                default:
                    throw EnumOutOfRangeException<SyntaxKind>(nameof(kind), (int)kind);
            }
        }

        /// <summary>
        /// Only NumberToken has integer samples; every other kind throws.
        /// </summary>
        public static IEnumerable<int> GetIntSamples(SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.NumberToken:
                    return NUMBERS;
                default:
                    throw EnumOutOfRangeException<SyntaxKind>(nameof(kind), (int)kind);
            }
        }

        /// <summary>
        /// Returns the raw values for the string-carrying kinds; NumberToken and the payload-free
        /// kinds throw here.
        /// </summary>
        public static IEnumerable<string> GetStringSamples(SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.InvalidToken:
                    return INVALIDS;
                case SyntaxKind.IdentifierToken:
                    return IDENTIFIERS;
                case SyntaxKind.WhitespaceToken:
                    return WHITESPACES;
                case SyntaxKind.StringToken:
                    return STRINGS;
                case SyntaxKind.CommentToken:
                    return COMMENTS;
                default:
                    throw EnumOutOfRangeException<SyntaxKind>(nameof(kind), (int)kind);
            }
        }

        #endregion
    }
}
