/*
 * Runs xUnit-attributed test methods by reflection, without the xUnit runner, and prints one
 * colored verdict per method to the console. Run on an assembly walks each defined type; Run on a
 * type collects its declared facts and theories, then runs every fact before any theory. Facts are
 * invoked once with no arguments, and theories once per data row from their data attributes. Only
 * TargetInvocationException and TargetException are caught and counted as failures; any other
 * exception from Invoke escapes the runner.
 */
namespace tests.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using Dyn;

    using Xunit;
    using Xunit.Sdk;

    /// <summary>
    /// Class that mimics xUnit.net test runner.
    /// </summary>
    [DebuggerNonUserCode]
    internal static class TestRunner
    {
        /// <summary>
        /// Write to console with coloring.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="text">The text.</param>
        /// <param name="followup">The followup.</param>
        private static void WriteColoredResult(ConsoleColor color, string text, string followup)
        {
            // Resetting first keeps a color left by earlier console output from carrying over, and
            // the second reset prints the follow-up text in the default color.
            Console.ResetColor();
            Console.ForegroundColor = color;
            Console.Write(text);
            Console.ResetColor();
            Console.Write(followup);
            Console.WriteLine();
        }

        /// <summary>
        /// Run all of tests in the assembly.
        /// </summary>
        /// <param name="assembly">Target assembly.</param>
        public static void Run(Assembly assembly)
        {
            // Types with no attributed methods add nothing to either list and so print nothing.
            foreach (var info in assembly.DefinedTypes)
            {
                Run(info);
            }
        }

        /// <summary>
        /// Run all of tests in the class type.
        /// </summary>
        /// <param name="type">Method to run, must not be null.</param>
        public static void Run(Type type)
        {
            Guard.EnsureNotNull(nameof(type), type);

            Run(type.GetTypeInfo());
        }

        /// <summary>
        /// Run all of tests in the class type.
        /// </summary>
        /// <param name="info">Method to run, must not be null.</param>
        public static void Run(TypeInfo info)
        {
            Guard.EnsureNotNull(nameof(info), info);

            var facts = new List<Tuple<MethodInfo, FactAttribute>>();
            var theories = new List<Tuple<MethodInfo, TheoryAttribute>>();

            // Only attributes declared directly on the method are read, because inherit is passed
            // as false.
            foreach (var method in info.DeclaredMethods)
            {
                var fact = method.GetCustomAttribute<FactAttribute>(false);
                // In xUnit, TheoryAttribute derives from FactAttribute, so a theory also matches
                // here; excluding it keeps theories from also being run as facts with no
                // arguments.
                if ((fact != null) && !(fact is TheoryAttribute))
                {
                    facts.Add(Tuple.Create(method, fact));
                }
                var theory = method.GetCustomAttribute<TheoryAttribute>(false);
                if (theory != null)
                {
                    theories.Add(Tuple.Create(method, theory));
                }
            }

            // All facts run first and all theories after them, whatever order the methods were
            // declared in.
            foreach (var pair in facts)
            {
                RunFact(pair.Item1, pair.Item2);
            }

            foreach (var pair in theories)
            {
                RunTheory(pair.Item1, pair.Item2);
            }
        }

        private static void RunFact(MethodInfo method, FactAttribute fact)
        {
            // Tests are invoked with a null target, so only static methods can run; an instance
            // method is reported as failed.
            Console.Write("Fact {0}.{1}: ", method.DeclaringType.Name, method.Name);

            var fact1 = method.GetCustomAttribute<FactAttribute>();
            // A non-null Skip reason reports the method as skipped and returns without invoking
            // it.
            if (fact1.Skip != null)
            {
                WriteColoredResult(ConsoleColor.DarkYellow, "Skipped", ": " + fact.Skip + ".");
                return;
            }

            try
            {
                // An assertion failure inside the test arrives wrapped in
                // TargetInvocationException and is caught below.
                method.Invoke(null, null);
                WriteColoredResult(ConsoleColor.DarkGreen, "Passed", ".");
            }
            catch (Exception e) when (e is TargetInvocationException || e is TargetException)
            {
                WriteColoredResult(ConsoleColor.DarkRed, "Failed", ".");
            }
        }

        private static void RunTheory(MethodInfo method, TheoryAttribute theory)
        {
            Console.Write("Theory {0}.{1}: ", method.DeclaringType.Name, method.Name);

            if (theory.Skip != null)
            {
                WriteColoredResult(ConsoleColor.DarkYellow, "Skipped", ": " + theory.Skip + ".");
                return;
            }

            int passed = 0;
            int failed = 0;
            // Index counts every row, passed or failed, starting at 1, so a reported test number
            // matches the row's position across all data attributes.
            var index = 1;

            var msg = new StringBuilder();

            // Rows from all data attributes on the method are joined in order, and each row is one
            // object array passed as the arguments.
            foreach (var args in method.GetCustomAttributes<DataAttribute>()
                                       .SelectMany(e => e.GetData(method)))
            {
                try
                {
                    method.Invoke(null, args);
                    passed++;
                }
                catch (Exception ex) when (ex is TargetInvocationException || ex is TargetException)
                {
                    failed++;

                    msg.AppendLine($"  Test {index}:");
                    // Zip pairs each parameter name with its argument and stops at the shorter
                    // sequence; for parameters (expected, actual) and the row {null, "1 == 2"}
                    // this prints "expected: null" and "actual: 1 == 2".
                    foreach (var arg in method.GetParameters().Select(e => e.Name)
                                              .Zip(args, (a, b) => $"    {a}: {(b?.ToString() ?? "null")}"))
                    {
                        msg.AppendLine(arg);
                    }
                    msg.AppendLine($"    Exception: {ex.ToString()}");
                }

                index++;
            }

            // A theory whose attributes yield no rows is reported as having no tests rather than
            // as passed.
            if (passed == 0 && failed == 0)
            {
                WriteColoredResult(ConsoleColor.DarkBlue, "No tests", " found.");
                return;
            }
            if (failed == 0)
            {
                WriteColoredResult(ConsoleColor.DarkGreen, "Passed", (passed == 1) ? $" {passed} test." : $" {passed} tests.");
            }
            else
            {
                var total = passed + failed;
                // One failure out of one row prints " 1 of 1 test."; two out of five prints " 2 of
                // 5 tests:", and the collected details follow in either case.
                WriteColoredResult(ConsoleColor.DarkRed, "Failed", total == 1 ? $" {failed} of {total} test." : $" {failed} of {total} tests:");
                Console.WriteLine(msg);
            }
        }
    }
}
