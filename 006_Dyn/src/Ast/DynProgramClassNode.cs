using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dyn.Lexer;

namespace Dyn.Ast
{
    /// <summary>
    ///   Represent a class declaration in a program.
    /// </summary>
    public sealed class DynProgramClassNode
    {
        /// <summary>
        /// Parent cannot be null, so a class with no parent needs some non-null value from the
        /// caller. The three lists are taken as read-only snapshots.
        /// </summary>
        public DynProgramClassNode(
                Span location,
                string name,
                string parent,
                IList<DynProgramRenameDeclarationNode> renames,
                IList<DynProgramMethodDeclarationNode> methods,
                IList<DynProgramContractDeclarationNode> contracts)
        {
            Guard.EnsureNotNull("name", name);
            Guard.EnsureNotNull("parent", parent);

            _location = location;
            _name = name;
            _parent = parent;
            _renames = Utilities.AsImmutableList(renames);
            _methods = Utilities.AsImmutableList(methods);
            _contracts = Utilities.AsImmutableList(contracts);
        }

        public Span Location
        {
            get { return _location; }
        }

        public String Name
        {
            get { return _name; }
        }

        public String Parent
        {
            get { return _parent; }
        }

        public IList<DynProgramRenameDeclarationNode> Renames
        {
            get { return _renames; }
        }

        public IList<DynProgramMethodDeclarationNode> Methods
        {
            get { return _methods; }
        }

        public IList<DynProgramContractDeclarationNode> Contracts
        {
            get { return _contracts; }
        }

        // Fields //

        private readonly Span _location;
        private readonly String _name;
        private readonly String _parent;
        private readonly IList<DynProgramRenameDeclarationNode> _renames;
        private readonly IList<DynProgramMethodDeclarationNode> _methods;
        private readonly IList<DynProgramContractDeclarationNode> _contracts;
    }

    /// <summary>
    ///   Represents a declaration of a set of renames to be used in the body or contracts of a given method.
    /// </summary>
    public sealed class DynProgramRenameDeclarationNode
    {
        /// <summary>
        /// One from/to name pair; both names are required.
        /// </summary>
        public DynProgramRenameDeclarationNode(Span location, string from, string to)
        {
            Guard.EnsureNotNull("from", from);
            Guard.EnsureNotNull("to", to);

            _location = location;
            _from = from;
            _to = to;
        }

        public Span Location
        {
            get { return _location; }
        }

        public string From
        {
            get { return _from; }
        }

        public string To
        {
            get { return _to; }
        }

        // Fields //

        private readonly Span _location;
        private readonly string _from;
        private readonly string _to;
    }

    /// <summary>
    ///   Represents a declaration of a method.
    /// </summary>
    public sealed class DynProgramMethodDeclarationNode
    {
        /// <summary>
        /// Only contracts is null-checked here. Parameters and statements are passed straight to
        /// AsImmutableList, so their null handling is up to that helper.
        /// </summary>
        public DynProgramMethodDeclarationNode(
                Span location,
                string name,
                IList<string> parameters,
                IList<DynProgramStatementNode> statements,
                IList<DynProgramContractDeclarationNode> contracts)
        {
            Guard.EnsureNotNull("name", name);
            Guard.EnsureNotNull("contracts", contracts);

            _location = location;
            _name = name;
            _parameters = Utilities.AsImmutableList(parameters);
            _statements = Utilities.AsImmutableList(statements);
            _contracts = Utilities.AsImmutableList(contracts);
        }

        public Span Location
        {
            get { return _location; }
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<string> Parameters
        {
            get { return _parameters; }
        }

        public IList<DynProgramStatementNode> Statements
        {
            get { return _statements; }
        }

        public IList<DynProgramContractDeclarationNode> Contracts
        {
            get { return _contracts; }
        }

        // Fields //

        private readonly Span _location;
        private readonly string _name;
        private readonly IList<string> _parameters;
        private readonly IList<DynProgramStatementNode> _statements;
        private readonly IList<DynProgramContractDeclarationNode> _contracts;
    }

    /// <summary>
    ///   Base class for program statements.
    /// </summary>
    public abstract class DynProgramStatementNode
    {
        /// <summary>
        /// Statement kinds. Unlike the assertion nodes, this base class does not check that a kind
        /// matches the subclass.
        /// </summary>
        public enum NodeKind
        {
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
            While
        }

        public Span Location
        {
            get { return _location; }
        }

        public NodeKind Kind
        {
            get { return _kind; }
        }

        protected internal DynProgramStatementNode(Span location, NodeKind kind)
        {
            // Rejects only integer values that are not declared members of the enum, such as a
            // value cast from an int.
            Guard.EnsureEnumDefined<NodeKind>("kind", (int)kind);

            _location = location;
            _kind = kind;
        }

        // Fields //

        private readonly Span _location;
        private readonly NodeKind _kind;
    }
}
