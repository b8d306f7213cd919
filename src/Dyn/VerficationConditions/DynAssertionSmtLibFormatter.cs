/*
 * Turns an assertion expression tree into SMT-LIB2 text by recursive descent. The public Visit
 * wraps a fresh StringBuilder in a SexpsWriter, and the private Visit overloads, chosen by node
 * kind, each write one node as an s-expression. Every overload that opens a list closes it before
 * returning, so the output stays balanced. Name prefixes keep kinds apart: pv_ for program
 * variables, lv_ for assertion and bound variables, iv_ for instance variables and class_ for
 * classes, while the ToSymbolType overloads map Dyn types to the sorts Bool, Int and Obj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dyn.Ast;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// This class is meant to generate SMTLib2 formatted 
    /// strings from the expression tree produced 
    /// from the cfg
    /// </summary>
    public static partial class DynAssertionSmtLibFormatter
    {
        /// <summary>
        /// Not read or written by any method.
        /// </summary>
        static Dictionary<string, int> symbolids;
        /// <summary>
        /// This converts a type (class) node to type in SMTLib symbol
        /// </summary>
        public static string ToSymbol(DynProgramClassNode node)
        {
            // The class_ prefix must match the one the type-check writer builds by hand from type
            // names, or the equalities it emits would never hold.
            return "class_" + node.Name;
        }

        public static string ToSymbolInstanceVariableName(string instanceVariableName)
        {
            // A field name f becomes iv_f, the form the inst_ref writer places after the object
            // expression.
            return "iv_" + instanceVariableName;
        }

        /// <summary>
        /// This converts a name, program variable name or argument 
        /// or function name
        /// </summary>
        public static string ToSymbol(string name)
        {
            // A leading apostrophe is stripped and the rest gets lv_, so 'x becomes lv_x while x
            // becomes pv_x; an empty name becomes just pv_.
            if (name.StartsWith("'"))
            {
                return "lv_" + name.Substring(1); // individual function level variable names
            }
            return "pv_" + name; // name of a program variable in the CFG
        }

        public static string ToSymbolType(string type)
        {
            // Matching is exact and case-sensitive: N, num and numeric all give Int, but a name
            // such as Bool or Class falls through and is returned unchanged.
            switch (type)
            {
                case "B":
                case "bool":
                case "boolean":
                    return "Bool";
                case "N":
                case "num":
                case "numeric":
                    return "Int";
                case "O":
                case "obj":
                case "object":
                    return "Obj";
                default:
                    return type;
            }
        }

        public static string ToSymbolType(DynAssertionTypeInference.InferredType type)
        {
            // Any value besides the three named ones is written as Obj instead of failing.
            switch (type)
            {
                case DynAssertionTypeInference.InferredType.Boolean:
                    return "Bool";
                case DynAssertionTypeInference.InferredType.Numeric:
                    return "Int";
                case DynAssertionTypeInference.InferredType.Object:
                    return "Obj";
                default:
                    return "Obj";
            }
        }

        ///<summary>
        /// This function generates SMTLib2 formatted string from expression tree node
        ///</summary>
        /// <param name="node">expression graph node</param>
        public static StringBuilder Visit(DynAssertionExpressionNode node)
        {
            // Only the root is checked here; child nodes reached by the private overloads are not
            // checked for null.
            Guard.EnsureNotNull("node", node);
            
            StringBuilder output = new StringBuilder();
            // Disposing the StringWriter ends writing, but the text stays in output, which is what
            // the caller gets.
            using (StringWriter writer = new StringWriter(output))
            {
                SexpsWriter swriter = new SexpsWriter(writer);
                Visit(swriter, node);
            }
            return output;
        }

        private static void Visit(SexpsWriter writer, DynAssertionExpressionNode node)
        {
            // Each kind is cast to the node class that writes it; a node whose runtime class does
            // not match its kind fails the cast with InvalidCastException.
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                    Visit(writer, (DynAssertionQuantifierNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    Visit(writer, (DynAssertionTypeCheckNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.Predicate:
                    Visit(writer, (DynAssertionPredicateNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.Negate:
                    Visit(writer, (DynAssertionUnaryNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.And:
                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Equality:
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.Implies:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                case DynAssertionExpressionNode.NodeKind.Or:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                    Visit(writer, (DynAssertionBinaryNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    Visit(writer, (DynAssertionIfThenElseNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.Numeric:
                    Visit(writer, (DynAssertionNumericNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.String:
                    Visit(writer, (DynAssertionStringNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    Visit(writer, (DynAssertionInstanceVariableNode)node);
                    break;
                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                    Visit(writer, (DynAssertionVariableNode)node);
                    break;
                default:
                    throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
            }
        }

        private static void Visit(SexpsWriter writer, DynAssertionQuantifierNode node)
        {
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Universal:
                    writer.Open("forall");
                    break;
                case DynAssertionExpressionNode.NodeKind.Existential:
                    writer.Open("exists");
                    break;
                default:
                    throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
            }

            // The binding list comes out as a list that holds one (name sort) pair, which is why
            // two closes follow before the body.
            writer.Open(string.Empty);
            // Bound names use the same lv_ prefix that assertion variables get when written, so
            // references inside the body name this binding.
            writer.Open(string.Format("lv_{0}", node.Variable));
            writer.Symbol(ToSymbolType(node.Type));

            writer.Close(); // close var-list entry
            writer.Close(); // close var-list

            Visit(writer, node.Expression);

            writer.Close(); // close quantifier expression
        }

        private static void Visit(SexpsWriter writer, DynAssertionTypeCheckNode node)
        {
            // nothing to check => fail
            if (node.TypeSet.Count == 0)
            {
                writer.Symbol("false");
            }
            else
            {
                // A type check on e with types A and B comes out roughly as (exists ((lv_u0
                // Class)) (and (= lv_u0 (class e)) (or (= lv_u0 class_A) (= lv_u0 class_B)))).
                writer.Open("exists");
                // The bound name takes a number from the writer's counter, so a counter value of 3
                // gives lv_u3.
                int u = writer.GetUniqueCounter();
                string quantifier = "lv_u" + u;

                // declare the existential quantifier
                writer.Open(string.Empty);
                writer.Open(quantifier);
                writer.Symbol("Class");
                writer.Close(); // var-list entry
                writer.Close(); // var-list

                // (and (= quantifier (class expression))
                writer.Open("and");
                // The bound variable is tied to the class of the checked expression first; the or
                // below then tests it against each listed type.
                writer.Open("=");
                writer.Symbol(quantifier);
                writer.Open("class");
                Visit(writer, node.Expression); // expression
                writer.Close(); // class of expression
                writer.Close(); // (= quantifier (class expression))

                // (or (= quantifier class_X) ...)
                writer.Open("or");
                // With a single type the or still wraps one equality; the empty set never reaches
                // here because it already wrote false.
                foreach (string type in node.TypeSet)
                {
                    writer.Open("=");
                    writer.Symbol(quantifier);
                    writer.Symbol("class_" + type);
                    writer.Close(); // op
                }
                writer.Close(); // big (or ...)
                writer.Close(); // and expression
                writer.Close(); // exists
            }
        }

        private static void Visit(SexpsWriter writer, DynAssertionPredicateNode node)
        {
            // The predicate name is written as given, with no prefix, and each argument follows in
            // list order; with no arguments the list holds only the name.
            writer.Open(node.Name);

            // visit all arguments.
            foreach (DynAssertionExpressionNode argument in node.Arguments)
            {
                Visit(writer, argument);
            }

            // close predicate
            writer.Close();
        }

        private static void Visit(SexpsWriter writer, DynAssertionUnaryNode node)
        {
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Negate:
                    writer.Open("not");
                    break;
                default:
                    throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
            }
            Visit(writer, node.Expression);
            writer.Close();
        }

        /// <summary>
        /// Each operator symbol is opened as the list head; div and mod are the SMT-LIB integer
        /// division and remainder.
        /// </summary>
        private static void Visit(SexpsWriter writer, DynAssertionBinaryNode node)
        {
            switch (node.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.And:
                    writer.Open("and");
                    break;
                case DynAssertionExpressionNode.NodeKind.Or:
                    writer.Open("or");
                    break;
                case DynAssertionExpressionNode.NodeKind.Implies:
                    writer.Open("=>");
                    break;
                case DynAssertionExpressionNode.NodeKind.Addition:
                    writer.Open("+");
                    break;
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                    writer.Open("-");
                    break;
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                    writer.Open("*");
                    break;
                case DynAssertionExpressionNode.NodeKind.Division:
                    writer.Open("div");
                    break;
                case DynAssertionExpressionNode.NodeKind.Modulus:
                    writer.Open("mod");
                    break;
                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                    writer.Open(">");
                    break;
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                    writer.Open(">=");
                    break;
                case DynAssertionExpressionNode.NodeKind.LessThan:
                    writer.Open("<");
                    break;
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                    writer.Open("<=");
                    break;
                case DynAssertionExpressionNode.NodeKind.Equality:
                    writer.Open("=");
                    break;
                default:
                    throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("node.Kind", (int)node.Kind);
            }

            // First is written before Second, so for -, div, mod and the comparisons the operand
            // order of the tree is kept, e.g. a minus b gives (- a b).
            Visit(writer, node.First);
            Visit(writer, node.Second);
            writer.Close(); // (binary expr)
        }

        private static void Visit(SexpsWriter writer, DynAssertionIfThenElseNode node)
        {
            // Condition, then the true branch, then the false branch, as the ite operator expects.
            writer.Open("ite");
            Visit(writer, node.Condition);
            Visit(writer, node.TrueBranch);
            Visit(writer, node.FalseBranch);
            writer.Close();
        }

        private static void Visit(SexpsWriter writer, DynAssertionNumericNode node)
        {
            // The value's own ToString text is written as a bare token, with no sort annotation.
            writer.Symbol(node.Value.ToString());
        }

        private static void Visit(SexpsWriter writer, DynAssertionStringNode node)
        {
            // An SMT-LIB string literal; Dyn strings hold no double quote.
            writer.Symbol("\"" + node.Value + "\"");
        }

        private static void Visit(SexpsWriter writer, DynAssertionInstanceVariableNode node)
        {
            // (inst_ref [instancenode] name)
            writer.Open("inst_ref");
            Visit(writer, node.Expression);
            writer.Symbol(ToSymbolInstanceVariableName(node.Name));
            writer.Close();
        }

        private static void Visit(SexpsWriter writer, DynAssertionVariableNode node)
        {
            // The null check comes before the kind check and is ordinal, so a variable named
            // exactly null of either kind becomes Null, while Null or NULL get a prefix like any
            // other name.
            if (StringComparer.Ordinal.Equals(node.Name, "null"))
            {
                writer.Symbol("Null");
            }
            else if (node.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable)
            {
                writer.Symbol(string.Format("lv_{0}", node.Name));
            }
            else if (node.Kind == DynAssertionExpressionNode.NodeKind.ProgramVariable)
            {
                writer.Symbol(string.Format("pv_{0}", node.Name));
            }
            else
            {
                // Only the two variable kinds that the dispatcher sends here are handled; any
                // other kind throws.
                throw new ArgumentException("Invalid NodeKind encountered");
            }
        }
    }
}
