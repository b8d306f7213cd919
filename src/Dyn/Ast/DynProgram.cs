using System;
using System.Collections.Generic;
using Dyn.Lexer;

namespace Dyn.Ast
{
    /// <summary>
    /// Base class for all Dyn statement nodes
    /// </summary>
    public abstract class DynProgramStatementNode
    {
        /// <summary>
        /// The location of the statement in source code
        /// </summary>
        private readonly Span _location;

        /// <summary>
        /// The kind of the statement
        /// <seealso cref="NodeKind"/>
        /// </summary>
        private readonly NodeKind _kind;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramStatementNode"/> class.
        /// </summary>
        /// <param name="location">The location of the statement.</param>
        /// <param name="kind">The kind of the statement.</param>
        protected internal DynProgramStatementNode(Span location, NodeKind kind)
        {
            // Rejects values that are not named members of NodeKind, such as a cast integer. Every
            // node therefore carries a kind that the dispatch switches can name.
            Guard.EnsureEnumDefined("kind", kind);

            // The location is stored as given and not checked. Span is taken by value here.
            _location = location;
            _kind = kind;
        }

        /// <summary>
        /// Gets the location of the statement.
        /// </summary>
        /// <value>The location of the statement.</value>
        public Span Location { get { return _location; } }

        /// <summary>
        /// Gets the kind of the statement.
        /// </summary>
        /// <value>The kind of the statement.</value>
        public NodeKind Kind { get { return _kind; } }

        /// <summary>
        /// The kind of a statement
        /// </summary>
        public enum NodeKind
        {
            /// <summary>
            /// The order of these members carries no meaning. Dispatch and validation name each
            /// member explicitly.
            /// </summary>
            Assert,
            Assignment,
            ByTheWay,
            ConstructorCall,
            ObjectCreation,
            Ensures,
            If,
            InstanceVariable,
            Invariant,
            MethodCall,
            Requires,
            Variable,
            While,
        }
    }

    /// <summary>
    /// Abstract representation of an Dyn statement representing
    /// a contract declaration
    /// </summary>
    public sealed class DynProgramContractDeclarationNode : DynProgramStatementNode
    {
        /// <summary>
        /// The assertion expression that represents the contract
        /// </summary>
        private readonly DynAssertionExpressionNode _expression;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DynProgramContractDeclarationNode"/> class.
        /// </summary>
        /// <param name="location">The location of the node in source code.</param>
        /// <param name="kind">The kind of the node.</param>
        /// <param name="expression">The assertion expression representing the contract.</param>
        public DynProgramContractDeclarationNode(Span location, NodeKind kind,
            DynAssertionExpressionNode expression)
            : base(location, ValidateKind(kind))
        {
            // A contract always has an expression, so Expression is never null.
            Guard.EnsureNotNull("expression", expression);
            _expression = expression;
        }

        /// <summary>
        /// Validates the kind of the node.
        /// </summary>
        /// <param name="kind">The kind of the node.</param>
        /// <returns>The validated kind.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">kind;</exception>
        public static NodeKind ValidateKind(NodeKind kind)
        {
            // Only the contract kinds are allowed. The check runs inside the base-constructor
            // argument, so a wrong kind throws before any field is set and before the expression
            // null check.
            switch (kind)
            {
                case NodeKind.Assert:
                case NodeKind.ByTheWay:
                case NodeKind.Ensures:
                case NodeKind.Invariant:
                case NodeKind.Requires:
                    return kind;
                default:
                    // The exception carries the parameter name and the rejected value.
                    throw Guard.EnumOutOfRangeException(nameof(kind), kind);
            }
        }

        /// <summary>
        /// Gets the assertion expression representing the contract.
        /// </summary>
        /// <value>The assertion expression.</value>
        public DynAssertionExpressionNode Expression { get { return _expression; } }
    }

    /// <summary>
    /// Base class for all Dyn expression nodes
    /// </summary>
    public abstract class DynProgramExpressionNode : DynProgramStatementNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramExpressionNode"/> class.
        /// </summary>
        /// <param name="location">The location of the node in source code.</param>
        /// <param name="kind">The kind of the node.</param>
        protected internal DynProgramExpressionNode(Span location, NodeKind kind) : base(location, kind)
        {
        }
    }

    /// <summary>
    /// Abstract representation as an Dyn method call
    /// </summary>
    public sealed class DynProgramMethodCallNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The expression to call the method on
        /// </summary>
        private readonly DynProgramExpressionNode _expression;

        /// <summary>
        /// The name of the method to call
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The arguments to pass to the method
        /// </summary>
        private readonly IList<DynProgramExpressionNode> _arguments;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramMethodCallNode"/> class.
        /// </summary>
        /// <param name="location">The location in source code</param>
        /// <param name="expression">The expression to call the method on.</param>
        /// <param name="name">The name of the method to call.</param>
        /// <param name="arguments">The arguments passed to the method.</param>
        public DynProgramMethodCallNode(Span location, DynProgramExpressionNode expression,
            string name, IList<DynProgramExpressionNode> arguments)
            : base(location, NodeKind.MethodCall)
        {
            // The target is required. A call with no explicit receiver still needs an expression
            // node here.
            Guard.EnsureNotNull("expression", expression);
            Guard.EnsureNotNull("name", name);
            _expression = expression;
            _name = name;
            // The arguments go through AsImmutableList and are not null-checked here. What a null
            // list becomes depends on that extension.
            _arguments = arguments.AsImmutableList();
        }

        /// <summary>
        /// Gets the expression to call the method on.
        /// </summary>
        /// <value>The expression.</value>
        public DynProgramExpressionNode Expression { get { return _expression; } }

        /// <summary>
        /// Gets the name of the method to call.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the arguments passed to the method.
        /// </summary>
        /// <value>The arguments.</value>
        public IList<DynProgramExpressionNode> Arguments { get { return _arguments; } }
    }

    /// <summary>
    /// Abstract representation of an Dyn constructor call
    /// </summary>
    public sealed class DynProgramConstructorCallNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The name of the method to call
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The arguments to pass to the constructor
        /// </summary>
        private readonly IList<DynProgramExpressionNode> _arguments;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramConstructorCallNode"/>
        /// class.
        /// </summary>
        /// <param name="location">The location of the call in source code.</param>
        /// <param name="name">The name of the constructor.</param>
        /// <param name="arguments">The arguments passed to the method.</param>
        public DynProgramConstructorCallNode(Span location,
            string name, IList<DynProgramExpressionNode> arguments)
            : base(location, NodeKind.ConstructorCall)
        {
            Guard.EnsureNotNull("name", name);
            _name = name;
            // The arguments are stored the same way as for method calls. No receiver is stored,
            // only the constructor name.
            _arguments = arguments.AsImmutableList();
        }

        /// <summary>
        /// Gets the name of the constructor to call.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the arguments passed to the constructor.
        /// </summary>
        /// <value>The arguments.</value>
        public IList<DynProgramExpressionNode> Arguments { get { return _arguments; } }
    }

    /// <summary>
    /// Abstract representation of an Dyn object creation call
    /// </summary>
    public sealed class DynProgramObjectCreationNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The classname of the object to create
        /// </summary>
        private readonly string _classname;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramObjectCreationNode"/>
        /// class.
        /// </summary>
        /// <param name="location">The location in source code.</param>
        /// <param name="classname">The classname of the object to create.</param>
        public DynProgramObjectCreationNode(Span location, string classname)
            : base(location, NodeKind.ObjectCreation)
        {
            // Only the class name is kept. This node has no arguments.
            Guard.EnsureNotNull("classname", classname);
            _classname = classname;
        }

        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        /// <value>The classname.</value>
        public string ClassName { get { return _classname; } }
    }

    /// <summary>
    /// Abstract representation of an Dyn variable
    /// </summary>
    public sealed class DynProgramVariableNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The name of the variable
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramVariableNode"/>
        /// class.
        /// </summary>
        /// <param name="location">The location in source code.</param>
        /// <param name="kind">The kind of the variable.</param>
        /// <param name="name">The name of the variable.</param>
        public DynProgramVariableNode(Span location, NodeKind kind, string name)
            : base(location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("name", name);
            _name = name;
        }

        /// <summary>
        /// Validates the kind of the node.
        /// </summary>
        /// <param name="kind">The kind of the node.</param>
        /// <returns>The validated kind.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">kind;</exception>
        public static NodeKind ValidateKind(NodeKind kind)
        {
            // Variable nodes accept only these two kinds, so the transformer can cast either kind
            // back to DynProgramVariableNode.
            switch (kind)
            {
                case NodeKind.Variable:
                case NodeKind.InstanceVariable:
                    return kind;
                default:
                    throw Guard.EnumOutOfRangeException(nameof(kind), kind);
            }
        }

        /// <summary>
        /// Gets the name of the variable.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return _name; } }
    }

    /// <summary>
    /// Abstract representation as an Dyn if statement
    /// </summary>
    public sealed class DynProgramIfNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The condition that is expected to evaluate
        /// to a boolean expression
        /// </summary>
        private readonly DynProgramExpressionNode _condition;

        /// <summary>
        /// The statements that are executed if the if statement
        /// evaluates to true
        /// </summary>
        private readonly IList<DynProgramStatementNode> _trueBranch;

        /// <summary>
        /// The statements that are executed if the if statement
        /// evaluates to false
        /// </summary>
        private readonly IList<DynProgramStatementNode> _falseBranch;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramIfNode"/> class.
        /// </summary>
        /// <param name="location">The location of the node.</param>
        /// <param name="condition">The condition expression.</param>
        /// <param name="trueBranch">The true statements.</param>
        /// <param name="falseBranch">The false statements.</param>
        public DynProgramIfNode(Span location, DynProgramExpressionNode condition,
            IList<DynProgramStatementNode> trueBranch, IList<DynProgramStatementNode> falseBranch)
            : base(location, NodeKind.If)
        {
            Guard.EnsureNotNull("condition", condition);
            _condition = condition;
            // Both branches are stored through AsImmutableList. An if without an else is passed an
            // empty or null false branch here, not a missing field.
            _trueBranch = trueBranch.AsImmutableList();
            _falseBranch = falseBranch.AsImmutableList();
        }

        /// <summary>
        /// Gets the condition expression.
        /// </summary>
        /// <value>The condition.</value>
        public DynProgramExpressionNode Condition { get { return _condition; } }

        /// <summary>
        /// Gets the true statements.
        /// </summary>
        /// <value>The true statements.</value>
        public IList<DynProgramStatementNode> TrueBranch { get { return _trueBranch; } }

        /// <summary>
        /// Gets the false statements.
        /// </summary>
        /// <value>The false statements.</value>
        public IList<DynProgramStatementNode> FalseBranch { get { return _falseBranch; } }
    }

    /// <summary>
    /// Abstract representation of an Dyn while statement
    /// </summary>
    public sealed class DynProgramWhileNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The condition that is expected to evaluate
        /// to a boolean expression
        /// </summary>
        private readonly DynProgramExpressionNode _condition;

        /// <summary>
        /// The invariant of the while loop
        /// </summary>
        private readonly DynAssertionExpressionNode _invariant;

        /// <summary>
        /// The body of the while loop
        /// </summary>
        private readonly IList<DynProgramStatementNode> _body;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramWhileNode"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="invariant">The invariant.</param>
        /// <param name="body">The body.</param>
        public DynProgramWhileNode(Span location, DynProgramExpressionNode condition,
            DynAssertionExpressionNode invariant, IList<DynProgramStatementNode> body)
            : base(location, NodeKind.While)
        {
            Guard.EnsureNotNull("condition", condition);
            // A loop always has an invariant, unlike the Hoare program node, which substitutes
            // True for a missing condition.
            Guard.EnsureNotNull("invariant", invariant);
            _condition = condition;
            _invariant = invariant;
            // The body is stored through AsImmutableList, like the if branches.
            _body = body.AsImmutableList();
        }

        /// <summary>
        /// Gets the condition expression.
        /// </summary>
        /// <value>The condition.</value>
        public DynProgramExpressionNode Condition { get { return _condition; } }

        /// <summary>
        /// Gets the invariant of the while loop.
        /// </summary>
        /// <value>The invariant.</value>
        public DynAssertionExpressionNode Invariant { get { return _invariant; } }

        /// <summary>
        /// Gets the body of the while loop.
        /// </summary>
        /// <value>The body.</value>
        public IList<DynProgramStatementNode> Body { get { return _body; } }
    }

    /// <summary>
    /// Abstract representation as an Dyn assignment statement
    /// </summary>
    public sealed class DynProgramAssignmentNode : DynProgramExpressionNode
    {
        /// <summary>
        /// The variable to assign
        /// </summary>
        private readonly DynProgramVariableNode _variable;

        /// <summary>
        /// The expression to assign the variable to
        /// </summary>
        private readonly DynProgramExpressionNode _expression;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynProgramAssignmentNode"/> class.
        /// </summary>
        /// <param name="location">The location in source code.</param>
        /// <param name="variable">The variable.</param>
        /// <param name="expression">The expression.</param>
        public DynProgramAssignmentNode(Span location, DynProgramVariableNode variable,
            DynProgramExpressionNode expression)
            : base(location, NodeKind.Assignment)
        {
            // Both parts are required. The target is typed as a variable node, so only plain or
            // instance variables can be assigned.
            Guard.EnsureNotNull("variable", variable);
            Guard.EnsureNotNull("expression", expression);
            _variable = variable;
            _expression = expression;
        }

        /// <summary>
        /// Gets the variable to assign.
        /// </summary>
        /// <value>The variable.</value>
        public DynProgramVariableNode Variable { get { return _variable; } }

        /// <summary>
        /// Gets the expression to assign the variable to.
        /// </summary>
        /// <value>The expression.</value>
        public DynProgramExpressionNode Expression { get { return _expression; } }
    }

    /// <summary>
    /// Rewrites a tree by building a new node for every node it visits. Locations, kinds, names and
    /// parameters are carried over unchanged, so a subclass only needs to override the overloads
    /// for the nodes it wants to change. The rest are still rebuilt, so the result never shares
    /// statement nodes with the input, apart from the contract and invariant expressions that are
    /// passed through.
    /// </summary>
    public class DynProgramNodeTransformer
    {
        public virtual DynProgramClassNode Transform(DynProgramClassNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            // The name and parent are copied as is. Only the renames, methods and contracts are
            // rewritten, each through its own overload.
            return new DynProgramClassNode(node.Location, node.Name, node.Parent,
                node.Renames.Transform(Transform),
                node.Methods.Transform(Transform),
                node.Contracts.Transform(Transform));
        }

        public virtual DynProgramRenameDeclarationNode Transform(DynProgramRenameDeclarationNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            // A rename has no child nodes, so this overload only copies the location and both
            // names.
            return new DynProgramRenameDeclarationNode(node.Location,
                node.From, node.To);
        }

        public virtual DynProgramMethodDeclarationNode Transform(DynProgramMethodDeclarationNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            // Parameters are passed through unchanged. Statements and contracts are rewritten.
            return new DynProgramMethodDeclarationNode(node.Location, node.Name, node.Parameters,
                node.Statements.Transform(Transform), node.Contracts.Transform(Transform));
        }

        /// <summary>
        /// Dispatches on Kind rather than on the runtime type. Each Kind must therefore always
        /// belong to exactly one node class, or the cast below throws an InvalidCastException. A
        /// new kind needs a case here and in the expression overload, or it reaches the default
        /// branch and throws.
        /// </summary>
        public virtual DynProgramStatementNode Transform(DynProgramStatementNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            switch (node.Kind)
            {
                case DynProgramStatementNode.NodeKind.Assert:
                case DynProgramStatementNode.NodeKind.ByTheWay:
                case DynProgramStatementNode.NodeKind.Ensures:
                case DynProgramStatementNode.NodeKind.Invariant:
                case DynProgramStatementNode.NodeKind.Requires:
                    // All five contract kinds share one node class, matching the set accepted by
                    // DynProgramContractDeclarationNode.ValidateKind. The two lists must stay in
                    // step.
                    return Transform((DynProgramContractDeclarationNode)node);
                case DynProgramStatementNode.NodeKind.MethodCall:
                    return Transform((DynProgramMethodCallNode)node);
                case DynProgramStatementNode.NodeKind.ConstructorCall:
                    return Transform((DynProgramConstructorCallNode)node);
                case DynProgramStatementNode.NodeKind.ObjectCreation:
                    return Transform((DynProgramObjectCreationNode)node);
                case DynProgramStatementNode.NodeKind.InstanceVariable:
                case DynProgramStatementNode.NodeKind.Variable:
                    return Transform((DynProgramVariableNode)node);
                case DynProgramStatementNode.NodeKind.If:
                    return Transform((DynProgramIfNode)node);
                case DynProgramStatementNode.NodeKind.While:
                    return Transform((DynProgramWhileNode)node);
                case DynProgramStatementNode.NodeKind.Assignment:
                    return Transform((DynProgramAssignmentNode)node);
                default:
                    throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
            }
        }

        public virtual DynProgramContractDeclarationNode Transform(DynProgramContractDeclarationNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            // The assertion expression is reused as is, not rewritten. The new node shares it with
            // the old one.
            return new DynProgramContractDeclarationNode(node.Location, node.Kind,
                node.Expression);
        }

        /// <summary>
        /// Mirrors the statement dispatcher without the contract kinds, because contract
        /// declarations are not expression nodes. A contract kind reaching this overload falls to
        /// the default branch and throws.
        /// </summary>
        public virtual DynProgramExpressionNode Transform(DynProgramExpressionNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            switch (node.Kind)
            {
                case DynProgramStatementNode.NodeKind.MethodCall:
                    return Transform((DynProgramMethodCallNode)node);
                case DynProgramStatementNode.NodeKind.ConstructorCall:
                    return Transform((DynProgramConstructorCallNode)node);
                case DynProgramStatementNode.NodeKind.ObjectCreation:
                    return Transform((DynProgramObjectCreationNode)node);
                case DynProgramStatementNode.NodeKind.InstanceVariable:
                case DynProgramStatementNode.NodeKind.Variable:
                    return Transform((DynProgramVariableNode)node);
                case DynProgramStatementNode.NodeKind.If:
                    return Transform((DynProgramIfNode)node);
                case DynProgramStatementNode.NodeKind.While:
                    return Transform((DynProgramWhileNode)node);
                case DynProgramStatementNode.NodeKind.Assignment:
                    return Transform((DynProgramAssignmentNode)node);
                default:
                    throw Guard.EnumOutOfRangeException("node.Kind", node.Kind);
            }
        }

        public virtual DynProgramExpressionNode Transform(DynProgramMethodCallNode node)
        {
            // Calls the expression dispatcher on the target, so an override for the target's
            // concrete kind is honoured. Each argument is rewritten through the same overload set.
            return new DynProgramMethodCallNode(node.Location, Transform(node.Expression), node.Name,
                node.Arguments.Transform(Transform));
        }

        public virtual DynProgramExpressionNode Transform(DynProgramConstructorCallNode node)
        {
            return new DynProgramConstructorCallNode(node.Location, node.Name,
                node.Arguments.Transform(Transform));
        }

        public virtual DynProgramExpressionNode Transform(DynProgramObjectCreationNode node)
        {
            return new DynProgramObjectCreationNode(node.Location, node.ClassName);
        }

        public virtual DynProgramVariableNode Transform(DynProgramVariableNode node)
        {
            Guard.EnsureNotNull(nameof(node), node);
            // Kind is copied, so an instance variable stays an instance variable. ValidateKind
            // accepts it again in the new node.
            return new DynProgramVariableNode(node.Location, node.Kind, node.Name);
        }

        public virtual DynProgramExpressionNode Transform(DynProgramIfNode node)
        {
            // Both branches are rewritten element by element through the statement dispatcher. The
            // condition goes through the expression dispatcher.
            return new DynProgramIfNode(node.Location, Transform(node.Condition),
                node.TrueBranch.Transform(Transform), node.FalseBranch.Transform(Transform));
        }

        public virtual DynProgramExpressionNode Transform(DynProgramWhileNode node)
        {
            // The loop invariant is passed through unchanged. Only the condition and the body are
            // rebuilt.
            return new DynProgramWhileNode(node.Location, Transform(node.Condition), node.Invariant,
                node.Body.Transform(Transform));
        }

        public virtual DynProgramExpressionNode Transform(DynProgramAssignmentNode node)
        {
            // Transform(node.Variable) resolves to the variable overload, which returns a
            // DynProgramVariableNode. That keeps the result acceptable to the assignment
            // constructor, which needs a variable and not any expression. An override of that
            // overload must keep returning a variable node.
            return new DynProgramAssignmentNode(node.Location,
                Transform(node.Variable), Transform(node.Expression));
        }
    }

    /// <summary>
    /// Abstract representation of an Dyn Hoare-style program
    /// </summary>
    public sealed class DynHoareNode
    {
        /// <summary>
        /// The location of the program
        /// </summary>
        private readonly Span _location;

        /// <summary>
        /// The precondition of the program
        /// </summary>
        private readonly DynAssertionExpressionNode _preCondition;

        /// <summary>
        /// The statements of the program
        /// </summary>
        private readonly IList<DynProgramStatementNode> _statements;

        /// <summary>
        /// The postcondition of the program
        /// </summary>
        private readonly DynAssertionExpressionNode _postCondition;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynHoareNode"/> class.
        /// </summary>
        /// <param name="location">The location in source code.</param>
        /// <param name="preCondition">The initial assumption to be checked.</param>
        /// <param name="statements">The statements of the program.</param>
        /// <param name="postCondition">The final assertion to be checked.</param>
        public DynHoareNode(Span location, DynAssertionExpressionNode preCondition,
            IList<DynProgramStatementNode> statements, DynAssertionExpressionNode postCondition)
        {
            _location = location;
            // A missing precondition becomes AstExtensions.Assertions.True, so PreCondition is
            // never null. Consumers can read it without a null check.
            _preCondition = preCondition ?? AstExtensions.Assertions.True;
            // The statement list is stored through AsImmutableList. Later changes made by the
            // caller to the list it passed in are not meant to show through Statements.
            _statements = statements.AsImmutableList();
            // A missing postcondition is replaced the same way, so PostCondition is never null
            // either.
            _postCondition = postCondition ?? AstExtensions.Assertions.True;
        }

        /// <summary>
        /// Gets the location of the program.
        /// </summary>
        /// <value>The location.</value>
        public Span Location { get { return _location; } }

        /// <summary>
        /// Gets the precondition of the program.
        /// </summary>
        /// <value>The pre condition.</value>
        public DynAssertionExpressionNode PreCondition { get { return _preCondition; } }

        /// <summary>
        /// Gets the statements of the program.
        /// </summary>
        /// <value>The statements.</value>
        public IList<DynProgramStatementNode> Statements { get { return _statements; } }

        /// <summary>
        /// Gets the postcondition of the program.
        /// </summary>
        /// <value>The post condition.</value>
        public DynAssertionExpressionNode PostCondition { get { return _postCondition; } }
    }
}
