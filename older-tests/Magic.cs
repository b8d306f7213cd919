namespace tests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Dyn;
    using Dyn.Ast;
    using Dyn.Diagnostics;
    using Dyn.Lexer;
    using Dyn.Parser;

    using Xunit;

    /// <summary>
    /// Static class that holds various magic to drive Dyn from xUnit.net.
    /// </summary>
    public static class Magic
    {
        #region Tokenize

        /// <summary>
        /// Materializes the whole token stream so both assertions run on every token; an empty
        /// stream or any Invalid token fails the test before any parsing happens.
        /// </summary>
        private static IList<SyntaxToken> TokenizeCore(DynLexer lexer)
        {
            var list = lexer.ToList();
            Assert.NotEmpty(list);
            Assert.All(list, e => Assert.True(e.Kind != SyntaxKind.Invalid));
            return list;
        }

        /// <summary>
        /// Convert source string to the sequence of Dyn tokens.
        /// </summary>
        /// <param name="source">Source to tokenize.</param>
        /// <returns>Returns tokenize source stream.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this string source)
        {
            Assert.NotNull(source);
            return TokenizeCore(new DynLexer(source));
        }

        /// <summary>
        /// Convert source to the sequence of Dyn tokens.
        /// </summary>
        /// <param name="source">Source to tokenize.</param>
        /// <returns>Returns tokenize source stream.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this TextReader source)
        {
            Assert.NotNull(source);
            return TokenizeCore(new DynLexer(source));
        }

        /// <summary>
        /// Convert text file to the sequence of Dyn tokens.
        /// </summary>
        /// <param name="source">Source to tokenize.</param>
        /// <returns>Returns tokenize source stream.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this Sample source)
        {
            // The reader is disposed on leaving this block, which is safe only because
            // TokenizeCore has already pulled every token into a list.
            using (var reader = source.ToReader())
            {
                return TokenizeCore(new DynLexer(reader));
            }
        }

        /// <summary>
        /// Convert text file to the sequence of Dyn tokens.
        /// </summary>
        /// <param name="source">Source to tokenize.</param>
        /// <param name="file">File name.</param>
        /// <returns>Returns tokenize source stream.</returns>
        public static IEnumerable<SyntaxToken> Tokenize(this Sample source, string file)
        {
            using (var reader = source.ToReader())
            {
                return TokenizeCore(new DynLexer(file, reader));
            }
        }
        #endregion

        /// <summary>
        /// Parse using DynParser.
        /// </summary>
        /// <typeparam name="T">Return node type.</typeparam>
        /// <param name="source">Tokens.</param>
        /// <param name="expectEndOfStream">Set this if expects empty.</param>
        /// <param name="func">Parser function.</param>
        /// <returns>Returns AST.</returns>
        public static T Parse<T>(this IEnumerable<SyntaxToken> source, bool expectEndOfStream, Func<DynParser, T> func)
        {
            Assert.NotNull(source);
            Assert.NotNull(func);

            // The parser reads tokens through this enumerator, so each call gets its own pass over
            // the source sequence.
            var parser = new DynParser(source.GetEnumerator());
            // Any diagnostic, including a warning, becomes a MagicException and fails the test at
            // the point where it was reported.
            parser.DiagnosticInfo += ThrowOnDiagnostic;
            T root = func(parser);
            Assert.NotNull(root);
            // Despite its name, passing false is what requires all tokens to be consumed; passing
            // true lets trailing tokens remain.
            if (expectEndOfStream == false)
            {
                Assert.True(parser.IsEndOfStream);
            }
            return root;
        }

        /// <summary>
        /// Recursively parse all regions.
        /// </summary>
        /// <typeparam name="T">Return node type.</typeparam>
        /// <param name="source">Tokens.</param>
        /// <param name="expectEndOfStream">Set this if expects empty.</param>
        /// <param name="func">Parser function.</param>
        /// <returns>Returns AST.</returns>
        public static IEnumerable<T> ParseAll<T>(this IEnumerable<SyntaxToken> source, bool expectEndOfStream, Func<DynParser, T> func)
        {
            Assert.NotNull(source);
            Assert.NotNull(func);

            var parser = new DynParser(source.GetEnumerator());
            parser.DiagnosticInfo += ThrowOnDiagnostic;
            while (true)
            {
                T root = func(parser);
                if (root == null)
                {
                    break;
                }
                // Always passes, because null results have already left the loop above.
                Assert.NotNull(root);
                yield return root;
            }
            // The end-of-stream check runs only once the caller has enumerated every item.
            if (expectEndOfStream == false)
            {
                Assert.True(parser.IsEndOfStream);
            }
        }

        /// <summary>
        /// Recursively visit all regions.
        /// </summary>
        /// <typeparam name="T">Return node type.</typeparam>
        /// <param name="parser">Parser.</param>
        /// <param name="func">Parser function.</param>
        /// <returns>Returns AST.</returns>
        public static IEnumerable<T> ParseAll<T>(this DynParser parser, Func<DynParser, T> func)
        {
            Assert.NotNull(parser);
            Assert.NotNull(func);

            while (true)
            {
                T root = func(parser);
                if (root == null)
                {
                    break;
                }
                Assert.NotNull(root);
                yield return root;
            }
        }

        /// <summary>
        /// Format all to source.
        /// </summary>
        /// <typeparam name="T">Node type.</typeparam>
        /// <param name="source">Source of nodes.</param>
        /// <param name="func">Generator function.</param>
        /// <returns>Return generated source.</returns>
        public static string FormatAll<T>(this IEnumerable<T> source, Func<T, string> func)
        {
            Assert.NotNull(source);
            Assert.NotNull(func);
            // Concatenates with no separator; for example, parts "a" and "b" give "ab".
            return source.Aggregate(new StringBuilder(), (builder, node) => builder.Append(func(node))).ToString();
        }

        #region Simplify Token

        /// <summary>
        /// Remove redundant leading and training-whitespace, as well as comments.
        /// </summary>
        /// <param name="source">Source token stream.</param>
        /// <returns>Return tokens without unimportant tokens.</returns>
        public static IEnumerable<SyntaxToken> Simplify(this IEnumerable<SyntaxToken> source)
        {
            return source.Where(e => !SkipKind(e.Kind));
        }

        /// <summary>
        /// Skip removing whitespace and comments.
        /// </summary>
        /// <param name="kind">Source token.</param>
        /// <returns>Returns true if needs to be removed.</returns>
        public static bool SkipKind(SyntaxKind kind)
        {
            return kind == SyntaxKind.LineComment ||
                   kind == SyntaxKind.BlockComment;
        }
        #endregion

        /// <summary>
        ///  Handler which is throwing exception on any diagnostics info.
        /// </summary>
        public static void ThrowOnDiagnostic(object sender, DiagnosticEventArgs e)
        {
            throw new MagicException(e.Info.ToString());
        }

        /// <summary>
        /// Handler which is throwing exception on any diagnostics info which has error level.
        /// </summary>
        public static void ThrowOnError(object sender, DiagnosticEventArgs e)
        {
            if (e.Info.Level == DiagnosticSeverity.Error)
            {
                throw new MagicException(e.Info.ToString());
            }
        }

        #region Source normalization

        /// <summary>
        /// Shared across calls; a Regex instance is safe to use from several threads at once.
        /// </summary>
        private static Regex SHORT_WHITESPACE = new Regex(@"\s+", RegexOptions.Multiline);

        /// <summary>
        /// DO NOT USE IN REAL CODE, UNIT TESTS ONLY. Normalize whitespace instances in the source.
        /// </summary>
        /// <param name="source">Source source.</param>
        /// <returns>Returns normalized source.</returns>
        public static string NormalizeWhitespace(this string source)
        {
            return SHORT_WHITESPACE.Replace(source, " ");
        }

        #endregion

        /// <summary>
        /// DO NOT USE IN REAL CODE, UNIT TESTS ONLY.
        /// </summary>
        public sealed class MagicException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MagicException"/> class.
            /// </summary>
            public MagicException()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MagicException"/> class.
            /// </summary>
            /// <param name="message">The message.</param>
            public MagicException(string message) : base(message)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MagicException"/> class.
            /// </summary>
            /// <param name="message">The message.</param>
            /// <param name="inner">The inner.</param>
            public MagicException(string message, Exception inner) : base(message, inner)
            {
            }
        }
    }
}
