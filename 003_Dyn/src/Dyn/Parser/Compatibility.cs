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
                    var comment = token as SyntaxTokenComment;
                    if (comment != null)
                    {
                        // The comment token is changed in place, so the caller's token objects are
                        // modified too.
                        comment.Text = "assert " + comment.Text + ";";
                    }

                    yield return token;

                    while (iterator.MoveNext())
                    {
                        var currentToken = iterator.Current;
                        var currentComment = currentToken as SyntaxTokenComment;
                        if (currentComment != null)
                        {
                            // Inserts a space before a comment unless a space already precedes it.
                            // The first token needs no space because nothing comes before it.
                            if (!(token is SyntaxTokenSpace))
                            {
                                yield return new SyntaxTokenSpace(currentToken.Location, " ");
                            }

                            currentComment.Text = "assert " + currentComment.Text + ";";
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
        /// Adds default invariant to while loop.
        /// </summary>
        /// <param name="source">Lexical source.</param>
        /// <returns>Transformed lexical source.</returns>
        public static IEnumerable<SyntaxToken> AddWhileInvariant(this IEnumerable<SyntaxToken> source)
        {
            using (var iterator = source.GetEnumerator())
            {
                if (iterator.MoveNext())
                {
                    // State 0 means no match, 1 means a space was seen, 2 means the loop keyword
                    // follows a space, 3 means a space follows that keyword, and 4 means an open
                    // parenthesis completed the sequence.
                    var state = 0;
                    var token = iterator.Current;
                    // The first token is passed through without entering the state machine, so a
                    // match needs a preceding space.
                    yield return token;

                    while (iterator.MoveNext())
                    {
                        var currentToken = iterator.Current;

                        // state machine parsing space, while, [space,] left parenthesis sequences
                        if (state == 1 && currentToken is SyntaxTokenSpace)
                        {
                            state = 2;
                        }
                        else if ((state == 1 || state == 2) && currentToken.Kind == SyntaxKind.loop)
                        {
                            state = 3;
                        }
                        else if ((state == 1 || state == 2 || state == 3) && currentToken.Kind == SyntaxKind.open_paren)
                        {
                            state = 4;
                        }
                        else
                        {
                            // A token that does not continue the sequence resets it. A space can
                            // still start a new one just below.
                            state = 0;
                        }

                        if (currentToken is SyntaxTokenSpace)
                        {
                            if (state == 0)
                            {
                                // After a reset, or from state 2, a space starts a new candidate
                                // sequence. For example, space, loop keyword, space and "(" give
                                // states 1, 2, 3 and 4.
                                state = 1;
                            }
                        }

                        yield return currentToken;

                        // invariant inserted after left parenthesis
                        if (state == 4)
                        {
                            // Inserted after the parenthesis, so the invariant comes before the
                            // original loop condition.
                            yield return new SyntaxTokenText(currentToken.Location, "invariant true; ");
                        }
                    }
                }
            }
        }
    }
}
