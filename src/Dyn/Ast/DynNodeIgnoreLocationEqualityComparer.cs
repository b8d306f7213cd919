/*
 * Structural equality and hashing for the Dyn assertion, program and Hoare syntax trees: two nodes
 * match when their Kind, names, literal values, child nodes and child collections match, and no
 * other property is read. The overloads for the broad node types (assertion expressions, program
 * statements and program expressions) switch on Kind, cast both sides to the concrete node class
 * and hand off to that class's overload. That overload in turn recurses into the node's children
 * through the same dispatchers. Every hash is built the same way: a seed is repeatedly multiplied
 * by a prime and each component's hash is added. Strings are compared and hashed ordinally, and
 * the class holds no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dyn.Ast {
	/// <summary>
	/// Putting every node comparer on one sealed class lets each recursive call pick its overload
	/// by the static type of the child property. A child typed as an assertion expression goes
	/// through the Kind dispatcher, while a concretely typed child goes straight to its own
	/// overload. Any field mixed into a node's GetHashCode must also be tested in its Equals, or
	/// two equal nodes could hash differently.
	/// </summary>
	public sealed class DynNodeIgnoreLocationEqualityComparer :
	IEqualityComparer<DynAssertionExpressionNode>,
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
	IEqualityComparer<DynHoareNode>
	{
		/// <summary>
		/// Ordinal comparison is case-sensitive and culture-independent. It treats two null strings
		/// as equal and a null against a non-null string as unequal, which agrees with the private
		/// string hash giving 0 for null.
		/// </summary>
		private static readonly IEqualityComparer<string> STRING_COMPARER = System.StringComparer.Ordinal;

		/// <summary>
		/// Multiplier applied to the running hash before each component is added, so the same
		/// components in a different order give a different hash.
		/// </summary>
		private const int HASH_PRIME = 127;

		/// <summary>
		/// Starting value of every node hash. The first step of each method gives 1835582417 * 127
		/// = 233118966959, which wraps in 32 bits to 1190732975, before the first component's hash
		/// is added. The arithmetic depends on overflow wrapping, as it does in the default
		/// unchecked context.
		/// </summary>
		private const int HASH_SEED = 1835582417;

		/// <summary>
		/// A null Name, Parent, Type or Value hashes to 0 instead of throwing. Non-null strings use
		/// string.GetHashCode, which is ordinal and so agrees with STRING_COMPARER.
		/// </summary>
		private static int GetHashCode (string value)
		{
			return value == null ? 0 : value.GetHashCode ();
		}

		#region GetHashCode

		/// <summary>
		/// Dispatcher for any assertion expression: the Kind picks the concrete class, the node is
		/// cast to it and that overload computes the hash. Several kinds share one class; for
		/// example, Existential and Universal both go to the quantifier overload, and their hashes
		/// still differ because Kind is mixed in there. obj must be non-null, since its Kind is
		/// read directly. A Kind not listed here throws through Guard.EnumOutOfRangeException, so a
		/// new kind needs a case here and in the matching Equals switch.
		/// </summary>
		public int GetHashCode (DynAssertionExpressionNode obj)
		{
			switch (obj.Kind) {
			case DynAssertionExpressionNode.NodeKind.Existential:
			case DynAssertionExpressionNode.NodeKind.Universal:
				return this.GetHashCode ((DynAssertionQuantifierNode)obj);
			case DynAssertionExpressionNode.NodeKind.TypeCheck:
				return this.GetHashCode ((DynAssertionTypeCheckNode)obj);
			case DynAssertionExpressionNode.NodeKind.Predicate:
				return this.GetHashCode ((DynAssertionPredicateNode)obj);
			case DynAssertionExpressionNode.NodeKind.Negate:
				return this.GetHashCode ((DynAssertionUnaryNode)obj);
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
				return this.GetHashCode ((DynAssertionBinaryNode)obj);
			case DynAssertionExpressionNode.NodeKind.IfThenElse:
				return this.GetHashCode ((DynAssertionIfThenElseNode)obj);

			case DynAssertionExpressionNode.NodeKind.Numeric:
				return this.GetHashCode ((DynAssertionNumericNode)obj);
			case DynAssertionExpressionNode.NodeKind.String:
				return this.GetHashCode ((DynAssertionStringNode)obj);
			case DynAssertionExpressionNode.NodeKind.InstanceVariable:
				return this.GetHashCode ((DynAssertionInstanceVariableNode)obj);
			case DynAssertionExpressionNode.NodeKind.AssertionVariable:
			case DynAssertionExpressionNode.NodeKind.ProgramVariable:
				return this.GetHashCode ((DynAssertionVariableNode)obj);
			default:
				throw Guard.EnumOutOfRangeException ("obj.Kind", obj.Kind);
			}
		}

		/// <summary>
		/// Mixes in Kind, the body expression (through the dispatcher), then Type and Variable, in
		/// that order. Each step is h = h * 127 + component, so an existential and a universal over
		/// the same variable, type and body differ from the very first step.
		/// </summary>
		public int GetHashCode (DynAssertionQuantifierNode obj)
		{
			int hash_code = HASH_SEED;

			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Type));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Variable));

			return hash_code;
		}

		public int GetHashCode (DynAssertionTypeCheckNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			// TypeSet elements are hashed by whichever GetHashCode overload matches their element
			// type, passed as a method group. Equals compares the same elements with object.Equals
			// rather than with this comparer.
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.TypeSet, GetHashCode));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));

			return hash_code;
		}

		public int GetHashCode (DynAssertionPredicateNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			// Arguments are hashed element by element through Utilities.EnumerableDeepGetHashCode
			// with this comparer's own overloads, so nested expressions inside the arguments are
			// hashed structurally too.
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Arguments, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		public int GetHashCode (DynAssertionUnaryNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));

			return hash_code;
		}

		public int GetHashCode (DynAssertionBinaryNode obj)
		{
			int hash_code = HASH_SEED;
			// Second is mixed in before First, and the two positions are not interchangeable. a -
			// b and b - a, and even a + b and b + a, get different hashes and also compare
			// unequal, because Equals matches First with First and Second with Second.
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Second));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.First));

			return hash_code;
		}

		/// <summary>
		/// Both branches and the condition go through the assertion dispatcher, false branch first.
		/// The order only has to stay fixed; it does not need to match the order used in Equals.
		/// </summary>
		public int GetHashCode (DynAssertionIfThenElseNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.FalseBranch));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.TrueBranch));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Condition));

			return hash_code;
		}

		public int GetHashCode (DynAssertionNumericNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			// Value's own GetHashCode is used, which stays consistent with the == test in the
			// matching Equals as long as the value type's hash agrees with its equality.
			hash_code = hash_code * HASH_PRIME + (obj.Value.GetHashCode ());

			return hash_code;
		}

		public int GetHashCode (DynAssertionStringNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Value));

			return hash_code;
		}

		/// <summary>
		/// An instance-variable reference hashes both its Name and the expression it is read from,
		/// so the same field name on two different receivers usually gives different hashes.
		/// </summary>
		public int GetHashCode (DynAssertionInstanceVariableNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));

			return hash_code;
		}

		/// <summary>
		/// AssertionVariable and ProgramVariable nodes share this overload; mixing in Kind keeps a
		/// program variable x apart from an assertion variable x.
		/// </summary>
		public int GetHashCode (DynAssertionVariableNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		/// <summary>
		/// Class nodes put no Kind into the hash or into Equals. A class is identified by its three
		/// member collections plus Parent and Name, and a null Parent contributes 0.
		/// </summary>
		public int GetHashCode (DynProgramClassNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Contracts, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Methods, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Renames, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Parent));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		/// <summary>
		/// To is added before From, so a rename from a to b and a rename from b to a hash
		/// differently.
		/// </summary>
		public int GetHashCode (DynProgramRenameDeclarationNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.To));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.From));

			return hash_code;
		}

		/// <summary>
		/// Parameters are hashed by the overload that matches their element type and compared in
		/// Equals with object.Equals, while Contracts and Statements recurse through this comparer.
		/// </summary>
		public int GetHashCode (DynProgramMethodDeclarationNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Contracts, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Statements, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Parameters, GetHashCode));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		/// <summary>
		/// Statement dispatcher. All five contract kinds map to the contract declaration overload,
		/// whose hash includes Kind, so a Requires and an Ensures over the same expression still
		/// differ. The other kinds go to the node class that carries them.
		/// </summary>
		public int GetHashCode (DynProgramStatementNode obj)
		{
			switch (obj.Kind) {
			case DynProgramStatementNode.NodeKind.Assert:
			case DynProgramStatementNode.NodeKind.ByTheWay:
			case DynProgramStatementNode.NodeKind.Ensures:
			case DynProgramStatementNode.NodeKind.Invariant:
			case DynProgramStatementNode.NodeKind.Requires:
				return this.GetHashCode ((DynProgramContractDeclarationNode)obj);
			case DynProgramStatementNode.NodeKind.MethodCall:
				return this.GetHashCode ((DynProgramMethodCallNode)obj);
			case DynProgramStatementNode.NodeKind.ConstructorCall:
				return this.GetHashCode ((DynProgramConstructorCallNode)obj);
			case DynProgramStatementNode.NodeKind.InstanceVariable:
			case DynProgramStatementNode.NodeKind.Variable:
				return this.GetHashCode ((DynProgramVariableNode)obj);
			case DynProgramStatementNode.NodeKind.If:
				return this.GetHashCode ((DynProgramIfNode)obj);
			case DynProgramStatementNode.NodeKind.While:
				return this.GetHashCode ((DynProgramWhileNode)obj);
			case DynProgramStatementNode.NodeKind.Assignment:
				return this.GetHashCode ((DynProgramAssignmentNode)obj);
			default:
				throw Guard.EnumOutOfRangeException ("obj.Kind", obj.Kind);
			}
		}

		public int GetHashCode (DynProgramContractDeclarationNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));

			return hash_code;
		}

		/// <summary>
		/// Reuses DynProgramStatementNode.NodeKind but has no case for the contract kinds. An
		/// expression node whose Kind is Assert, ByTheWay, Ensures, Invariant or Requires therefore
		/// throws here. If, While and Assignment are accepted as expressions.
		/// </summary>
		public int GetHashCode (DynProgramExpressionNode obj)
		{
			switch (obj.Kind) {
			case DynProgramStatementNode.NodeKind.MethodCall:
				return this.GetHashCode ((DynProgramMethodCallNode)obj);
			case DynProgramStatementNode.NodeKind.ConstructorCall:
				return this.GetHashCode ((DynProgramConstructorCallNode)obj);
			case DynProgramStatementNode.NodeKind.InstanceVariable:
			case DynProgramStatementNode.NodeKind.Variable:
				return this.GetHashCode ((DynProgramVariableNode)obj);
			case DynProgramStatementNode.NodeKind.If:
				return this.GetHashCode ((DynProgramIfNode)obj);
			case DynProgramStatementNode.NodeKind.While:
				return this.GetHashCode ((DynProgramWhileNode)obj);
			case DynProgramStatementNode.NodeKind.Assignment:
				return this.GetHashCode ((DynProgramAssignmentNode)obj);
			default:
				throw Guard.EnumOutOfRangeException ("obj.Kind", obj.Kind);
			}
		}

		public int GetHashCode (DynProgramMethodCallNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Arguments, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));
			// The receiver Expression is added last and goes through the expression dispatcher,
			// which reads its Kind. It must therefore be non-null and carry a Kind that dispatcher
			// lists.
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));

			return hash_code;
		}

		public int GetHashCode (DynProgramConstructorCallNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Arguments, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		public int GetHashCode (DynProgramVariableNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (GetHashCode (obj.Name));

			return hash_code;
		}

		public int GetHashCode (DynProgramIfNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			// The true and false branches are statement sequences hashed by
			// Utilities.EnumerableDeepGetHashCode with the statement dispatcher. Condition is
			// hashed by the overload its declared type selects.
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.FalseBranch, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.TrueBranch, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Condition));

			return hash_code;
		}

		public int GetHashCode (DynProgramWhileNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Body, this.GetHashCode));
			// The loop's Invariant takes part in both the hash and Equals, so two loops with
			// identical bodies and conditions but different invariants are distinct keys.
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Invariant));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Condition));

			return hash_code;
		}

		public int GetHashCode (DynProgramAssignmentNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (obj.Kind.GetHashCode ());
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Expression));
			// Expression is added before Variable, and each is hashed by the overload its declared
			// type selects.
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.Variable));

			return hash_code;
		}

		/// <summary>
		/// A Hoare node has no Kind. Its hash mixes PostCondition, then the statement list, then
		/// PreCondition, so swapping the pre- and postcondition changes the hash.
		/// </summary>
		public int GetHashCode (DynHoareNode obj)
		{
			int hash_code = HASH_SEED;
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.PostCondition));
			hash_code = hash_code * HASH_PRIME + (Utilities.EnumerableDeepGetHashCode (obj.Statements, this.GetHashCode));
			hash_code = hash_code * HASH_PRIME + (this.GetHashCode (obj.PreCondition));

			return hash_code;
		}

		#endregion

		#region Equals

		/// <summary>
		/// Each Equals begins with the same guards. The same reference (including both null) is
		/// equal, exactly one null is unequal, and a Kind mismatch is unequal. Because the kinds
		/// were just found equal, the switch casts y using x's Kind and reaches the same concrete
		/// overload for both sides.
		/// </summary>
		public bool Equals (DynAssertionExpressionNode x, DynAssertionExpressionNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			switch (x.Kind) {
			case DynAssertionExpressionNode.NodeKind.Existential:
			case DynAssertionExpressionNode.NodeKind.Universal:
				return this.Equals ((DynAssertionQuantifierNode)x, (DynAssertionQuantifierNode)y);
			case DynAssertionExpressionNode.NodeKind.TypeCheck:
				return this.Equals ((DynAssertionTypeCheckNode)x, (DynAssertionTypeCheckNode)y);
			case DynAssertionExpressionNode.NodeKind.Predicate:
				return this.Equals ((DynAssertionPredicateNode)x, (DynAssertionPredicateNode)y);
			case DynAssertionExpressionNode.NodeKind.Negate:
				return this.Equals ((DynAssertionUnaryNode)x, (DynAssertionUnaryNode)y);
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
				return this.Equals ((DynAssertionBinaryNode)x, (DynAssertionBinaryNode)y);
			case DynAssertionExpressionNode.NodeKind.IfThenElse:
				return this.Equals ((DynAssertionIfThenElseNode)x, (DynAssertionIfThenElseNode)y);

			case DynAssertionExpressionNode.NodeKind.Numeric:
				return this.Equals ((DynAssertionNumericNode)x, (DynAssertionNumericNode)y);
			case DynAssertionExpressionNode.NodeKind.String:
				return this.Equals ((DynAssertionStringNode)x, (DynAssertionStringNode)y);
			case DynAssertionExpressionNode.NodeKind.InstanceVariable:
				return this.Equals ((DynAssertionInstanceVariableNode)x, (DynAssertionInstanceVariableNode)y);
			case DynAssertionExpressionNode.NodeKind.AssertionVariable:
			case DynAssertionExpressionNode.NodeKind.ProgramVariable:
				return this.Equals ((DynAssertionVariableNode)x, (DynAssertionVariableNode)y);
			default:
				throw Guard.EnumOutOfRangeException ("x.Kind", x.Kind);
			}
		}

		public bool Equals (DynAssertionQuantifierNode x, DynAssertionQuantifierNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			// Kind is checked again because quantifier nodes can also be passed straight to this
			// overload, not only through the dispatcher. The body is compared first, then Type and
			// Variable ordinally, and && stops at the first mismatch.
			if (x.Kind != y.Kind)
				return false;

			return
				this.Equals (x.Expression, y.Expression) &&
					STRING_COMPARER.Equals (x.Type, y.Type) &&
					STRING_COMPARER.Equals (x.Variable, y.Variable);
		}

		public bool Equals (DynAssertionTypeCheckNode x, DynAssertionTypeCheckNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Each TypeSet element is compared with object.Equals, so elements use their own
			// Equals; the expression is then compared structurally.
			return
				(x.TypeSet.EnumerableDeepEquals (y.TypeSet, object.Equals) &&
					this.Equals (x.Expression, y.Expression));
		}

		public bool Equals (DynAssertionPredicateNode x, DynAssertionPredicateNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Arguments are compared before Name. The order changes only how much work a mismatch
			// costs, not the result.
			return
				x.Arguments.EnumerableDeepEquals (y.Arguments, this.Equals) &&
					STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynAssertionUnaryNode x, DynAssertionUnaryNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return this.Equals (x.Expression, y.Expression);
		}

		public bool Equals (DynAssertionBinaryNode x, DynAssertionBinaryNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return
				(this.Equals (x.Second, y.Second) &&
					this.Equals (x.First, y.First));
		}

		public bool Equals (DynAssertionIfThenElseNode x, DynAssertionIfThenElseNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return
				(this.Equals (x.FalseBranch, y.FalseBranch) &&
					this.Equals (x.TrueBranch, y.TrueBranch) &&
					this.Equals (x.Condition, y.Condition));
		}

		public bool Equals (DynAssertionNumericNode x, DynAssertionNumericNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return x.Value == y.Value;
		}

		public bool Equals (DynAssertionStringNode x, DynAssertionStringNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return STRING_COMPARER.Equals (x.Value, y.Value);
		}

		public bool Equals (DynAssertionInstanceVariableNode x, DynAssertionInstanceVariableNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Name is compared first, so a different field name rejects the pair before the
			// receiver expression is walked.
			return STRING_COMPARER.Equals (x.Name, y.Name) && this.Equals (x.Expression, y.Expression);
		}

		public bool Equals (DynAssertionVariableNode x, DynAssertionVariableNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynProgramClassNode x, DynProgramClassNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			// Class, rename, method declaration and Hoare nodes skip the Kind test, because their
			// hashes and comparisons use no Kind; only the null and reference guards apply.
			return
				x.Contracts.EnumerableDeepEquals (y.Contracts, this.Equals) &&
					x.Methods.EnumerableDeepEquals (y.Methods, this.Equals) &&
					x.Renames.EnumerableDeepEquals (y.Renames, this.Equals) &&
					STRING_COMPARER.Equals (x.Parent, y.Parent) &&
					STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynProgramRenameDeclarationNode x, DynProgramRenameDeclarationNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			return STRING_COMPARER.Equals (x.To, y.To) && STRING_COMPARER.Equals (x.From, y.From);
		}

		public bool Equals (DynProgramMethodDeclarationNode x, DynProgramMethodDeclarationNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			// Parameters use object.Equals per element, matching the method-group hash in
			// GetHashCode, while contracts and statements recurse through this comparer.
			return
				x.Contracts.EnumerableDeepEquals (y.Contracts, this.Equals) &&
					x.Statements.EnumerableDeepEquals (y.Statements, this.Equals) &&
					x.Parameters.EnumerableDeepEquals (y.Parameters, object.Equals) &&
					STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynProgramStatementNode x, DynProgramStatementNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Mirrors the statement GetHashCode switch case for case. The two switches must be
			// kept in step so that equal statements reach overloads that hash the same fields.
			switch (x.Kind) {
			case DynProgramStatementNode.NodeKind.Assert:
			case DynProgramStatementNode.NodeKind.ByTheWay:
			case DynProgramStatementNode.NodeKind.Ensures:
			case DynProgramStatementNode.NodeKind.Invariant:
			case DynProgramStatementNode.NodeKind.Requires:
				return this.Equals ((DynProgramContractDeclarationNode)x, (DynProgramContractDeclarationNode)y);
			case DynProgramStatementNode.NodeKind.MethodCall:
				return this.Equals ((DynProgramMethodCallNode)x, (DynProgramMethodCallNode)y);
			case DynProgramStatementNode.NodeKind.ConstructorCall:
				return this.Equals ((DynProgramConstructorCallNode)x, (DynProgramConstructorCallNode)y);
			case DynProgramStatementNode.NodeKind.InstanceVariable:
			case DynProgramStatementNode.NodeKind.Variable:
				return this.Equals ((DynProgramVariableNode)x, (DynProgramVariableNode)y);
			case DynProgramStatementNode.NodeKind.If:
				return this.Equals ((DynProgramIfNode)x, (DynProgramIfNode)y);
			case DynProgramStatementNode.NodeKind.While:
				return this.Equals ((DynProgramWhileNode)x, (DynProgramWhileNode)y);
			case DynProgramStatementNode.NodeKind.Assignment:
				return this.Equals ((DynProgramAssignmentNode)x, (DynProgramAssignmentNode)y);
			default:
				throw Guard.EnumOutOfRangeException ("x.Kind", x.Kind);
			}
		}

		public bool Equals (DynProgramContractDeclarationNode x, DynProgramContractDeclarationNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return this.Equals (x.Expression, y.Expression);
		}

		public bool Equals (DynProgramExpressionNode x, DynProgramExpressionNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Covers the same kinds as the expression GetHashCode. Contract kinds reach the
			// default and throw, even when both nodes share that Kind.
			switch (x.Kind) {
			case DynProgramStatementNode.NodeKind.MethodCall:
				return this.Equals ((DynProgramMethodCallNode)x, (DynProgramMethodCallNode)y);
			case DynProgramStatementNode.NodeKind.ConstructorCall:
				return this.Equals ((DynProgramConstructorCallNode)x, (DynProgramConstructorCallNode)y);
			case DynProgramStatementNode.NodeKind.InstanceVariable:
			case DynProgramStatementNode.NodeKind.Variable:
				return this.Equals ((DynProgramVariableNode)x, (DynProgramVariableNode)y);
			case DynProgramStatementNode.NodeKind.If:
				return this.Equals ((DynProgramIfNode)x, (DynProgramIfNode)y);
			case DynProgramStatementNode.NodeKind.While:
				return this.Equals ((DynProgramWhileNode)x, (DynProgramWhileNode)y);
			case DynProgramStatementNode.NodeKind.Assignment:
				return this.Equals ((DynProgramAssignmentNode)x, (DynProgramAssignmentNode)y);
			default:
				throw Guard.EnumOutOfRangeException ("x.Kind", x.Kind);
			}
		}

		public bool Equals (DynProgramMethodCallNode x, DynProgramMethodCallNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Arguments, then Name, then the receiver Expression are compared. Two calls with
			// equal names and arguments on different receivers are unequal.
			return
				x.Arguments.EnumerableDeepEquals (y.Arguments, this.Equals) &&
					STRING_COMPARER.Equals (x.Name, y.Name) &&
					this.Equals (x.Expression, y.Expression);
		}

		public bool Equals (DynProgramConstructorCallNode x, DynProgramConstructorCallNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return
				x.Arguments.EnumerableDeepEquals (y.Arguments, this.Equals) &&
					STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynProgramVariableNode x, DynProgramVariableNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			return STRING_COMPARER.Equals (x.Name, y.Name);
		}

		public bool Equals (DynProgramIfNode x, DynProgramIfNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Both branch sequences are compared with EnumerableDeepEquals using the statement
			// Equals, false branch first, then the condition through the overload its declared
			// type selects.
			return
				(x.FalseBranch.EnumerableDeepEquals (y.FalseBranch, this.Equals) &&
					x.TrueBranch.EnumerableDeepEquals (y.TrueBranch, this.Equals) &&
					this.Equals (x.Condition, y.Condition));
		}

		public bool Equals (DynProgramWhileNode x, DynProgramWhileNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// Body, Invariant and Condition must all match; a difference in the invariant alone
			// makes two loops unequal.
			return
				(x.Body.EnumerableDeepEquals (y.Body, this.Equals) &&
					this.Equals (x.Invariant, y.Invariant) &&
					this.Equals (x.Condition, y.Condition));
		}

		public bool Equals (DynProgramAssignmentNode x, DynProgramAssignmentNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			if (x.Kind != y.Kind)
				return false;

			// The assigned expression is compared before the target variable, and each goes
			// through the overload its declared type selects.
			return
				(this.Equals (x.Expression, y.Expression) &&
					this.Equals (x.Variable, y.Variable));
		}

		public bool Equals (DynHoareNode x, DynHoareNode y)
		{
			if (ReferenceEquals (x, y))
				return true;
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;

			// Postcondition, statement sequence, then precondition. Because of the reference
			// guard, a Hoare node compared with itself returns true without walking its
			// statements.
			return
				this.Equals (x.PostCondition, y.PostCondition) &&
					x.Statements.EnumerableDeepEquals (y.Statements, this.Equals) &&
					this.Equals (x.PreCondition, y.PreCondition);
		}

		#endregion
	}
}
