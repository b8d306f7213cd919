using System;
using System.Collections.Generic;
using System.Linq;

using Dyn.Ast;
using Dyn.Diagnostics;

using Span = Dyn.Lexer.Span;

namespace Dyn.Parser
{
    /// <summary>
    /// Transformer of class hierarchies into flattened classes using rename directives.
    /// </summary>
    public static class InheritanceTransformer
    {
        /// <summary>
        /// Defines partial root class that is returned in case of an error.
        /// </summary>
        private static readonly DynProgramClassNode EMPTY_ROOT =
            new DynProgramClassNode(
                Span.Empty,
                "object",
                "object",
                null,
                null,
                null);

        /// <summary>
        /// Transforms program with inheritance clauses into purely flattened, non-inheriting classes using the rename directive.
        /// </summary>
        /// <param name="diagnostic">Delegate to receive diagnostic information.</param>
        /// <param name="classes">Classes that are to be transformed.</param>
        /// <returns>List of non inheriting classes with renamed methods.</returns>
        public static IList<DynProgramClassNode> Transform(EventHandler<DiagnosticEventArgs> diagnostic, IEnumerable<DynProgramClassNode> classes)
        {
            // Maps each class name to its current node. Once a class is flattened, its entry is
            // replaced by the flattened node, so children look up the already flattened parent.
            var elements = new Dictionary<string, DynProgramClassNode>();
            var visited = new HashSet<string>();
            foreach (var element in classes)
            {
                // On a duplicate the error is reported, and the later class still replaces the
                // earlier one below.
                if (elements.ContainsKey(element.Name))
                {
                    OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, element.Location, string.Format("Program already contains name {0}.", element.Name));
                }

                // "object" is the root. It is flattened against the empty root up front, so
                // classes deriving from it are ready on the first pass.
                if (StringComparer.Ordinal.Equals("object", element.Name))
                {
                    elements[element.Name] = HandleClass(diagnostic, element, InheritanceTransformer.EMPTY_ROOT);
                    visited.Add(element.Name);
                }
                else
                {
                    elements[element.Name] = element;
                }
            }

            // A snapshot of the original, unflattened nodes. Iterating it while the loop writes to
            // elements keeps the enumeration valid.
            var classList = elements.Values.ToList();
            bool progressed;
            do
            {
                // Set to true whenever a class is flattened in this pass. Passes repeat until one
                // makes no progress. For example, with a < b < object, b is flattened in one pass
                // and a after b is visited.
                progressed = false;
                foreach (var element in classList)
                {
                    if (visited.Contains(element.Name))
                    {
                        continue;
                    }

                    // Waits while the parent exists but is not yet flattened. A null parent is
                    // also skipped here, so it never reaches the TryGetValue below.
                    if (!visited.Contains(element.Parent) && (element.Parent == null || elements.ContainsKey(element.Parent)))
                    {
                        continue;
                    }

                    DynProgramClassNode parent;
                    // A missing parent is reported once. The class is then flattened against the
                    // empty root, so it still appears in the output.
                    if (!elements.TryGetValue(element.Parent, out parent))
                    {
                        OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, element.Location, string.Format("Parent {0} of class {1} not found.", element.Parent, element.Name));
                        parent = InheritanceTransformer.EMPTY_ROOT;
                    }

                    elements[element.Name] = HandleClass(diagnostic, element, parent);
                    visited.Add(element.Name);
                    progressed = true;
                }
            }
            while (progressed);

            // Anything still unvisited after the fixpoint had a parent that was never flattened,
            // which means a cycle.
            foreach (var element in classList)
            {
                if (visited.Contains(element.Name))
                {
                    continue;
                }

                // for all classes that are part of an inheritance cycle report error and transform them anyway (with the empty root as parent)
                OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, element.Location, string.Format("Class {0} < {1} part of circular inheritance.", element.Name, element.Parent));
                elements[element.Name] = HandleClass(diagnostic, element, InheritanceTransformer.EMPTY_ROOT);
            }

            // The result follows the dictionary's value order, not the input order.
            var resultingClasses = new DynProgramClassNode[elements.Count];
            elements.Values.CopyTo(resultingClasses, 0);
            return resultingClasses;
        }

        /// <summary>
        /// Performs the class transformation using a given root class and the current class.
        /// </summary>
        /// <param name="diagnostic">Delegate to receive diagnostic information.</param>
        /// <param name="currentClass">Class that whose fields are to be flattened.</param>
        /// <param name="parent">Class from which the fields are derived.</param>
        /// <returns>Resulting class with complete definition.</returns>
        private static DynProgramClassNode HandleClass(EventHandler<DiagnosticEventArgs> diagnostic, DynProgramClassNode currentClass, DynProgramClassNode parent)
        {
            var methods = new Dictionary<string, DynProgramMethodDeclarationNode>();
            var visited = new HashSet<string>();
            var overrideVisited = new HashSet<string>();

            // Keys are parent method names and values are the new names.
            var renameDictionary = GenerateRenameMapping(diagnostic, currentClass);

            foreach (var methodDeclaration in parent.Methods)
            {
                var methodName = methodDeclaration.Name;
                var renamedMethod = methodDeclaration;
                // TryGetValue overwrites methodName with null on a miss. It is only used when the
                // lookup succeeds, because renamedMethod keeps the original node otherwise.
                if (renameDictionary.TryGetValue(methodDeclaration.Name, out methodName))
                {
                    // Records which directives matched a parent method, so unused ones can be
                    // warned about below.
                    overrideVisited.Add(methodDeclaration.Name);
                    renamedMethod = new DynProgramMethodDeclarationNode(
                        methodDeclaration.Location,
                        methodName,
                        methodDeclaration.Parameters,
                        methodDeclaration.Statements,
                        methodDeclaration.Contracts);
                }
                
                // visited is shared across the parent's methods. Two parent methods ending up with
                // the same name, for example through a rename, report an override error.
                HandleMethod(diagnostic, currentClass, methods, visited, renamedMethod);
            }

            var methodDiff = renameDictionary.Keys.Except(overrideVisited);
            foreach (var nonMatchedRename in methodDiff)
            {
                OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Warning, currentClass.Location, string.Format("Rename directive for {0} in class {1} has not been used.", nonMatchedRename, currentClass.Name));
            }

            // Cleared so that a class method replacing an inherited one counts as a legal
            // override. Only a second definition of the same name in this class is then reported.
            visited.Clear();
            foreach (var methodDeclaration in currentClass.Methods)
            {
                HandleMethod(diagnostic, currentClass, methods, visited, methodDeclaration);
            }

            var contracts = new List<DynProgramContractDeclarationNode>();
            // Parent contracts come first, followed by this class's own contracts.
            contracts.AddRange(parent.Contracts);
            contracts.AddRange(currentClass.Contracts);

            // The flattened class always has "object" as its parent and no renames, so it can act
            // as a parent without being renamed again.
            return new DynProgramClassNode(currentClass.Location, currentClass.Name, "object", null, methods.Values.AsImmutableList(), contracts);
        }

        /// <summary>
        /// Generate mapping from old names to new names using the rename directive.
        /// </summary>
        /// <param name="diagnostic">Delegate to receive diagnostic information.</param>
        /// <param name="currentClass">Class that whose rename directives are to be handled.</param>
        /// <returns>Mapping that contains mapping from old name to new name.</returns>
        private static Dictionary<string, string> GenerateRenameMapping(EventHandler<DiagnosticEventArgs> diagnostic, DynProgramClassNode currentClass)
        {
            var renameDictionary = new Dictionary<string, string>();
            foreach (var methodRename in currentClass.Renames)
            {
                if (renameDictionary.ContainsKey(methodRename.From))
                {
                    OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, currentClass.Location, string.Format("Rename directive for {0} already found in class {1}.", methodRename.From, currentClass.Name));
                }

                renameDictionary[methodRename.From] = methodRename.To;
            }

            return renameDictionary;
        }

        /// <summary>
        /// Actually handles a specific method and performs override logic (should method already exist).
        /// </summary>
        /// <param name="diagnostic">Delegate to receive diagnostic information.</param>
        /// <param name="element">Class in which the method currently resides.</param>
        /// <param name="methods">Method dictionary that contains all methods that are already defined (must not be null).</param>
        /// <param name="visited">Method dictionary that contains all methods that are already visited (must not be null).</param>
        /// <param name="method">Method that is defined.</param>
        private static void HandleMethod(EventHandler<DiagnosticEventArgs> diagnostic, DynProgramClassNode element, Dictionary<string, DynProgramMethodDeclarationNode> methods, HashSet<string> visited, DynProgramMethodDeclarationNode method)
        {
            // not that it was defined, but that it has been visited partially includes the overriden methods
            if (methods.ContainsKey(method.Name))
            {
                // A name already in visited was defined once before in this class, so another
                // definition is an error.
                if (visited.Contains(method.Name))
                {
                    OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, element.Location, string.Format("Overriding method {0} in class {1}.", method.Name, element.Name));
                }
                
                // Arity is compared with the definition being replaced. The new definition still
                // replaces it, even on a mismatch.
                var arity = methods[method.Name].Parameters.Count;
                if (arity != method.Parameters.Count)
                {
                    OnRaiseDiagnostic(diagnostic, DiagnosticSeverity.Error, element.Location, string.Format("Arity mismatch after overriding method {0} in class {1}.", method.Name, element.Name));
                }
            }

            visited.Add(method.Name);

            // The last definition always wins, whether or not a diagnostic was raised.
            methods[method.Name] = method;
        }

        /// <summary>
        /// Filter for diagnostic event messages.
        /// </summary>
        /// <param name="diagnostic">Delegate to receive diagnostic information.</param>
        /// <param name="severity">Severity of diagnostic message.</param>
        /// <param name="location">Location of diagnostic message.</param>
        /// <param name="message">Message of diagnostic message.</param>
        private static void OnRaiseDiagnostic(EventHandler<DiagnosticEventArgs> diagnostic, DiagnosticSeverity severity, Span location, string message)
        {
            // A null handler drops diagnostics silently.
            if (diagnostic != null)
            {
                // The sender is always null.
                diagnostic(null, new DiagnosticEventArgs(new DiagnosticInfo(severity, location, message)));
            }
        }
    }
}
