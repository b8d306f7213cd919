/*
 * Lists the token kinds a lexer can produce: markers for end of input and invalid text, then
 * whitespace, identifiers, strings, comments and numbers, followed by operators, bracket and
 * punctuation symbols, and keywords.
 */
namespace Dyn.Lexer
{
    // Do not change order of any entry. Applies also to appending new symbols.
    public enum SyntaxKind
    {
        /// <summary>
        /// No member has an explicit value, so each takes its position counting from zero:
        /// EndOfStreamKind is 0 and InvalidKind is 1, and inserting or moving a member shifts every
        /// later value.
        /// </summary>
        EndOfStreamKind,
        InvalidKind,
        WhitespaceKind,
        IdentifierKind,
        StringKind,
        CommentKind,
        NumericKind,

        // Operators
        AssignmentOperator,
        EqualityOperator,
        IdentityOperator,
        AdditionOperator,
        SubtractionOperator,
        MultiplicationOperator,
        DivisionOperator,
        LessThanOperator,
        GreaterThanOperator,
        LessThanOrEqualOperator,
        GreaterThanOrEqualOperator,
        ModulosOperator,
        AndOperator,
        OrOperator,
        ImpliesOperator,

        /// <summary>
        /// Bracket symbols come in left and right pairs with consecutive values,
        /// ParenthesisLeftSymbol being 22 and ParenthesisRightSymbol 23.
        /// </summary>
        ParenthesisLeftSymbol,
        ParenthesisRightSymbol,
        SquareBracketLeftSymbol,
        SquareBracketRightSymbol,
        CurlyBracketLeftSymbol,
        CurlyBracketRightSymbol,

        AtSymbol,
        DotSymbol,
        CommaSymbol,
        SemicolonSymbol,
        QuestionMarkSymbol,
        ExclamationMarkSymbol,
        ColonSymbol,
        ApostropheSymbol,

        // Keywords
        SelfKeyword,
        NewKeyword,
        IfKeyword,
        ThenKeyword,
        ElseKeyword,
        EndKeyword,
        WhileKeyword,
        DoKeyword,
        DoneKeyword,
        MethodKeyword,
        RenameKeyword,
        NullKeyword,
        ClassKeyword,
        IsAKeyword,
        TrueKeyword,
        FalseKeyword,
        RequiresKeyword,
        EnsuresKeyword,
        InvariantKeyword,
        AssertKeyword,
        ByTheWayKeyword,
        ForAllKeyword,
        ExistsKeyword,
        /// <summary>
        /// InKeyword is the last member, with value 59, so an appended member would take 60.
        /// </summary>
        InKeyword
    }
}
