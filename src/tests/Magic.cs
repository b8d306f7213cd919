using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dyn.Diagnostics;
using Dyn.Lexer;
using Dyn.Parser;

using Xunit;

namespace tests
{
    /// <summary>
    /// Generic extension methods which helps writing tests.
    /// </summary>
    public static class Magic
    {
        /// <summary>
        /// A test-friendly <see cref="DynLexer"/> wrapper, which expects all <see name="string"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source"><see cref="string"/> to tokenize.</param>
        /// <returns>All <see cref="SyntaxToken"/> instances returned by lexer.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this string source)
        {
            Assert.NotNull(source);
            return TokenizeCore(new DynLexer(source));
        }

        /// <summary>
        /// A test-friendly <see cref="DynLexer"/> wrapper, which expects all <paramref name="source"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source"><see cref="TextReader"/> to tokenize.</param>
        /// <returns>All <see cref="SyntaxToken"/> instances returned by lexer.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this TextReader source)
        {
            Assert.NotNull(source);
            return TokenizeCore(new DynLexer(source));
        }

        /// <summary>
        /// A test-friendly <see cref="DynLexer"/> wrapper, which expects all <paramref name="source"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source"><see cref="Sample"/> to tokenize.</param>
        /// <returns>All <see cref="SyntaxToken"/> instances returned by lexer.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this Sample source)
        {
            // The reader is disposed when this method returns, so the lexer has to be drained to a
            // list inside the using block; TokenizeCore does that through ToList before the reader
            // closes.
            using (var reader = source.ToReader())
            {
                return TokenizeCore(new DynLexer(reader));
            }
        }

        /// <summary>
        /// A test-friendly <see cref="DynLexer"/> wrapper, which expects all <paramref name="source"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source"><see cref="Sample"/> to tokenize.</param>
        /// <param name="file">File name for tokenized stream.</param>
        /// <returns>All <see cref="SyntaxToken"/> instances returned by lexer.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this Sample source, string file)
        {
            // Same as the single-argument overload: the tokens are read eagerly while the reader
            // is still open, with the file name passed on to the lexer.
            using (var reader = source.ToReader())
            {
                return TokenizeCore(new DynLexer(file, reader));
            }
        }

        /// <summary>
        /// A helper method which reads <see name="DynLexer"/> to list and asserts <see name="DynLexer"/>
        /// did not returned forbidden kinds of tokens.
        /// </summary>
        /// <param name="lexer">Lexer to read.</param>
        /// <returns>List of read tokens.</returns>
        static IList<SyntaxToken> TokenizeCore(DynLexer lexer)
        {
            // Materializing here makes every lexing error and assertion fire at call time rather
            // than on later enumeration, and it lets the callers dispose their readers afterwards.
            var actual = lexer.ToList();
            // An empty token list counts as a failure, so even an empty source has to yield at
            // least one token for these helpers to pass.
            Assert.NotEmpty(actual);
            Assert.All(actual, e => Assert.True(e.Kind != SyntaxKind.InvalidKind));

            return actual;
        }

        /// <summary>
        /// A test-friendly <see cref="DynParser"/> wrapper, which expects all <see name="string"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source">Tokens stream to parse.</param>
        /// <param name="expectEndOfStream">A flag which overrides end-of-stream for provided parser.</param>
        /// <param name="func">User delegate for parsing itself.</param>
        /// <returns>Value of type <typeparamref name="T"/> if succeed; otherwise fails on
        /// assertion error.</returns>
        public static T Parse<T>(this IEnumerable<SyntaxToken> source,
            bool expectEndOfStream, Func<DynParser, T> func)
        {
            Assert.NotNull(source);
            Assert.NotNull(func);

            // The parser takes a single enumerator, so a lazily filtered source such as Simplify
            // is enumerated only once here.
            var parser = new DynParser(source.GetEnumerator());
            // Any diagnostic, warning or error, throws MagicException out of the user delegate, so
            // a parse only succeeds when it produces no diagnostics at all.
            parser.DiagnosticInfo += ThrowOnDiagnostic;

            var node = func(parser);
            Assert.NotNull(node);
            // This passes when the stream is fully consumed or when the caller sets
            // expectEndOfStream; with true, leftover tokens are allowed.
            Assert.True(expectEndOfStream || parser.IsEndOfStream);
            return node;
        }

        /// <summary>
        /// A test-friendly <see cref="DynParser"/> wrapper, which expects all <see name="string"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="source">Tokens stream to parse.</param>
        /// <param name="expectEndOfStream">A flag which overrides end-of-stream for provided parser.</param>
        /// <param name="func">User delegate for parsing itself.</param>
        /// <returns>Value of type <typeparamref name="T"/> if succeed; otherwise fails on
        /// assertion error.</returns>
        public static IEnumerable<T> ParseAll<T>(this IEnumerable<SyntaxToken> source,
            bool expectEndOfStream, Func<DynParser, T> func)
        {
            // Because this is an iterator, these assertions and the parser setup run only on first
            // enumeration, not at the call.
            Assert.NotNull(source);
            Assert.NotNull(func);

            var parser = new DynParser(source.GetEnumerator());
            parser.DiagnosticInfo += ThrowOnDiagnostic;

            while (true)
            {
                var node = func(parser);
                // A null node is the stop signal; the end-of-stream check runs only at that point,
                // after every node has been yielded.
                if (node == null)
                {
                    Assert.True(expectEndOfStream || parser.IsEndOfStream);
                    break;
                }

                Assert.NotNull(node);
                yield return node;
            }
        }

        /// <summary>
        /// A test-friendly <see cref="DynParser"/> wrapper, which expects all <see name="string"/>
        /// values non-<c>null</c>.
        /// </summary>
        /// <param name="parser">Parser to read nodes from.</param>
        /// <param name="func">User delegate for parsing itself.</param>
        /// <returns>Value of type <typeparamref name="T"/> if succeed; otherwise fails on
        /// assertion error.</returns>
        public static IEnumerable<T> ParseAll<T>(this DynParser parser, Func<DynParser, T> func)
        {
            Assert.NotNull(parser);
            Assert.NotNull(func);

            // The caller owns the parser and its diagnostic handlers; nothing is attached here,
            // and no end-of-stream check is made when null ends the loop.
            while (true)
            {
                var node = func(parser);
                if (node == null)
                {
                    break;
                }

                Assert.NotNull(node);
                yield return node;
            }
        }

        /// <summary>
        /// A helper method which sums every string representation from the list.
        /// </summary>
        /// <typeparam name="T">Type of enumerated elements.</typeparam>
        /// <param name="source">Enumerable instance to summary.</param>
        /// <param name="func">Formatter which converts element to a string representation.</param>
        /// <returns>A string representation of user type.</returns>
        public static string FormatAll<T>(this IEnumerable<T> source, Func<T, string> func)
        {
            Assert.NotNull(source);
            Assert.NotNull(func);
            // Nodes are concatenated with no separator, so an empty source gives an empty string.
            return source.Aggregate(new StringBuilder(), (builder, node) => builder.Append(func(node))).ToString();
        }

        /// <summary>
        /// A helper method which filters well-known <see cref="SyntaxKind"/>s for given enumerable.
        /// </summary>
        /// <param name="source">A list to filter well-known kinds from.</param>
        /// <returns>A lazily-filtered list without well-knows kinds.</returns>
        public static IEnumerable<SyntaxToken> Simplify(this IEnumerable<SyntaxToken> source)
        {
            // Lazy: filtering happens on each enumeration of the result.
            return source.Where(e => !SkipKind(e.Kind));
        }

        /// <summary>
        /// A helper method which determines whether a provided <see cref="SyntaxKind"/> should
        /// be removed from a token list.
        /// </summary>
        /// <param name="kind">Flag to check.</param>
        /// <returns>Whether flag should be removed from a list or not.</returns>
        public static bool SkipKind(SyntaxKind kind)
        {
            // Whitespace and comments are the only kinds dropped; every other kind, InvalidKind
            // included, is kept.
            switch (kind)
            {
                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.CommentKind:
                    return true;

                default:
                    return false;
            }
        }

        public sealed class MagicException : Exception
        {
            public MagicException() { }
            public MagicException(String message) : base(message) { }
            public MagicException(String message, Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// A helper method which throws unconditionally.
        /// </summary>
        /// <param name="sender">Sender to throw.</param>
        /// <param name="e">Diagnostic data to throw.</param>
        public static void ThrowOnDiagnostic(object sender, DiagnosticEventArgs e)
        {
            // Throws regardless of severity; attach ThrowOnError instead to let warnings through.
            throw new MagicException(e.Info.ToString());
        }

        /// <summary>
        /// A helper method which throws unconditionally with <see cref="DiagnosticSeverity.Error"/>
        /// level only.
        /// </summary>
        /// <param name="sender">Sender to throw.</param>
        /// <param name="e">Diagnostic data to throw.</param>
        public static void ThrowOnError(object sender, DiagnosticEventArgs e)
        {
            if (e.Info.Level == DiagnosticSeverity.Error)
            {
                throw new MagicException(e.Info.ToString());
            }
        }

        /// <summary>
        /// A helper method which collapses every whitespace run of a string into a single space.
        /// </summary>
        /// <param name="source">String to normalize.</param>
        /// <returns>Normalized string.</returns>
        public static string NormalizeWhitespace(this string source)
        {
            // Leading and trailing whitespace each become one space rather than being trimmed; for
            // example "\n a\t\tb " becomes " a b ".
            return SHORT_WHITESPACE.Replace(source, " ");
        }
        private static readonly Regex SHORT_WHITESPACE = new Regex(@"\s+", RegexOptions.Multiline);
    }
}
