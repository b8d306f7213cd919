namespace tests.Cli
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using Xunit;
  using cyvibex.console;
  using tests.Utilities;

  public static class DynConsoleIntegrationTests
  {
    /// <summary>
    /// Built once when the class is first used; MemberData reads this field by name.
    /// </summary>
    public static readonly IEnumerable<object[]> EXAMPLES = SampleHelpers.Examples();

    /// <summary>
    /// With empty input the tool reports that no classes were found; a single empty class produces
    /// no output at all.
    /// </summary>
    [Theory]
    [InlineData("", "", ":0:0: Error: No classes found.\n")]
    [InlineData("\nclass Main { }\n", "", "")]
    public static void Console1(string standardInput, string expectedOutput, string expectedError)
    {
      Console2(null, standardInput, expectedOutput, expectedError);
    }

    [Theory]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass object { }\nclass numeric ensures false { method init() { @pred = null } }",
      "Assertion statement: true implies false\n\tFailure message: precondition of method init must imply weakest precondition\n\tTransformed expression : true implies false\n\tThat statement is incorrect.\n",
      "z3.out:0:0: Information: Verification condition satisfiable.\n:0:0: Error: precondition of method init must imply weakest precondition\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass object { }\nclass numeric { method init() { @pred = null } }\nclass main { method run() requires false { } }",
      "Assertion statement: true implies true\n\tFailure message: precondition of method init must imply weakest precondition\n\tTransformed expression : true implies true\n\tThat statement is correct.\nAssertion statement: false implies true\n\tFailure message: precondition of method run must imply weakest precondition\n\tTransformed expression : false implies true\n\tThat statement is correct.\n",
      "z3.out:0:0: Information: Verification condition unsatisfiable.\nz3.out:0:0: Information: Verification condition unsatisfiable.\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass object { }\nclass numeric { method init() { @pred = null } }\nclass main { method run() { } }",
      "Assertion statement: true implies true\n\tFailure message: precondition of method init must imply weakest precondition\n\tTransformed expression : true implies true\n\tThat statement is correct.\nAssertion statement: true implies true\n\tFailure message: precondition of method run must imply weakest precondition\n\tTransformed expression : true implies true\n\tThat statement is correct.\n",
      "z3.out:0:0: Information: Verification condition unsatisfiable.\nz3.out:0:0: Information: Verification condition unsatisfiable.\n")]
    [InlineData("--CONDITIONS\n--VERIFY",
      "\nclass object { }\n\nclass numeric {\n    method init()\n    {\n        @pred = null\n    }\n}\n\nclass main {\n    method run()\n    {\n        a = null;\n        assert a == null;\n        b = null;\n        assert a == null and b == null\n    }\n}\n",
      "Assertion statement: true implies true\n\tFailure message: precondition of method init must imply weakest precondition\n\tTransformed expression : true implies true\n\tThat statement is correct.\nAssertion statement: a == null && b == null implies true\n\tFailure message: Assertion too weak.\n\tTransformed expression : a == null && b == null implies true\n\t\t\tVariable 'a' is of type 'Object'\n\t\t\tVariable 'b' is of type 'Object'\n\tThat statement is correct.\nAssertion statement: a == null implies true\n\tFailure message: Assertion too weak.\n\tTransformed expression : a == null implies true\n\t\t\tVariable 'a' is of type 'Object'\n\tThat statement is correct.\nAssertion statement: true implies true\n\tFailure message: precondition of method run must imply weakest precondition\n\tTransformed expression : true implies true\n\tThat statement is correct.\n",
      "z3.out:0:0: Information: Verification condition unsatisfiable.\nz3.out:0:0: Information: Verification condition unsatisfiable.\nz3.out:0:0: Information: Verification condition unsatisfiable.\nz3.out:0:0: Information: Verification condition unsatisfiable.\n")]
    public static void Console2(string args, string standardInput, string expectedOutput, string expectedError)
    {
      StringBuilder consoleOut = new StringBuilder();
      StringBuilder consoleError = new StringBuilder();
      // Standard input, output and error are redirected only inside this block, so Run must finish
      // before the captured text is read.
      using (new cyvibex.tests.Utilities.ProcessSlim.ConsoleStreamsRedirector(standardInput, consoleOut, consoleError))
      {
        // Arguments are newline-separated; splitting on both CR and LF leaves empty entries for
        // CRLF, which ParseArguments must accept.
        Program.State state = Program.ParseArguments(args == null ? cyvibex.tests.Utilities.ProcessSlim.EMPTY_ARGS : args.Split("\r\n".ToCharArray()));
        // The solver path is fixed, so these tests only run where Z3 is installed at exactly this
        // location.
        state.Z3 = "/mnt/private/install/z3-4.3.2.e8b04790cf20-x86-ubuntu-13.10/bin/z3";
        Assert.True(state.IsValid);
        Program.Run(state);
      }
      // A null expectation skips that check, which lets callers test only that the tool runs.
      if (expectedOutput != null)
      {
        // Comparison ignores line-ending and whitespace differences but stays case-sensitive.
        Assert.Equal(expectedOutput, consoleOut.ToString(), false, true, true);
      }
      if (expectedError != null)
      {
        // The tool always writes this input prompt to standard error before anything else, so it
        // is prepended to the expectation.
        Assert.Equal("Press ^D or ^Z to finish input.\n" + expectedError, consoleError.ToString(), false, true, true);
      }
    }

    [Theory]
    [MemberData("EXAMPLES")]
    public static void Examples(Sample input)
    {
      using (StreamReader fs = input.ToReader())
      {
        // Only checks that each example runs with valid arguments; its output is not compared.
        Console2(
          "--CONDITIONS\n--VERIFY",
          fs.ReadToEnd(), null, null);
      }
    }
  }
}
