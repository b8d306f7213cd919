/*
 * Xunit assertion helpers that fail with a message describing the difference, not just stating a
 * mismatch. SetEqual compares contents as sets. ListEqual compares ordered lists and, when they
 * differ, replays the sections from LineDiff.Diff as lines marked '=', '-' or '+'. SyntaxEqual
 * tokenizes two source strings and passes the tokens to TokensEqual, which simplifies both token
 * streams and calls ListEqual with a comparer that ignores token spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using tests.Ast;

using Dyn;
using Dyn.Lexer;

using Xunit;

namespace tests {
    public static class AssertExtensions {
        /// <summary>
        /// Both inputs are copied into hash sets, so order and duplicates are ignored: [1,1,2] and
        /// [2,1] pass. On a mismatch, each side's extra elements are listed through the formatter
        /// before the assertion fails.
        /// </summary>
        public static void SetEqual<T>(IEnumerable<T> expected, IEnumerable<T> actual, Func<T, string> formatter) {
            Guard.EnsureNotNull("expected", expected);
            Guard.EnsureNotNull("actual", actual);
            Guard.EnsureNotNull("formatter", formatter);

            var expectedSet = new HashSet<T>(expected);
            var actualSet = new HashSet<T>(actual);
            var message = new StringBuilder();

            if(!expectedSet.SetEquals(actualSet)) {
                if(!expectedSet.IsSubsetOf(actualSet)) {
                    message.Append("Elements in 'expected' but not in 'actual':\n\t");
                    message.AppendLine(String.Join(", ", expectedSet.Except(actualSet).Select(formatter)));
                }

                if(!actualSet.IsSubsetOf(expectedSet)) {
                    message.Append("Elements in 'actual' but not in 'expected':\n\t");
                    message.AppendLine(String.Join(", ", actualSet.Except(expectedSet).Select(formatter)));
                }

                // This is reached only when the sets differ, so at least one of the two sections
                // above was written.
                Assert.True(false, message.ToString());
            }

            Assert.True(true);
        }

        /// <summary>
        /// A cheap SequenceEqual check returns first, so only a mismatch pays for the diff. Cursors
        /// e and a track positions in expected and actual while the sections are replayed. Copy
        /// prints from expected and advances both cursors, Delete prints and advances only
        /// expected, and Insert prints and advances only actual.
        /// </summary>
        public static void ListEqual<T>(IList<T> expected, IList<T> actual, IEqualityComparer<T> comparer, Func<T, string> formatter) {
            Guard.EnsureNotNull("expected", expected);
            Guard.EnsureNotNull("actual", actual);
            Guard.EnsureNotNull("formatter", formatter);

            if(expected.SequenceEqual(actual, comparer)) return;

            var message = new StringBuilder();
            var e = 0; var a = 0;

            foreach(var segment in LineDiff.Diff(expected, actual, comparer))
                switch(segment.Type) {
                    case LineDiff.DiffSectionType.Copy:
                        message.Append("= ");
                        
                        for(int i = 0; i < segment.Length; i++) {
                            message.Append(' ').Append(formatter(expected[e])); e++; a++;
                        }

                        message.AppendLine();
                        break;
                    case LineDiff.DiffSectionType.Delete:
                        message.Append("- ");

                        for(int i = 0; i < segment.Length; i++) {
                            message.Append(' ').Append(formatter(expected[e])); e++;
                        }

                        message.AppendLine();
                        break;
                    case LineDiff.DiffSectionType.Insert:
                        message.Append("+ ");

                        for(int i = 0; i < segment.Length; i++) {
                            message.Append(' ').Append(formatter(actual[a])); a++;
                        }

                        message.AppendLine();
                        break;
                }

            Assert.True(false, message.ToString());
        }

        public static void SyntaxEqual(String expected, String actual) {
            TokensEqual(Magic.Tokenize(expected), Magic.Tokenize(actual));
        }

        /// <summary>
        /// Both token sequences pass through Magic.Simplify before they are compared. Each token is
        /// printed with ToSource in the failure message.
        /// </summary>
        public static void TokensEqual(IEnumerable<SyntaxToken> expected, IEnumerable<SyntaxToken> actual) {
            ListEqual(
                Magic.Simplify(expected).ToList(),
                Magic.Simplify(actual).ToList(),
                SyntaxTokenComparer.Comparer,
                e => e.ToSource());
        }

        /// <summary>
        /// Equality ignores spans, so tokens at different positions still match. Only Equals
        /// matters on ListEqual's path, because SequenceEqual and LineDiff.Diff never hash.
        /// </summary>
        private sealed class SyntaxTokenComparer : IEqualityComparer<SyntaxToken> {
            public static readonly IEqualityComparer<SyntaxToken> Comparer = new SyntaxTokenComparer();
            private SyntaxTokenComparer() {}
            public bool Equals(SyntaxToken x, SyntaxToken y) { return x.EqualsIgnoreSpan(y); }
            public int GetHashCode(SyntaxToken obj) { return obj.GetHashCode(); }
        }
    }
}
