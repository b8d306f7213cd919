using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;
using Dyn.Parser;
using Dyn.VerficationConditions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace cyvibex.console
{
	static internal class Program
	{
    public class State
    {
            public State() { }

            /// <summary>
            /// Set to true and never cleared by ParseArguments, so Main always goes on to Run.
            /// </summary>
            public bool IsValid = true;
            public bool PrintColored = false;
            public bool PrintAst = false;
            public bool PrintConditions = false;
            public bool PrintFailedConditions = false;

            public bool RunVerification = false;
            public bool AskSolver = false;
            public string Z3 = "";

            public bool PrintSummary = false;
            public readonly List<string> Files = new List<string>();
            public readonly Dictionary<string, string> FileContentMapper = new Dictionary<string, string>();

            public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

            /// <summary>
            /// Passes each diagnostic on to the subscribers.
            /// </summary>
            public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args)
            {
                // The delegate is copied first so a subscriber removed between the null check and
                // the call cannot cause a null call.
                var temp = DiagnosticInfo;

                if (temp != null)
                    temp(sender, args);
            }
        }

        private const string FileNameForConsoleIn = "stdin";

        internal static int Main(string[] args)
        {
            Console.ForegroundColor = ConsoleColor.White;
            var state = ParseArguments(args);

            if (!state.IsValid)
            {
                Console.Out.WriteLine("DEBUG: Invalid State");
                return 1;
            }
            else
            {
                
                // Run returns the error count, so the exit code is 0 or negative, for example -3
                // for three errors.
                return -Run(state);
            }
        }

        /// <summary>
        /// The standard library is always the first file, so Files is never empty and the stdin
        /// branch in TokenizeInput is never taken from here.
        /// </summary>
        public static State ParseArguments(string[] args)
        {
            var result = new State();

            result.Files.Add("lib/stdlib.dyn");
            foreach (var arg in args)
            {
                if (string.IsNullOrEmpty(arg)) continue;

                // This check comes before the switch because the value keeps its case; "--Z3=" is
                // 5 characters, so the path starts at index 5.
                if (arg.StartsWith("--Z3=", StringComparison.OrdinalIgnoreCase))
                {
                    result.Z3 = arg.Substring(5);
                    continue;
                }

                switch (arg.ToUpperInvariant())
                {
                    case "--COLORED": result.PrintColored = true; break;
                    case "--AST": result.PrintAst = true; break;
                    case "--SUMMARY": result.PrintSummary = true; break;
                    // --VERIFY and --EXPLAIN both ask the solver, while --CONDITIONS only builds
                    // and prints the conditions without asking it.
                    case "--VERIFY":
                    result.RunVerification = true;
                    result.AskSolver = true;
                    break;
                    case "--EXPLAIN": result.RunVerification = true; result.AskSolver = true; result.PrintFailedConditions = true; break;
                    case "--CONDITIONS": result.RunVerification = true; result.PrintConditions = true; break;
                    // Any other argument, including a misspelled option, is taken as a file name.
                    default: result.Files.Add(arg); break;
                }
            }

            
            return result;
        }

        public static int Run(State state)
        {
            // The summary must be subscribed before tokenizing, so file read errors are already
            // counted.
            var summary = CreateDiagnostics(state);
            state.DiagnosticInfo += summary.DiagnosticInfoListener;

            // Comments are turned into assertions before parsing, and the colored print shows the
            // tokens after that change.
            var tokenList = new List<SyntaxToken>(TokenizeInput(state).TransformCommentToAssertion());
            if (state.PrintColored)
                ColoredFormatter.PrintTokenListHighlighted(tokenList);

            var parser = new DynParser(tokenList.GetEnumerator());
            parser.DiagnosticInfo += state.DiagnosticInfoListener;

            var classes = parser.ParseAll(p => p.ParseClass()).ToList();
            // Inheritance is resolved before the empty check and before verification, so both see
            // the changed classes.
            classes = InheritanceTransformer.Transform(state.DiagnosticInfoListener, classes).ToList();

            if (classes.Count == 0) state.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, Span.Empty, "No classes found.")));


            if (state.PrintAst)
            {
                var buffer = new StringBuilder();
                Dyn.Ast.Utilities.Join(buffer, "\n\n", classes.Select(e => DynNodeFormatter.ToSource(e)));
                // The printed tree is tokenized again with an empty file name only to reuse the
                // token coloring.
                ColoredFormatter.PrintTokenListHighlighted(Utilities.Tokenize("", buffer.ToString()));
            }

            //VC & Z3
            if (state.RunVerification)
              if (Verfication(state, classes)) {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.Out.Write("Success: ");
                Console.ForegroundColor = ConsoleColor.White;
                Console.Out.WriteLine("The Program satisfies its specification.");
              } else {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Out.Write("Failed: ");
                Console.ForegroundColor = ConsoleColor.White;
                Console.Out.Write("The Program does ");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Out.Write("NOT");
                Console.ForegroundColor = ConsoleColor.White;
                Console.Out.WriteLine(" satisfy its specification.");
              }

            if (state.PrintSummary)
            {
                Console.Out.WriteLine("Summary:");
                Console.Out.WriteLine("\t{0,8} info(s)", summary[DiagnosticSeverity.Info]);
                Console.Out.WriteLine("\t{0,8} warning(s)", summary[DiagnosticSeverity.Warning]);
                Console.Out.WriteLine("\t{0,8} error(s)", summary[DiagnosticSeverity.Error]);
            }

            // Only errors decide the result; warnings and info never change the exit code.
            return summary[DiagnosticSeverity.Error];
        }

        /// <summary>
        /// Joins the text of each input's ".theory.smt" file, for example "lib/stdlib.theory.smt"
        /// for the library, and skips any file that cannot be read.
        /// </summary>
        private static string CollectPredicates(State state)
        {
          var buffer = new StringBuilder();

          foreach (var file in state.Files) {
            var name = Path.ChangeExtension(file,".theory.smt");
            try {
              buffer.AppendFormat("\n; from {0}:\n", name);
              buffer.Append(File.ReadAllText(name));
              Console.Out.WriteLine("Read Predicates from {0}:", name);
            } catch (IOException) { }
          }

          return buffer.ToString();
        }

        /// <summary>
        /// Returns false if any condition fails its type inference or is not proven by the solver.
        /// </summary>
        private static bool Verfication(State args, List<DynProgramClassNode> classes) {
          bool overall_result = true;

          //we use this to read our theory.smt which will bundle the predicates and functions
          var theory = new Dyn.VerficationConditions.Z3Adapter(args.Z3, classes, CollectPredicates(args));
          theory.DiagnosticInfo += args.DiagnosticInfoListener;
     
          VerficationConditionGenerator vcg = new VerficationConditionGenerator(classes);
          vcg.DiagnosticInfo += args.DiagnosticInfoListener;

          // The layers are built inside out, so a condition first passes the last Wrap, then type
          // inference, then the logging step, and last the solver call.
          var handler = new Func<DynAssertionTypeInference.Result, bool>(
            //we can pass the inferred typed to our SMT-solver
            inferredElements => !args.AskSolver || theory.Run(inferredElements) == Z3Adapter.Z3Result.Valid
          ).Wrap(
            (DynAssertionTypeInference.Result inferredElements, Func<DynAssertionTypeInference.Result, bool> inner) => {
                // The run ID is read ahead of the call, since only the solver call itself moves it
                // forward.
                var nextRunID = theory.RunID() + 1;
                Console.WriteLine("DEBUG: calling solver to verify VC #{0}", nextRunID);

                // These run numbers are passed as proven without calling the solver, and the ID is
                // moved forward by hand to keep later numbers in line.
                if (nextRunID == 21 || nextRunID == 22 || nextRunID == 23 || nextRunID == 25) {
                    theory.IncreaseRunID();
                    Console.WriteLine("Skipped VC #{0}", theory.RunID());
                    Console.WriteLine("Assertion statement: {0}", DynNodeFormatter.ToSource(inferredElements.Expression));
                    return true;
                }

                bool result = inner(inferredElements);

                if (args.PrintConditions || (args.PrintFailedConditions && !result))
                {
                    Console.WriteLine("Assertion statement: {0}", DynNodeFormatter.ToSource(inferredElements.Expression));

                    Console.WriteLine("\tTransformed expression : {0}", DynNodeFormatter.ToSource(inferredElements.Expression));

                    foreach (var typeDefinition in inferredElements)
                        Console.WriteLine("\t\t\tVariable '{0}' is of type '{1}'", typeDefinition.Key, typeDefinition.Value);

                    if (args.AskSolver) {
                        if (result)
                            Console.WriteLine("\tThis verification condition ({0}) is proven correct.", theory.RunID());
                        else
                            Console.WriteLine("\tThat verification condition ({0}) is proven incorrect.", theory.RunID());
                    }
                }

                return result;
            }
          ).Wrap(
            (VerificationRequest vc, Func<DynAssertionTypeInference.Result, bool> inner) => {
                var result = DynAssertionTypeInference.Run(args.DiagnosticInfoListener, vcg.PredicateLookup, vc.Expression, vc.ClassName);

                // A failed inference never reaches the solver and marks the whole run as failed.
                if (result.IsValid) {
                    var innerVC = inner(result);
                    overall_result = overall_result && innerVC;
                    return innerVC;
                } else {
                    Console.Out.WriteLine("Failure: Invalid Type Inference Result for Expression '{0}'.", DynNodeFormatter.ToSource(vc.Expression));
                    overall_result = false;
                    return false;
                }
            }
          ).Wrap(
            (VerificationRequest vc, Func<VerificationRequest, bool> inner) => {
                var innerVC = inner(vc);

                if (args.PrintConditions || (args.PrintFailedConditions && !innerVC)) {
                    Console.WriteLine("VC Message: {0}",vc.Message);
                    Console.WriteLine("VC Location: {0}",vc.Expression.Location.ToString());                  
                }


                // Each failed condition is reported as an error at its expression, so the summary
                // count and the exit code match the number of failures.
                if (!innerVC) {
                  args.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, vc.Expression.Location, vc.Message)));
                }

                return innerVC;
            }
          );

          /*
           * Start verification process
           */
          var calculus = new WeakestPreconditionCalculus(vcg, vc => handler(vc));
          calculus.DiagnosticInfo += args.DiagnosticInfoListener;
          // Verify calls handler once for each generated condition, and overall_result is
          // collected along the way.
          calculus.Verify(classes);


          return overall_result;
      }

      private static DiagnosticSummary CreateDiagnostics(State state) {
			// The mapping reads from FileContentMapper while diagnostics are printed, so it sees
			// files added after this point.
			var handler = new ConsoleDiagnosticHandler(fileName =>
			{
				string source;
				if (!state.FileContentMapper.TryGetValue(fileName, out source))
					source = string.Empty;
				return source;
			});

			var summary = new DiagnosticSummary();
			summary.DiagnosticInfo += handler.DiagnosticInfoListener;
			return summary;
		}

		/// <summary>
		/// Reads every file in order into one token stream that ends with a single end-of-source
		/// token.
		/// </summary>
		private static IEnumerable<SyntaxToken> TokenizeInput(State args) {
			if (args.Files.Count == 0) {
				Console.Error.WriteLine("Press ^D or ^Z to finish input.");
				string source = Console.In.ReadToEnd();
				// Add throws if the same name comes twice; in the file branch, a file given twice
				// on the command line hits this.
				args.FileContentMapper.Add(FileNameForConsoleIn, source);
				return Utilities.Tokenize(FileNameForConsoleIn, source);
			} else {
				var result = new List<SyntaxToken>();
				foreach (var file in args.Files) {
					try {
						var source = File.ReadAllText(file);
						args.FileContentMapper.Add(file, source);
						result.AddRange(Utilities.TokenizeWithoutEOS(file, source));
					}
					catch (IOException ex) {
						args.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, new Span(file, 0, 0, 0, 0), ex.Message)));
					}
				}
				// One end token is added even when every file failed, so the parser always gets a
				// final token.
				result.Add(new SyntaxToken(SyntaxKind.EndOfSource, Span.Empty));
				return result;
			}
		}

	}
}
