/*
 * Defines the immutable node types of an assertion expression tree, each recording its source Span
 * and a NodeKind. The abstract base holds those two values, and each sealed subclass adds its
 * operands. Three classes accept several kinds: the quantifier, binary and variable nodes. They
 * call ValidateKind inside the base-constructor argument, so a mismatched kind throws before the
 * base constructor runs. Code that walks the tree, such as the transformer and FreeVariables,
 * switches on Kind and casts to the matching subclass. Each kind must therefore stay tied to the
 * one class that accepts it.
 */
using Dyn.Lexer;

namespace Dyn.Ast
{
    public abstract class DynAssertionExpressionNode
    {
        private readonly Span _location;
        public Span Location { get { return _location; } }

        /// <summary>
        /// There are 24 kinds spread over ten node classes: thirteen binary operators, two
        /// quantifiers and two variable kinds, with each remaining kind belonging to a single class
        /// (for example, Negate to DynAssertionUnaryNode). Adding a kind means adding a case to the
        /// relevant ValidateKind, the transformer dispatch and FreeVariables, or those will throw
        /// for it.
        /// </summary>
        public enum NodeKind
        {
            Addition,
            And,
            AssertionVariable,
            Division,
            Equality,
            Existential,
            GreaterThan,
            GreaterThanOrEqual,
            IfThenElse,
            Implies,
            InstanceVariable,
            LessThan,
            LessThanOrEqual,
            Modulus,
            Multiplication,
            Negate,
            Numeric,
            Or,
            Predicate,
            ProgramVariable,
            String,
            Subtraction,
            TypeCheck,
            Universal
        }


        
        private readonly NodeKind _kind;
        public NodeKind Kind { get { return _kind; } }

        /// <summary>
        /// Derived constructors pass in their fixed or validated kind; Location and Kind cannot
        /// change after this point.
        /// </summary>
        protected internal DynAssertionExpressionNode(Span location, NodeKind kind)
        {
            _location = location;
            _kind = kind;
        }
    }

    public sealed class DynAssertionQuantifierNode : DynAssertionExpressionNode
    {
        private readonly string _variable;
        public string Variable { get { return _variable; } }

        private readonly string _type;
        public string Type { get { return _type; } }

        private readonly DynAssertionExpressionNode _expression;
        public DynAssertionExpressionNode Expression { get { return _expression; } }

        /// <summary>
        /// Accepts only Universal or Existential and returns it unchanged, which lets it run inline
        /// in the base-constructor argument. Any other kind gets the exception built by
        /// Guard.EnumOutOfRangeException.
        /// </summary>
        public static NodeKind ValidateKind(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.Universal:
                case NodeKind.Existential:
                    return kind;
            }
            throw Guard.EnumOutOfRangeException("kind", kind);
        }

        /// <summary>
        /// Variable is the bound name, Type its type string and Expression the body it scopes over;
        /// all three go through Guard.EnsureNotNull before being stored.
        /// </summary>
        public DynAssertionQuantifierNode(Span location, NodeKind kind, string variable, string type,
            DynAssertionExpressionNode expression) : base(location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("variable", variable);
            Guard.EnsureNotNull("type", type);
            Guard.EnsureNotNull("expression", expression);
            
            _variable = variable;
            _type = type;
            _expression = expression;
        }
    }

    public sealed class DynAssertionTypeCheckNode : DynAssertionExpressionNode
    {
        private readonly DynAssertionExpressionNode _expression;
        public DynAssertionExpressionNode Expression { get { return _expression; } }

        private readonly System.Collections.Generic.ICollection<string> _typeSet;
        public System.Collections.Generic.ICollection<string> TypeSet { get { return _typeSet; } }
        
        public DynAssertionTypeCheckNode(Span location, DynAssertionExpressionNode expression,
            System.Collections.Generic.ICollection<string> typeSet)
            : base(location, NodeKind.TypeCheck)
        {
            Guard.EnsureNotNull("expression", expression);
            
            _expression = expression;
            _typeSet = typeSet.AsImmutableList();
        }
    }
    /// <summary>
    /// A predicate application: a name, checked with Guard.EnsureNotNull, plus its argument
    /// expressions.
    /// </summary>
    public sealed class DynAssertionPredicateNode : DynAssertionExpressionNode
    {
        private readonly string _name;
        public string Name{ get { return _name; } }

        private readonly System.Collections.Generic.IList<DynAssertionExpressionNode> _arguments;
        public System.Collections.Generic.IList<DynAssertionExpressionNode> Arguments
        { get { return _arguments; } }

        public DynAssertionPredicateNode(Span location, string name, 
            System.Collections.Generic.IList<DynAssertionExpressionNode> arguments) 
            : base(location, NodeKind.Predicate)
        {
            Guard.EnsureNotNull("name", name);
            
            _name = name;
            _arguments = arguments.AsImmutableList();
        }
    }
    /// <summary>
    /// Negate is the only unary kind, so the constructor takes no kind parameter.
    /// </summary>
    public sealed class DynAssertionUnaryNode : DynAssertionExpressionNode
    {
        private readonly DynAssertionExpressionNode _expression;
        public DynAssertionExpressionNode Expression { get { return _expression; } }

        public DynAssertionUnaryNode(Span location, DynAssertionExpressionNode expression)
            : base(location, NodeKind.Negate)
        {
            Guard.EnsureNotNull("expression", expression);
            _expression = expression;
        }
    }

    public sealed class DynAssertionBinaryNode : DynAssertionExpressionNode
    {
        private readonly DynAssertionExpressionNode _first;
        public DynAssertionExpressionNode First { get { return _first; } }
        private readonly DynAssertionExpressionNode _second;
        public DynAssertionExpressionNode Second { get { return _second; } }

        /// <summary>
        /// The thirteen accepted kinds are the arithmetic, comparison and logical operators.
        /// TypeCheck, Negate and every other kind are rejected, even those whose nodes also carry
        /// operands.
        /// </summary>
        public static NodeKind ValidateKind(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.Addition:
                case NodeKind.And:
                case NodeKind.Division:
                case NodeKind.Equality:
                case NodeKind.GreaterThan:
                case NodeKind.GreaterThanOrEqual:
                case NodeKind.Implies:
                case NodeKind.LessThan:
                case NodeKind.LessThanOrEqual:
                case NodeKind.Modulus:
                case NodeKind.Multiplication:
                case NodeKind.Or:
                case NodeKind.Subtraction:
                    return kind;
            }
            throw Guard.EnumOutOfRangeException("kind", kind);
        }

        /// <summary>
        /// The First/Second order is kept as given, which matters for Subtraction, Division,
        /// Modulus, the ordering comparisons and Implies.
        /// </summary>
        public DynAssertionBinaryNode(Span location, NodeKind kind, DynAssertionExpressionNode first, 
            DynAssertionExpressionNode second) : base(location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("first", first);
            Guard.EnsureNotNull("second", second);
            
            _first = first;
            _second = second;
        }
    }

    /// <summary>
    /// A conditional expression in which all three parts are required and checked with
    /// Guard.EnsureNotNull.
    /// </summary>
    public sealed class DynAssertionIfThenElseNode : DynAssertionExpressionNode
    {
        private readonly DynAssertionExpressionNode _condition;
        public DynAssertionExpressionNode Condition { get { return _condition; } }
        
        private readonly DynAssertionExpressionNode _trueBranch;
        public DynAssertionExpressionNode TrueBranch { get { return _trueBranch; } }

        private readonly DynAssertionExpressionNode _falseBranch;
        public DynAssertionExpressionNode FalseBranch { get { return _falseBranch; } }

        public DynAssertionIfThenElseNode(Span location, DynAssertionExpressionNode condition,
            DynAssertionExpressionNode trueBranch, DynAssertionExpressionNode falseBranch)
            : base(location, NodeKind.IfThenElse)
        {
            Guard.EnsureNotNull("condition", condition);
            Guard.EnsureNotNull("trueBranch", trueBranch);
            Guard.EnsureNotNull("falseBranch", falseBranch);
            
            _condition = condition;
            _trueBranch = trueBranch;
            _falseBranch = falseBranch;
        }
    }
    /// <summary>
    /// An integer literal held as an int, so its value must fit in Int32 before this node can be
    /// built.
    /// </summary>
    public sealed class DynAssertionNumericNode : DynAssertionExpressionNode
    {
        private readonly int _value;
        public int Value
        { get { return _value; } }
        
        public DynAssertionNumericNode(Span location, int value) : base(location, NodeKind.Numeric)
        {
            _value = value;
        }
    }

    public sealed class DynAssertionStringNode : DynAssertionExpressionNode
    {
        private readonly string _value;
        public string Value
        { get { return _value; } }

        public DynAssertionStringNode(Span location, string value) : base(location, NodeKind.String)
        {
            Guard.EnsureNotNull("value", value);
            
            _value = value;
        }
    }

    
    /// <summary>
    /// Field access: Name is read from the value of Expression and is kept as a plain string, not
    /// as a variable node.
    /// </summary>
    public sealed class DynAssertionInstanceVariableNode : DynAssertionExpressionNode
    {
        private readonly DynAssertionExpressionNode _expression;
        public DynAssertionExpressionNode Expression { get { return _expression; } }
        
        private readonly string _name;
        public string Name { get { return _name; } }

        public DynAssertionInstanceVariableNode(Span location, DynAssertionExpressionNode expression, string name) 
            : base(location, NodeKind.InstanceVariable)
        {
            Guard.EnsureNotNull("expression", expression);
            Guard.EnsureNotNull("name", name);
            
            _expression = expression;
            _name = name;
        }
    }

    public sealed class DynAssertionVariableNode : DynAssertionExpressionNode
    {
        private readonly string _name;
        public string Name { get { return _name; } }

        /// <summary>
        /// AssertionVariable and ProgramVariable share this class and differ only in Kind;
        /// FreeVariables prefixes assertion-variable names with an apostrophe to keep the two
        /// apart.
        /// </summary>
        public static NodeKind ValidateKind(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.AssertionVariable:
                case NodeKind.ProgramVariable:
                    return kind;
            }
            throw Guard.EnumOutOfRangeException("kind", kind);
        }

        public DynAssertionVariableNode(Span location, NodeKind kind, string name) : base(location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("name", name);
            _name = name;
        }
    }
}
