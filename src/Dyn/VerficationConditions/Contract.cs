namespace Dyn.VerficationConditions
{
    using System;
    using System.Collections.Generic;
    using Dyn.Ast;
    using Dyn.Lexer;
    using Assertions = Dyn.Ast.AstExtensions.Assertions;

    /// <summary>
    /// Represents a pre and postcondition of a service that can be added to the namespace environment.
    /// </summary>
    public struct Contract
    {
        /// <summary>The precondition.</summary>
        private readonly DynAssertionExpressionNode _pre;

        /// <summary>The postcondition.</summary>
        private readonly DynAssertionExpressionNode _post;

        /// <summary>
        /// Initializes a new instance of the <see cref="Contract"/> struct.
        /// </summary>
        /// <param name="pre">The precondition.</param>
        /// <param name="post">The postcondition.</param>
        public Contract(DynAssertionExpressionNode pre, DynAssertionExpressionNode post)
        {
            // Either side may be null, standing for "true"; the null is kept so that the &
            // operator and FromNodes can tell "no clause" from an explicit clause.
            _pre = pre;
            _post = post;
        }

        /// <summary>
        /// Gets the precondition.
        /// </summary>
        /// <value>The precondition. This value is never null.</value>
        public DynAssertionExpressionNode PreCondition
        {
            // A missing clause is read as "true", so callers never see null.
            get { return _pre ?? Assertions.True; }
        }

        /// <summary>
        /// Gets the postcondition.
        /// </summary>
        /// <value>The postcondition. This value is never null.</value>
        public DynAssertionExpressionNode PostCondition
        {
            get { return _post ?? Assertions.True; }
        }

        /// <summary>
        /// Creates a environment key for the given name and arity.
        /// </summary>
        /// <param name="name">The name to normalize.</param>
        /// <param name="arity">The arity to normalize.</param>
        /// <returns>The environment key indicating the service.</returns>
        public static string CreateKey(string name, int arity)
        {
            Guard.EnsureNotNull("name", name);
            Guard.EnsureNonnegative("arity", arity);
            // Name and arity make one key, so overloads by argument count stay apart: "push" with
            // arity 2 gives "push$2".
            return name + '$' + arity;
        }

        /// <summary>
        /// Creates an assertion expression that refers to a specific well known argument in this
        /// contract's namespace.
        /// </summary>
        /// <param name="i">The index of the well known argument to refer to.</param>
        /// <returns>The output <see cref="DynAssertionVariableNode"/> node.</returns>
        /// <remarks>Index 0 is reserved for the namespace's self pointer.</remarks>
        public static DynAssertionVariableNode CreateArgumentVariable(int i)
        {
            // Index 0 is the self pointer and declared parameters start at 1, as Normalize assigns
            // them.
            return new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "_a" + i);
        }

        /// <summary>
        /// Gets the qualified names for the arguments of a certain method, starting at index 0.
        /// </summary>
        /// <param name="num">The number of methods of the service.</param>
        /// <returns>The output list.</returns>
        public static List<string> GetArgumentVariables(int num)
        {
            var list = new List<string>();
            // The bound is inclusive, so num gives num + 1 names, covering index 0 for self; 2
            // gives "'_a0", "'_a1", "'_a2".
            for (int i = 0; i <= num; i++)
            {
                // Unlike CreateArgumentVariable, these names carry a leading quote.
                list.Add("'_a" + i);
            }

            return list;
        }

        /// <summary>
        /// Creates a contract from the given enumerable using the contract declaration nodes in the
        /// given enumerable.
        /// </summary>
        /// <param name="source">The source to search within.</param>
        /// <returns>
        /// A value indicating the contract expression derived from the given enumerable.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <c>null</c>.</exception>
        public static Contract FromNodes(IEnumerable<DynProgramContractDeclarationNode> source)
        {
            DynAssertionExpressionNode pre = null;
            DynAssertionExpressionNode post = null;

            // Clauses of one kind are joined by "and" in source order; an empty source gives a
            // contract whose two sides both read as "true".
            foreach (DynProgramContractDeclarationNode element in source)
            {
                switch (element.Kind)
                {
                    case DynProgramStatementNode.NodeKind.Requires:
                        pre = NullSafeAnd(pre, element.Expression);
                        break;

                    case DynProgramStatementNode.NodeKind.Ensures:
                        post = NullSafeAnd(post, element.Expression);
                        break;

                    // An invariant must hold both before and after, so it is added to both sides.
                    case DynProgramStatementNode.NodeKind.Invariant:
                        pre = NullSafeAnd(pre, element.Expression);
                        post = NullSafeAnd(post, element.Expression);
                        break;

                    // Any other statement kind in the contract list throws rather than being
                    // skipped.
                    default:
                        throw Guard.EnumOutOfRangeException("element.Kind", element.Kind);
                }
            }

            return new Contract(pre, post);
        }

        /// <summary>
        /// Normalizes this contract in the given namespace.
        /// </summary>
        /// <param name="parameters">The ordered set of program variables indicating the namespace.</param>
        /// <returns>An updated version of this contract, using the given methods as namespace.</returns>
        public Contract Normalize(IList<string> parameters)
        {
            var pre = PreCondition;
            var post = PostCondition;

            // Starts at 1 because argument 0 is reserved for self; the first parameter becomes
            // "_a1".
            int index = 1;

            foreach (string name in parameters)
            {
                var variable = new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.ProgramVariable, name);
                // Each program variable is replaced by its positional argument, so contracts
                // written with different parameter names compare the same.
                post = post.Substitute(variable, CreateArgumentVariable(index));
                pre = pre.Substitute(variable, CreateArgumentVariable(index));
                index++;
            }

            // Self and r are replaced after the parameters, and on both sides.
            pre = pre.Substitute(Assertions.Self, CreateArgumentVariable(0));
            pre = pre.Substitute(Assertions.r, WeakestPreconditionCalculus._r);
            post = post.Substitute(Assertions.Self, CreateArgumentVariable(0));
            post = post.Substitute(Assertions.r, WeakestPreconditionCalculus._r);
            return new Contract(pre, post);
        }

        /// <summary>
        /// Performs a logical and operations on the given list of nodes; these nodes may be null
        /// indicating the value "true". When both are null, the returned value will be null.
        /// </summary>
        /// <param name="first">The first node.</param>
        /// <param name="second">The second node.</param>
        /// <returns>
        /// The logically anded output; note that another contract validation methods has to be applied
        /// to avoid any possible duplicate nodes.
        /// </returns>
        private static DynAssertionExpressionNode NullSafeAnd(DynAssertionExpressionNode first, DynAssertionExpressionNode second)
        {
            // Null stands for "true", so "true and x" is simply x, and two nulls stay null.
            if (first == null)
            {
                return second;
            }

            if (second == null)
            {
                return first;
            }

            return first.And(Span.Empty, second);
        }

        /// <summary>
        /// Performs a logical and between the assertion node in this and another assertion node;
        /// null expressions indicate always true.
        /// </summary>
        /// <param name="first">The first node.</param>
        /// <param name="second">The second node.</param>
        /// <returns>
        /// The logically anded output; note that another contract validation methods has to be applied
        /// to avoid any possible duplicate nodes.
        /// </returns>
        public static Contract operator &(Contract first, Contract second)
        {
            // Works on the raw fields, not the properties, so the result keeps null where both
            // sides had no clause instead of building "true and true".
            return new Contract(NullSafeAnd(first._pre, second._pre), NullSafeAnd(first._post, second._post));
        }
    }
}
