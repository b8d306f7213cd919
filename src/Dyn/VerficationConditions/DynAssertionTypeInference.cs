/*
 * Infers a type for every variable in a Dyn assertion expression, reporting conflicts as error
 * diagnostics. Run builds a private driver, visits the tree top-down while passing each node the
 * type its parent expects, and packs the result into a Result. Variables map to integer slots and
 * slots map to types, so variables that must be equal can share one slot and one type. Assume and
 * RevertAssume scope quantifier variables. Any conflict clears the driver's validity flag, and Run
 * then returns Result.INVALID instead of a mapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// Holds the state for one inference run; instances are only built inside Run and are discarded
    /// once the Result has been produced.
    /// </summary>
    public sealed class DynAssertionTypeInference
    {
        /// <summary>
        /// Unknown means no constraint yet; Combine lets any concrete type replace it.
        /// </summary>
        public enum InferredType
        {
            Unknown,
            Boolean,
            String,
            Numeric,
            Object
        }

        /// <summary>
        /// The result of running type inference on an assertion.
        /// </summary>
        public struct Result : IEnumerable<KeyValuePair<String, InferredType>>
        {
            /// <summary>
            /// Backs enumeration when _unbound is null, as in INVALID, so enumerating an invalid
            /// result yields nothing instead of throwing.
            /// </summary>
            private static KeyValuePair<String, InferredType>[] EMPTY = new KeyValuePair<String, InferredType>[0];
            /// <summary>
            /// Built with the parameterless constructor, so all fields are null and _valid is
            /// false; a default(Result) has the same state.
            /// </summary>
            public static Result INVALID = new Result();

            private readonly DynAssertionExpressionNode _expr;
            /// <summary>
            /// When built by Run this is the lazy GetMapping iterator, so the variable types are
            /// read from the driver's dictionaries each time the Result is enumerated.
            /// </summary>
            private readonly IEnumerable<KeyValuePair<String, InferredType>> _unbound;
            private readonly String _classname;
            private readonly bool _valid;
            public Result()
            {
                _expr = null;
                _unbound = null;
                _classname = null;
                _valid = false;
            }
            public Result(DynAssertionExpressionNode expression, IEnumerable<KeyValuePair<String, InferredType>> unbound, String classname)
            {
                Guard.EnsureNotNull(nameof (expression), expression);
                Guard.EnsureNotNull("freeVariables", unbound);
                _expr = expression;
                _unbound = unbound;
                _classname = classname;
                _valid = true;
            }
            public bool IsValid
            {
                get
                {
                    return _valid;
                }
            }
            public DynAssertionExpressionNode Expression
            {
                get
                {
                    // An invalid result stores no expression, so callers get the constant false
                    // assertion instead of null.
                    return _expr ?? AstExtensions.Assertions.False;
                }
            }
            public String ClassName
            {
                get
                {
                    return _classname;
                }
            }
            public IEnumerator<KeyValuePair<String, InferredType>> GetEnumerator()
            {
                return (_unbound ?? EMPTY).GetEnumerator();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<KeyValuePair<String, InferredType>>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Maps a declared type name, in short or long form, to an InferredType; any other text
        /// gives Unknown, which callers treat either as an error (quantifiers) or as no constraint
        /// (predicate arguments).
        /// </summary>
        private static InferredType FromString(String source)
        {
            switch (source)
            {
                case "B":
                case "bool":
                case "boolean":
                    return InferredType.Boolean;
                case "S":
                case "string":
                    return InferredType.String;
                case "N":
                case "num":
                case "numeric":
                    return InferredType.Numeric;
                case "O":
                case "obj":
                case "object":
                    return InferredType.Object;
                default:
                    return InferredType.Unknown;
            }
        }

        /// <summary>
        /// Unknown falls into the default branch, so both Unknown and Object print as "object".
        /// </summary>
        public static String ToString(InferredType type)
        {
            switch (type)
            {
                case InferredType.Boolean:
                    return "bool";
                case InferredType.String:
                    return "string";
                case InferredType.Numeric:
                    return "num";
                default:
                    return "object";
            }
        }

        /// <summary>
        /// Runs type inference on an assertion expression.
        /// </summary>
        public static DynAssertionTypeInference.Result Run(EventHandler<DiagnosticEventArgs> diagnostics, Func<String, String[]> predicateLookup, DynAssertionExpressionNode expression, String classname)
        {
            // Order matters: "true", "false" and "null" get slots before the visit and lose them
            // afterwards, so they never appear in the returned mapping.
            var driver = new DynAssertionTypeInference(diagnostics, predicateLookup);
            driver.Expect(Span.Empty, "true", InferredType.Boolean);
            driver.Expect(Span.Empty, "false", InferredType.Boolean);
            driver.Expect(Span.Empty, "null", InferredType.Object);
            // The whole assertion must be Boolean, so the root is visited with Boolean as its
            // expected type.
            driver.Visit(InferredType.Boolean, expression);
            driver.RevertAssume("true", UNASSIGNED);
            driver.RevertAssume("null", UNASSIGNED);
            driver.RevertAssume("false", UNASSIGNED);
            // Errors do not stop the visit; validity is checked only here, after every diagnostic
            // has been reported.
            return driver.IsValid ? new Result(expression, driver.GetMapping(), classname) : Result.INVALID;
        }

        /// <summary>
        /// Unifies an expected type with an actual one. Equal types or an Unknown side give the
        /// other type: Numeric with Unknown gives Numeric. Two different concrete types, such as
        /// Boolean and String, raise an error and give Unknown, so later checks are not bound to
        /// either side.
        /// </summary>
        private InferredType Combine(Span location, InferredType first, InferredType second, String KindOfType)
        {
            if (first == second)
                return first;

            // In the case where we conclude two types are incompatible but one is unknown, return the other.
            if (first == InferredType.Unknown)
                return second;
            else if (second == InferredType.Unknown)
                return first;

            // Error in the case of irreconsilable types
            OnError(location, String.Format("Type error. {0} cannot be both {1} and {2}.", KindOfType, first, second));
            return InferredType.Unknown;
        }

        /// <summary>
        /// Returns a counter that is guaranteed to be unique across invocations to ths function.
        /// </summary>
        private int GetUniqueCounter()
        {
            // Slots therefore start at 0 and are never negative, which keeps them distinct from
            // UNASSIGNED (-1); checked makes overflow past int.MaxValue throw instead of wrapping
            // to a reused or negative slot.
            return checked(this.counter++);
        }

        /// <summary>
        /// Variable name to slot; several names can share one slot after AssumeEqual.
        /// </summary>
        private readonly Dictionary<String, int> _variableSlotMapping = new Dictionary<String, int>();
        /// <summary>
        /// Slot to its current type; each variable's type is read through its slot.
        /// </summary>
        private readonly Dictionary<int, InferredType> _slotTypeMapping = new Dictionary<int, InferredType>();

        private static Dictionary<String, int> _identifierSymbolLookup;

        private int counter = 0;

        private DynAssertionTypeInference(EventHandler<DiagnosticEventArgs> diagnostics, Func<String, String[]> predicateLookup)
        {
            // predicateLookup is required, while diagnostics may be null, in which case errors
            // only clear IsValid.
            Guard.EnsureNotNull(nameof (predicateLookup), predicateLookup);
            _predicateLookup = predicateLookup;
            _diagnostics = diagnostics;
            // The run starts valid; only OnError clears the flag.
            IsValid = true;
        }

        /// <summary>
        /// Return the mapping of type inference result
        /// </summary>
        private IEnumerable<KeyValuePair<String, InferredType>> GetMapping()
        {
            foreach (var pair in _variableSlotMapping)
            {
                // Each variable is looked up through its current slot, so variables unified by
                // AssumeEqual report the same combined type.
                yield return new KeyValuePair<String, InferredType>(pair.Key, _slotTypeMapping[pair.Value]);
            }
        }

        // expect a given variable to be a given type.
        private InferredType Expect(Span span, String variable, InferredType inferred)
        {
            int slotNumber;
            // The first time a variable is seen it gets a fresh slot holding the expected type as
            // given, even Unknown, with no conflict possible.
            if (!_variableSlotMapping.TryGetValue(variable, out slotNumber))
            {
                // No slot has been assigned...
                // slotNumber != slot number of variable
                slotNumber = this.GetUniqueCounter();
                _variableSlotMapping[variable] = slotNumber;
                _slotTypeMapping[slotNumber] = inferred;
                return inferred;
            }

            InferredType slotType = _slotTypeMapping[slotNumber];
            // Later sightings narrow the stored type. For example, 'x stored as Unknown and now
            // expected as Numeric becomes Numeric; stored as String and expected as Numeric
            // reports an error and becomes Unknown.
            InferredType result = this.Combine(span, inferred, slotType,
                                               String.Format("Type of Variable {0}", variable));
            _slotTypeMapping[slotNumber] = result;
            return result;
        }

        /// <summary>
        /// Assume definitely-assigned equality between variables.
        /// </summary>
        private void AssumeEqual(Span span, String first, String second)
        {
            int slotFirst;
            if (!_variableSlotMapping.TryGetValue(first, out slotFirst))
                slotFirst = UNASSIGNED;
            int slotSecond;
            if (!_variableSlotMapping.TryGetValue(second, out slotSecond))
                slotSecond = UNASSIGNED;

            // iff:
            // - Neither variable has been assigned.
            // - One variable has been assigned.
            // - Multiple variables have been assigned.
            if (slotFirst == UNASSIGNED && slotSecond == UNASSIGNED)
            {
                slotFirst = this.GetUniqueCounter();
                _variableSlotMapping[first] = slotFirst;
                _variableSlotMapping[second] = slotFirst;
                _slotTypeMapping[slotFirst] = InferredType.Unknown;
            }
            else if (slotFirst == UNASSIGNED)
                _variableSlotMapping[first] = slotSecond;
            else if (slotSecond == UNASSIGNED)
                _variableSlotMapping[second] = slotFirst;
            else
            {
                // Multiple variables have been assigned
                var typeFirst = _slotTypeMapping[slotFirst];
                // Both sides already have slots, so their types are combined and the second slot
                // is merged into the first.
                var typeSecond = _slotTypeMapping[slotSecond];
                InferredType typeCombined = this.Combine(span, typeFirst, typeSecond,
                                                   String.Format("Type of Variables {0} and {1}", first, second));
                // ToList to snapshot for modification during iteration
                var slotsAssignedSecond = new List<String>();
                // Not using LINQ yet
                foreach (var pair in _variableSlotMapping)
                {
                    if (pair.Value == slotSecond)
                        slotsAssignedSecond.Add(pair.Key);
                }
                // Assign the same slot to everything that fits into the second slot
                foreach (var variable in slotsAssignedSecond)
                    _variableSlotMapping[variable] = slotFirst;
                _slotTypeMapping[slotFirst] = typeCombined;
            }
        }

        /// <summary>
        /// Assume a variable to be of a given type and return a memento in case this has to be undone/
        /// </summary>
        private int Assume(String variable, InferredType type)
        {
            Guard.EnsureNotNull(nameof (variable), variable);
            // The variable always gets a fresh slot, even if it already had one, so an outer
            // variable of the same name is shadowed rather than retyped.
            int current = GetUniqueCounter();

            int old;
            if (!_variableSlotMapping.TryGetValue(variable, out old))
                old = UNASSIGNED;

            _variableSlotMapping[variable] = current;
            _slotTypeMapping[current] = type;
            // The returned memento is the previous slot, or UNASSIGNED when the name had none; it
            // must be passed to RevertAssume once the scope ends.
            return old;
        }

        /// <summary>
        /// Undo an <c>Assume</c> with a memento from that method.
        /// </summary>
        private void RevertAssume(String variable, int memento)
        {
            // With no previous slot the name is removed, so a quantified variable does not show up
            // in the final mapping.
            if (memento == UNASSIGNED)
                _variableSlotMapping.Remove(variable);
            else
                _variableSlotMapping[variable] = memento;
        }

        private bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;
            }
        }

        private void OnError(Span span, String message)
        {
            // Only clears the flag; the caller keeps visiting, so one run can report several
            // errors.
            IsValid = false;
            this.OnDiagnosticInfo(DiagnosticSeverity.Error, span, message);
        }

        private void OnDiagnosticInfo(DiagnosticSeverity level, Span span, String message)
        {
            if (_diagnostics != null)
            {
                _diagnostics(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
            }
        }

        private const int UNASSIGNED = -1;
        /// <summary>
        /// Hides the backing field in debugger views; IsValid shows the same value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isValid;
        private EventHandler<DiagnosticEventArgs> _diagnostics;
        private readonly Func<String, String[]> _predicateLookup;

        /// <summary>
        /// Visit an expression of a given type
        /// </summary>
        /// <param name="inferred">The type we are expecting the result to be of</param>
        /// <returns>The type we inferred for the result</returns>
        private InferredType Visit(InferredType inferred, DynAssertionExpressionNode expression)
        {
            // Dispatches on the node kind; each visitor checks its own type against the expected
            // one, visits its children with the types they need, and returns the type reached.
            switch (expression.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Existential:
                case DynAssertionExpressionNode.NodeKind.Universal:
                    return this.VisitQuantifier(inferred, (DynAssertionQuantifierNode) expression);

                case DynAssertionExpressionNode.NodeKind.TypeCheck:
                    return this.VisitTypeCheck(inferred, (DynAssertionTypeCheckNode) expression);

                case DynAssertionExpressionNode.NodeKind.Predicate:
                    return this.VisitPredicate(inferred, (DynAssertionPredicateNode) expression);

                case DynAssertionExpressionNode.NodeKind.Negate:
                    return this.VisitNegate(inferred, (DynAssertionUnaryNode) expression);

                case DynAssertionExpressionNode.NodeKind.And:
                case DynAssertionExpressionNode.NodeKind.Or:
                case DynAssertionExpressionNode.NodeKind.Implies:
                    // Logical connectives are Boolean and need Boolean operands.
                    return this.VisitBinary(inferred, InferredType.Boolean, InferredType.Boolean,
                                            (DynAssertionBinaryNode) expression);

                case DynAssertionExpressionNode.NodeKind.Addition:
                case DynAssertionExpressionNode.NodeKind.Subtraction:
                case DynAssertionExpressionNode.NodeKind.Multiplication:
                case DynAssertionExpressionNode.NodeKind.Division:
                case DynAssertionExpressionNode.NodeKind.Modulus:
                    // Arithmetic is Numeric and needs Numeric operands; the operand results are
                    // not combined with each other.
                    return this.VisitBinary(inferred, InferredType.Numeric, InferredType.Numeric,
                                            (DynAssertionBinaryNode) expression);

                case DynAssertionExpressionNode.NodeKind.GreaterThan:
                case DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.LessThanOrEqual:
                case DynAssertionExpressionNode.NodeKind.LessThan:
                    // Comparisons yield Boolean but need Numeric operands, so outer and inner
                    // types differ.
                    return this.VisitBinary(inferred, InferredType.Boolean, InferredType.Numeric,
                                            (DynAssertionBinaryNode) expression);


                case DynAssertionExpressionNode.NodeKind.Equality:
                    return this.VisitEquality(inferred, (DynAssertionBinaryNode) expression);

                case DynAssertionExpressionNode.NodeKind.IfThenElse:
                    return this.VisitIfThenElse(inferred, (DynAssertionIfThenElseNode) expression);

                case DynAssertionExpressionNode.NodeKind.Numeric:
                    return this.VisitNumeric(inferred, (DynAssertionNumericNode) expression);

                case DynAssertionExpressionNode.NodeKind.String:
                    return this.VisitString(inferred, (DynAssertionStringNode) expression);

                case DynAssertionExpressionNode.NodeKind.InstanceVariable:
                    return this.VisitInstanceVariable(inferred, (DynAssertionInstanceVariableNode) expression);

                case DynAssertionExpressionNode.NodeKind.AssertionVariable:
                case DynAssertionExpressionNode.NodeKind.ProgramVariable:
                    return this.VisitVariable(inferred, (DynAssertionVariableNode) expression);

                default:
                    // Any kind not listed here, including one added to the enum later, throws
                    // instead of being skipped.
                    throw Guard.EnumOutOfRangeException(nameof (expression) + ".Kind", expression.Kind);
            }
        }

        #region valueless type inference

        private InferredType VisitNumeric(InferredType inferred, DynAssertionNumericNode expression)
        {
            return this.Combine(expression.Location, InferredType.Numeric, inferred,
                                String.Format("Type of Expression {0}",
                                              DynNodeFormatter.ToSource(expression)));
        }


        private InferredType VisitQuantifier(InferredType inferred, DynAssertionQuantifierNode expression)
        {
            // A quantifier is always Boolean, whatever its declared variable type.
            var result = this.Combine(expression.Location, InferredType.Boolean, inferred,
                                      String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));

            var varType = FromString(expression.Type);
            // After this error the visit still continues, with the variable assumed Unknown, so
            // the body is still checked.
            if (varType == InferredType.Unknown)
            {
                this.OnError(expression.Location, String.Format("Invalid quantifier variable type {0} for variable {1}.\nMust be one of " +
                                                                "{{ bool, string, numeric, object }} in {2}", expression.Type, expression.Variable,
                                                                DynNodeFormatter.ToSource(expression)));
            }
            // The quote prefix matches the naming used for assertion variables in VisitVariable
            // and VisitEquality, so a quantified x does not share a slot with program variable x.
            var variableName = String.Format("'{0}", expression.Variable);
            int memento = this.Assume(variableName, varType);
            this.Visit(InferredType.Boolean, expression.Expression);
            // Reverting after the body restores any outer binding of the same name; for nested
            // forall x, the inner 'x slot applies only inside the inner body.
            this.RevertAssume(variableName, memento);
            return result;
        }

        private InferredType VisitTypeCheck(InferredType inferred, DynAssertionTypeCheckNode expression)
        {
            var result = this.Combine(expression.Location, InferredType.Boolean, inferred,
                                      String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));

            // The checked operand must be an Object; the check itself yields Boolean.
            this.Visit(InferredType.Object, expression.Expression);
            return result;
        }

        private InferredType VisitPredicate(InferredType inferred, DynAssertionPredicateNode expression)
        {
            // The lookup returns one type name per argument, or null when the predicate is
            // unknown.
            var meta_type = this._predicateLookup(expression.Name);
            if (meta_type == null)
            {
                this.OnError(expression.Location, String.Format("type information for predicate {0} not found.", expression.Name));
                // On a missing or mismatched signature, the arguments are not visited and the
                // expected type is returned unchanged, so the error is not repeated further up.
                return inferred;
            }
            if (expression.Arguments.Count != meta_type.Length)
            {
                this.OnError(expression.Location, String.Format("predicate arity mismatch for predicate {0}.", expression.Name));
                return inferred;
            }
            for (int i = 0; i < meta_type.Length; ++i)
            {
                // An argument whose declared type name FromString does not recognize is visited as
                // Unknown and so is left unconstrained.
                this.Visit(FromString(meta_type[i]), expression.Arguments[i]);
            }
            return this.Combine(expression.Location, InferredType.Boolean, inferred, String.Format("Type of Expression {0}",
                                                                  DynNodeFormatter.ToSource(expression)));
        }

        private InferredType VisitNegate(InferredType inferred, DynAssertionUnaryNode expression)
        {
            switch (expression.Kind)
            {
                case DynAssertionExpressionNode.NodeKind.Negate:
                    {
                        InferredType result = this.Combine(expression.Location, InferredType.Boolean, inferred,
                                                  String.Format("Type of Expression {0}",
                                                                DynNodeFormatter.ToSource(expression)));
                        this.Visit(InferredType.Boolean, expression.Expression);
                        return result;
                    }

                default:
                    throw Guard.EnumOutOfRangeException(nameof (expression) + ".Kind", expression.Kind);
            }
        }

        private InferredType VisitEquality(InferredType inferred, DynAssertionBinaryNode expression)
        {
            // The Combine result is discarded and Boolean is always returned, so a mismatch with
            // the parent's expectation is still reported through OnError.
            this.Combine(expression.Location, InferredType.Boolean, inferred,
                         String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));

            // Handle the special case of an equality between two variables.
            bool isFirstVariable = expression.First.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable;
            bool isSecondVariable = expression.Second.Kind == DynAssertionExpressionNode.NodeKind.AssertionVariable;
            // Only assertion variables are unified by slot; program variables and other
            // expressions go through the ordinary visit below.
            if (isFirstVariable && isSecondVariable)
            {
                DynAssertionVariableNode first = (DynAssertionVariableNode) expression.First;
                DynAssertionVariableNode second = (DynAssertionVariableNode) expression.Second;
                var firstName = String.Format("'{0}", first.Name);
                var secondName = String.Format("'{0}", second.Name);
                this.AssumeEqual(expression.Location, firstName, secondName);
            }
            else if (isFirstVariable)
            {
                // The non-variable side is visited first so its type can flow into the variable.
                // For 'x = 3, the right side gives Numeric, and 'x is then expected Numeric.
                InferredType second = this.Visit(InferredType.Unknown, expression.Second);
                this.Visit(second, expression.First);
            }
            else
            {
                // This also covers a variable on the right only: the left side's type becomes the
                // expected type for the right-hand variable.
                InferredType first = this.Visit(InferredType.Unknown, expression.First);
                this.Visit(first, expression.Second);
            }
            return InferredType.Boolean;
        }

        private InferredType VisitBinary(InferredType inferred, InferredType outerType, InferredType innerType, DynAssertionBinaryNode expression)
        {
            var result = this.Combine(expression.Location, outerType, inferred,
                                            String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
            // Both operands are visited with the same fixed type; their returned types are not
            // used.
            this.Visit(innerType, expression.First);
            this.Visit(innerType, expression.Second);
            return result;
        }

        private InferredType VisitIfThenElse(InferredType inferred, DynAssertionIfThenElseNode expression)
        {
            // The condition must be Boolean, while both branches get the parent's expected type.
            this.Visit(InferredType.Boolean, expression.Condition);
            InferredType trueType = this.Visit(inferred, expression.TrueBranch);
            InferredType falseType = this.Visit(inferred, expression.FalseBranch);
            // The branch types are combined, so then 1 else "a" reports an error.
            return this.Combine(expression.Location, trueType, falseType,
                                String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
        }

        private InferredType InferType(InferredType inferred, DynAssertionNumericNode expression)
        {
            return this.Combine(expression.Location, InferredType.Numeric, inferred,
                                String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
        }

    
        private InferredType VisitString(InferredType inferred, DynAssertionStringNode expression)
        {
            // String literals always give String, so a parent expecting Numeric gets an error
            // here.
            return this.Combine(expression.Location, InferredType.String, inferred,
                                String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
        }


        private InferredType VisitInstanceVariable(InferredType inferred, DynAssertionInstanceVariableNode expression)
        {
            // Instance variable access yields Object, and the receiver expression must itself be
            // Object.
            var result = this.Combine(expression.Location, InferredType.Object, inferred,
                                      String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
            this.Visit(InferredType.Object, expression.Expression);
            return result;
        }

        private InferredType VisitVariable(InferredType inferred, DynAssertionVariableNode expression)
        {
            // Reserved names are matched before the slot lookup, so they get fixed types and never
            // receive slots here.
            switch (expression.Name)
            {
                case "null":
                    return this.Combine(expression.Location, InferredType.Object, inferred,
                                        String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
                case "result":
                    return this.Combine(expression.Location, InferredType.Object, inferred, String.Format("Type of Expression {0}",
                                       DynNodeFormatter.ToSource(expression)));
                case "true":
                case "false":
                    return this.Combine(expression.Location, InferredType.Boolean, inferred,
                                        String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
                case "undefined":
                    return this.Combine(expression.Location, InferredType.Object, inferred,
                                        String.Format("Type of Expression {0}", DynNodeFormatter.ToSource(expression)));
                case "self":
                    return this.Combine(expression.Location, InferredType.Object, inferred, String.Format("Type of Expression {0}",
                               DynNodeFormatter.ToSource(expression)));
                default:
                    // Assertion variables start with an unknown type, while program variables (like x, or y)
                    // are assigned to be an object
                    //
                    // The only way we can get here is if expression.Kind == Program or Assertion
                    InferredType defaultType;
                    String name;
                    // For example, program variable x expected Numeric gives Combine(Object,
                    // Numeric): an error with Unknown as the result. Assertion variable y expected
                    // Numeric gives Numeric, which Expect then stores in the slot for 'y.
                    if (expression.Kind == DynAssertionExpressionNode.NodeKind.ProgramVariable)
                    {
                        defaultType = InferredType.Object;
                        name = expression.Name;
                    }
                    else
                    {
                        defaultType = InferredType.Unknown;
                        name = String.Format("'{0}", expression.Name);
                    }

                    return this.Expect(expression.Location, name, this.Combine(expression.Location, defaultType, inferred, String.Format("Type of Variable {0}", name)));
            }
        }



        #endregion
    }
}
