using Dyn.Lexer;
using System;
using System.Collections.Generic;


namespace cyvibex.console
{
    /// <summary>
    /// Console helpers that write tokens back as source text, each token colored by its syntax
    /// kind.
    /// </summary>
    public static class ColoredFormatter {
        #region Tags
        /// <summary>
        /// Sets both console colors for one token kind and always sets both, so no color carries
        /// over from the token before.
        /// </summary>
        static void SetColorByKind(SyntaxKind kind, ConsoleColor defaultForeground, ConsoleColor defaultBackground)
        {
                    // Kinds with no case of their own fall to the default and print dark red, so a
                    // new SyntaxKind shows up in dark red until it is listed here.
                    switch (kind)
                    {
                        //default colors
                        //end of source, whitespace, operators and punctuation
                        case SyntaxKind.EndOfSource:
                        // Whitespace keeps the caller's colors, so a colored background never
                        // spreads over the gaps between tokens.
                        case SyntaxKind.Whitespace:
                        case SyntaxKind.Semicolon:
                        case SyntaxKind.Colon:
                        case SyntaxKind.Comma:
                        case SyntaxKind.Dot:
                        case SyntaxKind.LeftParenthesis:
                        case SyntaxKind.RightParenthesis:
                        case SyntaxKind.LeftBrace:
                        case SyntaxKind.RightBrace:
                        case SyntaxKind.LeftBracket:
                        case SyntaxKind.RightBracket:
                        case SyntaxKind.Assignment:
                        case SyntaxKind.Plus:
                        case SyntaxKind.Minus:
                        case SyntaxKind.Multiply:
                        case SyntaxKind.Divide:
                        case SyntaxKind.Modulo:
                        case SyntaxKind.Equal:
                        case SyntaxKind.NotEqual:
                        case SyntaxKind.LessThan:
                        case SyntaxKind.LessEqual:
                        case SyntaxKind.GreaterThan:
                        case SyntaxKind.GreaterEqual:
                        case SyntaxKind.LogicalAnd:
                        case SyntaxKind.LogicalOr:
                        case SyntaxKind.LogicalNot:
                        case SyntaxKind.Implies:
                        case SyntaxKind.Equivalent:
                        case SyntaxKind.Arrow:
                        case SyntaxKind.QuestionMark:
                            // The default colors are the ones captured before printing began, not
                            // whatever the last token left set.
                            Console.ForegroundColor = defaultForeground;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.green
                        //Constants
                        case SyntaxKind.StringLiteral:
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.blue
                        //BoolKeywords, ParameterType, keyword, Identifier, identifier, RequireKeyword, returns
                        case SyntaxKind.BoolKeyword:
                        case SyntaxKind.ParameterType:
                        case SyntaxKind.Keyword:
                        case SyntaxKind.Identifier:
                        case SyntaxKind.RequireKeyword:
                        case SyntaxKind.ReturnsKeyword:
                        case SyntaxKind.ExceptionsKeyword:
                        case SyntaxKind.Comment:
                        case SyntaxKind.ClassKeyword:
                        case SyntaxKind.ExtendsKeyword:
                        case SyntaxKind.VarKeyword:
                        case SyntaxKind.FunctionKeyword:
                        case SyntaxKind.ReturnKeyword:
                        case SyntaxKind.IfKeyword:
                        case SyntaxKind.ElseKeyword:
                        case SyntaxKind.WhileKeyword:
                        case SyntaxKind.NewKeyword:
                        case SyntaxKind.NullKeyword:
                        case SyntaxKind.ThisKeyword:
                        case SyntaxKind.AssertKeyword:
                        case SyntaxKind.InvariantKeyword:
                        case SyntaxKind.EnsuresKeyword:
                        case SyntaxKind.ForallKeyword:
                        case SyntaxKind.ExistsKeyword:
                            Console.ForegroundColor = ConsoleColor.Blue;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.cyan
                        //Double
                        case SyntaxKind.Float:
                            Console.ForegroundColor = ConsoleColor.Cyan;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.madenta
                        //Int
                        case SyntaxKind.Int:
                            Console.ForegroundColor = ConsoleColor.Magenta;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //Console.Color.yellow
                        //BoolConstants
                        case SyntaxKind.BoolConstants:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.BackgroundColor = defaultBackground;
                            break;
                        //others
                        //dark red
                        default:
                            Console.ForegroundColor = ConsoleColor.DarkRed;
                            Console.BackgroundColor = defaultBackground;
                            break;
                    }
        }
        #endregion

        /// <summary>
        /// Prints the tokens in order with no separators, so the output is only as faithful as
        /// ToSource on each token, whitespace tokens included.
        /// </summary>
        public static void PrintTokenListHighlighted(IEnumerable<SyntaxToken> source) {
            // The current colors are saved first and put back after the loop, so the console looks
            // as before once printing ends.
            var foreground = Console.ForegroundColor;
            var background = Console.BackgroundColor;
            foreach (var current in source)
            {
                SetColorByKind(current.Kind, foreground, background);
                Console.Write(current.ToSource());
            }
            Console.ForegroundColor = foreground;
            Console.BackgroundColor = background;
        }
    }
}
