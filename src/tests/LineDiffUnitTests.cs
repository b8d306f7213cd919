/*
 * Xunit tests for LineDiff. One checks that PrintLineDiff leaves both streams readable from their
 * start; the other pins the number of sections Diff returns for small integer lists.
 */
using System.Collections.Generic;
using System.Linq;

using Dyn;

using Xunit;

namespace tests {
    public static class LineDiffUnitTests {
        /// <summary>
        /// This counts sections, not elements, so an Insert of 3 counts once.
        /// </summary>
        private static void AssertDiffCount(int expected, IList<int> a, IList<int> b) {
            Assert.Equal(expected, LineDiff.Diff(a, b, EqualityComparer<int>.Default).Count());
        }

        [Fact]
        public static void StreamsStayReadable() {
            // PrintLineDiff resets both positions, so the caller can read the streams again.
            var a = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes("x\ny"));
            var b = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes("x"));
            LineDiff.PrintLineDiff(a, b);
            Assert.Equal("x\ny", new System.IO.StreamReader(a).ReadToEnd());
            Assert.Equal("x", new System.IO.StreamReader(b).ReadToEnd());
        }

        [Fact]
        public static void Test() {
            var empty = new int[0];
            var a = Dyn.Utilities.AsArray(1, 2);
            var b = Dyn.Utilities.AsArray(1);
            var c = Dyn.Utilities.AsArray(2, 3);

            AssertDiffCount(0, empty, empty);
            AssertDiffCount(1, empty, b);
            AssertDiffCount(1, b, empty);
            AssertDiffCount(1, empty, a);
            AssertDiffCount(1, a, empty);
            // b=[1] against a=[1,2] gives Copy 1 then Insert 1, and the reverse gives Copy 1 then
            // Delete 1.
            AssertDiffCount(2, b, a);
            AssertDiffCount(2, a, b);
            AssertDiffCount(3, c, a);
            AssertDiffCount(3, a, c);
            
            Assert.Single(
                LineDiff.Diff(
                    Dyn.Utilities.AsArray(1,2,3,4,5,6,7,8,9,0),
                    Dyn.Utilities.AsArray(1,2,3,4,5,6,7,8,9,0),
                    EqualityComparer<int>.Default)
            );

            // Copy 5 covers 1 to 5. The suffix [6,7,8,9,0] then matches at 7, with the prefix [6]
            // set against nothing, giving Delete 1 and Copy 4.
            Assert.Equal(3, LineDiff.Diff(
                Dyn.Utilities.AsArray(1,2,3,4,5,6,7,8,9,0),
                Dyn.Utilities.AsArray(1,2,3,4,5,  7,8,9,0),
                EqualityComparer<int>.Default
            ).Count());

            // Copy 3, Insert 1 for the 4, Copy 2 for 5 and 6, Delete 1 for the 7, then Copy 3.
            Assert.Equal(5, LineDiff.Diff(
                Dyn.Utilities.AsArray(1,2,3,  5,6,7,8,9,0),
                Dyn.Utilities.AsArray(1,2,3,4,5,6,  8,9,0),
                EqualityComparer<int>.Default
            ).Count());

            // After Copy 3 the tails share no element, so they become one Insert 3 and one Delete
            // 3.
            Assert.Equal(3, LineDiff.Diff(
                Dyn.Utilities.AsArray(1,2,3,4,4,4),
                Dyn.Utilities.AsArray(1,2,3,0,0,0),
                EqualityComparer<int>.Default
            ).Count());
        }
    }
}
