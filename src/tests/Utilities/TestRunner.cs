/*
 * Runs xUnit-attributed test methods by reflection, without the xUnit runner, and prints one
 * colored result line per method to the console. Run(Assembly) visits each defined type.
 * Run(TypeInfo) collects the type's declared Fact methods that are not theories and its Theory
 * methods, then runs all facts before all theories. Methods are invoked with a null target, so an
 * instance test method raises TargetException and is reported as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Xunit;
using Xunit.Sdk;

using Dyn;

namespace tests.Utilities
{
    [System.Diagnostics.DebuggerNonUserCode]
	internal static class TestRunner
	{
        private static void WriteColoredResult(ConsoleColor color, string text, string followup)
        {
            // The color is reset before and after the highlighted word, so only that word is
            // colored and the follow-up text and later output use the default color.
            Console.ResetColor();
            Console.ForegroundColor = color;
            Console.Write(text);

            Console.ResetColor();
            Console.Write(followup);
            Console.WriteLine();
        }

		public static void Run(Assembly assembly)
		{
            foreach (var info in assembly.DefinedTypes)
            {
                Run(info);
            }
		}
        
		public static void Run(Type type)
		{
            Guard.EnsureNotNull(nameof(type), type);
            Run(type.GetTypeInfo());
		}

		public static void Run(TypeInfo info)
		{
            Guard.EnsureNotNull(nameof(info), info);

            var factMethods = new List<Tuple<MethodInfo, FactAttribute>>();
            var theoryMethods = new List<Tuple<MethodInfo, TheoryAttribute>>();
            foreach (var method in info.DeclaredMethods)
            {
                // A Theory attribute also matches this Fact lookup because Theory derives from
                // Fact. That is why theories are excluded here and collected separately below.
                var factAttr = method.GetCustomAttribute<FactAttribute>(false);
                if (factAttr != null && !(factAttr is TheoryAttribute))
                {
                    factMethods.Add(Tuple.Create(method, factAttr));
                }

                var theoryAttr = method.GetCustomAttribute<TheoryAttribute>(false);
                if (theoryAttr != null)
                {
                    theoryMethods.Add(Tuple.Create(method, theoryAttr));
                }
            }

            foreach (var tuple in factMethods)
                RunFact(tuple.Item1, tuple.Item2);

            foreach (var tuple in theoryMethods)
                RunTheory(tuple.Item1, tuple.Item2);
		}

		private static void RunFact(MethodInfo method, FactAttribute fact)
		{
			Console.Write("Fact {0}.{1}: ", method.DeclaringType.Name, method.Name);

            var skip = method.GetCustomAttribute<FactAttribute>().Skip;
            // Any non-null Skip reason, even an empty one, marks the fact as skipped, and the
            // method is not invoked.
            if (skip != null)
            {
                WriteColoredResult(ConsoleColor.DarkYellow, "Skipped", ": " + fact.Skip + ".");
            }
            else
            {
                // Only reflection wrapper exceptions count as failures. An exception thrown by the
                // test body arrives as TargetInvocationException, and a null target for an
                // instance method gives TargetException. Other exceptions, such as a parameter
                // count mismatch, propagate out of Run.
                try
                {
                    method.Invoke(null, null);
                    WriteColoredResult(ConsoleColor.DarkGreen, "Passed", ".");
                }
                catch (Exception e) when (e is TargetInvocationException || e is TargetException)
                {
                    WriteColoredResult(ConsoleColor.DarkRed, "Failed", ".");
                }
            }
        }

		private static void RunTheory(MethodInfo method, TheoryAttribute theory)
		{
            Console.Write("Theory {0}.{1}: ", method.DeclaringType.Name, method.Name);

            if (theory.Skip != null)
            {
                WriteColoredResult(ConsoleColor.DarkYellow, "Skipped", ": " + theory.Skip + ".");
            }
            else
            {
                // all counts passing rows only and failures counts failing rows. caseId numbers
                // every row from 1 whatever its outcome.
                var all = 0;
                var failures = 0;
                var caseId = 1;

                var failedCase = new StringBuilder();
                // Rows from every data attribute on the method are joined in attribute order, and
                // each row is passed as the argument array.
                foreach (var data in method.GetCustomAttributes<DataAttribute>().SelectMany(e => e.GetData(method)))
                {
                    try
                    {
                        method.Invoke(null, data);
                        ++all;
                    }
                    catch (Exception exc) when (exc is TargetInvocationException || exc is TargetException)
                    {
                        ++failures;
                        failedCase.AppendLine($"  Test {caseId}:");
                        // Zip pairs parameter names with row values and stops at the shorter of
                        // the two. For example, parameters (a, b) with the row {1, null} print "a:
                        // 1" and "b: null".
                        foreach (var line in method.GetParameters()
                            .Select(e => e.Name)
                            .Zip(data, (a, b) => $"    {a}: {(b == null ? "null" : b.ToString())}")
                        )
                        {
                            failedCase.AppendLine(line);
                        }
                        failedCase.AppendLine($"    Exception: {exc.ToString()}");
                    }

                    ++caseId;
                }

                // A theory that yields no data rows is reported as having no tests rather than as
                // passed.
                if (all == 0 && failures == 0)
                {
                    WriteColoredResult(ConsoleColor.DarkBlue, "No tests", " found.");
                }
                else if (failures == 0)
                {
                    // For example, all = 1 prints "Passed 1 test." and all = 3 prints "Passed 3
                    // tests."
                    WriteColoredResult(ConsoleColor.DarkGreen, "Passed", string.Format(all == 1 ? " {0} test." : " {0} tests.", all));
                }
                else
                {
                    var totalTests = all + failures;
                    // For example, 1 failure and 2 passes print "Failed 1 of 3 tests:" followed by
                    // the collected details of each failed row.
                    WriteColoredResult(ConsoleColor.DarkRed, "Failed", string.Format(totalTests == 1 ? " {0} of {1} test." : " {0} of {1} tests:", failures, totalTests));
                    Console.WriteLine(failedCase);
                }
            }
		}
	}
}
