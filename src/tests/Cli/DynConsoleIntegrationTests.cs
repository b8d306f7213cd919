/*
 * Drives the console program in-process and checks what it prints. RunConsole captures standard
 * output and error, turns the option string and program text into a command line, and runs the
 * parsed state against the configured Z3. Afterwards it compares only the trailing part of each
 * stream. NoOptions and the inline rows give exact tails, while Examples feeds whole samples with
 * no expectations. Every call with program text rewrites the fixed file input.dyn. xunit does not
 * run classes of the "z3" collection in parallel with one another, so these runs and those of the
 * other z3 classes never overlap.
 */
namespace tests.Cli
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using Xunit;
  using cyvibex.console;
  using tests.Utilities;

  [Collection("z3")]
  public static class DynConsoleIntegrationTests
  {
    /// <summary>
    /// Rows for the Examples theory, each holding one Sample; built once in the static initializer.
    /// </summary>
    public static readonly IEnumerable<object[]> EXAMPLES = SampleHelpers.Examples();

    /// <summary>
    /// The console always reads the standard library first; with no option, an empty program or a
    /// single empty class produces no output at all.
    /// </summary>
    [Theory]
    [InlineData("", "", "")]
    [InlineData("\nclass Main { }\n", "", "")]
    public static void NoOptions(string program, string expectedOutput, string expectedError)
    {
      // A null option string becomes the empty argument list. The program text is still written
      // out, even when empty, so the command line holds just input.dyn.
      RunConsole(null, program, expectedOutput, expectedError);
    }

    /// <summary>
    /// The standard library's own conditions come first, so a row expects the end of the output:
    /// the part that belongs to its program.
    /// </summary>
    [Theory]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass Main ensures false { method init() { @pred = null } }",
      "Assertion statement: true implies false\n\tTransformed expression : true implies false\n\tThat verification condition (35) is proven incorrect.\nVC Message: precondition of method Main.init must imply weakest precondition\nVC Location: 0:0\nFailed: The Program does NOT satisfy its specification.\n",
      "z3.out:0:0: Information: Verification condition invalid.\n:0:0: Error: precondition of method Main.init must imply weakest precondition\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass main { method run() requires false { } }",
      "Assertion statement: false implies true\n\tTransformed expression : false implies true\n\tThis verification condition (35) is proven correct.\nVC Message: precondition of method main.run must imply weakest precondition\nVC Location: 0:0\nSuccess: The Program satisfies its specification.\n",
      "z3.out:0:0: Information: Verification condition successfully verified.\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass main { method run() { } }",
      "Assertion statement: true implies true\n\tTransformed expression : true implies true\n\tThis verification condition (35) is proven correct.\nVC Message: precondition of method main.run must imply weakest precondition\nVC Location: 0:0\nSuccess: The Program satisfies its specification.\n",
      "z3.out:0:0: Information: Verification condition successfully verified.\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass main {\n    method run()\n    {\n        a = null;\n        assert a == null;\n        b = null;\n        assert a == null and b == null\n    }\n}\n",
      "Assertion statement: a == null && b == null implies true\n\tTransformed expression : a == null && b == null implies true\n\t\t\tVariable 'a' is of type 'Object'\n\t\t\tVariable 'b' is of type 'Object'\n\tThis verification condition (35) is proven correct.\nVC Message: Assertion too weak.\nVC Location: 0:0\nAssertion statement: a == null implies (a == null && null == null)\n\tTransformed expression : a == null implies (a == null && null == null)\n\t\t\tVariable 'a' is of type 'Object'\n\tThis verification condition (36) is proven correct.\nVC Message: Assertion too weak.\nVC Location: 0:0\nAssertion statement: true implies null == null\n\tTransformed expression : true implies null == null\n\tThis verification condition (37) is proven correct.\nVC Message: precondition of method main.run must imply weakest precondition\nVC Location: 0:0\nSuccess: The Program satisfies its specification.\n",
      "z3.out:0:0: Information: Verification condition successfully verified.\nz3.out:0:0: Information: Verification condition successfully verified.\nz3.out:0:0: Information: Verification condition successfully verified.\n")]
    [InlineData("--COLORED", "class Main { }", "class Main { }", "")]
    [InlineData("--COLORED", "class Main { }# x > 0\n", "class Main { } assert x > 0;", "")]
    [InlineData("--SUMMARY", "class Main { }", "Summary:\n\t0 info(s)\n\t0 warning(s)\n\t0 error(s)\n", "")]
    [InlineData("--EXPLAIN", "class Main { method init() ensures false { } }",
      "Read Predicates from lib/stdlib.theory.smt:\nAssertion statement: true implies false\n\tTransformed expression : true implies false\n\tThat verification condition (35) is proven incorrect.\nVC Message: precondition of method Main.init must imply weakest precondition\nVC Location: 0:0\nFailed: The Program does NOT satisfy its specification.\n",
      "z3.out:0:0: Information: Verification condition invalid.\n:0:0: Error: precondition of method Main.init must imply weakest precondition\n")]
    [InlineData("--VERIFY\nsamples/examples/counter.dyn", null,
      "Read Predicates from lib/stdlib.theory.smt:\nRead Predicates from samples/examples/counter.theory.smt:\nSuccess: The Program satisfies its specification.\n", null)]
    public static void RunConsole(string args, string program, string expectedOutput, string expectedError)
    {
      // Collect everything the console writes while the redirector below is active.
      StringBuilder consoleOut = new StringBuilder();
      StringBuilder consoleError = new StringBuilder();
      // The builders are read only after this block has disposed the redirector.
      using (new cyvibex.tests.Utilities.ProcessSlim.ConsoleStreamsRedirector(string.Empty, consoleOut, consoleError))
      {
        // Arguments are newline-separated; splitting on both CR and LF leaves empty entries for
        // CRLF, which ParseArguments must accept. The program is handed on as a file.
        var arguments = new List<string>(args == null ? cyvibex.tests.Utilities.ProcessSlim.EMPTY_ARGS : args.Split("\r\n".ToCharArray()));
        // A null program means any program path is already among the options. In the counter.dyn
        // row, "--VERIFY\nsamples/examples/counter.dyn" splits into two arguments and nothing is
        // written.
        if (program != null)
        {
          // Overwrites input.dyn in the current working directory on every call.
          File.WriteAllText(PROGRAM_FILE, program);
          arguments.Add(PROGRAM_FILE);
        }
        Program.State state = Program.ParseArguments(arguments.ToArray());
        // Assigned after parsing, so this solver path replaces whatever the arguments produced.
        state.Z3 = Constants.PATH_TO_Z3;
        // Run is reached only for a command line that ParseArguments accepted.
        Assert.True(state.IsValid);
        Program.Run(state);
      }
      // Output and error are checked independently; a null expectation skips that stream.
      AssertEndsWith(expectedOutput, consoleOut.ToString());
      AssertEndsWith(expectedError, consoleError.ToString());
    }

    /// <summary>
    /// Relative, so it resolves against the test process's working directory, like the sample paths
    /// in the rows.
    /// </summary>
    private const string PROGRAM_FILE = "input.dyn";

    /// <summary>
    /// Compares ignoring whitespace differences; an empty expectation means no output at all.
    /// </summary>
    private static void AssertEndsWith(string expected, string actual)
    {
      if (expected == null)
        return;
      // Example: an expected "" and an actual "\n" both reduce to "", which matches, while any
      // non-blank actual output fails.
      var tail = expected.NormalizeWhitespace().Trim();
      var all = actual.NormalizeWhitespace().Trim();
      // This branch is needed because an empty tail passes EndsWith for any output, so the empty
      // rows of NoOptions could otherwise never fail.
      if (tail.Length == 0)
        Assert.Equal(tail, all);
      else
        Assert.EndsWith(tail, all);
    }

    [Theory]
    [MemberData("EXAMPLES")]
    public static void Examples(Sample input)
    {
      // Each sample is read whole and checked with conditions and verification. It passes on any
      // output as long as the arguments are valid and nothing throws.
      using (StreamReader fs = input.ToReader())
      {
        RunConsole(
          "--CONDITIONS\n--VERIFY",
          fs.ReadToEnd(), null, null);
      }
    }
  }
}
