/*
 * Runs the inheritance transformation over each valid sample. The standard library is parsed once
 * into static fields and added ahead of the sample's own classes, unless the sample is that
 * library file itself, compared by case-insensitive name. ThrowOnError is passed as the error
 * handler, so any reported problem fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dyn.Ast;
using Dyn.Parser;
using Xunit;

namespace tests
{
    namespace Parser
    {
        public static class InheritanceUnitTests
        {
            private const string STD_LIB = "samples/valid/stdlib.dyn";
            /// <summary>
            /// Single throws unless the path matches exactly one sample file.
            /// </summary>
            public static Sample STD_LIB_SAMPLE = Sample.GetFiles(STD_LIB).Single();
            public static IEnumerable<DynProgramClassNode> STD_LIB_CLASSES = Magic.ParseAll(Magic.Simplify(Magic.Tokenize(STD_LIB_SAMPLE)), true, p => p.ParseClass());

            [Theory]
            [MemberData("Valid", MemberType = typeof(SampleHelpers))]
            public static void SampleTests(Sample source)
            {
                var classes = new List<DynProgramClassNode>();

                if(!StringComparer.OrdinalIgnoreCase.Equals(STD_LIB_SAMPLE.ToString(), source.ToString()))
                {
                    classes.AddRange(STD_LIB_CLASSES);
                }

                classes.AddRange(Magic.ParseAll(Magic.Tokenize(source), true, p => p.ParseClass()));

                InheritanceTransformer.Transform(Magic.ThrowOnError, classes);
            }
        }
    }
}
