using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;


namespace Dyn.VerficationConditions
{
  /// <summary>
  /// Holds contracts for class methods, constructors and built-ins, plus the domains of known
  /// predicates, and turns a caller's postcondition into the precondition that must hold before the
  /// call.
  /// </summary>
  public sealed class VerficationConditionGenerator
  {
    /// <summary>
    /// Table of contracts
    /// </summary>
    private readonly IDictionary<string, IDictionary<string, Contract>> _contracts =
      new Dictionary<string, IDictionary<string, Contract>>();

    /// <summary>
    /// Buildins are stored here
    /// </summary>
    private readonly IDictionary<string, Contract> _buildins =
      new Dictionary<string, Contract>();

    /// <summary>
    /// Table of predicates
    /// </summary>
    private readonly IDictionary<string, string[]> _predicates =
      new Dictionary<string, string[]>();

    /// <summary>
    /// Initializes a new instance of the <see cref="VerficationConditionGenerator"/> class.
    /// </summary>
    /// <param name="classes">
    /// A collection of Dyn classes containing contractual information.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="classes"/> is <see langword="null"/>.
    /// </exception>
    public VerficationConditionGenerator(IEnumerable<DynProgramClassNode> classes)
    {
      // Class contracts are added before the built-ins, so a built-in never collides with them;
      // built-ins live in a separate table keyed only by name and arity.
      AddContracts(classes);
      {
        // Insert built-ins here, since we need a pretty nice assertion syntax parsing in order to do this.
        DynAssertionVariableNode new_B_True = AstExtensions.Assertions.True;

        // Postcondition of hook_loc_identical: (map_B(r, True) and a == b) or (map_B(r, False) and
        // not a == b), so r is a boolean telling whether a and b are equal.
        DynAssertionPredicateNode new_map_B_r_True = new DynAssertionPredicateNode(
          Span.Empty,
          "map_B",
          new List<DynAssertionExpressionNode>()
          {
            AstExtensions.Assertions.r,
            AstExtensions.Assertions.True
          }
          );

        DynAssertionBinaryNode a_equal_b = new DynAssertionBinaryNode(
          Span.Empty,
          DynAssertionExpressionNode.NodeKind.Equality,
          new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "a"),
          new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "b")
          );

        DynAssertionBinaryNode new_map_B_r_True_and_a_equals_b = new DynAssertionBinaryNode(
          Span.Empty,
          DynAssertionExpressionNode.NodeKind.And,
          new_map_B_r_True,
          a_equal_b
          );        

        DynAssertionPredicateNode new_map_B_r_False = new DynAssertionPredicateNode(
          Span.Empty,
          "map_B",
          new List<DynAssertionExpressionNode>()
          {
            AstExtensions.Assertions.r,
            AstExtensions.Assertions.False
          }
          );

        DynAssertionExpressionNode not_a_equal_b = new DynAssertionUnaryNode(
          Span.Empty,
          new DynAssertionBinaryNode(
            Span.Empty,
            DynAssertionExpressionNode.NodeKind.Equality,
            new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "a"),
            new DynAssertionVariableNode(Span.Empty, DynAssertionExpressionNode.NodeKind.AssertionVariable, "b")
            )
          );

        DynAssertionBinaryNode new_map_B_r_False_and_not_a_equal_b = new DynAssertionBinaryNode(
          Span.Empty,
          DynAssertionExpressionNode.NodeKind.And,
          new_map_B_r_False,
          not_a_equal_b
          );


        DynAssertionBinaryNode complete_postcondition = new DynAssertionBinaryNode(
          Span.Empty,
          DynAssertionExpressionNode.NodeKind.Or,
          new_map_B_r_True_and_a_equals_b,
          new_map_B_r_False_and_not_a_equal_b
          );
                
        // The precondition is simply True, so the built-in can always be called.
        Contract contract_hook_loc_identical = new Contract(
          new_B_True,
          complete_postcondition
          );

        // Parameter names "a" and "b" must match the variables used in the assertion, since
        // Normalize maps them to positional argument variables.
        AddBuildIn("hook_loc_identical", new List<string> { "a", "b" }, contract_hook_loc_identical);
      }

      {
        // Initialize boring predicates:
        AddPredicate("is_B", "object");
        // Each predicate maps to the sorts of its arguments; map_B takes an object and a bool, so
        // it has arity two.
        AddPredicate("map_B", "object", "bool");
        AddPredicate("is_N", "object");
        AddPredicate("map_N", "object", "num");
        AddPredicate("is_L", "object");
        AddPredicate("select_L", "object", "num", "object");

        // Initialize default sorted list predicates
        AddPredicate("permutation", "object", "object");
        AddPredicate("sorted", "object");
        AddPredicate("sorted_partial", "object", "num", "num");
        // select_L is already registered above, so this call returns false and leaves the first
        // entry in place.
        AddPredicate("select_L", "object", "num", "object");
        AddPredicate("le_L", "object", "num", "num", "object");
        AddPredicate("ge_L", "object", "num", "num", "object");
      }
    }

    public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

    /// <summary>
    /// Copying the handler to a local before the null check keeps an unsubscribe on another thread
    /// from causing a null call.
    /// </summary>
    public void OnDiagnosticInfo(DiagnosticSeverity level, Span span, string message)
    {
      var eh = DiagnosticInfo;
      if (eh != null)
      {
        eh(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
      }
    }

      
    /// <summary>
    /// Adds a predicate definition to the VC Generator.
    /// It is an error attempt to add a redefinition of the same predicate.
    /// </summary>
    /// <param name="key">
    /// The key (name) of the predicate to add.
    /// </param>
    /// <param name="values">
    /// The size of the predicate is the same as the number of parameters.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the predicate was added, <see langword="false"/> otherwise.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="key"/> is <see langword="null"/>.
    /// </exception>
    public bool AddPredicate(string key, params string[] values)
    {
      // The first definition wins; a redefinition is rejected by returning false rather than
      // throwing.
      if (_predicates.ContainsKey(key))
      {
        return false;
      }
      else
      {
        // A null params array is stored as an empty array, so a predicate always has a non-null
        // domain of arity zero or more.
        _predicates.Add(key, values ?? EMPTY_STRING);
        return true;
      }
    }

    /// <summary>
    /// Looks up the domain of a predicte such as "map_N". The returned
    /// array has a size equal to the "arity"/number of parameters of
    /// the predicate. If there is no predicate with the specified name
    /// in the table then <see langword="null"/> is returned.
    /// </summary>
    /// <param name="key">
    /// The name of the predicate to lookup.
    /// </param>
    /// <returns>
    /// An array containing the domain of the predicate, or <see langword="null"/> if
    /// the specified predicate was not found.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="key"/> is <see langword="null"/>.
    /// </exception>
    public string[] PredicateLookup(string key)
    {
      string[] result;
      // A stored null is also reported as not found.
      if (!_predicates.TryGetValue(key, out result) || result == null)
      {
        return null;
      }
      else
      {
        return result;
      }
    }

    /// <summary>
    /// Generates the weakgest precondition for an assertion.
    /// </summary>
    /// <param name="name">
    /// The name of the contract to generate a precondition for.
    /// </param>
    /// <param name="arity">
    /// The amount of arguments which the calling method takes.
    /// </param>
    /// <param name="global">
    /// <see langword="true"/> if this is a call on a global method,
    /// <see langword="false"/> if it is a method invocation.
    /// </param>
    /// <param name="postCondition">
    /// The post condition assertion.
    /// </param>
    /// <returns>
    /// A node representing the precondition, or the false assertion if
    /// a contract was not found.
    /// </returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// <paramref name="arity"/> is lower than zero.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="name"/> or <paramref name="postCondition"/> is <see langword="null"/>.
    /// </exception>
    public DynAssertionExpressionNode GeneratePreconditionMethodCall(string name, int arity, bool global, DynAssertionExpressionNode postCondition)
    {
      Guard.EnsureNonnegative("arity", arity);
      Guard.EnsureNotNull("name", name);
      Guard.EnsureNotNull("postCondition", postCondition);

      DynAssertionExpressionNode result = null;
      // Global calls are resolved only against built-ins; method invocations are resolved only
      // against class contracts.
      if (global)
      {
        Contract contract;
        if (!_buildins.TryGetValue(Contract.CreateKey(name, arity), out contract))
        {
          // An unknown callee yields False, which no caller can establish, so the call can never
          // be proven.
          return AstExtensions.Assertions.False;
        }
        result = GeneratePreconditionInner(arity, postCondition, contract);
      }
      else
      {
        IDictionary<string, Contract> implementations;
        if (!_contracts.TryGetValue(Contract.CreateKey(name, arity), out implementations))
        {
          return AstExtensions.Assertions.False;
        }
        // With several classes defining the same name and arity, each implementation is guarded by
        // a type check on argument 0 (the receiver) and the cases are joined with Or, so the
        // receiver's class selects the contract.
        foreach (var impl in implementations)
        {
          var node = GeneratePreconditionInner(arity, postCondition, impl.Value);
          node = new DynAssertionTypeCheckNode(
              node.Location, 
              Contract.CreateArgumentVariable(0), 
              Utilities.AsArray(impl.Key)).And(node.Location, node);
          // The first case becomes the result directly; an empty implementation table would leave
          // the result null.
          result = result == null ? node : result.Or(result.Location, node);
        }
      }

      return result;
    }

    /// <summary>
    /// Generates the weakest precondition on for an assertion, given
    /// an assertion for on the constructor yielding the caller object.
    /// </summary>
    /// <param name="className">
    /// The name of the constructor in the class <paramref name="className"/>.
    /// </param>
    /// <param name="arity">
    /// The amount of arguments which the calling object constructor takes.
    /// </param>
    /// <param name="postCondition">
    /// The post condition assertion.
    /// </param>
    /// <returns>
    /// A node representing the precondition, or the false assertion if
    /// a contract was not found.
    /// </returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// <paramref name="arity"/> is lower than zero.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="className"/> or <paramref name="postCondition"/> is <see langword="null"/>.
    /// </exception>
    public DynAssertionExpressionNode GeneratePreconditionContructor(string className, int arity, DynAssertionExpressionNode postCondition)
    {
      Guard.EnsureNonnegative("arity", arity);
      Guard.EnsureNotNull("className", className);
      Guard.EnsureNotNull("postCondition", postCondition);

      IDictionary<string, Contract> implementations;
      // Constructors are stored under the method name "init" with their arity, and then looked up
      // per class.
      string key = Contract.CreateKey("init", arity);
      if (!_contracts.TryGetValue(key, out implementations))
      {
        OnDiagnosticInfo(
          DiagnosticSeverity.Error, 
          postCondition.Location, 
          string.Format(
            "Method 'init' with arity {0} in class '{1}' not found.",
            arity,
            className));
        return AstExtensions.Assertions.False;
      }
      else
      {
        Contract contract;
        // The same message is reported when no class has an init of this arity and when only this
        // class lacks it.
        if (!implementations.TryGetValue(className, out contract))
        {
          OnDiagnosticInfo(
          DiagnosticSeverity.Error, 
          postCondition.Location, 
          string.Format(
            "Method 'init' with arity {0} in class '{1}' not found.",
            arity,
            className));
          return AstExtensions.Assertions.False;
        }
        else
        {
          return GeneratePreconditionInner(arity, postCondition, contract);
        }
      }
    }

    /// <summary>
    /// Generates the weakest precondition on an assertion for the given contract.
    /// </summary>
    /// <param name="arity">
    /// The amount of arguments which the calling method takes.
    /// </param>
    /// <param name="postCondition">
    /// The post condition assertion.
    /// </param>
    /// <param name="contract">
    /// A contract which will be called.
    /// </param>
    /// <returns>
    /// A node representing the (weakest) precondition.
    /// </returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// <paramref name="arity"/> is lower than zero.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">
    /// Any argument is <see langword="null"/>.
    /// </exception>
    private DynAssertionExpressionNode GeneratePreconditionInner(int arity, DynAssertionExpressionNode postCondition, Contract contract)
    {
      Guard.EnsureNonnegative("arity", arity);
      Guard.EnsureNotNull("postCondition", postCondition);
      Guard.EnsureNotNull("contract", contract);

      // Weakest precondition of a call: pre and, for all arguments and r, post implies Q. Here
      // post implies Q is built first and then quantified from the inside out.
      DynAssertionExpressionNode nextPostCondition = contract.PostCondition.Implies(postCondition);

      nextPostCondition = new DynAssertionQuantifierNode(
        nextPostCondition.Location,
        DynAssertionExpressionNode.NodeKind.Universal,
        WeakestPreconditionCalculus._r.Name,
        "object",
        nextPostCondition);

      // universally quantify all the arguments:
      for (int i = 0; i < arity + 1; i++)
      {
        nextPostCondition = new DynAssertionQuantifierNode(
          nextPostCondition.Location,
          DynAssertionExpressionNode.NodeKind.Universal,
          Contract.CreateArgumentVariable(i).Name,
          "object",
          nextPostCondition);
      }

      // The contract's precondition sits outside the quantifiers, so it refers to the argument
      // variables as they are at the call site.
      nextPostCondition = contract.PreCondition.And(nextPostCondition.Location, nextPostCondition);

      // Every variable that type inference finds and that is not otherwise bound gets an
      // existential quantifier with its inferred type, outside all the others.
      foreach (var inferred in DynAssertionTypeInference.Run(this.DiagnosticInfo, this.PredicateLookup, nextPostCondition, string.Empty))
      {
        // variables from the contract are already quantified.
        if (Contract.GetArgumentVariables(arity).Contains(inferred.Key))
          continue;

        // we do not quantify over r, either.
        if (string.Equals(inferred.Key, WeakestPreconditionCalculus._r.Name))
          continue;

        // postconditions are not meant to be able to use the assertion variable.
        if (postCondition.FreeVariables().Contains(inferred.Key))
          continue;

        nextPostCondition = new DynAssertionQuantifierNode(
          nextPostCondition.Location,
          DynAssertionExpressionNode.NodeKind.Existential,
          NameForAssertionVar(inferred.Key),
          DynAssertionTypeInference.ToString(inferred.Value),
          nextPostCondition);
      }

      return nextPostCondition;
    }


    /// <summary>
    /// Strips the ' from an assertion variable.
    /// </summary>
    /// <param name="varName">
    /// Name of the variable to strip the ' from.
    /// </param>
    /// <returns>
    /// The name of the variable without the '.
    /// </returns>
    public string NameForAssertionVar(string varName)
    {
      // Only one leading quote is removed; "''x" becomes "'x".
      if (varName.StartsWith("'"))
        return varName.Substring(1);

      return varName;
    }

    /// <summary>
    /// Adds a built in a prime assertion language statement.
    /// </summary>
    /// <param name="name">
    /// Name of the built in.
    /// </param>
    /// <param name="parameters">
    /// Ordered m-tuple (zero-based) describing the parameters to the built in, where m is the arity of the built in.
    /// </param>
    /// <param name="contract">
    /// The contract for the built in.
    /// </param>
    /// <exception cref="System.ArgumentException">
    /// A buildin with the same name and arity has already been added.
    /// </exception>
    public void AddBuildIn(string name, List<string> parameters, Contract contract)
    {
      // Normalizing first rewrites the named parameters to positional argument variables; the key
      // counts parameters, so the same name with a different arity is a different built-in.
      contract = contract.Normalize(parameters);
      var key = Contract.CreateKey(name, parameters.Count);
      Contract alreadyContains;
      // Unlike AddPredicate, a duplicate here throws.
      if (_buildins.TryGetValue(key, out alreadyContains))
      {
        throw new ArgumentException(string.Format("Duplicate Buildin {0} with arity {1} registered!", name, parameters.Count));
      }

      _buildins.Add(key, contract);
    }

    /// <summary>
    /// Adds the contracts of the methods in the given classes to the contract set.
    /// </summary>
    /// <param name="classes">
    /// A collection of class nodes.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// If <paramref name="classes"/> or any element is <see langword="null"/>
    /// </exception>
    public void AddContracts(IEnumerable<DynProgramClassNode> classes)
    {
      Guard.EnsureNotNull("classes", classes);

      foreach (var cls in classes)
      {
        var clsContract = Contract.FromNodes(cls.Contracts);
        foreach (var meth in cls.Methods)
        {
          // Each method contract is combined with its class's contract, so class invariants apply
          // to every method.
          var methodContract = (Contract.FromNodes(meth.Contracts).Normalize(meth.Parameters) & clsContract);
          var key = Contract.CreateKey(meth.Name, meth.Parameters.Count);
          IDictionary<string, Contract> implementations;
          if (!this._contracts.TryGetValue(key, out implementations))
          {
            implementations = new Dictionary<string, Contract>();
            _contracts.Add(key, implementations);
          }

          // Dictionary.Add throws if a class defines two methods with the same name and arity.
          implementations.Add(cls.Name, methodContract);
        }
      }
    }

    /// <summary>
    /// Shared empty domain for predicates registered with a null argument list.
    /// </summary>
    private static readonly string[] EMPTY_STRING = new string[0];
  }
}
