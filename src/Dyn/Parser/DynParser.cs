/*
 * Turns a stream of lexer tokens into syntax trees for a small object language with
 * specifications: classes with rename, method and contract members, method bodies made of
 * statements, assertion expressions for contracts and loop invariants, and Hoare triples. Two
 * Pratt-style expression parsers, one for assertions and one for program expressions, each pair a
 * null-denotation method for the token that starts an operand with a left-denotation method for
 * infix and postfix tokens, driven by operator precedences looked up by token kind. All methods
 * share one lookahead token, _current, which MoveNext fills from the enumerator while dropping
 * whitespace and comment tokens; sub-parsers start with Current on their first token and consume
 * through Accept, Expect, ParseIdentifier or MoveNext. Failures are reported through the
 * DiagnosticInfo event and signalled by a null result, so callers test each step and stop at the
 * first null.
 */
using Dyn.Ast;
using Dyn.Diagnostics;
using Dyn.Lexer;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dyn.Parser
{
    public sealed partial class DynParser
    {
        #region Constructors

        /// <summary>
        /// Primes the lookahead: MoveNext runs once here so that Current already holds the first
        /// significant token before any Parse method is called. The enumerator is kept and advanced
        /// by this instance from front to back.
        /// </summary>
        public DynParser(IEnumerator<SyntaxToken> source)
        {
            Guard.EnsureNotNull("source", source);
            _source = source;
            MoveNext();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// True once the lookahead holds an EndOfStreamKind token; since SkipToken never drops that
        /// kind, such a token from the lexer stays visible here.
        /// </summary>
        public bool IsEndOfStream
        {
            get { return _current.Kind == SyntaxKind.EndOfStreamKind; }
        }

        /// <summary>
        /// Lookahead token shared by every parse method; it is only replaced by MoveNext or by the
        /// desugar methods, which rewrite it in place.
        /// </summary>
        SyntaxToken Current
        {
            get { return _current; }
        }

        #endregion Properties

        #region Public
        #region Assertions

        /// <summary>
        /// Entry point for one assertion expression; a binding power of 0 lets any operator whose
        /// precedence exceeds 0 extend the expression.
        /// </summary>
        public DynAssertionExpressionNode ParseAssertionExpression()
        {
            return ParseAssertionExpressionPratt(0);
        }

        /// <summary>
        /// Pratt loop: AssertionNud parses the operand starting at Current, then each following
        /// token whose precedence exceeds rbp is handed to AssertionLed with the tree built so far
        /// as its left side. first remembers the last complete tree, so when AssertionLed returns
        /// null the loop stops and that tree is returned; only a failed first operand makes the
        /// call return null. Example for a and b: the nud yields variable a, the identifier and is
        /// rewritten to AndOperator, and the led builds And(a, b).
        /// </summary>
        private DynAssertionExpressionNode ParseAssertionExpressionPratt(int rbp)
        {
            DynAssertionExpressionNode left = AssertionNud(Current);

            DynAssertionExpressionNode first = null;
            // The rewrite has to happen after the operand is consumed and before AssertionLbp
            // reads Current, otherwise the word would be looked up as IdentifierKind instead of as
            // the operator.
            AssertionDesugarToken();
            while (left != null && rbp < AssertionLbp(Current))
            {
                left = AssertionLed(first = left, Current);
                AssertionDesugarToken();
            }
            return left ?? first;
        }

        /// <summary>
        /// Turns the words and, or, implies and mod into operator tokens with the same span,
        /// compared case-sensitively. It only runs where an infix token is expected, so the same
        /// words at the start of an operand still parse as plain identifiers, e.g. a lone and
        /// becomes a program variable named and.
        /// </summary>
        private void AssertionDesugarToken()
        {
            if (Current.Kind == SyntaxKind.IdentifierKind)
            {
                if (StringComparer.Ordinal.Equals("and", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.AndOperator, Current.Span);
                }
                else if (StringComparer.Ordinal.Equals("or", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.OrOperator, Current.Span);
                }
                else if (StringComparer.Ordinal.Equals("implies", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.ImpliesOperator, Current.Span);
                }
                else if (StringComparer.Ordinal.Equals("mod", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.ModulosOperator, Current.Span);
                }
            }
        }

        /// <summary>
        /// Null denotation: builds the operand that starts with the given token, which callers pass
        /// as Current, and consumes its tokens. Returns null on failure; some branches report a
        /// diagnostic first, others, such as a missing name after an apostrophe, return null
        /// silently.
        /// </summary>
        private DynAssertionExpressionNode AssertionNud(SyntaxToken token)
        {
            SyntaxKind kind = token.Kind;
            Span first = token.Span;

            switch (kind)
            {
                // @name refers to an instance variable of the implicit Self object; the span
                // starts at the @ sign.
                case SyntaxKind.AtSymbol:
                    {
                        Accept(SyntaxKind.AtSymbol);
                        string name;
                        if ((name = ParseIdentifier()) == null)
                        {
                            OnError("Parsing instance variable");
                            return null;
                        }
                        return new DynAssertionInstanceVariableNode(UnionUpToCurrent(first), AstExtensions.Assertions.Self, name);
                    }
                // 'name is a logical variable of the assertion language, kept apart from program
                // variables by its node kind.
                case SyntaxKind.ApostropheSymbol:
                    {
                        Accept(SyntaxKind.ApostropheSymbol);

                        string name = ParseIdentifier();
                        if (name == null)
                        {
                            return null;
                        }

                        return new DynAssertionVariableNode(UnionUpToCurrent(first), DynAssertionExpressionNode.NodeKind.AssertionVariable, name);
                    }

                // A bare identifier is a program variable; followed directly by a parenthesis it
                // becomes a predicate call whose arguments are full assertion expressions
                // separated by commas, e.g. p(a, b + 1).
                case SyntaxKind.IdentifierKind:
                    {
                        string name = ParseIdentifier();
                        if (name == null)
                        {
                            return null;
                        }

                        if (Accept(SyntaxKind.ParenthesisLeftSymbol))
                        {
                            var parameters = new List<DynAssertionExpressionNode>();
                            if (!ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, parameters, ParseAssertionExpression) ||
                                !Expect(SyntaxKind.ParenthesisRightSymbol))
                            {
                                OnError("Parsing built in method call");
                                return null;
                            }

                            return new DynAssertionPredicateNode(UnionUpToCurrent(first), name, parameters);
                        }

                        return new DynAssertionVariableNode(UnionUpToCurrent(first), DynAssertionExpressionNode.NodeKind.ProgramVariable, name);
                    }
                // The token text must still carry its quotes: at least two characters with a
                // double quote at each end. The quotes are cut off, so a token "ab" of 4
                // characters gives Substring(1, 2), that is ab. The span is the token's own span.
                case SyntaxKind.StringKind:
                    {
                        string literal = null;
                        if (Current.Kind == SyntaxKind.StringKind)
                        {
                            literal = Current.String;
                        }
                        if (literal == null || literal.Length < 2 || literal[0] != '"' || literal[literal.Length - 1] != '"')
                        {
                            OnError("Invalid string");
                            return null;
                        }

                        Accept(SyntaxKind.StringKind);
                        return new DynAssertionStringNode(first, literal.Substring(1, literal.Length - 2));
                    }
                // Numeric literals use the int value already stored on the token; the node's span
                // is that single token.
                case SyntaxKind.NumericKind:
                    {
                        int number = Current.Number;
                        Accept(SyntaxKind.NumericKind);
                        return new DynAssertionNumericNode(first, number);
                    }
                // Parentheses only group: the inner tree is returned as is, with its own span, and
                // no node records them. The inner parse restarts at binding power 0 so any
                // operator may appear inside.
                case SyntaxKind.ParenthesisLeftSymbol:
                    {
                        Accept(SyntaxKind.ParenthesisLeftSymbol);
                        var result = ParseAssertionExpressionPratt(0);
                        if (result == null || !Expect(SyntaxKind.ParenthesisRightSymbol))
                        {
                            OnError(UnionUpToCurrent(first), "Parsing parenthesis");
                            return null;
                        }
                        return result;
                    }
                // Negation parses its operand with the Negate precedence as binding power, so only
                // operators of higher precedence are pulled into the operand; if and binds less
                // tightly, !a and b becomes (!a) and b.
                case SyntaxKind.ExclamationMarkSymbol:
                    {
                        Accept(SyntaxKind.ExclamationMarkSymbol);
                        var expression = ParseAssertionExpressionPratt(OperatorTranslation.AssertionPrecedence(DynAssertionExpressionNode.NodeKind.Negate));
                        if (expression == null)
                        {
                            OnError(UnionUpToCurrent(first), "Parsing unary operation");
                            return null;
                        }

                        return new DynAssertionUnaryNode(UnionUpToCurrent(first), expression);
                    }
                // self and null become program variables with fixed names, while true and false
                // below become assertion variables; none of them gets a separate literal node.
                case SyntaxKind.SelfKeyword:
                    {
                        Accept(SyntaxKind.SelfKeyword);                        
                        return new DynAssertionVariableNode(first, DynAssertionExpressionNode.NodeKind.ProgramVariable, "self");
                    }
                case SyntaxKind.NullKeyword:
                    {
                        Accept(SyntaxKind.NullKeyword);
                        return new DynAssertionVariableNode(first, DynAssertionExpressionNode.NodeKind.ProgramVariable, "null");
                    }
                case SyntaxKind.TrueKeyword:
                    {
                        Accept(SyntaxKind.TrueKeyword);
                        return new DynAssertionVariableNode(first, DynAssertionExpressionNode.NodeKind.AssertionVariable, "true");
                    }
                case SyntaxKind.FalseKeyword:
                    {
                        Accept(SyntaxKind.FalseKeyword);
                        return new DynAssertionVariableNode(first, DynAssertionExpressionNode.NodeKind.AssertionVariable, "false");
                    }
                // Conditional of the form if p then c else a end; each part is a full expression
                // at binding power 0 and all three keywords are required.
                case SyntaxKind.IfKeyword:
                    {
                        Accept(SyntaxKind.IfKeyword);
                        var predicate = ParseAssertionExpressionPratt(0);
                        DynAssertionExpressionNode consequence, alternative;
                        if (predicate == null || !Expect(SyntaxKind.ThenKeyword) ||
                            (consequence = ParseAssertionExpressionPratt(0)) == null || !Expect(SyntaxKind.ElseKeyword) ||
                            (alternative = ParseAssertionExpressionPratt(0)) == null || !Expect(SyntaxKind.EndKeyword))
                        {
                            OnError(UnionUpToCurrent(first), "Parsing assertion if then else");
                            return null;
                        }

                        return new DynAssertionIfThenElseNode(UnionUpToCurrent(first), predicate, consequence, alternative);
                    }
                // Both quantifiers go through ParseQuantifier, which consumes the keyword itself.
                case SyntaxKind.ForAllKeyword:
                    {
                        return ParseQuantifier(first, DynAssertionExpressionNode.NodeKind.Universal);
                    }
                case SyntaxKind.ExistsKeyword:
                    {
                        return ParseQuantifier(first, DynAssertionExpressionNode.NodeKind.Existential);
                    }
                // Any other token cannot start an assertion operand: after the enum check the
                // method returns null with no diagnostic of its own.
                default:
                    {
                        Guard.EnsureEnumDefined<SyntaxKind>("current.Kind", (int)kind);
                        return null;
                    }
            }
        }

        /// <summary>
        /// Parses 'x in T : body or 'x : T . body; the separators are independent, so in or : may
        /// introduce the type and : or . may introduce the body. Grouping in the condition matters:
        /// !Accept(In) &amp;&amp; !Expect(Colon) is evaluated as one unit, so Expect is only tried,
        /// and only reports, when in is absent. The body is parsed at binding power 0, so it
        /// reaches as far as any operator allows.
        /// </summary>
        private DynAssertionExpressionNode ParseQuantifier(Span first, DynAssertionExpressionNode.NodeKind kind)
        {
            Debug.Assert(kind == DynAssertionExpressionNode.NodeKind.Universal || kind == DynAssertionExpressionNode.NodeKind.Existential);
            // The caller leaves Current on the forall or exists keyword, so accepting whatever
            // kind is current consumes that keyword.
            Accept(Current.Kind);

            string quantVariable, type;
            if (!Expect(SyntaxKind.ApostropheSymbol) || (quantVariable = ParseIdentifier()) == null ||
                (!Accept(SyntaxKind.InKeyword) && !Expect(SyntaxKind.ColonSymbol) || (type = ParseType()) == null) ||
                (!Accept(SyntaxKind.ColonSymbol) && !Expect(SyntaxKind.DotSymbol)))
            {
                OnError(UnionUpToCurrent(first), "Parsing quantifier");
                return null;
            }

            var expression = ParseAssertionExpressionPratt(0);
            if (expression == null)
            {
                OnError(UnionUpToCurrent(first), "Parsing quantifier");
                return null;
            }

            return new DynAssertionQuantifierNode(UnionUpToCurrent(first), kind, quantVariable, type, expression);
        }

        /// <summary>
        /// A type name is a single identifier; null when Current is not one.
        /// </summary>
        private string ParseType()
        {
            return ParseIdentifier();
        }

        /// <summary>
        /// Left binding power of a token: its assertion precedence by kind, which the Pratt loop
        /// compares with rbp to decide whether the token extends the current expression.
        /// </summary>
        private int AssertionLbp(SyntaxToken current)
        {
            return OperatorTranslation.AssertionPrecedence(current.Kind);
        }

        /// <summary>
        /// Left denotation: extends the finished left tree with the infix or postfix construct
        /// introduced by token. A null result ends the Pratt loop, which then falls back to left.
        /// </summary>
        private DynAssertionExpressionNode AssertionLed(DynAssertionExpressionNode left, SyntaxToken token)
        {
            switch (token.Kind)
            {
                // Closing brackets and semicolons end an expression without being consumed, so the
                // enclosing parser can Expect them.
                case SyntaxKind.ParenthesisRightSymbol:
                case SyntaxKind.SquareBracketRightSymbol:
                case SyntaxKind.CurlyBracketRightSymbol:
                case SyntaxKind.SemicolonSymbol:
                    return null;
                // An identifier that was not rewritten into an operator also ends the expression
                // unconsumed.
                case SyntaxKind.IdentifierKind:
                    return null;

                // Logical and arithmetic operators are passed as left-associative: a - b - c
                // parses as (a - b) - c, and a implies b implies c as (a implies b) implies c.
                case SyntaxKind.AndOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.And, true);
                case SyntaxKind.OrOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Or, true);
                case SyntaxKind.ImpliesOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Implies, true);

                case SyntaxKind.AdditionOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Addition, true);
                case SyntaxKind.SubtractionOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Subtraction, true);
                case SyntaxKind.MultiplicationOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Multiplication, true);
                case SyntaxKind.DivisionOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Division, true);
                case SyntaxKind.ModulosOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Modulus, true);

                // Equality is the only operator here passed as not left-associative, so in a chain
                // of two equalities the second becomes the right operand of the first.
                case SyntaxKind.EqualityOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.Equality, false);
                case SyntaxKind.GreaterThanOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.GreaterThan, true);
                case SyntaxKind.GreaterThanOrEqualOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.GreaterThanOrEqual, true);
                case SyntaxKind.LessThanOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.LessThan, true);
                case SyntaxKind.LessThanOrEqualOperator:
                    return ParseAssertionBinaryExpression(left, DynAssertionExpressionNode.NodeKind.LessThanOrEqual, true);

                // The name after the dot must be written with @, giving an instance variable of
                // the object that left denotes; the span runs from left's start to the current
                // token.
                case SyntaxKind.DotSymbol: // x.y
                    Accept(SyntaxKind.DotSymbol);
                    string name;
                    if (!Expect(SyntaxKind.AtSymbol) || (name = ParseIdentifier()) == null)
                    {
                        OnError("Parsing instance variable");
                        return null;
                    }


                    return new DynAssertionInstanceVariableNode(UnionUpToCurrent(left.Location), left, name);
                // e in {A, B} tests e against a set of names; see ParseTypeCheck.
                case SyntaxKind.InKeyword:
                    return ParseTypeCheck(left);
                default:
                    Guard.EnsureEnumDefined<SyntaxKind>("token.Kind", (int)token.Kind);
                    return null;
            }
        }

        private DynAssertionExpressionNode ParseAssertionBinaryExpression(DynAssertionExpressionNode left, DynAssertionExpressionNode.NodeKind nodeKind, bool isLeftAssoc)
        {
            // The node's span runs from the start of left up to the current token.
            Accept(Current.Kind);
            // Binding power for the right operand: a left-associative operator passes its own
            // precedence, so an operator of equal precedence fails rbp < lbp, stops the right side
            // and is taken up by the outer loop; otherwise precedence minus one is passed, so an
            // equal operator is absorbed into the right side. With precedence 5 that is rbp 5
            // versus rbp 4.
            var right = ParseAssertionExpressionPratt(OperatorTranslation.AssertionPrecedence(nodeKind) - (isLeftAssoc ? 0 : 1));
            // A missing right operand gives null without a diagnostic; the Pratt loop then yields
            // left, and the operator token stays consumed.
            if (right == null)
            {
                return null;
            }

            return new DynAssertionBinaryNode(UnionUpToCurrent(left.Location), nodeKind, left, right);
        }

        /// <summary>
        /// Parses in { A, B } after left; the names are identifiers separated by commas, and braces
        /// with no names give an empty list. A missing brace is reported by Expect and the result
        /// is null.
        /// </summary>
        private DynAssertionTypeCheckNode ParseTypeCheck(DynAssertionExpressionNode left)
        {
            var discriminators = new List<string>();
            if (!Accept(SyntaxKind.InKeyword) || !Expect(SyntaxKind.CurlyBracketLeftSymbol) ||
                !ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, discriminators, ParseIdentifier) ||
                !Expect(SyntaxKind.CurlyBracketRightSymbol))
            {
                return null;
            }

            return new DynAssertionTypeCheckNode(UnionUpToCurrent(left.Location), left, discriminators);
        }

        #endregion Assertions
        #region Diagnostics

        /// <summary>
        /// Raised for every diagnostic the parser produces, including Expect's messages; with no
        /// subscriber the diagnostics are dropped.
        /// </summary>
        public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

        /// <summary>
        /// The handler is copied into a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        public void OnDiagnosticInfo(DiagnosticSeverity level, Span span, string message)
        {
            var handler = DiagnosticInfo;
            if (handler != null)
            {
                handler(this, new DiagnosticEventArgs(new DiagnosticInfo(level, span, message)));
            }
        }

        #endregion Diagnostics

        #region Program
        #region Class/Method

        /// <summary>
        /// Parses class Name [&lt; Parent] contracts { members }; without a parent clause the
        /// parent is object. Contracts may appear both before the brace and among the members, and
        /// all of them go into one list in source order. Returns null without a diagnostic when
        /// Current is not the class keyword.
        /// </summary>
        public DynProgramClassNode ParseClass()
        {
            if (!Accept(SyntaxKind.ClassKeyword))
            {
                return null;
            }
            // The span is taken after the class keyword is consumed, so it starts at the class
            // name.
            Span first = Current.Span;
            string name, parent = "object";
            if ((name = ParseIdentifier()) == null)
            {
                OnError("Parsing class name");
                return null;
            }
            if (Accept(SyntaxKind.LessThanOperator))
            {
                if ((parent = ParseIdentifier()) == null)
                {
                    OnError("parsing class parent");
                    return null;
                }
            }

            var contracts = new List<DynProgramContractDeclarationNode>();
            var renameDeclarations = new List<DynProgramRenameDeclarationNode>();
            var methodDeclarations = new List<DynProgramMethodDeclarationNode>();

            // Only ensures, requires and invariant are allowed at class level; assert or bytheway
            // here is reported as an invalid modifier and ends the list.
            ParseConstractDeclarations(contracts, ensures: true, requires: true, invariant: true, assert: false, bytheway: false);

            if (!Expect(SyntaxKind.CurlyBracketLeftSymbol))
            {
                return null;
            }
            // Each member is tried as a contract, then a rename, then a method; each of these
            // returns null without a diagnostic when its keyword is absent, which is what lets the
            // next alternative be tried. A member matching none of them, including end of input
            // before the closing brace, stops the class with an error, so the loop does not spin
            // on an unconsumed token.
            while (!Accept(SyntaxKind.CurlyBracketRightSymbol))
            {
                DynProgramContractDeclarationNode decl;
                if ((decl = ParseContractDeclaration(true, true, true, false, false)) != null)
                {
                    contracts.Add(decl);
                }
                else
                {
                    DynProgramRenameDeclarationNode ren;
                    DynProgramMethodDeclarationNode met;
                    if ((ren = ParseRenameDeclaration()) != null)
                    {
                        renameDeclarations.Add(ren);
                    }
                    else if ((met = ParseMethodDeclaration()) != null)
                    {
                        methodDeclarations.Add(met);
                    }
                    else
                    {
                        OnError("Parsing class member");
                        return null;
                    }
                }
            }

            return new DynProgramClassNode(UnionUpToCurrent(first), name, parent, renameDeclarations, methodDeclarations, contracts);
        }

        /// <summary>
        /// Parses one contract: a keyword followed by an assertion expression. The flags say which
        /// keywords are legal in the calling context; a keyword that is not allowed is still
        /// consumed before the error is reported. Returns null silently when Current is none of the
        /// five keywords, so callers can use it as a probe.
        /// </summary>
        public DynProgramContractDeclarationNode ParseContractDeclaration(bool ensures, bool requires, bool invariant, bool assert, bool bytheway)
        {
            DynProgramStatementNode.NodeKind kind;

            // The span is taken before the keyword so the node covers it.
            Span first = Current.Span;
            bool good = false;
            if (Accept(SyntaxKind.AssertKeyword))
            {
                kind = DynProgramStatementNode.NodeKind.Assert;
                good = assert;
            }
            else if (Accept(SyntaxKind.EnsuresKeyword))
            {
                kind = DynProgramStatementNode.NodeKind.Ensures;
                good = ensures;
            }
            else if (Accept(SyntaxKind.InvariantKeyword))
            {
                kind = DynProgramStatementNode.NodeKind.Invariant;
                good = invariant;
            }
            else if (Accept(SyntaxKind.RequiresKeyword))
            {
                kind = DynProgramStatementNode.NodeKind.Requires;
                good = requires;
            }
            else if (Accept(SyntaxKind.ByTheWayKeyword))
            {
                kind = DynProgramStatementNode.NodeKind.ByTheWay;
                good = bytheway;
            }
            else
            {
                return null;
            }

            if (!good)
            {
                OnError("Invalid contract modifier");
                return null;
            }

            var expression = ParseAssertionExpression();
            if (expression == null)
            {
                OnError("Parsing assertion expression");
                return null;
            }

            return new DynProgramContractDeclarationNode(UnionUpToCurrent(first), kind, expression);
        }

        /// <summary>
        /// Parses rename followed by two identifiers with no separator, the first stored as name
        /// and the second as renamed. Returns null without a diagnostic when the keyword is absent.
        /// </summary>
        public DynProgramRenameDeclarationNode ParseRenameDeclaration()
        {
            string name, renamed;

            Span first = Current.Span;
            if (!Accept(SyntaxKind.RenameKeyword))
            {
                return null;
            }
            if ((name = ParseIdentifier()) == null || (renamed = ParseIdentifier()) == null)
            {
                OnError("Parsing rename");
                return null;
            }

            return new DynProgramRenameDeclarationNode(UnionUpToCurrent(first), name, renamed);
        }

        /// <summary>
        /// Parses method name(p1, p2) contracts { statements }. Parameters are bare identifiers and
        /// the list may be empty; contracts sit between the parameter list and the body, and the
        /// body is a semicolon-separated statement list. A failure in the chain reports Expect's
        /// message where one applies, then the general method error.
        /// </summary>
        public DynProgramMethodDeclarationNode ParseMethodDeclaration()
        {
            Span first = Current.Span;
            if (!Accept(SyntaxKind.MethodKeyword))
            {
                return null;
            }

            string name = ParseIdentifier();
            if (name == null)
            {
                OnError("Parsing method name");
                return null;
            }

            var parameters = new List<string>();
            var contracts = new List<DynProgramContractDeclarationNode>();
            var statements = new List<DynProgramStatementNode>();

            if (!Expect(SyntaxKind.ParenthesisLeftSymbol) ||
                !ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, parameters, ParseIdentifier) ||
                !Expect(SyntaxKind.ParenthesisRightSymbol) ||
                !ParseConstractDeclarations(contracts, ensures: true, requires: true, invariant: true, assert: false, bytheway: false) ||
                !Expect(SyntaxKind.CurlyBracketLeftSymbol) || !ParseProgramStatements(statements) ||
                !Expect(SyntaxKind.CurlyBracketRightSymbol))
            {
                OnError("Parsing method");
                return null;
            }

            return new DynProgramMethodDeclarationNode(UnionUpToCurrent(first), name, parameters, statements, contracts);
        }


        #endregion Class/Method

        /// <summary>
        /// Fills dest with statements separated by semicolons and stops at the first item that does
        /// not parse. A trailing semicolon is consumed, so a; b; before a closing keyword gives two
        /// statements. Items already added stay in dest.
        /// </summary>
        public bool ParseProgramStatements(IList<DynProgramStatementNode> dest)
        {
            return ParseSequenceWithDelimiter(SyntaxKind.SemicolonSymbol, dest, ParseProgramStatement);
        }

        /// <summary>
        /// A statement is an assert or bytheway contract when one of those keywords starts it;
        /// otherwise it is parsed as a program expression, which in this grammar also covers
        /// assignment, if, while and calls.
        /// </summary>
        public DynProgramStatementNode ParseProgramStatement()
        {
            DynProgramStatementNode statement = ParseContractDeclaration(false, false, false, true, true);
            return statement ?? ParseProgramExpressionPratt(0);
        }

        #region Expressions
        public DynProgramExpressionNode ParseProgramExpression()
        {
            return ParseProgramExpressionPratt(0);
        }

        /// <summary>
        /// Same Pratt loop as the assertion parser, over ProgramNud, ProgramLbp and ProgramLed; a
        /// null from ProgramLed ends the loop and the last complete tree held in first is returned.
        /// </summary>
        private DynProgramExpressionNode ParseProgramExpressionPratt(int rbp)
        {
            DynProgramExpressionNode left = ProgramNud(Current);
            DynProgramExpressionNode first = null;
            ProgramDesugarToken();
            while (left != null && rbp < ProgramLbp(Current))
            {
                left = ProgramLed(first = left, Current);
                ProgramDesugarToken();
            }
            return left ?? first;
        }

        /// <summary>
        /// Rewrites and, or and implies after an operand, like the assertion version; mod is not in
        /// this list, so an identifier mod is left as is in program expressions.
        /// </summary>
        private void ProgramDesugarToken()
        {
            if (Current.Kind == SyntaxKind.IdentifierKind)
            {
                if (StringComparer.Ordinal.Equals("and", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.AndOperator, Current.Span);
                }
                else if (StringComparer.Ordinal.Equals("or", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.OrOperator, Current.Span);
                }
                else if (StringComparer.Ordinal.Equals("implies", Current.String))
                {
                    _current = new SyntaxToken(SyntaxKind.ImpliesOperator, Current.Span);
                }
            }
        }

        /// <summary>
        /// Null denotation for program expressions: consumes the tokens of one operand starting at
        /// current and returns its node, or null. if, while and new leave Current on the keyword
        /// for sub-parsers that accept it themselves.
        /// </summary>
        private DynProgramExpressionNode ProgramNud(SyntaxToken current)
        {
            SyntaxKind kind = current.Kind;
            Span first = current.Span;
            switch (kind)
            {
                case SyntaxKind.StringKind:
                    return ParseProgramStringNode();
                case SyntaxKind.NumericKind:
                    return ParseProgramNumericNode();
                // An identifier followed by a parenthesis is a call with the Global receiver, e.g.
                // f(x, y); otherwise it is a local variable. The case already checked the token
                // kind, so ParseIdentifier returns a name here.
                case SyntaxKind.IdentifierKind:
                    {
                        string name = ParseIdentifier();
                        if (Accept(SyntaxKind.ParenthesisLeftSymbol))
                        {
                            var parameters = new List<DynProgramExpressionNode>();
                            if (!ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, parameters, ParseProgramExpression) ||
                                !Expect(SyntaxKind.ParenthesisRightSymbol))
                            {
                                OnError("Parsing built in method call");
                                return null;
                            }

                            return new DynProgramMethodCallNode(UnionUpToCurrent(first), AstExtensions.Programs.Global, name, parameters);
                        }

                        return new DynProgramVariableNode(UnionUpToCurrent(first), DynProgramStatementNode.NodeKind.Variable, name);
                    }
                // @name reads an instance variable of the current object; it gets the
                // InstanceVariable kind, which assignment also accepts as a target.
                case SyntaxKind.AtSymbol:
                    {
                        Accept(SyntaxKind.AtSymbol);
                        string name;
                        if ((name = ParseIdentifier()) == null)
                        {
                            OnError("Parsing variable");
                            return null;
                        }

                        return new DynProgramVariableNode(UnionUpToCurrent(first), DynProgramStatementNode.NodeKind.InstanceVariable, name);
                    }
                case SyntaxKind.SelfKeyword:
                    {
                        Accept(SyntaxKind.SelfKeyword);
                        return new DynProgramVariableNode(first, DynProgramStatementNode.NodeKind.Variable, "self");
                    }
                case SyntaxKind.NullKeyword:
                    {
                        Accept(SyntaxKind.NullKeyword);
                        return new DynProgramVariableNode(first, DynProgramStatementNode.NodeKind.Variable, "null");
                    }
                // Grouping only: the inner tree is returned with no extra node and its own span.
                case SyntaxKind.ParenthesisLeftSymbol:
                    {
                        Accept(SyntaxKind.ParenthesisLeftSymbol);
                        var result = ParseProgramExpressionPratt(0);
                        if (result == null || !Expect(SyntaxKind.ParenthesisRightSymbol))
                        {
                            OnError("Parsing parenthesis");
                            return null;
                        }
                        return result;
                    }
                // Boolean literals are turned into an expression node by TransformBoolean, with
                // the keyword's span.
                case SyntaxKind.TrueKeyword:
                    {
                        Accept(SyntaxKind.TrueKeyword);
                        return AstExtensions.TransformBoolean(first, isTrue: true);
                    }
                case SyntaxKind.FalseKeyword:
                    {
                        Accept(SyntaxKind.FalseKeyword);
                        return AstExtensions.TransformBoolean(first, isTrue: false);
                    }
                case SyntaxKind.IfKeyword:
                    {
                        return ParseIfStatement();
                    }
                case SyntaxKind.WhileKeyword:
                    {
                        return ParseWhile();
                    }
                case SyntaxKind.NewKeyword:
                    {
                        return ParseConstructorCall();
                    }
                // Any other token cannot start an operand; after the enum check null is returned
                // with no diagnostic here.
                default:
                    {
                        Guard.EnsureEnumDefined<SyntaxKind>("current.Kind", (int)kind);
                        return null;
                    }
            }
        }

        /// <summary>
        /// Parses new Type(args); the parentheses are required even with no arguments, and each
        /// argument is a full program expression.
        /// </summary>
        private DynProgramConstructorCallNode ParseConstructorCall()
        {
            string type;

            var parameters = new List<DynProgramExpressionNode>();
            Span first = Current.Span;
            if (!Accept(SyntaxKind.NewKeyword) || (type = ParseIdentifier()) == null ||
                !Expect(SyntaxKind.ParenthesisLeftSymbol) || !ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, parameters, ParseProgramExpression) ||
                !Expect(SyntaxKind.ParenthesisRightSymbol))
            {
                OnError("Parsing constructor call");
                return null;
            }
            return new DynProgramConstructorCallNode(UnionUpToCurrent(first), type, parameters);
        }

        /// <summary>
        /// Parses while cond [invariant assertion] do statements done; the condition is a program
        /// expression and the invariant an assertion expression.
        /// </summary>
        private DynProgramWhileNode ParseWhile()
        {
            DynProgramExpressionNode condition;
            var consequent = new List<DynProgramStatementNode>();
            DynAssertionExpressionNode invariant = null;

            Span first = Current.Span;
            if (!Accept(SyntaxKind.WhileKeyword) || (condition = ParseProgramExpressionPratt(0)) == null)
            {
                OnError("Parsing while loop");
                return null;
            }

            // A missing invariant, or one whose expression fails to parse, is replaced by
            // AstExtensions.Assertions.True, so the loop node still receives an invariant.
            if (!Accept(SyntaxKind.InvariantKeyword) || ((invariant = ParseAssertionExpression()) == null))
            {
                invariant = AstExtensions.Assertions.True;
            }

            // do is tested with Accept, so its absence gets only the general loop error and no
            // Expect message.
            if (!Accept(SyntaxKind.DoKeyword) || !ParseProgramStatements(consequent))
            {
                OnError("Parsing while loop");
                return null;
            }

            if (!Expect(SyntaxKind.DoneKeyword))
            {
                OnError("Parsing while loop");
                return null;
            }
            
            return new DynProgramWhileNode(UnionUpToCurrent(first), condition, invariant, consequent);
        }

        /// <summary>
        /// Parses if p then statements [else statements] end; without an else branch the
        /// alternative list stays empty. The predicate is a program expression at binding power 0.
        /// </summary>
        private DynProgramIfNode ParseIfStatement()
        {
            DynProgramExpressionNode predicate;
            var consequent = new List<DynProgramStatementNode>();
            var alternative = new List<DynProgramStatementNode>();

            Span first = Current.Span;
            if (!Accept(SyntaxKind.IfKeyword) ||
                (predicate = ParseProgramExpressionPratt(0)) == null || !Expect(SyntaxKind.ThenKeyword) ||
                !ParseProgramStatements(consequent))
            {
                OnError("Paring if statement");
                return null;
            }
            if (Accept(SyntaxKind.ElseKeyword))
            {
                if (!ParseProgramStatements(alternative))
                {
                    OnError("Parsing else branch");
                    return null;
                }
            }

            // A missing end returns null with only Expect's diagnostic.
            if (!Expect(SyntaxKind.EndKeyword))
            {
                return null;
            }

            return new DynProgramIfNode(UnionUpToCurrent(first), predicate, consequent, alternative);
        }

        /// <summary>
        /// Returns null without a diagnostic when Current is not a number; otherwise
        /// TransformNumber builds the node from the token's int value.
        /// </summary>
        private DynProgramExpressionNode ParseProgramNumericNode()
        {
            Span first = Current.Span;
            if (Current.Kind != SyntaxKind.NumericKind)
            {
                return null;
            }

            int number = Current.Number;
            Accept(SyntaxKind.NumericKind);

            return AstExtensions.TransformNumber(first, number);
        }

        /// <summary>
        /// Takes only tokens whose text keeps both double quotes, then strips them: a token "ab"
        /// yields ab. The span is read before Accept, because Accept moves Current on.
        /// </summary>
        private DynProgramExpressionNode ParseProgramStringNode()
        {
            string literal = null;
            if (Current.Kind == SyntaxKind.StringKind)
            {
                literal = Current.String;
            }
            if (literal == null || literal.Length < 2 || literal[0] != '"' || literal[literal.Length - 1] != '"')
            {
                OnError("Invalid string");
                return null;
            }

            var first = Current.Span;
            Accept(SyntaxKind.StringKind);
            return AstExtensions.TransformString(first, literal.Substring(1, literal.Length - 2));
        }

        /// <summary>
        /// Left binding power from the program precedence table, looked up separately from the
        /// assertion table.
        /// </summary>
        private int ProgramLbp(SyntaxToken current)
        {
            return OperatorTranslation.ProgramPrecedence(current.Kind);
        }

        /// <summary>
        /// Left denotation for program expressions. Binary operators become method calls on the
        /// left operand named by KindToMethod, member access becomes a call with left as receiver,
        /// and assignment needs a variable on its left.
        /// </summary>
        private DynProgramExpressionNode ProgramLed(DynProgramExpressionNode left, SyntaxToken current)
        {
            SyntaxKind kind = current.Kind;
            switch (kind)
            {
                // Assignment groups to the right because its value is parsed at its precedence
                // minus one: in a chain of two assignments the second becomes the value of the
                // first. The left side must be a plain or instance variable; the cast below relies
                // on this kind check.
                case SyntaxKind.AssignmentOperator:
                    {
                        if (left.Kind != DynProgramStatementNode.NodeKind.Variable && left.Kind != DynProgramStatementNode.NodeKind.InstanceVariable)
                        {
                            OnError("Assigning to not a variable");
                            return null;
                        }

                        var variable = (DynProgramVariableNode)left;

                        DynProgramExpressionNode right;
                        if ( !Accept(SyntaxKind.AssignmentOperator) || (right = ParseProgramExpressionPratt(OperatorTranslation.ProgramPrecedence(SyntaxKind.AssignmentOperator) - 1)) == null )
                        {
                            return null;
                        }

                        return new DynProgramAssignmentNode(UnionUpToCurrent(left.Location), variable, right);
                    }

                case SyntaxKind.SquareBracketLeftSymbol:
                    {
                        throw new NotImplementedException("List not implemented");
                    }

                // Equality and identity are parsed right-associative; every other binary operator
                // listed below is left-associative.
                case SyntaxKind.EqualityOperator:
                case SyntaxKind.IdentityOperator:
                    return ParseProgramBinary(left, OperatorTranslation.KindToMethod(current.Kind), rightAssoc: true);

                case SyntaxKind.AdditionOperator:
                case SyntaxKind.SubtractionOperator:
                case SyntaxKind.MultiplicationOperator:
                case SyntaxKind.DivisionOperator:

                case SyntaxKind.LessThanOperator:
                case SyntaxKind.GreaterThanOperator:
                case SyntaxKind.LessThanOrEqualOperator:
                case SyntaxKind.GreaterThanOrEqualOperator:
                case SyntaxKind.ModulosOperator:
                case SyntaxKind.AndOperator:
                case SyntaxKind.OrOperator:
                    return ParseProgramBinary(left, OperatorTranslation.KindToMethod(current.Kind), false);

                // Member access is always a call: x.m(args) with required parentheses, with left
                // as the receiver and a span starting at left.
                case SyntaxKind.DotSymbol:
                    {
                        Accept(SyntaxKind.DotSymbol);

                        string name = ParseIdentifier();
                        var parameters = new List<DynProgramExpressionNode>();

                        if (!Expect(SyntaxKind.ParenthesisLeftSymbol) ||
                            !ParseSequenceWithDelimiter(SyntaxKind.CommaSymbol, parameters, ParseProgramExpression) ||
                            !Expect(SyntaxKind.ParenthesisRightSymbol))
                        {
                            OnError("Parsing method call");
                            return null;
                        }

                        return new DynProgramMethodCallNode(UnionUpToCurrent(left.Location), left, name, parameters);
                    }
                // isa is also turned into a binary method call; ParseProgramBinary requires a
                // question mark right after the keyword.
                case SyntaxKind.IsAKeyword:
                    return ParseProgramBinary(left, OperatorTranslation.KindToMethod(current.Kind), false);

                // Tokens with no left denotation get an error naming their kind and end the
                // expression.
                default:
                    Guard.EnsureEnumDefined<SyntaxKind>("current.Kind", (int)kind);
                    OnError("Parsing expression: invalid token " + kind);
                    return null;
            }
        }

        /// <summary>
        /// Consumes the operator token, parses the right operand and builds a call on left named
        /// opName with the right operand as its single argument, so a + b becomes a call on a with
        /// one argument b. opToken is saved before MoveNext because Current changes; its kind
        /// drives both the isa check and the precedence lookup. rightAssoc lowers the right
        /// operand's binding power by one, so operators of equal precedence group to the right.
        /// </summary>
        private DynProgramExpressionNode ParseProgramBinary(DynProgramExpressionNode left, string opName, bool rightAssoc)
        {
            var opToken = Current;

            MoveNext();

            if (opToken.Kind == SyntaxKind.IsAKeyword && !Accept(SyntaxKind.QuestionMarkSymbol))
            {
                OnError("Expected question mark after isa keyword");
                return null;
            }


            var right = ParseProgramExpressionPratt(OperatorTranslation.ProgramPrecedence(opToken.Kind) - (rightAssoc ? 1 : 0));
            if (right == null)
            {
                return null;
            }

            // This span starts at the operator token rather than at left.
            return new DynProgramMethodCallNode(UnionUpToCurrent(opToken.Span), left, opName, Utilities.AsArray(right));
        }

        #endregion Expressions
        #region Hoare

        /// <summary>
        /// Parses a Hoare triple {pre} statements {post}: assertion pre- and postconditions around
        /// a semicolon-separated statement list. Returns null without a diagnostic when Current is
        /// not an opening brace.
        /// </summary>
        public DynHoareNode ParseHoare()
        {
            if (!Accept(SyntaxKind.CurlyBracketLeftSymbol))
            {
                return null;
            }
            // The span is taken after the opening brace, so it starts at the precondition.
            Span first = Current.Span;

            var pre = ParseAssertionExpression();
            if (!Expect(SyntaxKind.CurlyBracketRightSymbol))
            {
                OnError("Parsing pre-condition");
                return null;
            }

            var statements = new List<DynProgramStatementNode>();
            ParseProgramStatements(statements);

            if (!Expect(SyntaxKind.CurlyBracketLeftSymbol))
            {
                OnError("Parsing post-condition");
                return null;
            }
            var post = ParseAssertionExpression();
            if (!Expect(SyntaxKind.CurlyBracketRightSymbol))
            {
                OnError("Parsing post-condition");
                return null;
            }
            return new DynHoareNode(UnionUpToCurrent(first), pre, statements, post);
        }
        #endregion Hoare
        #endregion Program
        #endregion Public

        #region Private

        /// <summary>
        /// Advances to the next token that SkipToken keeps and stores it in _current. When the
        /// enumerator runs out, _current becomes the default token and false is returned.
        /// </summary>
        [DebuggerStepThrough]
        private bool MoveNext()
        {
            while (_source.MoveNext())
            {
                _current = _source.Current;

                if (!SkipToken(_current))
                {
                    return true;
                }
            }
            _current = default(SyntaxToken);
            return false;
        }

        /// <summary>
        /// Only whitespace and comment tokens are dropped; every other kind, including
        /// EndOfStreamKind and InvalidKind, reaches the parser.
        /// </summary>
        private static bool SkipToken(SyntaxToken token)
        {
            switch (token.Kind)
            {
                case SyntaxKind.EndOfStreamKind:
                    return false;

                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.CommentKind:
                    return true;

                case SyntaxKind.InvalidKind:
                    return false;

                case SyntaxKind.IdentifierKind:
                case SyntaxKind.StringKind:
                case SyntaxKind.NumericKind:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Consumes Current when it has the given kind and reports nothing otherwise; used for
        /// optional tokens and for choosing between alternatives.
        /// </summary>
        [DebuggerStepThrough]
        public bool Accept(SyntaxKind value)
        {
            if (Current.Kind == value)
            {
                MoveNext();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like Accept, but a mismatch raises an error diagnostic naming the expected kind and the
        /// source text of the token found; Current is left unconsumed.
        /// </summary>
        [DebuggerStepThrough]
        private bool Expect(SyntaxKind value)
        {
            if (Current.Kind == value)
            {
                MoveNext();
                return true;
            }
            OnDiagnosticInfo(DiagnosticSeverity.Error, Current.Span, "Expected " + value + ", but found " + _current.ToSource());
            return false;
        }

        /// <summary>
        /// Returns the text of the current identifier and consumes it; for any other token returns
        /// null without consuming or reporting.
        /// </summary>
        [DebuggerStepThrough]
        private string ParseIdentifier()
        {
            string name = null;
            if (_current.Kind == SyntaxKind.IdentifierKind)
            {
                name = _current.String;
                MoveNext();
            }

            return name;
        }

        /// <summary>
        /// Parses item (delimiter item)* into result and returns true, also for an empty sequence.
        /// No delimiter is needed before the first item; after that, first is reset to whether the
        /// delimiter is EndOfStreamKind, so passing that kind lets items follow each other with no
        /// delimiter. It stops when the delimiter is absent or parser returns null; a delimiter
        /// followed by no item stays consumed. For (a, b): a is added, the comma accepted, b added,
        /// no comma follows, result holds a and b.
        /// </summary>
        private bool ParseSequenceWithDelimiter<T>(SyntaxKind delimeter, ICollection<T> result, Func<T> parser) where T : class
        {
            Guard.EnsureNotNull("result", result);
            Guard.EnsureNotNull("parser", parser);

            bool first = true;
            T t;
            while ((first || Accept(delimeter)) && (t = parser()) != null)
            {
                result.Add(t);
                first = delimeter == SyntaxKind.EndOfStreamKind;
            }

            return true;
        }

        #region Diagnostics

        /// <summary>
        /// Reports an error at the current token's span.
        /// </summary>
        private void OnError(string message)
        {
            OnDiagnosticInfo(DiagnosticSeverity.Error, Current.Span, message);
        }

        private void OnError(Span span, string message)
        {
            OnDiagnosticInfo(DiagnosticSeverity.Error, span, message);
        }

        /// <summary>
        /// Builds a span from the start of first to the start of the current, not yet consumed,
        /// token, so it covers everything consumed since first plus any skipped whitespace or
        /// comments before Current. A span with position 0 and length 0 counts as unknown: if
        /// Current's is unknown first is returned, if first's is unknown Current's is. Example:
        /// first at 10 and Current at 25 in one file give position 10, length 15. Across files the
        /// result has length 0 at first's location.
        /// </summary>
        private Span UnionUpToCurrent(Span first)
        {
            var second = Current.Span;
            if (second.Position == 0 && second.Length == 0)
            {
                return first;
            }
            if (first.Position == 0 && first.Length == 0)
            {
                return second;
            }

            if (first.FileName == second.FileName)
            {
                return new Span(first.FileName, first.Position, first.Line, first.Column, second.Position - first.Position);
            }
            else
            {
                return new Span(first.FileName, first.Position, first.Line, first.Column, 0);
            }
        }

        #endregion Diagnostics

        #region Program

        /// <summary>
        /// Adds contract declarations to result until ParseContractDeclaration returns null, either
        /// because no contract keyword follows or because one failed; the flags are passed through
        /// unchanged. It returns true, so it does not stop its caller's chain of checks.
        /// </summary>
        private bool ParseConstractDeclarations(ICollection<DynProgramContractDeclarationNode> result, bool ensures, bool requires, bool invariant, bool assert, bool bytheway)
        {
            Guard.EnsureNotNull("result", result);

            DynProgramContractDeclarationNode decl;
            while ((decl = ParseContractDeclaration(ensures, requires, invariant, assert, bytheway)) != null)
            {
                result.Add(decl);
            }

            return true;
        }

        #endregion Program

        #endregion Private

        #region Fields

        /// <summary>
        /// Token enumerator supplied by the caller; advanced only by MoveNext.
        /// </summary>
        private readonly IEnumerator<SyntaxToken> _source;
        /// <summary>
        /// One-token lookahead, read through Current and overwritten by MoveNext and the desugar
        /// methods.
        /// </summary>
        private SyntaxToken _current;

        #endregion Fields
    }
}
