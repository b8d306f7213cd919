using System;
using System.Collections.Generic;

using Dyn.Lexer;

namespace Dyn.Ast
{
    /// <summary>
    ///   Base class for assertion language AST.
    /// </summary>
    public abstract class DynAssertionExpressionNode
    {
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

        public Span Location
        {
            get { return _location; }
        }

        public NodeKind Kind
        {
            get { return _kind; }
        }

        /// <summary>
        /// Each call returns a newly built list that the caller may modify. Names can repeat when a
        /// variable occurs more than once, and assertion variables carry a leading apostrophe.
        /// </summary>
        public abstract System.Collections.Generic.List<string> FreeVariables();

        protected internal DynAssertionExpressionNode(Span location, NodeKind kind)
        {
            _location = location;
            _kind = kind;
        }

        // Fields //

        private readonly Span _location;
        private readonly NodeKind _kind;
    }

    /// <summary>
    ///   Represent quantifier assertions.
    /// </summary>
    public sealed class DynAssertionQuantifierNode : DynAssertionExpressionNode
    {
        /// <summary>
        /// Only Universal and Existential are accepted; any other kind throws before any field is
        /// set.
        /// </summary>
        public DynAssertionQuantifierNode(Span location, NodeKind kind, string variable, string type, DynAssertionExpressionNode expression)
            : base(location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("variable", variable);
            Guard.EnsureNotNull("type", type);
            Guard.EnsureNotNull("expression", expression);

            _variable = variable;
            _type = type;
            _expression = expression;
        }

        public static NodeKind ValidateKind(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.Universal:
                case NodeKind.Existential:
                    return kind;

                default:
                    throw Guard.EnumOutOfRangeException<NodeKind>("kind", (int)kind);
            }
        }

        public string Variable
        {
            get { return _variable; }
        }

        public string Type
        {
            get { return _type; }
        }

        public DynAssertionExpressionNode Expression
        {
            get { return _expression; }
        }

        public override List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = this._expression.FreeVariables();

            // The bound variable is removed by plain name. If it is an assertion variable in the
            // body, it shows up there as "'name" and does not match the bare name, so it stays in
            // the result.
            v.RemoveAll(item => item.Equals(this._variable));

            return v;
        }

        // Fields //

        private readonly string _variable;
        private readonly string _type;
        private readonly DynAssertionExpressionNode _expression;
    }

    /// <summary>
    ///   Represents an assertion of type check for the result of evaluating a given expression.
    /// </summary>
    public sealed class DynAssertionTypeCheckNode : DynAssertionExpressionNode
    {
        public DynAssertionTypeCheckNode(Span location, DynAssertionExpressionNode expression, ICollection<string> typeSet)
            : base(location, NodeKind.TypeCheck)
        {
            Guard.EnsureNotNull("expression", expression);

            _expression = expression;
            // TypeSet is a read-only snapshot of the argument, so a caller changing its own set
            // later does not affect this node.
            _typeSet = Utilities.AsImmutableList(typeSet);
        }

        public DynAssertionExpressionNode Expression
        {
            get { return _expression; }
        }

        public ICollection<string> TypeSet
        {
            get { return _typeSet; }
        }

        public override System.Collections.Generic.List<string> FreeVariables()
        {
            return this._expression.FreeVariables();
        }

        // Fields //

        private readonly DynAssertionExpressionNode _expression;
        private readonly ICollection<string> _typeSet;
    }

    /// <summary>
    ///   Represents an assertion of predicate form.
    /// </summary>
    public sealed class DynAssertionPredicateNode : DynAssertionExpressionNode
    {
        public DynAssertionPredicateNode(
                Span location, string name, IList<DynAssertionExpressionNode> arguments)
            : base(location, NodeKind.Predicate)
        {
            Guard.EnsureNotNull("name", name);

            _name = name;
            // Arguments is copied into a read-only list; changes to the caller's list afterwards
            // do not reach this node.
            _arguments = Utilities.AsImmutableList(arguments);
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<DynAssertionExpressionNode> Arguments
        {
            get { return _arguments; }
        }

        /// <summary>
        /// Free variables of all arguments in order, with duplicates kept. Zero arguments give an
        /// empty list.
        /// </summary>
        public override System.Collections.Generic.List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = new System.Collections.Generic.List<string>();

            foreach (DynAssertionExpressionNode node in this._arguments)
            {
                v.AddRange(node.FreeVariables());
            }

            return v; 
        }


        // Fields //

        private readonly string _name;
        private readonly IList<DynAssertionExpressionNode> _arguments;
    }

    /// <summary>
    ///   Represents an assertion of an unary form.
    /// </summary>
    public sealed class DynAssertionUnaryNode : DynAssertionExpressionNode
    {
        /// <summary>
        /// The kind is always Negate; this is the only unary kind there is.
        /// </summary>
        public DynAssertionUnaryNode(Span location, DynAssertionExpressionNode expression)
            : base(location, NodeKind.Negate)
        {
            Guard.EnsureNotNull("expression", expression);

            _expression = expression;
        }

        public DynAssertionExpressionNode Expression
        {
            get { return _expression; }
        }

        public override System.Collections.Generic.List<string> FreeVariables()
        {
            return this._expression.FreeVariables();
        }

        // Fields //

        private readonly DynAssertionExpressionNode _expression;
    }

    /// <summary>
    ///   Represents an assertion of a binary form.
    /// </summary>
    public sealed class DynAssertionBinaryNode : DynAssertionExpressionNode
    {
        public DynAssertionBinaryNode(
                Span location, NodeKind kind, DynAssertionExpressionNode first, DynAssertionExpressionNode second)
            : base (location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("first", first);
            Guard.EnsureNotNull("second", second);

            _first = first;
            _second = second;
        }

        /// <summary>
        /// Accepts exactly the thirteen binary kinds that the transformer sends to the binary
        /// overload; anything else throws.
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

                default:
                    throw Guard.EnumOutOfRangeException<NodeKind>("kind", (int)kind);
            }
        }

        public DynAssertionExpressionNode First
        {
            get { return _first; }
        }

        public DynAssertionExpressionNode Second
        {
            get { return _second; }
        }

        /// <summary>
        /// The list from First is reused and extended, which is allowed because every FreeVariables
        /// call returns a new list.
        /// </summary>
        public override List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = this.First.FreeVariables();
            v.AddRange(this.Second.FreeVariables());
            return v;
        }

        // Fields //

        private readonly DynAssertionExpressionNode _first;
        private readonly DynAssertionExpressionNode _second;
    }

    /// <summary>
    ///   Represents an assertion of an if-then-else form.
    /// </summary>
    public sealed class DynAssertionIfThenElseNode : DynAssertionExpressionNode
    {
        public DynAssertionIfThenElseNode(
                Span location,
                DynAssertionExpressionNode condition,
                DynAssertionExpressionNode trueBranch,
                DynAssertionExpressionNode falseBranch)
            : base(location, DynAssertionExpressionNode.NodeKind.IfThenElse)
        {
            Guard.EnsureNotNull("condition", condition);
            Guard.EnsureNotNull("trueBranch", trueBranch);
            Guard.EnsureNotNull("falseBranch", falseBranch);

            _condition = condition;
            _trueBranch = trueBranch;
            _falseBranch = falseBranch;
        }

        public DynAssertionExpressionNode Condition
        {
            get { return _condition; }
        }

        public DynAssertionExpressionNode TrueBranch
        {
            get { return _trueBranch; }
        }

        public DynAssertionExpressionNode FalseBranch
        {
            get { return _falseBranch; }
        }

        public override List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = this.Condition.FreeVariables();
            v.AddRange(this.TrueBranch.FreeVariables());
            v.AddRange(this.FalseBranch.FreeVariables());
            return v;
        }

        // Fields //

        private readonly DynAssertionExpressionNode _condition;
        private readonly DynAssertionExpressionNode _trueBranch;
        private readonly DynAssertionExpressionNode _falseBranch;
    }

    /// <summary>
    ///   A numeric constant in assertion language.
    /// </summary>
    public sealed class DynAssertionNumericNode : DynAssertionExpressionNode
    {
        public DynAssertionNumericNode(Span location, int value)
            : base(location, NodeKind.Numeric)
        {
            _value = value;
        }

        public int Value { get { return _value; } }

        public override System.Collections.Generic.List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = new System.Collections.Generic.List<string>();
            return v;
        }

        // Fields //

        private readonly int _value;
    }

    /// <summary>
    ///   A string constant in assertion language.
    /// </summary>
    public sealed class DynAssertionStringNode : DynAssertionExpressionNode
    {
        public DynAssertionStringNode(Span location, string value)
            : base(location, NodeKind.String)
        {
            Guard.EnsureNotNull("value", value);
            _value = value;
        }

        public string Value { get { return _value; } }

        public override System.Collections.Generic.List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = new System.Collections.Generic.List<string>();
            return v;
        }

        // Fields //

        private readonly string _value;
    }

    /// <summary>
    ///   An instance variable in assertion language.
    /// </summary>
    public sealed class DynAssertionInstanceVariableNode : DynAssertionExpressionNode
    {
        public DynAssertionInstanceVariableNode(
                Span location,
                DynAssertionExpressionNode expression,
                string name)
            : base(location, NodeKind.InstanceVariable)
        {
            Guard.EnsureNotNull("expression", expression);
            Guard.EnsureNotNull("name", name);

            _expression = expression;
            _name = name;
        }

        public DynAssertionExpressionNode Expression
        {
            get { return _expression; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Always empty, so no variable used inside Expression is reported from here.
        /// </summary>
        public override System.Collections.Generic.List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v = new System.Collections.Generic.List<string>();
            return v;
        }

        // Fields //

        private readonly DynAssertionExpressionNode _expression;
        private readonly string _name;
    }

    /// <summary>
    ///   A variable in assertion language.  
    /// </summary>
    /// <remarks>
    ///   Be it a program variable of an assertion variable, the wrapper is responsible for validation.
    /// </remarks>
    public sealed class DynAssertionVariableNode : DynAssertionExpressionNode
    {
        /// <summary>
        /// The kind must be AssertionVariable or ProgramVariable. Whether the name fits that kind
        /// is left to the caller.
        /// </summary>
        public DynAssertionVariableNode(Span location, NodeKind kind, string name)
            : base (location, ValidateKind(kind))
        {
            Guard.EnsureNotNull("name", name);

            _name = name;
        }

        public static NodeKind ValidateKind(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.AssertionVariable:
                case NodeKind.ProgramVariable:
                    return kind;

                default:
                    throw Guard.EnumOutOfRangeException<NodeKind>("kind", (int)kind);
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public override List<string> FreeVariables()
        {
            System.Collections.Generic.List<string> v;

            if (this.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable)
            {
                // An assertion variable named x is reported as 'x, and a program variable named x
                // as plain x. This keeps the two kinds apart in one list.
                v = new System.Collections.Generic.List<string>() { string.Format("'{0}", this.Name) };
            }
            else
            {
                v = new System.Collections.Generic.List<string>() { this.Name };
            }

            return v;
        }
        // Fields //

        private readonly string _name;
    }
}
