/*
 * Checks three helpers: a weighted lookup must skip zero-weight entries, the combined sample list
 * must match its three sources in count, and a process run must return its output unchanged.
 */
using System;
using System.Linq;

using Xunit;

namespace tests {
    public static class HelperUnitTests {
        [Fact]
        public static void ZeroWeightIsNeverDrawn() {
            var lookup = new Ast.AstFuzzerExtensions.PropabilityBuilder<string> { { "never", 0 }, { "always", 1 } }.ToFunc();
            // Only "always" has nonzero weight, so it must be drawn.
            Assert.Equal("always", lookup(new Random(0), 0));
        }

        [Fact]
        public static void AllSamplesAreFound() {
            Assert.Equal(SampleHelpers.Valid().Count() + SampleHelpers.Examples().Count() + Cli.CaseStudies.Files().Count(),
                SampleHelpers.All().Count());
        }

        [Fact]
        public static void ProcessOutputIsKeptAsWritten() {
            string output, error;
            // cat echoes "a\n", so the trailing newline must survive.
            ProcessHelper.RunProcess("cat", string.Empty, "a\n", out output, out error);
            Assert.Equal("a\n", output);
            Assert.Equal(string.Empty, error);
        }
    }
}
