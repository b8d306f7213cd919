/*
 * Turns the Dyn syntax trees back into source text: assertions, program statements and
 * expressions, rename and method declarations, whole classes and Hoare triples. Each public
 * ToSource checks its argument and then calls a private Visit method. The Visit methods all write
 * into one shared StringBuilder that is passed from call to call and returned. Two values travel
 * with each call. A depth counts indentation levels, and a multiLine flag chooses between line
 * breaks and single spaces. Operator nesting is controlled by a context precedence: a node whose
 * own precedence is lower than the context gets parentheses. Program expressions are first tested
 * against literal encodings (numeral chains, character chains, operator method calls), so they
 * print as literals or infix operators instead of raw calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Dyn.Lexer;

namespace Dyn.Ast
{

    public static class DynNodeFormatter
    {
        /// <summary>
        /// One indentation unit, which Indent appends once per depth level, so depth 2 gives six
        /// spaces.
        /// </summary>
        const string DEFAULT_INDENTATION = "   ";
        /// <summary>
        /// Keyword and method-name tests use this comparer, so they are case-sensitive and do not
        /// depend on culture.
        /// </summary>
        static readonly StringComparer Ordinal = StringComparer.Ordinal;

        /// <summary>
        /// Folds the elements into the builder. The delimiter runs before every element except the
        /// first, so a, b, c gives a, delim, b, delim, c. An empty source returns the builder
        /// untouched. Callers that want a separator before the first element must write it
        /// themselves.
        /// </summary>
        private static StringBuilder VisitEnumerable<TType>(IEnumerable<TType> source, StringBuilder state, Func<StringBuilder, StringBuilder> delimeter, Func<StringBuilder, TType, StringBuilder> function)
        {
            bool delimiterDone = false;
            foreach (var i in source)
            {
                if (delimiterDone)
                    state = delimeter(state);
                state = function(state, i);
                delimiterDone = true;
            }
            return state;
        }

        /// <summary>
        /// Same fold as the simpler overload, but depth and multiLine are passed to both callbacks.
        /// A null delimiter is allowed, and then the elements are simply joined with nothing
        /// between them.
        /// </summary>
        private static StringBuilder VisitEnumerable<TType>(IEnumerable<TType> source, StringBuilder state, int depth, bool multiLine, Func<StringBuilder, int, bool, StringBuilder> delimeter, Func<StringBuilder, TType, int, bool, StringBuilder> function)
        {
            bool delimiterDone = false;
            foreach (var i in source)
            {
                if (delimiterDone && delimeter != null)
                    state = delimeter(state, depth, multiLine);
                state = function(state, i, depth, multiLine);
                delimiterDone = true;
            }
            return state;
        }

        /// <summary>
        /// Appends DEFAULT_INDENTATION depth times. A depth of zero or less appends nothing.
        /// </summary>
        static StringBuilder Indent(this StringBuilder builder, int depth)
        {
            for (int i = 0; i < depth; i++)
                builder.Append(DEFAULT_INDENTATION);
            return builder;
        }

        /// <summary>
        /// Starts with context precedence 0, so the outermost node is parenthesized only if its own
        /// precedence is below zero.
        /// </summary>
        public static string ToSource(this DynAssertionExpressionNode node)
        {
            Guard.EnsureNotNull("node", node);
            return VisitAssertionExpression(new StringBuilder(), node, 0).ToString();
        }

        /// <summary>
        /// Precedence-0 overload, used where keywords, brackets or commas already mark the
        /// subexpression's bounds: if-branches, predicate arguments, contract bodies and Hoare
        /// conditions. Its two-parameter shape also lets it be passed as the callback of the
        /// simpler VisitEnumerable.
        /// </summary>
        static StringBuilder VisitAssertionExpression(StringBuilder builder, DynAssertionExpressionNode node)
        {
            return VisitAssertionExpression(builder, node, 0);
        }

        /// <summary>
        /// Literals, variables, predicates and if-then-else are written directly and never get
        /// parentheses. Every other kind goes to the default branch. There the node's own
        /// precedence is compared with the context precedence given by the parent. Example: if
        /// Addition ranks below Multiplication, an Addition that is the left operand of a
        /// Multiplication is visited with the Multiplication's precedence and prints as (a + b) *
        /// c.
        /// </summary>
        static StringBuilder VisitAssertionExpression(StringBuilder builder, DynAssertionExpressionNode node, int precedence)
        {
            switch (node.Kind)
            {
                // The string value is written between double quotes exactly as stored.
                case DynAssertionExpressionNode.NodeKind.String: return builder.Append('"').Append(((DynAssertionStringNode)node).Value).Append('"');
                case DynAssertionExpressionNode.NodeKind.Numeric: return builder.Append(((DynAssertionNumericNode)node).Value);
                // The keywords if, then, else and end enclose every part, so none of the three
                // parts needs a context precedence.
                case DynAssertionExpressionNode.NodeKind.IfThenElse: {
                                                                         var ite = (DynAssertionIfThenElseNode)node;
                                                                         builder.Append("if ");
                                                                         builder = VisitAssertionExpression(builder, ite.Condition).Append(" then ");
                                                                         builder = VisitAssertionExpression(builder, ite.TrueBranch).Append(" else ");
                                                                         builder = VisitAssertionExpression(builder, ite.FalseBranch).Append(" end");
                                                                         return builder;
                                                                     }
                case DynAssertionExpressionNode.NodeKind.ProgramVariable: return builder.Append(((DynAssertionVariableNode)node).Name);
                // Assertion variables get a leading apostrophe, so x prints as 'x. The names true
                // and false print bare and read as boolean literals.
                case DynAssertionExpressionNode.NodeKind.AssertionVariable: {
                                                                                var assertionVariableNode = ((DynAssertionVariableNode)node);
                                                                                var name = assertionVariableNode.Name;
                                                                                return Ordinal.Equals("true", name) || Ordinal.Equals("false", name) ?
                                                                                    builder.Append(assertionVariableNode.Name) :
                                                                                    builder.Append('\'').Append(assertionVariableNode.Name);
                                                                            }
                case DynAssertionExpressionNode.NodeKind.Predicate:
                    {
                        var pred = ((DynAssertionPredicateNode)node);
                        builder = builder.Append(pred.Name).Append('(');
                        // The method group binds to the two-parameter overload, so each argument
                        // is printed at precedence 0 between the commas.
                        builder = VisitEnumerable(pred.Arguments, builder, b => b.Append(", "), VisitAssertionExpression);
                        builder = builder.Append(')');
                        return builder;
                    }
                default:
                    {
                        // Parentheses are decided once here, before the inner switch, so every
                        // operator case below is wrapped the same way.
                        var requiresParen = OperatorTranslation.AssertionPrecedence(node.Kind) < precedence;
                        if (requiresParen)
                            builder = builder.Append('(');
                        switch (node.Kind)
                        {
                            // The last argument says whether the operator groups to the left.
                            // Every binary assertion operator passes true except Equality.
                            case DynAssertionExpressionNode.NodeKind.Addition: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " + ", true); break;
                            case DynAssertionExpressionNode.NodeKind.And: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " && ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Division: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " / ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Equality: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " == ", false); break;
                            case DynAssertionExpressionNode.NodeKind.GreaterThan: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " > ", true); break;
                            case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " >= ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Implies: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " implies ", true); break;
                            case DynAssertionExpressionNode.NodeKind.LessThan: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " < ", true); break;
                            case DynAssertionExpressionNode.NodeKind.LessThanOrEqual: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " <= ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Modulus: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " % ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Multiplication: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " * ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Negate: builder = VisitAssertionUnary(builder, (DynAssertionUnaryNode)node, "!"); break;
                            case DynAssertionExpressionNode.NodeKind.Or: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " || ", true); break;
                            case DynAssertionExpressionNode.NodeKind.Subtraction: builder = VisitAssertionBinary(builder, (DynAssertionBinaryNode)node, " - ", true); break;
                            case DynAssertionExpressionNode.NodeKind.String: builder = builder.Append('"').Append(((DynAssertionStringNode)node).Value).Append('"'); break;
                            case DynAssertionExpressionNode.NodeKind.Numeric: builder = builder.Append(((DynAssertionNumericNode)node).Value); break;
                            // Both quantifier kinds share VisitAssertionQuantifier and differ only
                            // in their leading keyword.
                            case DynAssertionExpressionNode.NodeKind.Universal: builder = VisitAssertionQuantifier(builder, (DynAssertionQuantifierNode)node, "forall "); break;
                            case DynAssertionExpressionNode.NodeKind.Existential: builder = VisitAssertionQuantifier(builder, (DynAssertionQuantifierNode)node, "exists "); break;
                            case DynAssertionExpressionNode.NodeKind.TypeCheck: {
                                                                                    var typeCheck = (DynAssertionTypeCheckNode)node;
                                                                                    // The checked expression is visited at the type
                                                                                    // check's own precedence, then followed by " in {"
                                                                                    // and the type names joined with ", ". Example: x in
                                                                                    // {A, B}.
                                                                                    builder = VisitAssertionExpression(builder, typeCheck.Expression, OperatorTranslation.AssertionPrecedence(node.Kind))
                                                                                        .Append(" in {");
                                                                                    builder = Utilities.Join(builder, ", ", typeCheck.TypeSet);
                                                                                    builder = builder.Append('}');
                                                                                    break;
                                                                                }
                            case DynAssertionExpressionNode.NodeKind.IfThenElse: {
                                                                                     var ite = (DynAssertionIfThenElseNode)node;
                                                                                     builder.Append("if ");
                                                                                     builder = VisitAssertionExpression(builder, ite.Condition).Append(" then ");
                                                                                     builder = VisitAssertionExpression(builder, ite.TrueBranch).Append(" else ");
                                                                                     builder = VisitAssertionExpression(builder, ite.FalseBranch).Append(" end");
                                                                                     break;
                                                                                 }
                            case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                                                           {
                                                               var instanceVariableNode = (DynAssertionInstanceVariableNode)node;
                                                               // The target expression is visited at the
                                                               // instance-variable node's precedence, then followed
                                                               // by ".@" and the field name. Example: x.@f.
                                                               builder = VisitAssertionExpression(
                                                                   builder, instanceVariableNode.Expression, OperatorTranslation.AssertionPrecedence(node.Kind))
                                                                   .Append(".@")
                                                                   .Append(instanceVariableNode.Name);
                                                               break;
                                                           }
                            case DynAssertionExpressionNode.NodeKind.Predicate:
                                                           {
                                                               var pred = ((DynAssertionPredicateNode)node);
                                                               builder = builder.Append(pred.Name).Append('(');
                                                               builder = VisitEnumerable(pred.Arguments, builder, b => b.Append(", "), VisitAssertionExpression);
                                                               builder = builder.Append(')');
                                                               break;
                                                           }
                            // Any kind not handled above throws, so a newly added assertion kind
                            // fails loudly here until it is given a case.
                            default: throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
                        }
                        if (requiresParen)
                            builder.Append(')');
                        return builder;
                    }
            }
        }

        /// <summary>
        /// Writes the keyword, the bound variable with an apostrophe, " : ", its type and ". ",
        /// giving for example forall 'x : T. body. The body is visited at the quantifier's own
        /// precedence, so a body of lower precedence is wrapped in parentheses.
        /// </summary>
        static StringBuilder VisitAssertionQuantifier(StringBuilder builder, DynAssertionQuantifierNode node, string text)
        {
            builder.Append(text).Append('\'').Append(node.Variable).Append(" : ").Append(node.Type).Append(". ");
            return VisitAssertionExpression(builder, node.Expression, OperatorTranslation.AssertionPrecedence(node.Kind));
        }

        /// <summary>
        /// For a left-grouping operator the left operand gets the node's precedence p and the right
        /// operand gets p + 1. An equal-precedence operator on the right is therefore
        /// parenthesized: a - (b - c) keeps its parentheses, while (a - b) - c prints as a - b - c.
        /// When leftAssoc is false the two are swapped, so the left operand gets p + 1.
        /// </summary>
        static StringBuilder VisitAssertionBinary(StringBuilder builder, DynAssertionBinaryNode node, string op, bool leftAssoc)
        {
            var precedence = OperatorTranslation.AssertionPrecedence(node.Kind);
            VisitAssertionExpression(
                builder, node.First, precedence + (leftAssoc ? 0 : 1)).Append(op);
            return VisitAssertionExpression(builder, node.Second,
                precedence + (!leftAssoc ? 0 : 1));
        }

        /// <summary>
        /// The operand's context is one below the operator's precedence p. An operand of precedence
        /// p or p - 1 prints bare, so nested negations come out as !!a, and only operands below p -
        /// 1 get parentheses.
        /// </summary>
        static StringBuilder VisitAssertionUnary(StringBuilder builder, DynAssertionUnaryNode node, string op)
        {
            builder.Append(op);
            return VisitAssertionExpression(
                builder, node.Expression, OperatorTranslation.AssertionPrecedence(node.Kind) - 1);
        }

        /// <summary>
        /// With multiline set, writes a line break and then indentation for depth. Otherwise writes
        /// a single space. This is what lets the same visitors produce either block layout or
        /// one-line text.
        /// </summary>
        static StringBuilder LinebreakDelimeter(StringBuilder builder, int depth, bool multiline)
        {
            return multiline
                ? Indent(builder.AppendLine(), depth)
                : builder.Append(' ');
        }

        /// <summary>
        /// Ignores depth and multiline. The unused parameters only make it fit the delimiter
        /// callback of VisitEnumerable.
        /// </summary>
        static StringBuilder CommaDelimeter(StringBuilder builder, int depth, bool multiline)
        {
            return builder.Append(", ");
        }

        /// <summary>
        /// Classes are always printed multi-line. The layout is the header, class contracts each on
        /// its own line at depth 1, then a brace block holding renames and then methods, indented
        /// one level. With no renames and no methods the block comes out as an opening brace line
        /// and a closing brace line.
        /// </summary>
        public static string ToSource(this DynProgramClassNode node)
        {
            Guard.EnsureNotNull("node", node);
            var builder = new StringBuilder();
            builder.Append("class ").Append(node.Name);
            bool multiline = true;
            // The inheritance clause is left out when the parent is "object".
            if (!Ordinal.Equals(node.Parent, "object"))
                builder.Append(" < ").Append(node.Parent);
            if (node.Contracts.Count > 0)
            {
                // VisitEnumerable writes delimiters only between elements, so the line break and
                // indent before the first contract are written here.
                builder = LinebreakDelimeter(builder, 1, multiline);
                VisitEnumerable(node.Contracts, builder, 1, multiline, LinebreakDelimeter, VisitProgramStatement);
            }
            // Ends the header or contract lines, so the opening brace starts at column zero.
            builder.AppendLine();
            builder.Append("{");
            if (node.Renames.Count > 0)
            {
                builder = LinebreakDelimeter(builder, 1, multiline);
                VisitEnumerable(node.Renames, builder, 1, multiline, LinebreakDelimeter, VisitRenameDeclaration);
                // Ends the last rename line. The leading delimiter of the methods group then adds
                // another newline, which leaves a blank indented line between renames and methods.
                builder.AppendLine();
            }
            if (node.Methods.Count > 0)
            {
                builder = LinebreakDelimeter(builder, 1, multiline);
                VisitEnumerable(node.Methods, builder, 1, multiline, LinebreakDelimeter, VisitMethodDeclaration);
                builder.AppendLine();
            }
            builder.AppendLine("}");
            return builder.ToString();
        }

        public static string ToSource(this DynProgramRenameDeclarationNode node)
        {
            Guard.EnsureNotNull("node", node);
            // The standalone entry points start at depth 0 in multi-line mode.
            return VisitRenameDeclaration(new StringBuilder(), node, 0, true).ToString();
        }

        public static string ToSource(this DynProgramMethodDeclarationNode node)
        {
            Guard.EnsureNotNull("node", node);
            return VisitMethodDeclaration(new StringBuilder(), node, 0, true).ToString();
        }

        public static string ToSource(this DynProgramStatementNode node)
        {
            Guard.EnsureNotNull("node", node);
            return VisitProgramStatement(new StringBuilder(), node, 0, true).ToString();
        }

        public static string ToSource(this DynProgramContractDeclarationNode node)
        {
            Guard.EnsureNotNull("node", node);
            var builder = new StringBuilder();
            // A contract declaration is a statement node, so it reuses VisitProgramStatement,
            // which writes its keyword and then its assertion.
            VisitProgramStatement(builder, node, 0, true);
            return builder.ToString();
        }

        /// <summary>
        /// Writes rename From To on one line. Depth and multiLine are unused and exist only to
        /// match the callback signature.
        /// </summary>
        static StringBuilder VisitRenameDeclaration(StringBuilder builder, DynProgramRenameDeclarationNode node, int depth, bool multiLine)
        {
            return builder
                .Append("rename ")
                .Append(node.From)
                .Append(" ")
                .Append(node.To);
        }

        /// <summary>
        /// Writes "method name(params)" at the current position, so the caller has already indented
        /// this line. Contracts follow, each on its own line one level deeper. Then come a line
        /// break, '{' at depth, the body at depth + 1 with statements separated by ';', and a final
        /// line break with '}' at depth. With multiLine false the break between signature and brace
        /// is still written.
        /// </summary>
        static StringBuilder VisitMethodDeclaration(StringBuilder builder, DynProgramMethodDeclarationNode node, int depth, bool multiLine)
        {
            builder.Append("method ").Append(node.Name);
            Utilities.Join(builder.Append('('), ", ", node.Parameters).Append(')');
            if (node.Contracts.Count > 0)
            {
                builder = LinebreakDelimeter(builder, depth + 1, multiLine);
                VisitEnumerable(node.Contracts, builder, depth + 1, multiLine, LinebreakDelimeter, VisitProgramStatement);
            }
            builder.AppendLine();
            Indent(builder, depth).Append('{');
            // An empty body gives the opening brace, a newline and the closing brace, with no
            // blank statement line.
            if (node.Statements.Any())
            {
                builder = LinebreakDelimeter(builder, depth + 1, multiLine);
                VisitProgramStatements(builder, node.Statements, depth + 1, multiLine);
            }
            Indent(builder.AppendLine(), depth).Append('}');
            return builder;
        }

        /// <summary>
        /// Contract kinds (Assert, Ensures, Requires, Invariant, ByTheWay) write their keyword,
        /// leave the switch and reach the assertion printing below. Executable kinds return
        /// straight away through VisitProgramExpression at precedence 0.
        /// </summary>
        static StringBuilder VisitProgramStatement(StringBuilder builder, DynProgramStatementNode node, int depth, bool multiLine)
        {
            switch (node.Kind)
            {
                case DynProgramStatementNode.NodeKind.Assert: builder = builder.Append("assert "); break;
                case DynProgramStatementNode.NodeKind.Assignment:return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.ConstructorCall: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.Ensures: builder = builder.Append("ensures "); break;
                case DynProgramStatementNode.NodeKind.Requires: builder = builder.Append("requires "); break;
                case DynProgramStatementNode.NodeKind.If: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.Invariant: builder = builder.Append("invariant "); break;
                case DynProgramStatementNode.NodeKind.InstanceVariable: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.ByTheWay: builder = builder.Append("btw "); break;
                case DynProgramStatementNode.NodeKind.MethodCall: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.Variable: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                case DynProgramStatementNode.NodeKind.While: return VisitProgramExpression(builder, (DynProgramExpressionNode)node, depth, multiLine, 0);
                default: throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("node.Kind", (int)node.Kind);
            }
            // Only the keyword cases reach this line. Such a node must be a
            // DynProgramContractDeclarationNode, or the cast throws InvalidCastException.
            return VisitAssertionExpression(builder, ((DynProgramContractDeclarationNode)node).Expression);
        }

        /// <summary>
        /// Each statement except the last is followed by ';' and then a line break or a space, so a
        /// single-line list reads x = 1; y = 2 with no trailing semicolon.
        /// </summary>
        static StringBuilder VisitProgramStatements(StringBuilder builder, IEnumerable<DynProgramStatementNode> source, int depth, bool multiLine)
        {
            return VisitEnumerable(
                source,
                builder, depth, multiLine, (b, d, m) => LinebreakDelimeter(b.Append(';'), d, m), VisitProgramStatement);
        }

        /// <summary>
        /// The checks run in a fixed order: numeral, string literal, infix operator, then
        /// structural kinds. Numeral and string encodings are themselves method calls. If the infix
        /// check or VisitMethodCall ran first, a numeral would print as a chain of succ() calls
        /// instead of a number. Only Assignment and MethodCall go through the parenthesis check;
        /// the other kinds return before it.
        /// </summary>
        static StringBuilder VisitProgramExpression(StringBuilder builder, DynProgramExpressionNode node, int depth, bool multiLine, int precedence)
        {
            int number;
            if (TryExtractNumber(node, out number))
                return builder.Append(number);
            string s;
            if (TryExtractString(node, out s))
                return builder.Append('"').Append(s).Append('"');
            // Writes output only when it returns true. On false the builder is left as it was, so
            // the structural cases below can still print the node.
            if (TryVisitProgramExpression(builder, node, depth, precedence))
                return builder;
            switch (node.Kind)
            {
                case DynProgramStatementNode.NodeKind.ConstructorCall: return VisitConstructorCall(builder, (DynProgramConstructorCallNode)node, depth);
                case DynProgramStatementNode.NodeKind.If: return VisitProgramIf(builder, (DynProgramIfNode)node, depth, multiLine);
                // Both variable kinds share one printer, which adds the '@' prefix for instance
                // variables.
                case DynProgramStatementNode.NodeKind.InstanceVariable:
                case DynProgramStatementNode.NodeKind.Variable: return VisitProgramVariable(builder, (DynProgramVariableNode)node);
                case DynProgramStatementNode.NodeKind.While: return VisitProgramWhile(builder, node, depth, multiLine);
                default:
                    {
                        var requiresParen = OperatorTranslation.ProgramPrecedence(node.Kind) < precedence;
                        if (requiresParen)
                            builder.Append('(');
                        switch (node.Kind)
                        {
                            case DynProgramStatementNode.NodeKind.Assignment:
                                {
                                    var assignment = (DynProgramAssignmentNode)node;
                                    VisitProgramVariable(builder, assignment.Variable).Append(" = ");
                                    // The right-hand side is visited one level below the
                                    // assignment's precedence, so a nested assignment prints
                                    // without parentheses. multiLine is false, so an if or while
                                    // on the right is printed on one line.
                                    VisitProgramExpression(builder, assignment.Expression, depth, false, OperatorTranslation.ProgramPrecedence(node.Kind) - 1);
                                    break;
                                }
                            case DynProgramStatementNode.NodeKind.MethodCall:
                                {
                                    // This is reached only for calls that matched no numeral,
                                    // string or infix form.
                                    VisitMethodCall(builder, (DynProgramMethodCallNode)node, depth);
                                    break;
                                }
                            // Any kind not handled above throws, so a newly added program kind
                            // fails loudly here until it is given a case.
                            default: throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("node.Kind", (int)node.Kind);
                        }
                        if (requiresParen)
                            builder.Append(')');
                        return builder;
                    }
            }
        }

        static StringBuilder VisitProgramWhile(StringBuilder builder, DynProgramExpressionNode node, int depth, bool multiLine)
        {
            var whileNode = (DynProgramWhileNode)node;
            builder.Append("while ");
            VisitProgramExpression(builder, whileNode.Condition, depth + 1, false, 0);
            builder.Append(" invariant ");
            VisitAssertionExpression(builder, whileNode.Invariant);
            builder.Append(" do");
            LinebreakDelimeter(builder, depth + 1, multiLine);
            VisitProgramStatements(builder, whileNode.Body, depth + 1, multiLine);
            LinebreakDelimeter(builder, depth, multiLine);
            return builder.Append("done");
        }

        /// <summary>
        /// Returns false without writing anything in three cases: the node is not a method call,
        /// the name does not map to an operator, or the call does not have exactly one argument.
        /// MethodToKind returning EndOfStreamKind is taken here to mean the name is not an
        /// operator. On a match the receiver becomes the left operand and the argument the right.
        /// </summary>
        static bool TryVisitProgramExpression(StringBuilder builder, DynProgramExpressionNode node, int depth, int precedence)
        {
            if (node.Kind != DynProgramStatementNode.NodeKind.MethodCall)
                return false;
            var methodNode = (DynProgramMethodCallNode)node;
            var kind = OperatorTranslation.MethodToKind(methodNode.Name);
            if (kind == SyntaxKind.EndOfStreamKind)
                return false;
            if (methodNode.Arguments.Count != 1)
                return false;
            VisitBinaryOperation(builder, depth, methodNode.Expression, kind, methodNode.Arguments[0], precedence);
            return true;
        }

        /// <summary>
        /// Prints if cond then, the true branch one level deeper, and an else section only when the
        /// false branch has statements. The end keyword goes on its own line at the if's depth.
        /// </summary>
        static StringBuilder VisitProgramIf(StringBuilder builder, DynProgramIfNode node, int depth, bool multiLine)
        {
            builder.Append("if ");
            VisitProgramExpression(builder, node.Condition, depth + 1, false, 0);
            builder.Append(" then");
            LinebreakDelimeter(builder, depth + 1, multiLine);
            VisitProgramStatements(builder, node.TrueBranch, depth + 1, multiLine);
            if (node.FalseBranch.Count > 0)
            {
                LinebreakDelimeter(builder, depth, multiLine);
                builder.Append("else");
                LinebreakDelimeter(builder, depth + 1, multiLine);
                VisitProgramStatements(builder, node.FalseBranch, depth + 1, multiLine);
            }
            LinebreakDelimeter(builder, depth, multiLine);
            return builder.Append("end");
        }

        /// <summary>
        /// Reads a numeral encoded as succ() calls around a zero constructor. Each argument-free
        /// succ adds one and moves to its receiver. Example: zero.succ().succ() gives 2. A chain
        /// ending anywhere other than a value equal to Programs.Zero (location ignored) returns
        /// false. In that case result may hold a partial count, which callers ignore.
        /// </summary>
        static bool TryExtractNumber(DynProgramExpressionNode node, out int result)
        {
            result = 0;
            if (node.Kind == DynProgramStatementNode.NodeKind.ConstructorCall)
            {
                var constructorCall = (DynProgramConstructorCallNode)node;
                // A bare constructor counts only when it equals Zero, which gives 0.
                return AstExtensions.IgnoreLocation.Equals(constructorCall, AstExtensions.Programs.Zero);
            }
            if (node.Kind != DynProgramStatementNode.NodeKind.MethodCall)
                return false;
            var methodCall = (DynProgramMethodCallNode)node;
            while (Ordinal.Equals("succ", methodCall.Name) && methodCall.Arguments.Count == 0)
            {
                result++;
                if (methodCall.Expression.Kind == DynProgramStatementNode.NodeKind.ConstructorCall)
                {
                    if (AstExtensions.IgnoreLocation.Equals(methodCall.Expression, AstExtensions.Programs.Zero))
                        return true;
                }
                if (methodCall.Expression.Kind != DynProgramStatementNode.NodeKind.MethodCall)
                    return false;
                methodCall = (DynProgramMethodCallNode)methodCall.Expression;
            }
            return false;
        }

        /// <summary>
        /// Reads a string encoded as addchar calls ending at the empty-string value. Each call must
        /// have one argument that is a numeral from 0 to 127. The outermost call holds the last
        /// character, so each character is inserted at the front. Example:
        /// empty.addchar(97).addchar(98) collects 98 and then inserts 97 before it, giving "ab". A
        /// bare empty string is not matched here and is printed by VisitConstructorCall instead.
        /// </summary>
        static bool TryExtractString(DynProgramExpressionNode node, out string result)
        {
            result = null;
            if (node.Kind != DynProgramStatementNode.NodeKind.MethodCall)
                return false;
            var mc = (DynProgramMethodCallNode)node;
            var builder = new StringBuilder();
            while (Ordinal.Equals("addchar", mc.Name) && mc.Arguments.Count == 1)
            {
                int ch;
                // A non-numeral argument, or a code outside 0 to 127, means the chain is not
                // treated as a string literal.
                if (!TryExtractNumber(mc.Arguments[0], out ch) || ch < 0 || ch > 127)
                    return false;
                builder.Insert(0, (char)ch);
                if (AstExtensions.IgnoreLocation.Equals(mc.Expression, AstExtensions.Programs.EmptyString))
                {
                    result = builder.ToString();
                    return true;
                }
                if (mc.Expression.Kind != DynProgramStatementNode.NodeKind.MethodCall)
                    return false;
                mc = (DynProgramMethodCallNode)mc.Expression;
            }
            return false;
        }

        /// <summary>
        /// Prints an operator method call as an infix expression. It uses the same precedence and
        /// associativity rules as VisitAssertionBinary, where the non-grouping side gets precedence
        /// + 1. Equality and Identity are the only operators that do not group to the left. Any
        /// kind missing from the switch throws.
        /// </summary>
        static void VisitBinaryOperation(StringBuilder builder, int depth, DynProgramExpressionNode first, SyntaxKind kind, DynProgramExpressionNode second, int precedence)
        {
            bool leftAssoc;
            switch (kind)
            {
                case SyntaxKind.AdditionOperator: leftAssoc = true; break;
                case SyntaxKind.SubtractionOperator: leftAssoc = true; break;
                case SyntaxKind.MultiplicationOperator: leftAssoc = true; break;
                case SyntaxKind.DivisionOperator: leftAssoc = true; break;
                case SyntaxKind.EqualityOperator: leftAssoc = false; break;
                case SyntaxKind.IdentityOperator: leftAssoc = false; break;
                case SyntaxKind.LessThanOperator: leftAssoc = true; break;
                case SyntaxKind.GreaterThanOperator: leftAssoc = true; break;
                case SyntaxKind.LessThanOrEqualOperator: leftAssoc = true; break;
                case SyntaxKind.GreaterThanOrEqualOperator: leftAssoc = true; break;
                case SyntaxKind.ModulosOperator: leftAssoc = true; break;
                case SyntaxKind.AndOperator: leftAssoc = true; break;
                case SyntaxKind.OrOperator: leftAssoc = true; break;
                case SyntaxKind.IsAKeyword: leftAssoc = true; break;
                default: throw Guard.EnumOutOfRangeException<SyntaxKind>("kind", (int)kind);
            }
            bool requiresParen;
            var nodePrecedence = OperatorTranslation.ProgramPrecedence(kind);
            // requiresParen is assigned and tested in one step. The same flag later decides the
            // closing parenthesis.
            if (requiresParen = nodePrecedence < precedence)
                builder.Append('(');
            VisitProgramExpression(builder, first, depth, false, nodePrecedence + (leftAssoc ? 0 : 1));
            // A token is built only to get the operator's source text. Both operands are printed
            // single-line with spaces around the operator.
            builder.Append(' ').Append(new SyntaxToken(kind, Span.Empty).ToSource());
            // The IsA keyword gets a trailing '?' right after its text.
            if (kind == SyntaxKind.IsAKeyword)
                builder.Append('?');
            builder.Append(' ');
            VisitProgramExpression(builder, second, depth, false, nodePrecedence + (!leftAssoc ? 0 : 1));
            if (requiresParen)
                builder.Append(')');
        }

        static void VisitMethodCall(StringBuilder builder, DynProgramMethodCallNode node, int depth)
        {
            // A receiver equal to Programs.Global is left out, so the call prints as a bare
            // f(args). Any other receiver is visited at the method-call precedence and followed by
            // a dot.
            if (!AstExtensions.IgnoreLocation.Equals(node.Expression, AstExtensions.Programs.Global))
            {
                VisitProgramExpression(builder, node.Expression, depth, false, OperatorTranslation.ProgramPrecedence(node.Kind));
                builder.Append('.');
            }
            builder.Append(node.Name).Append('(');
            // Arguments are printed one level deeper, single-line and separated by ", ".
            VisitEnumerable(node.Arguments, builder, depth + 1, false, CommaDelimeter, VisitProgramStatement);
            builder.Append(')');
        }

        /// <summary>
        /// Some constructors print as literals. Booleans equal to Programs.False or Programs.True
        /// print as false and true, a numeric constructor with no arguments prints as 0, and a
        /// string equal to Programs.EmptyString prints as "". Other constructors, including
        /// boolean, numeric or string ones that do not match, fall through to new Name(args).
        /// </summary>
        static StringBuilder VisitConstructorCall(StringBuilder builder, DynProgramConstructorCallNode node, int depth)
        {
            switch (node.Name)
            {
                case "boolean":
                    {
                        if (AstExtensions.IgnoreLocation.Equals(node, AstExtensions.Programs.False))
                            return builder.Append("false");
                        if (AstExtensions.IgnoreLocation.Equals(node, AstExtensions.Programs.True))
                            return builder.Append("true");
                        break;
                    }
                case "numeric":
                    {
                        if (node.Arguments.Count == 0)
                            return builder.Append("0");
                        break;
                    }
                case "string":
                    {
                        if (AstExtensions.IgnoreLocation.Equals(node, AstExtensions.Programs.EmptyString))
                            return builder.Append("\"\"");
                        break;
                    }
            }
            builder.Append("new ").Append(node.Name).Append('(');
            VisitEnumerable(node.Arguments, builder, depth + 1, false, CommaDelimeter, VisitProgramStatement);
            return builder.Append(')');
        }

        /// <summary>
        /// Instance variables get an '@' prefix. Other variables print their name unchanged.
        /// </summary>
        static StringBuilder VisitProgramVariable(StringBuilder builder, DynProgramVariableNode node)
        {
            if (node.Kind == DynProgramStatementNode.NodeKind.InstanceVariable)
                builder.Append('@');
            builder.Append(node.Name);
            return builder;
        }


        /// <summary>
        /// Prints a Hoare triple on one line as {pre} s1; s2 {post}, with the statements in
        /// single-line mode at depth 0.
        /// </summary>
        public static string ToSource(this DynHoareNode node)
        {
            Guard.EnsureNotNull("node", node);
            var builder = new StringBuilder();
            builder.Append('{');
            VisitAssertionExpression(builder, node.PreCondition);
            builder.Append("} ");
            VisitProgramStatements(builder, node.Statements, 0, false);
            // The space before the postcondition is added only when there are statements, so an
            // empty list gives {pre} {post} with a single space.
            if (node.Statements.Count > 0)
                builder.Append(' ');
            builder.Append('{');
            VisitAssertionExpression(builder, node.PostCondition);
            builder.Append('}');
            return builder.ToString();
        }
    }
}
