/*
 * Command-line driver that reads Dyn sources, tokenizes them, parses them into classes and applies
 * the inheritance transform. It can optionally print tokens, the AST, verification results and a
 * diagnostic summary. Every diagnostic flows through the State listener into a DiagnosticSummary,
 * which counts it and forwards non-None ones to the console printer. Verification builds a chain
 * of wrapped handlers that the weakest-precondition calculus calls for each request: each one
 * type-checks the expression, optionally asks the Z3 solver and reports failures. The exit code is
 * the negated error count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using cyvibex.console.Colored;

using Dyn;
using Dyn.Diagnostics;

using Dyn.Ast;
using Dyn.Lexer;

using Dyn.Parser;

using Dyn.VerficationConditions;

namespace cyvibex.console
{
    /// <summary>
    /// Function-composition helpers used to build the verification handler chain, plus tokenizing
    /// shortcuts.
    /// </summary>
    static class Utilities
    {
        /// <summary>
        /// Returns a function over a new input type whose body is outer, which receives the input
        /// together with the original source function and so decides whether and how to call it.
        /// For example, wrapping f: int-&gt;bool with (string s, inner) =&gt; inner(s.Length) gives
        /// a string-&gt;bool.
        /// </summary>
        public static Func<V, W> Wrap<T, U, V, W>(this Func<T, U> source, Func<V, Func<T, U>, W> outer)
        {
            return e => outer(e, source);
        }

        /// <summary>
        /// When condition is false the original function comes back unchanged and outer is never
        /// used.
        /// </summary>
        public static Func<T, U> ConditionalWrap<T, U>(this Func<T, U> source, bool condition, Func<T, Func<T, U>, U> outer)
        {
          if (condition)
            return e => outer(e, source);
          else
            return source;
        }

        public static IEnumerable<SyntaxToken> Tokenize(string fileName, string source)
        {
            var lexer = new DynLexer(fileName, source);
            // ToList runs the lexer to the end once, so the returned tokens can be enumerated
            // repeatedly and keep whatever end-of-stream token the lexer emits.
            return lexer.ToList();
        }

        public static IEnumerable<SyntaxToken> TokenizeWithoutEOS(string fileName, string source)
        {
            var lexer = new DynLexer(fileName, source);
            var result = lexer.ToList();
            // Drops end-of-stream tokens so several files can be joined into one stream, and
            // TokenizeInput appends a single one at the very end.
            result.RemoveAll(item => item.Kind == SyntaxKind.EndOfStreamKind);
            return result;
        }
    }

    static class Program
    {
        /// <summary>
        /// Parsed options plus shared run state: the file list, the text read for each file, and a
        /// relay event through which every pipeline stage reports diagnostics.
        /// </summary>
        public class State
        {
          public bool IsValid = true;
          public bool PrintColored = false;
          public bool PrintAst = false;
          public bool PrintConditions = false;
          public bool PrintFailedConditions = false;
          public bool RunVerification = false;
          public bool AskSolver = false;
          public bool PrintSummary = false;
          /// <summary>
          /// Holds the text after "--Z3=", which is passed unchanged to Z3Adapter, and stays empty
          /// when the option is absent.
          /// </summary>
          public string Z3 = "";
          public readonly List<string> Files = new List<string>();
          /// <summary>
          /// Maps each file name already read to its text, which also tells TokenizeInput which
          /// paths to skip when they repeat.
          /// </summary>
          public readonly Dictionary<string, string> FileContentMapper = new Dictionary<string, string>();
          
          public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;
          
          /// <summary>
          /// Raises DiagnosticInfo with the original sender. With no subscribers the diagnostic is
          /// dropped, so Run subscribes the summary before any stage can report.
          /// </summary>
          public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args)
          {
            var handler = DiagnosticInfo;
            if(handler != null)
              handler(sender, args);
          }
        }

        const string FileNameForConsoleIn = "stdin";
        internal static int Main(string[] args)
        {
            System.Console.ForegroundColor = ConsoleColor.White;
            var state = ParseArguments(args);
            // Run returns the error count, so a run with two errors exits with -2 and a clean run
            // exits with 0.
            if (state.IsValid)
                return -Run(state); //Use Return-Code as Debug Information
            
          System.Console.Out.WriteLine ("DEBUG: Invalid State");
          return 1;
        }
        
        public static State ParseArguments(string[] args) 
        {
          // The standard library path is added first, so its tokens come before those of any user
          // file.
          State result = new State();
          // this is a dependency of all other files
          result.Files.Add("lib/stdlib.dyn");
          foreach(var arg in args)
          {
            if (string.IsNullOrEmpty(arg))
              continue;//skip empty arguments
            // The prefix is matched case-insensitively and everything after its five characters is
            // kept, so "--z3=solver" sets Z3 to "solver".
            if(arg.StartsWith("--Z3=", StringComparison.OrdinalIgnoreCase))
            {
              result.Z3 = arg.Substring(5);
            } 
            else
            {
              switch (arg.ToUpperInvariant())
              {//Options are case-insenstive
                case "--COLORED": result.PrintColored = true; break;
                case "--AST": result.PrintAst = true; break;
                case "--SUMMARY": result.PrintSummary = true; break;
                // --VERIFY verifies and asks the solver, and --EXPLAIN also prints the conditions
                // that fail. --CONDITIONS prints every condition without asking the solver, so
                // each one counts as passing.
                case "--VERIFY":
                  result.RunVerification = true;
                  result.AskSolver = true;
                  break;
                case "--EXPLAIN":
                  result.RunVerification = true;
                  result.AskSolver = true;
                  result.PrintFailedConditions = true;
                  break;
                case "--CONDITIONS":
                  result.RunVerification = true;
                  result.PrintConditions = true;
                  break;
                // Unknown arguments, including misspelled options, become source file paths.
                default: result.Files.Add(arg); break;
              }
            }
          }
          return result;
        }        

        /// <summary>
        /// Order matters here: the summary is subscribed before tokenizing so that file-read errors
        /// are counted. The parser, the transformer and the verifier all report through the same
        /// State listener. Returns the number of Error diagnostics.
        /// </summary>
        public static int Run(State state)
        {
            var diagnostics = CreateDiagnostics(state);
            state.DiagnosticInfo += diagnostics.DiagnosticInfoListener;
            // Comments become assertions before parsing. The tokens are materialized once so that
            // the colored printer and the parser read the same list.
            var tokens = new List<SyntaxToken>(Compatibility.TransformCommentToAssertion(TokenizeInput(state)));
            if (state.PrintColored)
                ColoredFormatter.PrintTokenListHighlighted(tokens);
            
            var parser = new DynParser(tokens.GetEnumerator());
            parser.DiagnosticInfo += state.DiagnosticInfoListener;
            var classes = parser.ParseAll (p => p.ParseClass ()).ToList ();
            // The transformer receives the listener directly, and its output replaces the parsed
            // class list.
            classes = InheritanceTransformer.Transform(state.DiagnosticInfoListener, classes).ToList ();
            
            // An empty class list is reported as an error, which raises the exit code, but the run
            // continues.
            if (classes.Count == 0)
              state.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, Span.Empty, "No classes found.")));
            if (state.PrintAst)
            {
                var sb = new StringBuilder ();
                // Prints the AST by formatting each class back to source, joining the results with
                // blank lines and re-tokenizing that text under an empty file name for
                // highlighting.
                Dyn.Ast.Utilities.Join (sb, "\n\n", classes.Select (e => DynNodeFormatter.ToSource (e)));
                ColoredFormatter.PrintTokenListHighlighted (Utilities.Tokenize ("", sb.ToString ()));
            }
            
            if (state.RunVerification)
            {
                if (Verfication (state, classes))
                {
                    System.Console.ForegroundColor = ConsoleColor.Green;
                    System.Console.Out.Write ("Success: ");
                    System.Console.ForegroundColor = ConsoleColor.White;
                    System.Console.Out.WriteLine ("The Program satisfies its specification.");
                } 
                else
                {
                    System.Console.ForegroundColor = ConsoleColor.Red;
                    System.Console.Out.Write ("Failed: ");
                    System.Console.ForegroundColor = ConsoleColor.White;
                    System.Console.Out.Write ("The Program does ");
                    System.Console.ForegroundColor = ConsoleColor.Red;
                    System.Console.Out.Write ("NOT");
                    System.Console.ForegroundColor = ConsoleColor.White;
                    System.Console.Out.WriteLine (" satisfy its specification.");
                }
            }
            
            if (state.PrintSummary)
            {
                System.Console.Out.WriteLine("Summary:");
                System.Console.Out.WriteLine("\t{0,8} info(s)", diagnostics[DiagnosticSeverity.Information]);
                System.Console.Out.WriteLine("\t{0,8} warning(s)", diagnostics[DiagnosticSeverity.Warning]);
                System.Console.Out.WriteLine("\t{0,8} error(s)", diagnostics[DiagnosticSeverity.Error]);
            }
            // This count includes the errors raised for failed verification conditions and
            // unreadable files.
            return diagnostics[DiagnosticSeverity.Error];
        }

        /// <summary>
        /// For each source, reads a sibling file whose extension is replaced by ".theory.smt", so
        /// "lib/stdlib.dyn" looks for "lib/stdlib.theory.smt", and concatenates the results.
        /// Unreadable files are skipped silently, but the "; from" comment line is appended before
        /// the read and stays even when the read fails.
        /// </summary>
        private static string CollectPredicates(State state)
        {
          var builder = new StringBuilder();
          foreach(var sourceName in state.Files)
          {
            var theoryName = System.IO.Path.ChangeExtension(sourceName, ".theory.smt");
            try
            {
              builder.AppendFormat("\n; from {0}:\n", theoryName);
              builder.Append(File.ReadAllText(theoryName));
              System.Console.Out.WriteLine("Read Predicates from {0}:", theoryName);
            }
            catch(IOException)
            {
            }
          }
          return builder.ToString();
        }
        
        /// <summary>
        /// Creates the solver adapter and the condition generator, composes the per-condition
        /// handler and lets the calculus call it for each request. overall_result is captured by
        /// the closures and turns false at the first failed or untypeable condition.
        /// </summary>
        private static bool Verfication(State args, List<DynProgramClassNode> classes)
        {
            bool overall_result = true;
            
            string header = CollectPredicates(args);
            
            var solver = new Dyn.VerficationConditions.Z3Adapter(args.Z3, classes, header);
            solver.DiagnosticInfo += args.DiagnosticInfoListener;
            
            var predicates = new VerficationConditionGenerator(classes);
            predicates.DiagnosticInfo += args.DiagnosticInfoListener;
            
            // Without AskSolver every condition counts as proven. With it, a condition holds only
            // when the solver reports Unsatisfiable.
            Func<DynAssertionTypeInference.Result, bool> askSolver =
                r => args.AskSolver ? (solver.Run(r) == Z3Adapter.Z3Result.Unsatisfiable) : true;
            
            // Each Wrap puts a layer around the previous function, so the last one runs first. The
            // reporting layer calls the type-inference layer, which calls the printing layer,
            // which calls askSolver.
            Func<VerificationRequest, bool> handler =
            askSolver
                .Wrap((DynAssertionTypeInference.Result r, Func<DynAssertionTypeInference.Result, bool> inner) =>
                    {
                      var result = inner(r);
                      // Printing happens after the answer is known, which lets --EXPLAIN show only
                      // the conditions that failed.
                      if (args.PrintConditions || (args.PrintFailedConditions && !result)) 
                      {
                        System.Console.WriteLine("Assertion statement: {0}", DynNodeFormatter.ToSource(r.Expression));
                        System.Console.WriteLine("\tTransformed expression : {0}", DynNodeFormatter.ToSource(r.Expression));
                        foreach (var variable in r)
                        {
                          System.Console.WriteLine("\t\t\tVariable '{0}' is of type '{1}'", variable.Key, variable.Value);
                        }
                        if(args.AskSolver)
                        {
                          if(result)
                            System.Console.WriteLine("\tThis verification condition ({0}) is proven correct.", solver.RunID());
                          else
                            System.Console.WriteLine("\tThat verification condition ({0}) is proven incorrect.", solver.RunID());
                        }
                      }
                      return result;
                    })
                .Wrap((VerificationRequest vc, Func<DynAssertionTypeInference.Result, bool> inner) =>
                    {
                      // Type inference runs before the solver, and an invalid result fails the
                      // condition without calling the solver.
                      var result = DynAssertionTypeInference.Run(args.DiagnosticInfoListener, predicates.PredicateLookup, vc.Expression, vc.ClassName);
                      if (result.IsValid)
                      {
                          bool success = inner(result);
                          if (!success)
                            overall_result = false;
                          return success;
                      }
                      
                      System.Console.Out.WriteLine("Failure: Invalid Type Inference Result for Expression '{0}'.", DynNodeFormatter.ToSource(vc.Expression));
                      overall_result = false;
                      return false;
                    })
                .Wrap((VerificationRequest vc, Func<VerificationRequest, bool> e) => {
                        bool result = e(vc);
                        if (args.PrintConditions || (args.PrintFailedConditions && !result))
                        {
                          System.Console.WriteLine("VC Message: {0}", vc.Message);
                          System.Console.WriteLine("VC Location: {0}", vc.Expression.Location.ToString());
                        }
                        // Every failed condition, including one that failed type inference,
                        // becomes an Error diagnostic at the expression's location, which the
                        // summary counts toward the exit code.
                        if(!result)
                          args.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, vc.Expression.Location, vc.Message)));
                        return result;
                    });
            
            // The lambda defers to handler, so each verification request passes through the whole
            // chain.
            var calculus = new WeakestPreconditionCalculus(predicates, e =>handler(e));
            calculus.DiagnosticInfo += args.DiagnosticInfoListener;

            calculus.Verify(classes);
            
            return overall_result;
        }
        
        /// <summary>
        /// Builds the summary and attaches the console printer as its subscriber. The content
        /// lookup maps unknown names to an empty string.
        /// </summary>
        private static DiagnosticSummary CreateDiagnostics(State state)
        {
          var console = new ConsoleDiagnosticHandler(fileName => {
            string content;
            if (!state.FileContentMapper.TryGetValue(fileName, out content))
              content = string.Empty;
            return content;
          });
          var result = new DiagnosticSummary();
          result.DiagnosticInfo += console.DiagnosticInfoListener;
          return result;
        }
        
        static IEnumerable<SyntaxToken> TokenizeInput(State args)
        {
            if (args.Files.Count == 0)
            {
                // read from stdin. Indicate usage.
                Console.Error.WriteLine("Press ^D or ^Z to finish input.");
                // Reads until end of input and records the text under the name "stdin".
                var str = Console.In.ReadToEnd();
                args.FileContentMapper.Add(FileNameForConsoleIn, str);
                return Utilities.Tokenize(FileNameForConsoleIn, str);
            }

            var result = new List<SyntaxToken>();
            // need type information of primitives 
            foreach (var fn in args.Files)
            {
                // A path given twice is read once, so its classes are not defined twice.
                if (args.FileContentMapper.ContainsKey(fn))
                    continue;
                // A file that cannot be read is reported as an Error at its start and skipped, and
                // the remaining files are still read.
                try
                {
                    var contents = File.ReadAllText(fn);
                    args.FileContentMapper.Add(fn, contents);
                    result.AddRange(Utilities.TokenizeWithoutEOS(fn, contents));
                }
                catch (IOException io)
                {
                    args.DiagnosticInfoListener(null, new DiagnosticEventArgs(new DiagnosticInfo(DiagnosticSeverity.Error, new Span(fn, 0, 0, 0, 0), io.Message)));
                }
            }
            
            // A single end-of-stream token closes the combined stream after the tokens of all
            // files.
            result.Add(new SyntaxToken(SyntaxKind.EndOfStreamKind, Span.Empty));
            return result;
        }
    }
}
