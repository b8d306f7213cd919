/*
 * Tests SourceReaderHelper, which reads a source one character at a time and reports each
 * character's position as a Span of file name, offset, line, column and zero length. Each test
 * calls TryNext until it returns false, checking Current and CreateSpan after every step.
 * GetLongString supplies newline-free inputs of exact sizes, so in those tests offsets and columns
 * coincide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dyn;
using Dyn.Lexer;
using Xunit;
using Xunit.Sdk;

namespace tests.Lexer
{
    public static class SourceReaderUnitTests
    {
        /// <summary>
        /// Yields one row holding a string of count characters, so MemberData can supply the count
        /// as its argument.
        /// </summary>
        public static IEnumerable<object[]> XunitLongString(int count)
        {
            yield return new object[] { GetLongString(count) };
        }

        /// <summary>
        /// Returns exactly count characters by repeating ALL_CHARS from its start; Guard is called
        /// to require a nonnegative count.
        /// </summary>
        public static string GetLongString(int count)
        {
            Guard.EnsureNonnegative(nameof(count), count);
            if (count == 0)
            {
                return "";
            }
            else if (count < ALL_CHARS.Length)
            {
                return ALL_CHARS.Substring(0, count);
            }
            else if (count == ALL_CHARS.Length)
            {
                return ALL_CHARS;
            }
            else
            {
                var sb = new System.Text.StringBuilder(ALL_CHARS);
                // Doubles the builder while that stays within count, then tops it up with a prefix
                // of itself. For count 1000 the length goes 62, 124, 248, 496, 992, and then 8
                // more characters are appended.
                while (sb.Length * 2 <= count)
                {
                    sb.Append(sb);
                }
                if (sb.Length < count)
                {
                    sb.Append(sb.ToString(), 0, count - sb.Length);
                }
                return sb.ToString();
            }
        }

        private const string ALL_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static readonly string[] FILENAMES = new string[]
        {
            "",
            " ",
            "Word",
            "This is a sentence!",
        };

        [Theory]
        [InlineData("")]
        [InlineData(" ")]
        [InlineData(".~|<")]
        [InlineData(" A somewhat log filename without a path seperator ")]
        public static void FileNames(string fileNames)
        {
            // The reader is empty, so one instance can be shared by every helper; the file name
            // must be unchanged after a TryNext that finds no content.
            using (var reader = new StringReader(string.Empty))
            {
                foreach (var filename in FILENAMES)
                {
                    var sr = new SourceReaderHelper(filename, reader);
                    Assert.Equal(filename, sr.FileName);
                    Assert.False(sr.TryNext());
                    Assert.Equal(filename, sr.FileName);
                }
            }
        }

        [Theory]
        [MemberData(nameof(XunitLongString), 0)]
        [MemberData(nameof(XunitLongString), 1000)]
        [MemberData(nameof(XunitLongString), 10000)]
        [MemberData(nameof(XunitLongString), 100000)]
        public static void TestPosition(string content)
        {
            using (var reader = new StringReader(content))
            {
                var sr = new SourceReaderHelper(nameof(TestPosition), reader);
                // The state must move from BeforeContent to AtContent after the first read and to
                // AfterContent once TryNext fails; for count 0 the loop is skipped entirely.
                Assert.True(sr.BeforeContent);
                for (int i = 0; i < content.Length; i++)
                {
                    Assert.True(sr.TryNext());
                    Assert.Equal(content[i], sr.Current);
                    // With no line breaks in the input, the line stays 0 and the column equals the
                    // offset.
                    Assert.Equal(new Span(nameof(TestPosition), i, 0, i, 0),
                        sr.CreateSpan());
                    Assert.True(sr.AtContent);
                }
                Assert.False(sr.TryNext());
                Assert.True(sr.AfterContent);
            }
        }

        [Fact]
        public static void EmptyNewLines()
        {
            var source = new string('\n', 4000);
            using (var reader = new StringReader(source))
            {
                var sr = new SourceReaderHelper(nameof(EmptyNewLines), reader);
                for (int i = 0; i < source.Length; i++)
                {
                    Assert.True(sr.TryNext());
                    Assert.Equal(source[i], sr.Current);
                    // Each newline is reported on the line it ends, at column 0, so the line count
                    // advances only after the newline has been read.
                    Assert.Equal(new Span(nameof(EmptyNewLines), i, i, 0, 0),
                        sr.CreateSpan());
                }
                Assert.False(sr.TryNext());
            }
        }

        [Fact]
        public static void RectangleNewLines()
        {
            var sb = new System.Text.StringBuilder(32768);
            // Each line is 127 characters plus a newline, 128 in all, so 256 lines fill exactly
            // 32768 characters, the builder's initial capacity.
            var line = GetLongString(127) + "\n";
            int i;
            for (i = 0; i < 256; i++)
            {
                sb.Append(line);
            }
            var sr = new SourceReaderHelper(
                "Ractangle",
                new StringReader(sb.ToString()));
            for (i = 0; i < 256; i++)
            {
                for (int j = 0; j < 127; j++)
                {
                    Assert.True(sr.TryNext());
                    Assert.NotEqual(sr.Current, '\n');
                    Assert.Equal(sr.CreateSpan(),
                        new Span(
                            "Ractangle",
                            i * 128 + j,
                            i,
                            j,
                            0
                        ));
                }
                Assert.True(sr.TryNext());
                Assert.Equal(sr.Current, '\n');
                // The newline closes line i at column 127, which is the last offset of that line,
                // (i+1)*128-1.
                Assert.Equal(sr.CreateSpan(),
                    new Span(
                        "Ractangle",
                        (i + 1) * 128 - 1,
                        i,
                        127,
                        0
                    ));
            }
            Assert.False(sr.TryNext());
        }

        [Theory]
        [InlineData("test\r\n\tHere\tit\ncomes!", 21, 2, 6)]
        [InlineData("", 0, 0, 0)]
        [InlineData("$\n", 2, 1, 0)]
        public static void SpecialTests(string content, int pos, int line, int column)
        {
            using (var reader = new StringReader(content))
            {
                var sr = new SourceReaderHelper("Special", reader);
                var last = sr.CreateSpan();
                while (sr.TryNext())
                {
                    last = sr.CreateSpan();
                }
                Assert.True(sr.AfterContent);
                Assert.Equal(
                    new Span("Special", pos, line, column, 0),
                    sr.CreateSpan());
            }
        }
    }
}
