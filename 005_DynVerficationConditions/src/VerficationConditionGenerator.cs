using System;
using System.Collections.Generic;
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;

namespace Dyn.VerficationConditions
{
	/// <summary>
	/// Builds the preconditions a verifier must prove before a call, from class and method
	/// contracts and from built-in contracts keyed by name and arity.
	/// </summary>
	public sealed class VerficationConditionGenerator
	{
		public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

		public void OnDiagnosticInfo(DiagnosticSeverity level, Span span, string message)
		{
		    EventHandler<DiagnosticEventArgs> handler = DiagnosticInfo;
            if (handler != null) handler(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
		}

		/// <summary>
		/// Returns false and keeps the first signature if the key is already registered; a null
		/// signature is stored as an empty array.
		/// </summary>
		public bool AddPredicate(string key, params string[] values)
		{
			if (_predicates.ContainsKey(key))
				return false;
			_predicates.Add(key, values ?? EMPTY_STRING);
			return true;
		}

		/// <summary>
		/// Returns null for an unknown predicate or one stored as null; type inference uses this as
		/// its lookup.
		/// </summary>
		public string[] PredicateLookup(string key)
		{
			string[] o;
			if (!_predicates.TryGetValue(key, out o) || o == null)
				return null;
			return o;
		}

		private readonly IDictionary<string, IDictionary<string, Contract>> _contracts =
			new Dictionary<string, IDictionary<string, Contract>>();

		private readonly IDictionary<string, Contract> _buildins = new Dictionary<string, Contract>();

		private readonly IDictionary<string, string[]> _predicates = new Dictionary<string, string[]>();

		private static readonly string[] EMPTY_STRING = new string[0];

		/// <summary>
		/// Contracts from the given classes are registered before the built-ins, so a class with a
		/// duplicate method and arity throws here.
		/// </summary>
		public VerficationConditionGenerator(IEnumerable<DynProgramClassNode> classes)
		{
			AddContracts(classes);

			// The contract for hook_loc_identical(a, b) has precondition true and postcondition
			// "(map_B(r, true) and a == b) or (map_B(r, false) and not a == b)".
			var lhs = AstExtensions.Assertions.True;
			var ispred = new DynAssertionPredicateNode(Span.Empty, "map_B", new List<DynAssertionExpressionNode> {AstExtensions.Assertions.r, AstExtensions.Assertions.True});
			var isEqual = new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Equality,
				new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "a"),
				new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "b"));
			var lefthd = new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.And, ispred, isEqual);

			var isfpred = new DynAssertionPredicateNode(Span.Empty, "map_B", new List<DynAssertionExpressionNode> { AstExtensions.Assertions.r, AstExtensions.Assertions.False });
			var param1 = new DynAssertionUnaryNode(Span.Empty, new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Equality,
				new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "a"),
				new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "b")));
			var righthd = new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.And, isfpred, param1);

			var rhs = new DynAssertionBinaryNode(Span.Empty, DynAssertionExpressionNode.NodeKind.Or, lefthd, righthd);
			var contractnz = new Contract(lhs, rhs);
			AddBuildIn("hook_loc_identical", new List<string>(){"a", "b"}, contractnz);

			// Signatures of the predicates that contracts may use, given as argument types in
			// order.
			AddPredicate("is_B", new string[]{"object"});
			AddPredicate("map_B", new string[]{"object", "bool"});

			AddPredicate("is_N", new string[]{"object"});
			AddPredicate("map_N", new string[]{"object", "num"});

			AddPredicate("is_L", new string[]{"object"});
			AddPredicate("map_L", new string[]{"object", "list"});
			AddPredicate("select_list", new string[]{"list", "num", "object"});
			AddPredicate("size_list", new string[]{"list", "num"});
			AddPredicate("permutation", new string[]{"list", "list"});
			AddPredicate("sorted", new string[]{"list"});
			AddPredicate("sorted_partial", new string[]{"list", "num", "num"});

			AddPredicate("le_L", new string[]{"list", "num", "num", "object"});
			AddPredicate("ge_L", new string[]{"list", "num", "num", "object"});
		}

		/// <summary>
		/// For a built-in, global is true and one contract is looked up; otherwise every class that
		/// declares name with this arity gives one disjunct guarded by a type check on the first
		/// argument variable. Returns False if nothing is found.
		/// </summary>
		public DynAssertionExpressionNode GeneratePreconditionMethodCall(string name, int arity, bool global,
		                                                                 DynAssertionExpressionNode postCondition)
		{
			Guard.EnsureNonnegative("arity", arity);
			Guard.EnsureNotNull("name", name);
			Guard.EnsureNotNull("postCondition", postCondition);

			DynAssertionExpressionNode rtv = null;
			Contract contract;
			if (global)
			{
				// An unknown built-in gives False, so the call cannot be verified, and no
				// diagnostic is raised.
				if (!_buildins.TryGetValue(Contract.CreateKey(name, arity), out contract))
					return AstExtensions.Assertions.False;

				rtv = GeneratePreconditionInner(arity, postCondition, contract);
			}
			else
			{
				IDictionary<string, Contract> d;
				if (!_contracts.TryGetValue(Contract.CreateKey(name, arity), out d))
					return AstExtensions.Assertions.False;

				foreach (var kvp in d)
				{
					var lhs = this.GeneratePreconditionInner(arity, postCondition, kvp.Value);
					lhs = new DynAssertionTypeCheckNode(lhs.Location, Contract.CreateArgumentVariable(0),
					                                    Utilities.AsArray(kvp.Key)).And(lhs.Location, lhs);
					rtv = rtv == null ? lhs : rtv.Or(rtv.Location, lhs);
				}
			}

			return rtv;
		}

		/// <summary>
		/// Constructors are looked up as "init" with the given arity in exactly this class; a miss
		/// raises an error diagnostic and yields False.
		/// </summary>
		public DynAssertionExpressionNode GeneratePreconditionContructor(string className, int arity,
		                                                                 DynAssertionExpressionNode postCondition)
		{
			Guard.EnsureNonnegative("arity", arity);
			Guard.EnsureNotNull("className", className);
			Guard.EnsureNotNull("postCondition", postCondition);

			IDictionary<string, Contract> d;
			var key = Contract.CreateKey("init", arity);
			if (!_contracts.TryGetValue(key, out d))
			{
				OnDiagnosticInfo(DiagnosticSeverity.Error, postCondition.Location,
				                 String.Format("Method '{0}' with arity {1} in class '{2}' not found.", "init", arity,
				                               className));
				return AstExtensions.Assertions.False;
			}

			Contract contract;
			if (!d.TryGetValue(className, out contract))
			{
				OnDiagnosticInfo(DiagnosticSeverity.Error, postCondition.Location,
				                 String.Format("Method '{0}' with arity {1} in class '{2}' not found.", "init", arity,
				                               className));
				return AstExtensions.Assertions.False;
			}
			
			var rtv = GeneratePreconditionInner(arity, postCondition, contract);
			return rtv;
		}

		/// <summary>
		/// The result has the form pre and (forall args, r: post_callee implies postCondition),
		/// with inferred helper variables bound existentially outside.
		/// </summary>
		private DynAssertionExpressionNode GeneratePreconditionInner(int arity, DynAssertionExpressionNode postCondition,
		                                                             Contract contract)
		{
			Guard.EnsureNonnegative("arity", arity);
			Guard.EnsureNotNull("postCondition", postCondition);
			Guard.EnsureNotNull("contract", contract);

			var theorem = contract.PostCondition.Implies(contract.PostCondition.Location, postCondition);
			theorem = new DynAssertionQuantifierNode(theorem.Location, DynAssertionExpressionNode.NodeKind.Universal,
			                                         WeakestPreconditionCalculus._r.Name, "object", theorem);
			// Binds arity + 1 argument variables, one more than the parameter count.
			for (int i = 0; i < arity + 1; i++)
				theorem = new DynAssertionQuantifierNode(theorem.Location, DynAssertionExpressionNode.NodeKind.Universal,
				                                         Contract.CreateArgumentVariable(i).Name, "object", theorem);
			theorem = contract.PreCondition.And(theorem.Location, theorem);

			var typeInference = DynAssertionTypeInference.Run(DiagnosticInfo, PredicateLookup, theorem, string.Empty);

			// Argument variables, r and variables free in the caller's postCondition stay outside;
			// only the other inferred names become existential.
			foreach (var item in typeInference)
			{
				var name = item.Key;
				if (Contract.GetArgumentVariables(arity).Contains(name))
					continue;
				if (string.Equals(name, WeakestPreconditionCalculus._r.Name))
					continue;
				if (postCondition.FreeVariables().Contains(name))
					continue;

				var type = DynAssertionTypeInference.ToString(item.Value);
				// Each quantifier wraps the whole theorem, so the last inferred variable ends up
				// outermost.
				theorem = new DynAssertionQuantifierNode(theorem.Location, DynAssertionExpressionNode.NodeKind.Existential,
				                                         this.NameForAssertionVar(name), type, theorem);
			}

			return theorem;
		}

		/// <summary>
		/// A leading single quote is stripped once; for example "'x" becomes "x" and "x" stays as
		/// it is.
		/// </summary>
		public string NameForAssertionVar(string varName)
		{
			string updatedVarName;
			if (varName.StartsWith("'"))
				updatedVarName = varName.Substring(1);
			else
				updatedVarName = varName;
			return updatedVarName;
		}

		public void AddBuildIn(string name, List<string> parameters, Contract contract)
		{
			// Normalizes the contract with the parameter names before registering it, so the
			// stored contract is keyed by its parameter count.
			contract = contract.Normalize(parameters);

			string nakedName = Contract.CreateKey(name, parameters.Count);
			Contract previous;
			// Registering the same name and arity twice throws ArgumentException.
			if (_buildins.TryGetValue(nakedName, out previous))
				throw new ArgumentException(
					String.Format("Duplicate Buildin {0} with arity {1} registered!", nakedName, parameters.Count));

			_buildins.Add(nakedName, contract);
		}

		public void AddContracts(IEnumerable<DynProgramClassNode> classes)
		{
			Guard.EnsureNotNull("classes", classes);

			foreach (DynProgramClassNode @class in classes)
			{
				Contract contract = Contract.FromNodes(@class.Contracts);

				foreach (DynProgramMethodDeclarationNode method in @class.Methods)
				{
					var methodContracts = Contract.FromNodes(method.Contracts);
					// The method contract is normalized with its own parameter names and then
					// combined with the class contract by &.
					Contract updatedContract = methodContracts.Normalize(method.Parameters) & contract;
					var nakedName = Contract.CreateKey(method.Name, method.Parameters.Count);
					IDictionary<string, Contract> t;
					if (!_contracts.TryGetValue(nakedName, out t))
					{
						t = new Dictionary<string, Contract>();
						_contracts.Add(nakedName, t);
					}
					// Dictionary.Add throws if a class declares two methods with the same name and
					// parameter count.
					t.Add(@class.Name, updatedContract);
				}
			}
		}
	}
}
