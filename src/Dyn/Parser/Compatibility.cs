using System.Collections.Generic;

using Dyn.Lexer;

namespace Dyn.Parser
{
    /// <summary>
    /// Helper methods to create backwards compatible programs.
    /// </summary>
    public static class Compatibility
    {
        /// <summary>
        /// Transforms all comments '//' to assertions for C# compliance.
        /// </summary>
        /// <param name="source">Lexical source.</param>
        /// <returns>Transformed lexical source.</returns>
        public static IEnumerable<SyntaxToken> TransformCommentToAssertion(this IEnumerable<SyntaxToken> source)
        {
            using (var iterator = source.GetEnumerator())
            {
                if (iterator.MoveNext())
                {
                    var token = iterator.Current;
                    if (token.Kind == SyntaxKind.CommentKind)
                    {
                        // Tokens are immutable, so the comment is replaced by one with the new text.
                        token = ToAssertion(token);
                    }

                    yield return token;

                    while (iterator.MoveNext())
                    {
                        var currentToken = iterator.Current;
                        if (currentToken.Kind == SyntaxKind.CommentKind)
                        {
                            // Inserts a space before a comment unless a space already precedes it.
                            // The first token needs no space because nothing comes before it.
                            if (token.Kind != SyntaxKind.WhitespaceKind)
                            {
                                yield return new SyntaxToken(SyntaxKind.WhitespaceKind, currentToken.Span, " ");
                            }

                            currentToken = ToAssertion(currentToken);
                        }

                        yield return currentToken;
                        // token tracks the previously yielded source token. The inserted spaces
                        // are not tracked.
                        token = currentToken;
                    }
                }
            }
        }

        /// <summary>
        /// The comment's text lies between its '#' and the line break, which stays after the ';'.
        /// </summary>
        private static SyntaxToken ToAssertion(SyntaxToken comment)
        {
            var text = comment.String.Substring(1).TrimEnd('\r', '\n');
            return new SyntaxToken(SyntaxKind.CommentKind, comment.Span, "assert " + text + ";" + comment.String.Substring(1 + text.Length));
        }

        /// <summary>
        /// Adds default invariant to while loop.
        /// </summary>
        /// <param name="source">Lexical source.</param>
        /// <returns>Transformed lexical source.</returns>
        public static IEnumerable<SyntaxToken> AddWhileInvariant(this IEnumerable<SyntaxToken> source)
        {
            using (var iterator = source.GetEnumerator())
            {
                // One entry per while loop whose "do" has not come yet; true once its invariant
                // has been seen. The stack keeps a loop in another loop's condition apart.
                var pending = new Stack<bool>();
                while (iterator.MoveNext())
                {
                    var currentToken = iterator.Current;
                    if (currentToken.Kind == SyntaxKind.WhileKeyword)
                    {
                        pending.Push(false);
                    }
                    else if (currentToken.Kind == SyntaxKind.InvariantKeyword && pending.Count > 0)
                    {
                        pending.Pop();
                        pending.Push(true);
                    }
                    else if (currentToken.Kind == SyntaxKind.DoKeyword && pending.Count > 0 && !pending.Pop())
                    {
                        // invariant inserted before "do", where the loop's invariant stands
                        yield return new SyntaxToken(SyntaxKind.InvariantKeyword, currentToken.Span);
                        yield return new SyntaxToken(SyntaxKind.WhitespaceKind, currentToken.Span, " ");
                        yield return new SyntaxToken(SyntaxKind.TrueKeyword, currentToken.Span);
                        yield return new SyntaxToken(SyntaxKind.WhitespaceKind, currentToken.Span, " ");
                    }

                    yield return currentToken;
                }
            }
        }
    }
}
