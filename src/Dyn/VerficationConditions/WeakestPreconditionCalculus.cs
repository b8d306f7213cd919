/*
 * Computes weakest preconditions backwards over the program syntax tree and turns the proof
 * obligations it meets into verification requests. Wp folds a statement list from last to first
 * and dispatches each statement kind to a helper. Expressions deliver their value by replacing
 * AstExtensions.Assertions.r in the postcondition, and assignments first rename their target to r,
 * so variables, calls and object creation share one substitution scheme. Assert statements, while
 * loops and each verified method hand implications to the constructor's callback as they are met,
 * tagged with the class held in _classname. Verify drives the work per class and method, and that
 * field and the fresh-variable counter are state shared across all these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;

namespace Dyn.VerficationConditions
{

    public sealed class WeakestPreconditionCalculus
    {

        // Helper to avoid infinite recursion when transforming wp of assignment statement
        internal static readonly DynAssertionVariableNode _r = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "_result");

        /// <summary>
        /// Used only to build the callee precondition for method and constructor calls.
        /// </summary>
        private readonly VerficationConditionGenerator _contractLookup;
        /// <summary>
        /// Receives each verification request as soon as it is raised; the calculus keeps none of
        /// them itself.
        /// </summary>
        private readonly Action<VerificationRequest> _addVC;

        /// <summary>
        /// Set by Verify for one class and copied into every request, so requests raised outside
        /// that call carry an empty class name.
        /// </summary>
        private string _classname = String.Empty;

        /// <summary>
        /// Counts fresh variables for the lifetime of the instance and is never reset, so a later
        /// Verify continues numbering from where the last one stopped.
        /// </summary>
        private int _uniqueCounter = 0;

        public WeakestPreconditionCalculus(VerficationConditionGenerator contractLookup, Action<VerificationRequest> addVerificationCondition)
        {
            Guard.EnsureNotNull("contractLookup", contractLookup);
            Guard.EnsureNotNull("addVerificationCondition", addVerificationCondition);

            _contractLookup = contractLookup;
            _addVC = addVerificationCondition;
        }

        // Called when reaching an assertion statement and in while loop treatment
        private void RaiseVerificationRequest(DynAssertionExpressionNode expression, String message)
        {
            _addVC(new VerificationRequest(expression, _classname, message));
        }

        // Must be globally unique
        private DynAssertionVariableNode GenerateUniqueVariable()
        {
            // Incrementing first makes the names _u1, _u2 and so on, one new name per call.
            _uniqueCounter++;
            return new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "_u" + _uniqueCounter);
        }

        public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

        public void OnDiagnosticInfo(DiagnosticSeverity level, Span span, string message)
        {
            // Copying the delegate first keeps a subscriber removed on another thread between the
            // null check and the call from causing a NullReferenceException; with no subscribers
            // the message is dropped.
            var handler = DiagnosticInfo;
            if (handler != null)
                handler(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
        }

        public DynAssertionExpressionNode Wp(IList<DynProgramStatementNode> nodes, DynAssertionExpressionNode post)
        {
            Guard.EnsureNotNull("nodes", nodes);
            Guard.EnsureNotNull("post", post);

            // Walks backwards: for statements s1, s2 and postcondition Q the loop returns Wp(s1,
            // Wp(s2, Q)); an empty list returns Q unchanged.
            for (int i = nodes.Count; --i >= 0; )
                post = Wp(nodes[i], post);

            return post;
        }

        public DynAssertionExpressionNode Wp(DynProgramStatementNode expression, DynAssertionExpressionNode post)
        {
            Guard.EnsureNotNull("expression", expression);
            Guard.EnsureNotNull("post", post);

            switch (expression.Kind)
            {
                // Contract clauses are not executable statements here; an error is reported and
                // the false assertion is returned as this statement's precondition instead of
                // skipping it.
                case DynProgramStatementNode.NodeKind.Invariant:
                case DynProgramStatementNode.NodeKind.Ensures:
                case DynProgramStatementNode.NodeKind.Requires:
                    OnDiagnosticInfo(DiagnosticSeverity.Error, expression.Location, "Invalid program statement");
                    return AstExtensions.Assertions.False;

                // The clause is conjoined onto the postcondition, so it becomes one more fact that
                // must hold at this point.
                case DynProgramStatementNode.NodeKind.ByTheWay:
                    return post.And(post.Location, ((DynProgramContractDeclarationNode)expression).Expression);

                case DynProgramStatementNode.NodeKind.Assert:
                    // The assertion replaces the postcondition: its implication of what follows is
                    // raised as a separate request, and earlier statements only need to establish
                    // the assertion itself.
                    var context = ((DynProgramContractDeclarationNode)expression).Expression;
                    RaiseVerificationRequest(context.Implies(post), "Assertion too weak.");
                    return context;

                case DynProgramStatementNode.NodeKind.Assignment:
                    var assignment = (DynProgramAssignmentNode)expression;
                    var variable = assignment.Variable;
                    // The target's kind picks the term renamed to r: a plain variable becomes a
                    // program variable, an instance variable becomes a field of
                    // AstExtensions.Assertions.Self.
                    switch (variable.Kind)
                    {
                        case DynProgramStatementNode.NodeKind.Variable:
                            return WpAssignment(TransformVariable(variable), assignment.Expression, post);

                        case DynProgramStatementNode.NodeKind.InstanceVariable:
                            return WpAssignment(TransformInstanceVariable(variable), assignment.Expression, post);

                        default:
                            throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("Variable.Kind", (int)variable.Kind);
                    }

                // A variable used as an expression yields its value by being put in place of
                // AstExtensions.Assertions.r in the postcondition.
                case DynProgramStatementNode.NodeKind.Variable:
                case DynProgramStatementNode.NodeKind.InstanceVariable:
                    return WpVariable((DynProgramVariableNode)expression, post);

                case DynProgramStatementNode.NodeKind.If:
                    return WpIfStatement((DynProgramIfNode)expression, post);

                case DynProgramStatementNode.NodeKind.While:
                    return WpWhileStatement((DynProgramWhileNode)expression, post);

                case DynProgramStatementNode.NodeKind.MethodCall:
                    return WpMethodCall((DynProgramMethodCallNode)expression, post);

                case DynProgramStatementNode.NodeKind.ConstructorCall:
                    return WpConstructorCall((DynProgramConstructorCallNode)expression, post);

                case DynProgramStatementNode.NodeKind.ObjectCreation:
                    return WpObjectCreation((DynProgramObjectCreationNode)expression, post);

                default:
                    throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("value", (int)expression.Kind);
            }
        }

        /// <summary>
        /// Returns the condition's wp against the invariant and raises two requests on the side:
        /// with the invariant and map_B of r and true, the body's wp must lead back to that same
        /// state; with the invariant and map_B of r and false, the postcondition must follow.
        /// </summary>
        private DynAssertionExpressionNode WpWhileStatement(DynProgramWhileNode expression, DynAssertionExpressionNode post)
        {
            var location = expression.Location;

            var invariant = expression.Invariant;

            // This value is both the result and the target of the inductiveness check, so the
            // invariant must hold again each time the condition is re-evaluated.
            var wpbodyinvariant = Wp(expression.Condition, expression.Invariant);
            // A zero-length span at the invariant's start, used only for the two map_B predicates
            // below.
            var invLoc = new Span(expression.Invariant.Location.FileName, expression.Invariant.Location.Position, expression.Invariant.Location.Line, expression.Invariant.Location.Column, 0);

            // Generate verification conditions
            RaiseVerificationRequest(invariant.And(invariant.Location, new DynAssertionPredicateNode(invLoc, "map_B", Utilities.AsArray(new[] { AstExtensions.Assertions.r, AstExtensions.Assertions.True }))).Implies(Wp(expression.Body, wpbodyinvariant)), "loop invariant is not inductive");
            RaiseVerificationRequest(invariant.And(invariant.Location, new DynAssertionPredicateNode(invLoc, "map_B", Utilities.AsArray(new[] { AstExtensions.Assertions.r, AstExtensions.Assertions.False }))).Implies(post), "loop invariant too weak");

            return wpbodyinvariant;
        }

        /// <summary>
        /// Maps a program variable to a program-variable assertion node with the same name and
        /// location; any other kind throws.
        /// </summary>
        private static DynAssertionVariableNode TransformVariable(DynProgramVariableNode expression)
        {
            if (expression.Kind != DynProgramStatementNode.NodeKind.Variable)
                throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("expression.Kind", (int)expression.Kind);

            if (StringComparer.Ordinal.Equals("null", expression.Name) || StringComparer.Ordinal.Equals("self", expression.Name))
                return new DynAssertionVariableNode(expression.Location, DynAssertionExpressionNode.NodeKind.ProgramVariable, expression.Name);

            return new DynAssertionVariableNode(expression.Location, DynAssertionExpressionNode.NodeKind.ProgramVariable, expression.Name);
        }

        /// <summary>
        /// Maps an instance variable to a field access on AstExtensions.Assertions.Self, so fields
        /// are read from the current object; any other kind throws.
        /// </summary>
        private static DynAssertionInstanceVariableNode TransformInstanceVariable(DynProgramVariableNode expression)
        {
            if (expression.Kind != DynProgramStatementNode.NodeKind.InstanceVariable)
                throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("expression.Kind", (int)expression.Kind);

            return new DynAssertionInstanceVariableNode(expression.Location, AstExtensions.Assertions.Self, expression.Name);
        }

        private DynAssertionExpressionNode WpVariable(DynProgramVariableNode expression, DynAssertionExpressionNode post)
        {
            if (expression.Kind == DynProgramStatementNode.NodeKind.Variable)
                return post.Substitute(AstExtensions.Assertions.r, TransformVariable(expression));

            return post.Substitute(AstExtensions.Assertions.r, TransformInstanceVariable(expression));
        }

        /// <summary>
        /// Renames the target to AstExtensions.Assertions.r and lets the right-hand side's wp put
        /// its value there: for x := y and post x &gt; 0 this gives r &gt; 0, then y &gt; 0.
        /// </summary>
        private DynAssertionExpressionNode WpAssignment(DynAssertionVariableNode variable, DynProgramExpressionNode expression, DynAssertionExpressionNode post)
        {
            return Wp(expression, post.Substitute(variable, AstExtensions.Assertions.r));
        }

        /// <summary>
        /// Same scheme for a field target, with the Self field node as the term renamed to r.
        /// </summary>
        private DynAssertionExpressionNode WpAssignment(DynAssertionInstanceVariableNode variable, DynProgramExpressionNode expression, DynAssertionExpressionNode post)
        {
            return Wp(expression, post.Substitute(variable, AstExtensions.Assertions.r));
        }

        /// <summary>
        /// Builds: there exists a fresh bool w with map_B(r, w) and either w with the true branch's
        /// wp or not w with the false branch's wp; the condition's wp then binds r to the
        /// condition's value. Both branches are computed against the same post, and the fresh name
        /// keeps the quantified variables of nested ifs distinct.
        /// </summary>
        private DynAssertionExpressionNode WpIfStatement(DynProgramIfNode expression, DynAssertionExpressionNode post)
        {
            var w = GenerateUniqueVariable();
            var r = AstExtensions.Assertions.r;
            var conditionLoc = expression.Location;

            var wpTrueBranch = Wp(expression.TrueBranch, post);
            var wpFalseBranch = Wp(expression.FalseBranch, post);

            var branches = new DynAssertionQuantifierNode(conditionLoc, DynAssertionExpressionNode.NodeKind.Existential, w.Name, "bool",
                                        new DynAssertionPredicateNode(conditionLoc, "map_B", Utilities.AsArray(new[] { r, w })).And(conditionLoc,
                                             w.And(conditionLoc, wpTrueBranch).Or(conditionLoc, w.Negate(conditionLoc).And(conditionLoc, wpFalseBranch))));

            return Wp(expression.Condition, branches);
        }

        /// <summary>
        /// Turns a call into a chain of assignments: the callee precondition is built over numbered
        /// argument variables, each is renamed to a fresh _u variable, and receiver and arguments
        /// are then assigned backwards. With the counter at 0 and two arguments, the receiver takes
        /// _u1 and the arguments _u2 and _u3; assigning arguments[1] to _u3, arguments[0] to _u2
        /// and the receiver to _u1 evaluates the receiver first, then arguments left to right. The
        /// lookup flag is true when the receiver equals AstExtensions.Programs.Global ignoring
        /// locations.
        /// </summary>
        private DynAssertionExpressionNode WpMethodCall(DynProgramMethodCallNode expression, DynAssertionExpressionNode post)
        {
            // #1
            post = Simplifier.Simplify(post);

            // #2
            post = post.Substitute(AstExtensions.Assertions.r, _r);

            // #3
            post = _contractLookup.GeneratePreconditionMethodCall(expression.Name, expression.Arguments.Count, AstExtensions.IgnoreLocation.Equals(expression.Expression, AstExtensions.Programs.Global), post);

            // #4:
            var argumentCount = expression.Arguments.Count;
            // Generate the same number of unique variables as the argument count
            // we need this for substitution option #2
            var variables = new List<DynAssertionVariableNode>(argumentCount);

            // generate unique variable for the self argument
            var retVariable = GenerateUniqueVariable();

            // Option #2: Substitute forall arguments
            for (int i = 0; i < argumentCount; i++)
            {
                // Fresh names are needed because every assignment below rewrites r; renaming all
                // arguments straight to r would merge them into one value.
                var argumentVariable = GenerateUniqueVariable();
                variables.Add(argumentVariable);
                post = post.Substitute(Contract.CreateArgumentVariable(i + 1), argumentVariable);
            }

            // Option #3: Return variable via unique intermediate variable
            post = post.Substitute(Contract.CreateArgumentVariable(0), retVariable);

            // for the right order, we go down...
            for (int i = argumentCount - 1; i >= 0; i--)
            {
                post = WpAssignment(variables[i], expression.Arguments[i], post);
            }

            // The receiver's wp is applied last, so in program order it is evaluated before every
            // argument.
            post = WpAssignment(retVariable, expression.Expression, post);
            return post;
        }

        /// <summary>
        /// Same scheme as a method call, using the constructor method name and a non-global
        /// receiver, except that the receiver slot is filled by a new object of the named class and
        /// simplification runs on the result rather than on the incoming postcondition.
        /// </summary>
        private DynAssertionExpressionNode WpConstructorCall(DynProgramConstructorCallNode expression, DynAssertionExpressionNode post)
        {
            // #1 : = Wp_g-o(...)
            post = post.Substitute(AstExtensions.Assertions.r, _r);

            // #2
            post = _contractLookup.GeneratePreconditionMethodCall(AstExtensions.Programs.ConstructorMethodName, expression.Arguments.Count, false, post);

            // #3:
            var argumentCount = expression.Arguments.Count;
            // Generate the same number of unique variables as the argument count
            // we need this for substitution option #2
            var variables = new List<DynAssertionVariableNode>(argumentCount);

            // generate unique variable for the self argument
            var retVariable = GenerateUniqueVariable();

            // Option #2: Substitute forall arguments
            for (int i = 0; i < argumentCount; i++)
            {
                var argumentVariable = GenerateUniqueVariable();
                variables.Add(argumentVariable);
                post = post.Substitute(Contract.CreateArgumentVariable(i + 1), argumentVariable);
            }

            // Option #3: Return variable via unique intermediate variable
            post = post.Substitute(Contract.CreateArgumentVariable(0), retVariable);

            // for the right order, we go down...
            for (int i = argumentCount - 1; i >= 0; i--)
            {
                post = WpAssignment(variables[i], expression.Arguments[i], post);
            }

            // The object creation node has an empty span because no source text stands for it; its
            // wp goes through WpObjectCreation.
            post = WpAssignment(retVariable, new DynProgramObjectCreationNode(Span.Empty, expression.Name), post);

            post = Simplifier.Simplify(post);
            return post;
        }

        private DynAssertionExpressionNode WpObjectCreation(DynProgramObjectCreationNode expression, DynAssertionExpressionNode post)
        {
            // Leaves the rewriting to the Substitute overload that takes only the class name.
            return post.Substitute(expression.ClassName);
        }

        public void Verify(IEnumerable<DynProgramClassNode> classes)
        {
            // Classes are verified one after another, each setting and clearing _classname itself.
            foreach (var cls in classes)
                Verify(cls);
        }

        public void Verify(DynProgramClassNode node)
        {
            _classname = node.Name;

            // The class-level contract is combined with each method's own contract through
            // Contract's & operator, so every method is checked against both.
            var globalClassContract = Contract.FromNodes(node.Contracts);
            foreach (var method in node.Methods)
            {
                var r = Contract.FromNodes(method.Contracts);
                var c = globalClassContract & r;
                Verify(method, c.PreCondition, c.PostCondition);
            }

            // Cleared so that requests raised after this call are not attributed to this class.
            _classname = String.Empty;
        }

        public void Verify(DynProgramMethodDeclarationNode node, DynAssertionExpressionNode preCondition, DynAssertionExpressionNode postCondition)
        {
            // The body's wp against the postcondition comes first; locals are bound afterwards
            // because those assignments must sit outside it, earliest in program order.
            var wp = Wp(node.Statements, postCondition);
            foreach (var name in GetProgramVariables(node.Statements).Distinct())
            {
                // skip parameter variables
                if (node.Parameters.Contains(name))
                    continue;

                // Each non-parameter variable is treated as assigned
                // AstExtensions.Programs.Undefined before the body runs, so the precondition can
                // only rely on parameters; Distinct keeps a variable used several times from being
                // bound twice.
                wp = WpAssignment(new DynAssertionVariableNode(node.Location, DynAssertionExpressionNode.NodeKind.ProgramVariable, name), AstExtensions.Programs.Undefined, wp);
            }

            // The final obligation is that the method's precondition implies this wp, with class
            // and method named in the message.
            RaiseVerificationRequest(preCondition.Implies(wp), String.Format("precondition of method {0}.{1} must imply weakest precondition", _classname, node.Name));
        }

        private IEnumerable<string> GetProgramVariables(IEnumerable<DynProgramStatementNode> statements)
        {
            // Collects names statement by statement, repeats included; the caller removes
            // duplicates.
            return statements.SelectMany(n => DynProgramVariableVisitor.Visit(n));
        }
    }
}
