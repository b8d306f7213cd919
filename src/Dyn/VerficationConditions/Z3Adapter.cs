/*
 * Checks verification conditions with an external SMT solver. The constructor builds an SMT-LIB 2
 * preamble once, declaring object and class sorts, one constant per class and per distinct
 * instance variable name, and the given predicate text. Each Run starts the solver at the given
 * path with -smt2 -in, writes the preamble plus declarations for the condition's typed variables
 * and the negated condition, and reads the first output line. An unsat answer means the condition
 * holds, sat means a counterexample exists, and any other answer or an exception yields Invalid;
 * scripts, results and errors go out through the DiagnosticInfo event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;
using System.Collections.Generic;
using System.Linq;

namespace Dyn.VerficationConditions
{
    public sealed class Z3Adapter
    {
        /// <summary>
        /// Invalid means no usable solver answer, not an invalid condition; a failed condition
        /// comes back as Satisfiable, because the solver found a model of its negation.
        /// </summary>
        public enum Z3Result
        {
            Invalid,

            Satisfiable,

            Unsatisfiable,
        }

        private readonly string _filePath;
        private readonly string _preamble;

        /// <summary>
        /// Incremented at the start of each Run, so the first run has id 1 and RunID returns 0
        /// before any run.
        /// </summary>
        private int _run_id;

        /// <summary>
        /// The preamble is fixed here, so the classes and predicates must be complete before
        /// construction; every later run reuses it unchanged.
        /// </summary>
        public Z3Adapter(string filePath, IEnumerable<DynProgramClassNode> context, string predicates)
        {
            Guard.EnsureNotNull("filePath", filePath);
            Guard.EnsureNotNull("context", context);

            _filePath = filePath;
            _preamble = BuildPreamble(context, predicates);

            _run_id = 0;
        }

        public int RunID()
        {
            return _run_id;
        }

        private static string BuildPreamble(IEnumerable<DynProgramClassNode> context, string predicates)
        {
            var ret = new StringBuilder();
            // The Obj and Class sorts and the class function are declared before
            // GenerateClassSection, whose constants use the Class sort.
            ret.AppendLine("(set-option :produce-unsat-cores true)\n(set-option :produce-models true)\n;(set-option :produce-proofs true)\n\n; --------------- Basic Definitions -------------------\n\n(declare-sort Obj 0)\n\n(declare-const Null Obj)\n\n; --------------- Classes -------------------\n\n(declare-sort Class 0)\n\n(declare-fun class(Obj) Class)");

            GenerateClassSection(ret, context);

            // Null's class is tied to class_nullclass, which has to be among the class constants
            // declared above for the solver to accept this line.
            ret.AppendLine("(assert (= (class Null) class_nullclass))");
            ret.AppendLine("\n; --------------- Instance variables -------------------\n\n(declare-sort IVar 0)\n");
            GenerateInstanceVariableSection(ret, context);


            ret.AppendLine("\n(declare-fun inst_ref(Obj IVar) Obj)\n(declare-const this Obj)\n\n; --------------- Predicates -------------------------------\n");
            // The predicate text is inserted verbatim after the instance-variable declarations, so
            // it can refer to Obj, Class, IVar, inst_ref and this.
            ret.AppendLine(predicates);
            ret.AppendLine("\n; --------------- Contextual Information -------------------\n\n(declare-const lv_true Bool)\n(declare-const lv_false Bool)\n\n(assert (= lv_true true))\n(assert (= lv_false false))\n\n; TODO: local program variables\n");

            return ret.ToString();
        }

        /// <summary>
        /// Declares one Class constant per class, then asserts them pairwise distinct in a single
        /// statement: for two classes with symbols a and b the output ends with (assert (distinct a
        /// b)); with no classes the assertion is left out.
        /// </summary>
        private static void GenerateClassSection(StringBuilder builder, IEnumerable<DynProgramClassNode> context)
        {
            var buf = new StringBuilder();
            foreach (var cls in context)
            {
                var clsName = DynAssertionSmtLibFormatter.ToSymbol(cls);
                builder.AppendLine("(declare-const " + clsName + " Class)");
                buf.Append(' ').Append(clsName);
            }

            if (buf.Length > 0)
            {
                builder.Append("(assert (distinct");
                builder.Append(buf.ToString());
                builder.AppendLine("))");
            }
        }

        private static void GenerateInstanceVariableSection(StringBuilder builder, IEnumerable<DynProgramClassNode> context)
        {
            var buf = new StringBuilder();
            // Distinct makes a field name shared by several classes declare one constant, since
            // declaring the same constant twice is an SMT error.
            foreach (var ivarName in context.SelectMany(n => DynProgramInstanceVariableVisitor.Visit(n)).Distinct())
            {
                var ivarSmtName = DynAssertionSmtLibFormatter.ToSymbolInstanceVariableName(ivarName);
                builder.AppendLine("(declare-const " + ivarSmtName + " IVar)");
                buf.Append(' ').Append(ivarSmtName);
            }

            if (buf.Length > 0)
            {
                builder.Append("(assert (distinct");
                builder.Append(buf.ToString());
                builder.AppendLine("))");
            }
        }

        public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

        private void OnDiagnosticInfo(DiagnosticSeverity level, Span span, string message)
        {
            var handler = DiagnosticInfo;
            if (handler != null)
                handler(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
        }

        public Z3Result Run(DynAssertionTypeInference.Result annotatedExpression)
        {
            _run_id = _run_id + 1;

            try
            {
                using (var process = new Process())
                {
                    process.StartInfo.FileName = _filePath;
                    // -smt2 makes the solver read SMT-LIB 2, and -in makes it take the script from
                    // standard input.
                    process.StartInfo.Arguments = "-smt2 -in";

                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;


                    // .NET requires UseShellExecute to be false for stream redirection; standard
                    // error is not redirected, so solver messages written there never reach
                    // ReadOutput.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;

                    if (!process.Start())
                    {
                        OnDiagnosticInfo(DiagnosticSeverity.Error, Span.Empty, "Cannot start z3.");
                        return Z3Result.Invalid;
                    }

                    // A copy of the same input goes to a file in the temporary folder, one per run
                    // id, for later inspection.
                    using (var wtr = new StreamWriter(Path.Combine(Path.GetTempPath(), "z3-" + _run_id + ".smt")))
                        WriteInput(wtr, annotatedExpression);

                    WriteInput(process.StandardInput, annotatedExpression);
                    // Closing standard input marks the end of the script so the solver finishes
                    // and exits, which WaitForExit below depends on.
                    process.StandardInput.Dispose();

                    // Reading before WaitForExit keeps a full output pipe from blocking the solver
                    // while this thread waits on it.
                    var ret = ReadOutput(process.StandardOutput);

                    process.WaitForExit();

                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as the executable not being found or a broken pipe, is
                // reported as an error and ends in Invalid.
                OnDiagnosticInfo(DiagnosticSeverity.Error, Span.Empty, "z3 process exception: " + ex.Message);
            }

            return Z3Result.Invalid;
        }

        /// <summary>
        /// Rebuilds the whole script from the preamble on each call; Run calls it twice, for the
        /// temp file and for the solver, so the script is reported twice through DiagnosticInfo.
        /// </summary>
        private void WriteInput(StreamWriter writer, DynAssertionTypeInference.Result annotatedExpression)
        {
            var builder = new StringBuilder(_preamble);
            builder.AppendLine("\n; --------------- Contextual Information -------------------");
            builder.AppendLine("(declare-const pv_self Obj)");
            // pv_self is constrained to the class named in the result, whose name is appended raw
            // after the class_ prefix.
            builder.Append("(assert (= (class pv_self) class_");
            builder.Append(annotatedExpression.ClassName);
            builder.AppendLine("))");
            builder.AppendLine("\n; --------------- Verification Condition -------------------");
            // Each key/value pair of the result becomes a constant declaration of the mapped SMT
            // type.
            foreach (var kvp in annotatedExpression)
            {
                builder.AppendFormat("(declare-const {0} {1})\n", DynAssertionSmtLibFormatter.ToSymbol(kvp.Key), DynAssertionSmtLibFormatter.ToSymbolType(kvp.Value));
            }

            builder.AppendLine("\n\n");

            // The condition is valid exactly when its negation is unsatisfiable, which is why an
            // unsat answer counts as verified.
            builder.AppendFormat("(assert (not {0}))\n", DynAssertionSmtLibFormatter.Visit(annotatedExpression.Expression));

            builder.AppendLine("\n; --------------- Verify -------------------\n(check-sat)");

            // Severity None carries the script itself, with a span covering its full length.
            OnDiagnosticInfo(DiagnosticSeverity.None, new Span("z3.in", 0, 0, 0, builder.Length), builder.ToString());
            writer.Write(builder.ToString());
        }

        private Z3Result ReadOutput(StreamReader reader)
        {
            // Only the first line decides the result; trailing whitespace such as a carriage
            // return is trimmed, and an empty stream gives null, which falls through to the error
            // branch.
            var result = reader.ReadLine()?.TrimEnd();

            var span = new Span("z3.out", 0, 0, 0, 0);

            if (StringComparer.Ordinal.Equals("sat", result))
            {
                OnDiagnosticInfo(DiagnosticSeverity.Information, span, "Verification condition invalid.");
                return Z3Result.Satisfiable;
            }

            if (StringComparer.Ordinal.Equals("unsat", result))
            {
                OnDiagnosticInfo(DiagnosticSeverity.Information, span, "Verification condition successfully verified.");
                return Z3Result.Unsatisfiable;
            }

            // For any other answer the rest of the output is appended to the error message.
            var error = reader.ReadToEnd();
            OnDiagnosticInfo(DiagnosticSeverity.Error, span, "Verification failed: " + result + error ?? "Nothing");
            return Z3Result.Invalid;
        }
    }
}
