/*
 * Runs the inheritance transform over every valid sample together with the standard library's
 * classes, failing on the first reported error. A second test instead collects the messages to
 * check a duplicate-method diagnostic.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Parser;

#endregion

namespace tests.Parser
{
    public static class InheritanceUnitTests
    {
        private const String STD_LIB = "samples/valid/stdlib.dyn";
        public static Sample STD_LIB_SAMPLE = Sample.GetFiles(STD_LIB).Single();
        /// <summary>
        /// Initialized after STD_LIB_SAMPLE because static initializers run in textual order, and
        /// this parse depends on it.
        /// </summary>
        public static IEnumerable<DynProgramClassNode> STD_LIB_CLASSES =
            Magic.ParseAll(Magic.Simplify(Magic.Tokenize(STD_LIB_SAMPLE)), true, p => p.ParseClass());

        [Theory, MemberData("Valid", MemberType = typeof(SampleHelpers))]
        public static void SampleTests(Sample source)
        {
            var current = new List<DynProgramClassNode>();
            // Skips the library classes when the sample is the library itself, so its classes are
            // not added twice.
            if (!StringComparer.OrdinalIgnoreCase.Equals(STD_LIB_SAMPLE.ToString(), source.ToString()))
            {
                current.AddRange(STD_LIB_CLASSES);
            }
            current.AddRange(Magic.ParseAll(Magic.Simplify(Magic.Tokenize(source)), true, p => p.ParseClass()));
            InheritanceTransformer.Transform(Magic.ThrowOnError, current);
        }

        [Fact]
        public static void MethodDefinedTwice()
        {
            // Overriding an inherited method once is allowed; a second definition in the same
            // class is reported.
            var current = new List<DynProgramClassNode>(STD_LIB_CLASSES);
            current.AddRange(Magic.ParseAll(Magic.Tokenize("class c { method op_equal(o) { o } method m() { 1 } method m() { 2 } }"), true, p => p.ParseClass()));
            var errors = new List<string>();
            // Collects messages instead of throwing, so the exact list of diagnostics can be
            // asserted.
            InheritanceTransformer.Transform((s, e) => errors.Add(e.Info.Message), current);
            Assert.Equal(new[] { "Overriding method m in class c." }, errors);
        }
    }
}
