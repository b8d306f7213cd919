using System;
using System.Collections.Generic;

using Dyn.Ast;
using Dyn.Lexer;

namespace Dyn.Parser
{
    /// <summary>
    /// Collection of Extensions for the DynParser
    /// </summary>
    public static class DynParserExtensions
    {
        /// <summary>
        /// Utility function to parse all elements until an empty element is returned.
        /// </summary>
        /// <typeparam name="T">Type that is returned.</typeparam>
        /// <param name="parser">Parser that has been passed (needed as extension method for IEnumerable).</param>
        /// <param name="func">Function that is executed until an empty element is returned.</param>
        /// <returns>A enumerable that lazyly parses an element.</returns>
        public static IEnumerable<T> ParseAll<T>(
            this DynParser parser,
            Func<DynParser, T> func)
        {
            // These checks run only when enumeration starts, not when ParseAll is called, because
            // the whole body is deferred by the iterator.
            Guard.EnsureNotNull("parser", parser);
            Guard.EnsureNotNull("func", func);

            T data;
            // Stops at the first null from func, so func must return null once nothing is left to
            // parse. Elements are parsed one at a time as the caller pulls them.
            while ((data = func(parser)) != null)
            {
                yield return data;
            }
        }
    }
}
