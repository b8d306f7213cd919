/*
 * Declares the immutable nodes describing a program's classes: a class node holding its name,
 * parent name, rename declarations, method declarations and contracts, plus the rename and method
 * nodes it contains. Each constructor checks its name strings with Guard.EnsureNotNull and stores
 * lists through AsImmutableList. Every field is readonly and exposed only through a getter.
 */
using Dyn.Lexer;
using System.Collections.Generic;

namespace Dyn.Ast
{
    public sealed class DynProgramClassNode
    {
        private readonly Span _location;
        public Span Location { get { return _location; } }
        
        private readonly string _name;
        public string Name { get { return _name; } }
        
        /// <summary>
        /// Parent goes through the same Guard.EnsureNotNull check as Name rather than being
        /// optional.
        /// </summary>
        private readonly string _parent;
        public string Parent { get { return _parent; } }

        private readonly IList<DynProgramRenameDeclarationNode> _renames;
        public IList<DynProgramRenameDeclarationNode> Renames
        { get { return _renames; } }

        private readonly IList<DynProgramMethodDeclarationNode> _methods;
        public IList<DynProgramMethodDeclarationNode> Methods
        { get { return _methods; } }

        private readonly IList<DynProgramContractDeclarationNode> _contracts;
        public IList<DynProgramContractDeclarationNode> Contracts
        { get { return _contracts; } }
        
        /// <summary>
        /// The renames, methods and contracts lists are each passed to AsImmutableList; only name
        /// and parent go through Guard.EnsureNotNull.
        /// </summary>
        public DynProgramClassNode(Span location, string name, string parent, 
            IList<DynProgramRenameDeclarationNode> renames,
            IList<DynProgramMethodDeclarationNode> methods,
            IList<DynProgramContractDeclarationNode> contracts)
        {
            Guard.EnsureNotNull("name", name);
            Guard.EnsureNotNull("parent", parent);
            _location = location;
            _name = name;
            _parent = parent;
            _renames = renames.AsImmutableList();
            _methods = methods.AsImmutableList();
            _contracts = contracts.AsImmutableList();
        }
    }

    /// <summary>
    /// Pairs a From name with a To name, with both checked by Guard.EnsureNotNull.
    /// </summary>
    public sealed class DynProgramRenameDeclarationNode 
    {
        private readonly Span _location;
        private readonly string _from;
        private readonly string _to;

        public Span Location { get { return _location; } }
        public string From { get { return _from; } }
        public string To { get { return _to; } }
        
        public DynProgramRenameDeclarationNode(Span location, string from, string to) 
        {
            Guard.EnsureNotNull("from", from);
            Guard.EnsureNotNull("to", to);
            
            _location = location;
            _from = from;
            _to = to;
        }
    }

    public sealed class DynProgramMethodDeclarationNode 
    {
        private readonly Span _location;
        public Span Location { get { return _location; } }
        
        private readonly string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// Parameters are held as plain name strings, not as nodes.
        /// </summary>
        private readonly IList<string> _parameters;
        public IList<string> Parameters
        { get { return _parameters; } }

        private readonly IList<DynProgramStatementNode> _statements;
        public IList<DynProgramStatementNode> Statements
        { get { return _statements; } }

        private readonly IList<DynProgramContractDeclarationNode> _contracts;
        public IList<DynProgramContractDeclarationNode> Contracts
        { get { return _contracts; } }
        
        /// <summary>
        /// Of the three lists, only contracts is passed to Guard.EnsureNotNull; parameters and
        /// statements go straight to AsImmutableList.
        /// </summary>
        public DynProgramMethodDeclarationNode(Span location, string name,
            IList<string> parameters,
            IList<DynProgramStatementNode> statements,
            IList<DynProgramContractDeclarationNode> contracts) 
        {
            Guard.EnsureNotNull("name", name);
            Guard.EnsureNotNull("contracts", contracts);
            
            _location = location;
            _name = name;
            _parameters = parameters.AsImmutableList();
            _statements = statements.AsImmutableList();
            _contracts = contracts.AsImmutableList();
        }
    }
}
