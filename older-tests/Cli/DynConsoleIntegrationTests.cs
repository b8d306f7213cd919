/*
 * Runs the console program in-process on text fed as standard input and compares what it writes to
 * its output and error streams with expected text. RunConsole is the shared driver. It redirects
 * the console streams, parses newline-separated options into a Program.State, points the state at
 * a fixed Z3 executable, checks that the state is valid and runs it. The inline cases cover
 * running with no options and running with the --CONDITIONS/--VERIFY pair, where each printed
 * precondition or assertion check is followed by a solver result. Examples sends every sample
 * through the same driver with no expected text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using cyvibex.console;
using cyvibex.tests.Utilities;

using Xunit;

using Program = cyvibex.console.Program;

namespace tests.Cli {
	public static class DynConsoleIntegrationTests {
		
		#region NoOptions
		
		/// <summary>
		/// With no options, empty input gives the "No classes found" error, while a single empty
		/// class gives no output and no error beyond the input prompt.
		/// </summary>
		[Theory]
		[InlineData( "", "", ":0:0: Error: No classes found.\n" )]
		[InlineData( "\nclass Main { }\n", "", "" )]
		
		public static void NoOptions(string standardInput, string expectedOutput, string expectedError)
		{
			RunConsole(null, standardInput, expectedOutput, expectedError);
		}
		
		#endregion
		
		#region RunConsole

		/// <summary>
		/// In the first case, numeric's "ensures false" produces "true implies false"; the solver
		/// finds it satisfiable and the console reports the failed precondition as an error. In the
		/// last case, the method's second assertion is printed before its first, so expected checks
		/// follow the body backwards.
		/// </summary>
		[Theory]
		[InlineData("--CONDITIONS\n--VERIFY", "\nclass object { }\nclass numeric ensures false { method init() { @pred = null } }",
			"Assertion statement: true implies false\n" +
			"\tFailure message: precondition of method init must imply weakest precondition\n" +
			"\tTransformed expression : true implies false\n" +
			"\tThat statement is incorrect.\n",
			"z3.out:0:0: Information: Verification condition satisfiable.\n" +
			":0:0: Error: precondition of method init must imply weakest precondition\n")]
		
		[InlineData("--CONDITIONS\n--VERIFY", "\nclass object { }\nclass numeric { method init() { @pred = null } }\nclass main { method run() requires false { } }",
			"Assertion statement: true implies true\n" +
			"\tFailure message: precondition of method init must imply weakest precondition\n" +
			"\tTransformed expression : true implies true\n" +
			"\tThat statement is correct.\n" +
			"Assertion statement: false implies true\n" +
			"\tFailure message: precondition of method run must imply weakest precondition\n" +
			"\tTransformed expression : false implies true\n" +
			"\tThat statement is correct.\n",
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n" +
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n")]
		
		[InlineData("--CONDITIONS\n--VERIFY", "\nclass object { }\nclass numeric { method init() { @pred = null } }\nclass main { method run() { } }",
			"Assertion statement: true implies true\n" +
			"\tFailure message: precondition of method init must imply weakest precondition\n" +
			"\tTransformed expression : true implies true\n" +
			"\tThat statement is correct.\n" +
			"Assertion statement: true implies true\n" +
			"\tFailure message: precondition of method run must imply weakest precondition\n" +
			"\tTransformed expression : true implies true\n" +
			"\tThat statement is correct.\n",
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n" +
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n")]
		
		[InlineData("--CONDITIONS\n--VERIFY", "\nclass object { }\n\nclass numeric {\n    method init()\n    {\n        @pred = null\n    }\n}\n\nclass main {\n    method run()\n    {\n        a = null;\n        assert a == null;\n        b = null;\n        assert a == null and b == null\n    }\n}\n",
			"Assertion statement: true implies true\n" +
			"\tFailure message: precondition of method init must imply weakest precondition\n" +
			"\tTransformed expression : true implies true\n" +
			"\tThat statement is correct.\n" +
			"Assertion statement: a == null && b == null implies true\n" +
			"\tFailure message: Assertion too weak.\n" +
			"\tTransformed expression : a == null && b == null implies true\n" +
			"\t\t\tVariable 'a' is of type 'Object'\n" +
			"\t\t\tVariable 'b' is of type 'Object'\n" +
			"\tThat statement is correct.\n" +
			"Assertion statement: a == null implies true\n" +
			"\tFailure message: Assertion too weak.\n" +
			"\tTransformed expression : a == null implies true\n" +
			"\t\t\tVariable 'a' is of type 'Object'\n" +
			"\tThat statement is correct.\n" +
			"Assertion statement: true implies true\n" +
			"\tFailure message: precondition of method run must imply weakest precondition\n" +
			"\tTransformed expression : true implies true\n" +
			"\tThat statement is correct.\n",
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n" +
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n" +
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n" +
			"z3.out:0:0: Information: Verification condition unsatisfiable.\n")]
		
		public static void RunConsole(string args, string standardInput, string expectedOutput, string expectedError)
		{
			var output = new StringBuilder();
			var error = new StringBuilder();
			
			// Argument parsing and the run both happen inside the redirection scope, so the prompt
			// and all messages land in the two builders; they are compared only after the scope
			// ends.
			using (new ProcessSlim.ConsoleStreamsRedirector( standardInput, output, error )) {
				// Each line of args becomes one option, split on both CR and LF; null gives no
				// options at all, as NoOptions uses.
				Program.State state = Program.ParseArguments( ( args == null ? ProcessSlim.EMPTY_ARGS : args.Split( "\r\n".ToCharArray() ) ) );
				state.Z3 = "/mnt/private/install/z3-4.3.2.e8b04790cf20-x86-ubuntu-13.10/bin/z3";
				// An option set the parser rejects fails the test here, before anything runs.
				Assert.True(state.IsValid);
				
				Program.Run( state );
			}
			
			// A null expectation skips the comparison and only writes the captured text to the
			// debug output, so such runs fail only by exception or an invalid state. The
			// comparison keeps case but ignores line-ending and whitespace differences.
			if (expectedOutput != null)
				Assert.Equal(expectedOutput, output.ToString(), false, true, true );
			else
				Debug.WriteLine(output.ToString());
			
			// The console writes its input prompt to the error stream first, so every expected
			// error text is prefixed with it; an empty expectation therefore means the prompt
			// alone.
			if (expectedError != null)
				Assert.Equal("Press ^D or ^Z to finish input.\n" + expectedError, error.ToString(), false, true, true );
			else
				Debug.WriteLine(error.ToString());
		}
		
		/// <summary>
		/// Feeds the Examples theory through MemberData, which finds this field by name.
		/// </summary>
		public static readonly IEnumerable<object[]> EXAMPLES = SampleHelpers.Examples();
		
		[Theory]
		[MemberData("EXAMPLES")]
		public static void Examples(Sample input)
		{
			using (var reader = input.ToReader()) {
				RunConsole( "--CONDITIONS\n--VERIFY", reader.ReadToEnd(), null, null );
			}
		}
		#endregion
	}
}
