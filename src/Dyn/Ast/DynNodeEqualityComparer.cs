/*
 * Decides structural equality, with matching hash codes, for the assertion, program and Hoare
 * syntax-tree nodes. Overloads for the abstract node types switch on Kind, cast to the concrete
 * node type and call the concrete overload. Concrete overloads compare or hash the node's Kind
 * where it has one, its Location, its strings with ordinal rules, and its child nodes and child
 * sequences by recursing back into these overloads. Each concrete hash starts from a fixed seed
 * and, for each field, multiplies by a prime and adds. Location takes part in both equality and
 * hashing, so identical subtrees at different source positions are unequal.
 */
#pragma warning disable 1591

namespace Dyn.Ast {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Class that arbitrates structural equality between AST nodes.
	/// </summary>
	public sealed class DynNodeEqualityComparer : IEqualityComparer<DynAssertionExpressionNode>,
		IEqualityComparer<DynAssertionQuantifierNode>,
		IEqualityComparer<DynAssertionTypeCheckNode>,
		IEqualityComparer<DynAssertionPredicateNode>,
		IEqualityComparer<DynAssertionUnaryNode>,
		IEqualityComparer<DynAssertionBinaryNode>,
		IEqualityComparer<DynAssertionIfThenElseNode>,
		IEqualityComparer<DynAssertionNumericNode>,
		IEqualityComparer<DynAssertionStringNode>,
		IEqualityComparer<DynAssertionInstanceVariableNode>,
		IEqualityComparer<DynAssertionVariableNode>,
		IEqualityComparer<DynProgramClassNode>,
		IEqualityComparer<DynProgramRenameDeclarationNode>,
		IEqualityComparer<DynProgramMethodDeclarationNode>,
		IEqualityComparer<DynProgramStatementNode>,
		IEqualityComparer<DynProgramContractDeclarationNode>,
		IEqualityComparer<DynProgramExpressionNode>,
		IEqualityComparer<DynProgramMethodCallNode>,
		IEqualityComparer<DynProgramConstructorCallNode>,
		IEqualityComparer<DynProgramVariableNode>,
		IEqualityComparer<DynProgramIfNode>,
		IEqualityComparer<DynProgramWhileNode>,
		IEqualityComparer<DynProgramAssignmentNode>,
		IEqualityComparer<DynHoareNode> {
		/// <summary>
		/// Ordinal comparison matches characters exactly, so "x" and "X" are unequal. It treats two
		/// null strings as equal and a single null as unequal.
		/// </summary>
		private static readonly IEqualityComparer<string> STRING_COMPARER = StringComparer.Ordinal;

		/// <summary>
		/// The running hash is multiplied by this before each field is added, so the same field
		/// values folded in a different order give a different hash.
		/// </summary>
		private const int HASH_PRIME = 127;
		/// <summary>
		/// Starting value of each concrete hash. Under C#'s default unchecked arithmetic the first
		/// step already wraps: 1835582417 * 127 is 233118966959, which leaves 1190732975 as an int
		/// before the first field's hash is added.
		/// </summary>
		private const int HASH_SEED = 1835582417;

		/// <summary>
		/// Initializes a new instance of the <see cref="DynNodeEqualityComparer"/> class.
		/// </summary>
		public DynNodeEqualityComparer() {}

		#region Utilities
		/// <summary>
		/// Hashes a possibly null string: null maps to 0, and other strings use string.GetHashCode.
		/// That method agrees with the ordinal STRING_COMPARER, so strings that compare equal also
		/// hash alike.
		/// </summary>
		private static int GetHashCode(string value) {
			return value != null ? value.GetHashCode() : /* return an arbitrary value */ 0;
		}
		#endregion

		#region GetHashCode (abstract types)
		/// <summary>
		/// Dispatches by Kind to the concrete overload, so a node gets the same hash whether it is
		/// hashed through this abstract type or its concrete type, which keeps it consistent with
		/// the abstract Equals. For example, a node of Kind And is cast to DynAssertionBinaryNode.
		/// obj must be non-null because Kind is read first, and a Kind not listed throws the
		/// exception built by Guard.
		/// </summary>
		public int GetHashCode(DynAssertionExpressionNode obj) {
			switch (obj.Kind) {
				// Both quantifier kinds share one node type; the Kind folded into its hash keeps
				// them apart.
				case DynAssertionExpressionNode.NodeKind.Existential:
				case DynAssertionExpressionNode.NodeKind.Universal:
					return GetHashCode((DynAssertionQuantifierNode)obj);
				case DynAssertionExpressionNode.NodeKind.TypeCheck:
					return GetHashCode((DynAssertionTypeCheckNode)obj);
				case DynAssertionExpressionNode.NodeKind.Predicate:
					return GetHashCode((DynAssertionPredicateNode)obj);
				case DynAssertionExpressionNode.NodeKind.Negate:
					return GetHashCode((DynAssertionUnaryNode)obj);
				// All binary operators share one node type; Kind tells Addition from Subtraction
				// and the rest.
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
					return GetHashCode((DynAssertionBinaryNode)obj);
				case DynAssertionExpressionNode.NodeKind.IfThenElse:
					return GetHashCode((DynAssertionIfThenElseNode)obj);
				case DynAssertionExpressionNode.NodeKind.Numeric:
					return GetHashCode((DynAssertionNumericNode)obj);
				case DynAssertionExpressionNode.NodeKind.String:
					return GetHashCode((DynAssertionStringNode)obj);
				case DynAssertionExpressionNode.NodeKind.InstanceVariable:
					return GetHashCode((DynAssertionInstanceVariableNode)obj);
				// Assertion and program variables share one node type and differ only by Kind.
				case DynAssertionExpressionNode.NodeKind.AssertionVariable:
				case DynAssertionExpressionNode.NodeKind.ProgramVariable:
					return GetHashCode((DynAssertionVariableNode)obj);
				default:
					throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("obj.Kind", (int)obj.Kind);
			}
		}

		/// <summary>
		/// The same dispatch for statements: the five contract kinds go to the contract declaration
		/// node, and the other kinds go to their call, variable, control-flow or assignment nodes.
		/// obj must be non-null.
		/// </summary>
		public int GetHashCode(DynProgramStatementNode obj) {
			switch (obj.Kind) {
				case DynProgramStatementNode.NodeKind.Assert:
				case DynProgramStatementNode.NodeKind.ByTheWay:
				case DynProgramStatementNode.NodeKind.Ensures:
				case DynProgramStatementNode.NodeKind.Invariant:
				case DynProgramStatementNode.NodeKind.Requires:
					return GetHashCode((DynProgramContractDeclarationNode)obj);
				case DynProgramStatementNode.NodeKind.MethodCall:
					return GetHashCode((DynProgramMethodCallNode)obj);
				case DynProgramStatementNode.NodeKind.ConstructorCall:
					return GetHashCode((DynProgramConstructorCallNode)obj);
				case DynProgramStatementNode.NodeKind.InstanceVariable:
				case DynProgramStatementNode.NodeKind.Variable:
					return GetHashCode((DynProgramVariableNode)obj);
				case DynProgramStatementNode.NodeKind.If:
					return GetHashCode((DynProgramIfNode)obj);
				case DynProgramStatementNode.NodeKind.While:
					return GetHashCode((DynProgramWhileNode)obj);
				case DynProgramStatementNode.NodeKind.Assignment:
					return GetHashCode((DynProgramAssignmentNode)obj);
				default:
					throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("obj.Kind", (int)obj.Kind);
			}
		}

		/// <summary>
		/// Program expressions reuse the statement Kind enumeration but cover only the non-contract
		/// kinds. An expression whose Kind is Assert, ByTheWay, Ensures, Invariant or Requires
		/// reaches default and throws.
		/// </summary>
		public int GetHashCode(DynProgramExpressionNode obj) {
			switch (obj.Kind) {
				case DynProgramStatementNode.NodeKind.MethodCall:
					return GetHashCode((DynProgramMethodCallNode)obj);
				case DynProgramStatementNode.NodeKind.ConstructorCall:
					return GetHashCode((DynProgramConstructorCallNode)obj);
				case DynProgramStatementNode.NodeKind.InstanceVariable:
				case DynProgramStatementNode.NodeKind.Variable:
					return GetHashCode((DynProgramVariableNode)obj);
				case DynProgramStatementNode.NodeKind.If:
					return GetHashCode((DynProgramIfNode)obj);
				case DynProgramStatementNode.NodeKind.While:
					return GetHashCode((DynProgramWhileNode)obj);
				case DynProgramStatementNode.NodeKind.Assignment:
					return GetHashCode((DynProgramAssignmentNode)obj);
				default:
					throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("obj.Kind", (int)obj.Kind);
			}
		}
		#endregion

		#region GetHashCode (concrete types)
		/// <summary>
		/// Folds Kind, Location, the body expression, then the Type and Variable strings. These are
		/// the same values Equals compares, so equal quantifiers hash equally. Kind separates an
		/// Existential from a Universal over the same variable.
		/// </summary>
		public int GetHashCode(DynAssertionQuantifierNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			// Recurses into the body through the overload for its static type, so the cost grows
			// with the size of the subtree.
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			hash = hash * HASH_PRIME + GetHashCode(obj.Type);
			hash = hash * HASH_PRIME + GetHashCode(obj.Variable);
			return hash;
		}

		/// <summary>
		/// TypeSet is hashed through EnumerableDeepGetHashCode with the overload of this class that
		/// fits its element type. Equals compares the same elements with Object.Equals.
		/// </summary>
		public int GetHashCode(DynAssertionTypeCheckNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.TypeSet.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			return hash;
		}

		/// <summary>
		/// Hashes the argument list through this class's overloads, then the predicate name. Equals
		/// checks the same fields, with Location first.
		/// </summary>
		public int GetHashCode(DynAssertionPredicateNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.Arguments.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			return hash;
		}

		/// <summary>
		/// Only Negate maps here in the abstract dispatch, so every unary node reached that way
		/// adds the same Kind term.
		/// </summary>
		public int GetHashCode(DynAssertionUnaryNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			return hash;
		}

		/// <summary>
		/// Operands are folded by position, Second before First, as in Equals. The trees for a - b
		/// and b - a are therefore unequal and, in general, hash apart.
		/// </summary>
		public int GetHashCode(DynAssertionBinaryNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Second);
			hash = hash * HASH_PRIME + GetHashCode(obj.First);
			return hash;
		}

		/// <summary>
		/// Folds the false branch, then the true branch, then the condition, the same order in
		/// which Equals compares them.
		/// </summary>
		public int GetHashCode(DynAssertionIfThenElseNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.FalseBranch);
			hash = hash * HASH_PRIME + GetHashCode(obj.TrueBranch);
			hash = hash * HASH_PRIME + GetHashCode(obj.Condition);
			return hash;
		}

		/// <summary>
		/// Value adds its own GetHashCode, and Equals compares it with ==. Values that are equal
		/// under == must give equal hashes for this pair to stay consistent.
		/// </summary>
		public int GetHashCode(DynAssertionNumericNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.Value.GetHashCode();
			return hash;
		}

		/// <summary>
		/// The string value goes through the null-safe helper, so a null Value adds 0 instead of
		/// throwing.
		/// </summary>
		public int GetHashCode(DynAssertionStringNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Value);
			return hash;
		}

		/// <summary>
		/// Folds Name through the null-safe helper and then the Expression child. Equals compares
		/// these two fields in the same order after Location.
		/// </summary>
		public int GetHashCode(DynAssertionInstanceVariableNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			return hash;
		}

		/// <summary>
		/// Covers both variable kinds; Kind keeps an AssertionVariable and a ProgramVariable with
		/// the same Name and Location apart.
		/// </summary>
		public int GetHashCode(DynAssertionVariableNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			return hash;
		}

		/// <summary>
		/// Class nodes carry no Kind. The hash starts with the three member sequences (contracts,
		/// methods, renames), then the Parent and Name strings, and ends with Location. Equals
		/// checks the same six fields in the same order.
		/// </summary>
		public int GetHashCode(DynProgramClassNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Contracts.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + obj.Methods.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + obj.Renames.EnumerableDeepGetHashCode(GetHashCode);
			// Parent goes through the null-safe string helper, so a null Parent adds 0 at this
			// step.
			hash = hash * HASH_PRIME + GetHashCode(obj.Parent);
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Rename declarations have no Kind; To, From and Location make up the whole identity. They
		/// are compared by position, so renaming a to b differs from renaming b to a.
		/// </summary>
		public int GetHashCode(DynProgramRenameDeclarationNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + GetHashCode(obj.To);
			hash = hash * HASH_PRIME + GetHashCode(obj.From);
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Parameters are hashed with this class's overload for their element type, but Equals
		/// compares them with Object.Equals. Contracts and statements go through this class in both
		/// methods.
		/// </summary>
		public int GetHashCode(DynProgramMethodDeclarationNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Contracts.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + obj.Statements.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + obj.Parameters.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Kind is folded in because five contract kinds share this node type, so a Requires and an
		/// Ensures over the same expression and Location differ.
		/// </summary>
		public int GetHashCode(DynProgramContractDeclarationNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			return hash;
		}

		/// <summary>
		/// Folds Kind, Location, the argument sequence, the method Name and then the Expression
		/// child, the same fields Equals checks.
		/// </summary>
		public int GetHashCode(DynProgramMethodCallNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.Arguments.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			return hash;
		}

		/// <summary>
		/// Like the method-call hash but with no Expression child: only Kind, Location, the
		/// arguments and Name count.
		/// </summary>
		public int GetHashCode(DynProgramConstructorCallNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.Arguments.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			return hash;
		}

		/// <summary>
		/// One node type serves both the InstanceVariable and Variable kinds; Kind keeps them apart
		/// when Name and Location match.
		/// </summary>
		public int GetHashCode(DynProgramVariableNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Name);
			return hash;
		}

		/// <summary>
		/// Both branches are statement sequences, hashed false branch first and then the true
		/// branch, before the condition; Equals follows the same order.
		/// </summary>
		public int GetHashCode(DynProgramIfNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.FalseBranch.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + obj.TrueBranch.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Condition);
			return hash;
		}

		/// <summary>
		/// Folds the body sequence, then Invariant, then Condition; Equals compares the same three
		/// after Location.
		/// </summary>
		public int GetHashCode(DynProgramWhileNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + obj.Body.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.Invariant);
			hash = hash * HASH_PRIME + GetHashCode(obj.Condition);
			return hash;
		}

		/// <summary>
		/// Folds Expression before Variable, the order in which Equals compares them.
		/// </summary>
		public int GetHashCode(DynProgramAssignmentNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + obj.Kind.GetHashCode();
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			hash = hash * HASH_PRIME + GetHashCode(obj.Expression);
			hash = hash * HASH_PRIME + GetHashCode(obj.Variable);
			return hash;
		}

		/// <summary>
		/// Hoare nodes have no Kind. The postcondition, the statement list, the precondition and
		/// Location make up the hash, in the order Equals compares them.
		/// </summary>
		public int GetHashCode(DynHoareNode obj) {
			int hash = HASH_SEED;
			hash = hash * HASH_PRIME + GetHashCode(obj.PostCondition);
			hash = hash * HASH_PRIME + obj.Statements.EnumerableDeepGetHashCode(GetHashCode);
			hash = hash * HASH_PRIME + GetHashCode(obj.PreCondition);
			hash = hash * HASH_PRIME + obj.Location.GetHashCode();
			return hash;
		}
		#endregion

		#region Equals (abstract types)
		/// <summary>
		/// Reference identity returns true at once, including for two nulls. Otherwise a single
		/// null gives false. A Kind mismatch also gives false before any cast, so y is cast to the
		/// type chosen by x's Kind only when both share that Kind. The concrete overload then
		/// compares the fields.
		/// </summary>
		public bool Equals(DynAssertionExpressionNode x, DynAssertionExpressionNode y) {
			if (ReferenceEquals(x, y))
				return true;
			// Two nulls were caught above, so reaching here with a null means exactly one side is
			// null.
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;

			// These case lists mirror the hash dispatch above, so each Kind handled here can also
			// be hashed. Keep the two switches in step when adding a Kind.
			switch (x.Kind) {
				case DynAssertionExpressionNode.NodeKind.Existential:
				case DynAssertionExpressionNode.NodeKind.Universal:
					return Equals((DynAssertionQuantifierNode)x, (DynAssertionQuantifierNode)y);
				case DynAssertionExpressionNode.NodeKind.TypeCheck:
					return Equals((DynAssertionTypeCheckNode)x, (DynAssertionTypeCheckNode)y);
				case DynAssertionExpressionNode.NodeKind.Predicate:
					return Equals((DynAssertionPredicateNode)x, (DynAssertionPredicateNode)y);
				case DynAssertionExpressionNode.NodeKind.Negate:
					return Equals((DynAssertionUnaryNode)x, (DynAssertionUnaryNode)y);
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
					return Equals((DynAssertionBinaryNode)x, (DynAssertionBinaryNode)y);
				case DynAssertionExpressionNode.NodeKind.IfThenElse:
					return Equals((DynAssertionIfThenElseNode)x, (DynAssertionIfThenElseNode)y);
				case DynAssertionExpressionNode.NodeKind.Numeric:
					return Equals((DynAssertionNumericNode)x, (DynAssertionNumericNode)y);
				case DynAssertionExpressionNode.NodeKind.String:
					return Equals((DynAssertionStringNode)x, (DynAssertionStringNode)y);
				case DynAssertionExpressionNode.NodeKind.InstanceVariable:
					return Equals((DynAssertionInstanceVariableNode)x, (DynAssertionInstanceVariableNode)y);
				case DynAssertionExpressionNode.NodeKind.AssertionVariable:
				case DynAssertionExpressionNode.NodeKind.ProgramVariable:
					return Equals((DynAssertionVariableNode)x, (DynAssertionVariableNode)y);
				default:
					throw Guard.EnumOutOfRangeException<DynAssertionExpressionNode.NodeKind>("x.Kind", (int)x.Kind);
			}
		}

		/// <summary>
		/// Statement equality uses the same guards. Contract kinds are compared through the
		/// contract declaration overload, which checks Kind again.
		/// </summary>
		public bool Equals(DynProgramStatementNode x, DynProgramStatementNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;

			switch (x.Kind) {
				case DynProgramStatementNode.NodeKind.Assert:
				case DynProgramStatementNode.NodeKind.ByTheWay:
				case DynProgramStatementNode.NodeKind.Ensures:
				case DynProgramStatementNode.NodeKind.Invariant:
				case DynProgramStatementNode.NodeKind.Requires:
					return Equals((DynProgramContractDeclarationNode)x, (DynProgramContractDeclarationNode)y);
				case DynProgramStatementNode.NodeKind.MethodCall:
					return Equals((DynProgramMethodCallNode)x, (DynProgramMethodCallNode)y);
				case DynProgramStatementNode.NodeKind.ConstructorCall:
					return Equals((DynProgramConstructorCallNode)x, (DynProgramConstructorCallNode)y);
				case DynProgramStatementNode.NodeKind.InstanceVariable:
				case DynProgramStatementNode.NodeKind.Variable:
					return Equals((DynProgramVariableNode)x, (DynProgramVariableNode)y);
				case DynProgramStatementNode.NodeKind.If:
					return Equals((DynProgramIfNode)x, (DynProgramIfNode)y);
				case DynProgramStatementNode.NodeKind.While:
					return Equals((DynProgramWhileNode)x, (DynProgramWhileNode)y);
				case DynProgramStatementNode.NodeKind.Assignment:
					return Equals((DynProgramAssignmentNode)x, (DynProgramAssignmentNode)y);
				default:
					throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("x.Kind", (int)x.Kind);
			}
		}

		/// <summary>
		/// Accepts only the non-contract statement kinds. Two distinct expression nodes that share
		/// a contract Kind throw at default instead of returning.
		/// </summary>
		public bool Equals(DynProgramExpressionNode x, DynProgramExpressionNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;

			switch (x.Kind) {
				case DynProgramStatementNode.NodeKind.MethodCall:
					return Equals((DynProgramMethodCallNode)x, (DynProgramMethodCallNode)y);
				case DynProgramStatementNode.NodeKind.ConstructorCall:
					return Equals((DynProgramConstructorCallNode)x, (DynProgramConstructorCallNode)y);
				case DynProgramStatementNode.NodeKind.InstanceVariable:
				case DynProgramStatementNode.NodeKind.Variable:
					return Equals((DynProgramVariableNode)x, (DynProgramVariableNode)y);
				case DynProgramStatementNode.NodeKind.If:
					return Equals((DynProgramIfNode)x, (DynProgramIfNode)y);
				case DynProgramStatementNode.NodeKind.While:
					return Equals((DynProgramWhileNode)x, (DynProgramWhileNode)y);
				case DynProgramStatementNode.NodeKind.Assignment:
					return Equals((DynProgramAssignmentNode)x, (DynProgramAssignmentNode)y);
				default:
					throw Guard.EnumOutOfRangeException<DynProgramStatementNode.NodeKind>("x.Kind", (int)x.Kind);
			}
		}
		#endregion

		#region Equals (concrete types)
		/// <summary>
		/// The concrete overloads repeat the null and Kind guards because they are public and can
		/// be called without the abstract dispatch. Here the Kind check separates Existential from
		/// Universal.
		/// </summary>
		public bool Equals(DynAssertionQuantifierNode x, DynAssertionQuantifierNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Location is compared first, so a mismatched position stops the comparison before it
			// recurses into the body. Type and Variable use ordinal comparison.
			return x.Location == y.Location
				&& Equals(x.Expression, y.Expression)
				&& STRING_COMPARER.Equals(x.Type, y.Type)
				&& STRING_COMPARER.Equals(x.Variable, y.Variable);
		}

		public bool Equals(DynAssertionTypeCheckNode x, DynAssertionTypeCheckNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// TypeSet elements are compared with Object.Equals rather than with this class's
			// overloads.
			return x.Location == y.Location
				&& x.TypeSet.EnumerableDeepEquals(y.TypeSet, Object.Equals)
				&& Equals(x.Expression, y.Expression);
		}

		public bool Equals(DynAssertionPredicateNode x, DynAssertionPredicateNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Arguments are compared element by element through this class's Equals for their
			// type, and the name is matched ordinally.
			return x.Location == y.Location
				&& x.Arguments.EnumerableDeepEquals(y.Arguments, Equals)
				&& STRING_COMPARER.Equals(x.Name, y.Name);
		}

		public bool Equals(DynAssertionUnaryNode x, DynAssertionUnaryNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			return x.Location == y.Location
				&& Equals(x.Expression, y.Expression);
		}

		public bool Equals(DynAssertionBinaryNode x, DynAssertionBinaryNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Second is compared before First. As in the hash, operands keep their positions and
			// commutative operators are not normalized, so a + b differs from b + a.
			return x.Location == y.Location
				&& Equals(x.Second, y.Second)
				&& Equals(x.First, y.First);
		}

		public bool Equals(DynAssertionIfThenElseNode x, DynAssertionIfThenElseNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Condition is compared last, after both branches.
			return x.Location == y.Location
				&& Equals(x.FalseBranch, y.FalseBranch)
				&& Equals(x.TrueBranch, y.TrueBranch)
				&& Equals(x.Condition, y.Condition);
		}

		public bool Equals(DynAssertionNumericNode x, DynAssertionNumericNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Value uses == for its type, the counterpart of Value.GetHashCode in the hash.
			return x.Location == y.Location
				&& x.Value == y.Value;
		}

		public bool Equals(DynAssertionStringNode x, DynAssertionStringNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Ordinal comparison: two null Values are equal, and one null is not.
			return x.Location == y.Location
				&& STRING_COMPARER.Equals(x.Value, y.Value);
		}

		public bool Equals(DynAssertionInstanceVariableNode x, DynAssertionInstanceVariableNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Name is checked before the Expression child, so a name mismatch avoids recursing
			// into it.
			return x.Location == y.Location
				&& STRING_COMPARER.Equals(x.Name, y.Name)
				&& Equals(x.Expression, y.Expression);
		}

		public bool Equals(DynAssertionVariableNode x, DynAssertionVariableNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			return x.Location == y.Location
				&& STRING_COMPARER.Equals(x.Name, y.Name);
		}

		/// <summary>
		/// Class equality has no Kind guard. The three member sequences are compared before Parent,
		/// Name and Location, so a difference in any member makes the classes unequal.
		/// </summary>
		public bool Equals(DynProgramClassNode x, DynProgramClassNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			return x.Contracts.EnumerableDeepEquals(y.Contracts, Equals)
				&& x.Methods.EnumerableDeepEquals(y.Methods, Equals)
				&& x.Renames.EnumerableDeepEquals(y.Renames, Equals)
				&& STRING_COMPARER.Equals(x.Parent, y.Parent)
				&& STRING_COMPARER.Equals(x.Name, y.Name)
				&& x.Location == y.Location;
		}

		public bool Equals(DynProgramRenameDeclarationNode x, DynProgramRenameDeclarationNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			// To and From are compared by position with ordinal rules, then Location.
			return STRING_COMPARER.Equals(x.To, y.To)
				&& STRING_COMPARER.Equals(x.From, y.From)
				&& x.Location == y.Location;
		}

		public bool Equals(DynProgramMethodDeclarationNode x, DynProgramMethodDeclarationNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			// Parameters use Object.Equals on each element, while contracts and statements recurse
			// through this class.
			return x.Contracts.EnumerableDeepEquals(y.Contracts, Equals)
				&& x.Statements.EnumerableDeepEquals(y.Statements, Equals)
				&& x.Parameters.EnumerableDeepEquals(y.Parameters, Object.Equals)
				&& STRING_COMPARER.Equals(x.Name, y.Name)
				&& x.Location == y.Location;
		}

		public bool Equals(DynProgramContractDeclarationNode x, DynProgramContractDeclarationNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// The contract Kind was checked above; what remains is Location and the contract's
			// expression.
			return x.Location == y.Location
				&& Equals(x.Expression, y.Expression);
		}

		public bool Equals(DynProgramMethodCallNode x, DynProgramMethodCallNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// The Expression child is compared last, after the arguments and Name.
			return x.Location == y.Location
				&& x.Arguments.EnumerableDeepEquals(y.Arguments, Equals)
				&& STRING_COMPARER.Equals(x.Name, y.Name)
				&& Equals(x.Expression, y.Expression);
		}

		public bool Equals(DynProgramConstructorCallNode x, DynProgramConstructorCallNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			return x.Location == y.Location
				&& x.Arguments.EnumerableDeepEquals(y.Arguments, Equals)
				&& STRING_COMPARER.Equals(x.Name, y.Name);
		}

		public bool Equals(DynProgramVariableNode x, DynProgramVariableNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			return x.Location == y.Location
				&& STRING_COMPARER.Equals(x.Name, y.Name);
		}

		public bool Equals(DynProgramIfNode x, DynProgramIfNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// The branch sequences are compared element by element, false branch before true, and
			// then the condition.
			return x.Location == y.Location
				&& x.FalseBranch.EnumerableDeepEquals(y.FalseBranch, Equals)
				&& x.TrueBranch.EnumerableDeepEquals(y.TrueBranch, Equals)
				&& Equals(x.Condition, y.Condition);
		}

		public bool Equals(DynProgramWhileNode x, DynProgramWhileNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Compares body, Invariant and Condition, so two loops with the same body but
			// different invariants are unequal.
			return x.Location == y.Location
				&& x.Body.EnumerableDeepEquals(y.Body, Equals)
				&& Equals(x.Invariant, y.Invariant)
				&& Equals(x.Condition, y.Condition);
		}

		public bool Equals(DynProgramAssignmentNode x, DynProgramAssignmentNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			if (x.Kind != y.Kind)
				return false;
			// Expression is compared before Variable, the same order as in the hash.
			return x.Location == y.Location
				&& Equals(x.Expression, y.Expression)
				&& Equals(x.Variable, y.Variable);
		}

		public bool Equals(DynHoareNode x, DynHoareNode y) {
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) | ReferenceEquals(y, null))
				return false;
			// No Kind guard here; the postcondition, statements, precondition and Location decide
			// equality, with the postcondition compared first.
			return Equals(x.PostCondition, y.PostCondition)
				&& x.Statements.EnumerableDeepEquals(y.Statements, Equals)
				&& Equals(x.PreCondition, y.PreCondition)
				&& x.Location == y.Location;
		}
		#endregion
	}
}
