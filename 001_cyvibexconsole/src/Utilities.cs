using Dyn.Lexer;
using Dyn.Parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvibex.console
{
    static class Utilities
    {
        /// <summary>
        /// Builds a new function whose outer step gets each input together with source, so it can
        /// run, skip or change the call to source.
        /// </summary>
        public static Func<V, W> Wrap<T, U, V, W>(this Func<T, U> source, Func<V, Func<T, U>, W> outer) {
            return v => outer(v, source);
        }

        /// <summary>
        /// When condition is false, source is returned as it is, with no added layer.
        /// </summary>
        public static Func<T, U> ConditionalWrap<T, U>(this Func<T, U> source, bool condition, Func<T, Func<T, U>, U> outer) {
            if (condition) {
                return v => outer(v, source);
            } else {
                return source;
            }
        }

        public static IEnumerable<SyntaxToken> Tokenize(string fileName, string source)
        {
            var lexer = new DynLexer(fileName, source);
            // ToList runs the lexer once here, so callers can go over the tokens more than once.
            var tokens = lexer.ToList();
            return tokens;
        }

        /// <summary>
        /// Drops end-of-source tokens so the tokens of several files can be joined into one stream
        /// with a single end token.
        /// </summary>
        public static IEnumerable<SyntaxToken> TokenizeWithoutEOS(string fileName, string source) {
            var lexer = new DynLexer(fileName, source);
            var tokens = lexer.ToList();
            tokens.RemoveAll(item => item.Kind == SyntaxKind.EndOfSource);
            return tokens;
        }
    }
}
