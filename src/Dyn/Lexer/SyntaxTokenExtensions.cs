/*
 * Rebuilds a token with a new span through the constructor that matches its payload.
 */
using System;
using Dyn;

namespace Dyn.Lexer
{
    public static class SyntaxTokenExtensions
    {
        /// <summary>
        /// The switch mirrors EnsureState's grouping, so each kind reaches the only constructor
        /// that accepts it and its payload is read through the getter that will not throw for that
        /// kind.
        /// </summary>
        public static SyntaxToken SetSpan(this SyntaxToken source, Span value)
        {
            switch (source.Kind)
            {
                case SyntaxKind.NumericKind:
                    return new SyntaxToken(source.Kind, value, source.Number);
                case SyntaxKind.InvalidKind:
                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.IdentifierKind:
                case SyntaxKind.StringKind:
                case SyntaxKind.CommentKind:
                    return new SyntaxToken(source.Kind, value, source.String);
                default:
                    return new SyntaxToken(source.Kind, value);
            }
        }
    }
}
