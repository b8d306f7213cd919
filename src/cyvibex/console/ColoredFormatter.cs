/*
 * Writes lexer tokens to the console, coloring each by its syntax kind. PrintTokenListHighlighted
 * saves the console's colors once. It then calls SetColorByKind before writing each token's source
 * text, and restores the saved colors at the end. SetColorByKind changes the shared Console color
 * properties directly, so each setting lasts until the next call. The background is always the
 * saved one; only the foreground changes with the kind.
 */
using Dyn.Lexer;
using System;
using System.Collections.Generic;


namespace cyvibex.console.Colored
{
    /// <summary>
    /// The class keeps no state of its own; the only state its methods share is the global console
    /// color pair.
    /// </summary>
    public static class ColoredFormatter {
        #region Tags
        /// <summary>
        /// Gives no return value; it assigns both console color properties, so the caller must
        /// write the token right after this call.
        /// </summary>
        static void SetColorByKind(SyntaxKind kind, ConsoleColor defaultForeground, ConsoleColor defaultBackground)
        {
                    switch (kind)
                    {
                        //default colors
                        //end of source, whitespace, operators and punctuation
                        case SyntaxKind.EndOfStreamKind:
                        case SyntaxKind.WhitespaceKind:
                        case SyntaxKind.SemicolonSymbol:
                        case SyntaxKind.ColonSymbol:
                        case SyntaxKind.CommaSymbol:
                        case SyntaxKind.DotSymbol:
                        case SyntaxKind.ParenthesisLeftSymbol:
                        case SyntaxKind.ParenthesisRightSymbol:
                        case SyntaxKind.CurlyBracketLeftSymbol:
                        case SyntaxKind.CurlyBracketRightSymbol:
                        case SyntaxKind.SquareBracketLeftSymbol:
                        case SyntaxKind.SquareBracketRightSymbol:
                        case SyntaxKind.AssignmentOperator:
                        case SyntaxKind.AdditionOperator:
                        case SyntaxKind.SubtractionOperator:
                        case SyntaxKind.MultiplicationOperator:
                        case SyntaxKind.DivisionOperator:
                        case SyntaxKind.ModulosOperator:
                        case SyntaxKind.EqualityOperator:
                        case SyntaxKind.LessThanOperator:
                        case SyntaxKind.LessThanOrEqualOperator:
                        case SyntaxKind.GreaterThanOperator:
                        case SyntaxKind.GreaterThanOrEqualOperator:
                        case SyntaxKind.AndOperator:
                        case SyntaxKind.OrOperator:
                        case SyntaxKind.ExclamationMarkSymbol:
                        case SyntaxKind.ImpliesOperator:
                        case SyntaxKind.QuestionMarkSymbol:
                            // Whitespace, punctuation, operators and end of stream print in the
                            // caller's original colors. The defaults arrive as parameters because
                            // reading Console here would return whatever color the previous token
                            // left behind.
                            Console.ForegroundColor = defaultForeground;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.green
                        //Constants
                        case SyntaxKind.StringKind:
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.blue
                        //BoolKeywords, ParameterType, keyword, Identifier, identifier, RequireKeyword, returns
                        case SyntaxKind.ThenKeyword:
                        case SyntaxKind.EndKeyword:
                        case SyntaxKind.DoKeyword:
                        case SyntaxKind.DoneKeyword:
                        case SyntaxKind.RenameKeyword:
                        case SyntaxKind.IsAKeyword:
                        case SyntaxKind.ByTheWayKeyword:
                        case SyntaxKind.InKeyword:
                        // Identifiers and comments fall in the same blue group as the keywords, so
                        // color alone does not tell them apart from keywords.
                        case SyntaxKind.IdentifierKind:
                        case SyntaxKind.RequiresKeyword:
                        case SyntaxKind.CommentKind:
                        case SyntaxKind.ClassKeyword:
                        case SyntaxKind.MethodKeyword:
                        case SyntaxKind.IfKeyword:
                        case SyntaxKind.ElseKeyword:
                        case SyntaxKind.WhileKeyword:
                        case SyntaxKind.NewKeyword:
                        case SyntaxKind.NullKeyword:
                        case SyntaxKind.SelfKeyword:
                        case SyntaxKind.AssertKeyword:
                        case SyntaxKind.InvariantKeyword:
                        case SyntaxKind.EnsuresKeyword:
                        case SyntaxKind.ForAllKeyword:
                        case SyntaxKind.ExistsKeyword:
                            Console.ForegroundColor = ConsoleColor.Blue;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.madenta
                        //Int
                        case SyntaxKind.NumericKind:
                            Console.ForegroundColor = ConsoleColor.Magenta;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.yellow
                        //BoolConstants
                        case SyntaxKind.TrueKeyword:
                        case SyntaxKind.FalseKeyword:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //others
                        //dark red
                        default:
                            // Any kind not named in a case above ends up here and prints dark red
                            // on the default background.
                            Console.ForegroundColor = ConsoleColor.DarkRed;
                            Console.BackgroundColor = defaultBackground;
                            break;
                    }
        }
        #endregion

        public static void PrintTokenListHighlighted(IEnumerable<SyntaxToken> source) {
            // Captured once before the loop so every default-colored token and the final restore
            // use the colors in force at call time. For example, on a gray-on-black console a
            // green string token is followed by punctuation in gray again.
            var foreground = Console.ForegroundColor;
            var background = Console.BackgroundColor;
            foreach (var current in source)
            {
                SetColorByKind(current.Kind, foreground, background);
                // No separator is added between tokens, so spacing appears only as far as the
                // tokens' own text contains it.
                Console.Write(current.ToSource());
            }
            // Leaves the console as it was found. With an empty source the loop does nothing and
            // the same colors are reassigned. If enumerating the source or calling ToSource
            // throws, these lines do not run, and the last token's colors stay set.
            Console.ForegroundColor = foreground;
            Console.BackgroundColor = background;
        }
    }
}
