/*
 * Splits a character stream into SyntaxToken values with a table-driven state machine. The
 * constructors wrap the input in a SourceReaderHelper, and GetTokens reads one character at a
 * time, maps it through ieqt to a column index, and looks up the next state in stt. When the
 * looked-up entry carries the completion flag, the text gathered so far goes to a Parse* helper
 * chosen by the current state, which builds the token's kind and value. Every enumerator shares
 * the same reader, so a second enumeration continues from where the reader stands instead of
 * restarting, and each run ends with an EndOfStreamKind token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dyn;

namespace Dyn.Lexer
{
    public sealed class DynLexer : IEnumerable<SyntaxToken>
    {
        /// <summary>
        /// The single reader behind every enumerator; its position is the only lexing state that
        /// outlives one GetTokens run.
        /// </summary>
        private readonly SourceReaderHelper _source;

        /// <summary>
        /// Number of columns in each stt row; the row for a state starts at state * IEQ_COUNT.
        /// </summary>
        private const byte IEQ_COUNT = 13; // individual equivalent classes
        /// <summary>
        /// The high bit of an stt entry; the low bits hold the next state, so an entry such as 131
        /// means "finish the pending token, then continue in state 3".
        /// </summary>
        private const byte TRANSITION_TOKEN_COMPLETE_FLAG = 128;
        private const byte STATE_INITIAL = 0;
        private const byte STATE_INVALID = 1;
        /// <summary>
        /// Used both as the column of the end-of-stream transition and as the terminal state that
        /// ends enumeration; the reader reports '\0' once its input is exhausted.
        /// </summary>
        private const byte TRANSITION_EOS = 0;
        private const byte TRANSITION_INVALID = 1;
        /// <summary>
        /// stt holds this many rows of IEQ_COUNT entries each.
        /// </summary>
        private const byte STT_STATES = 14;

        /// <summary>
        /// Indexed by character code, yielding an stt column between 0 and IEQ_COUNT - 1; codes
        /// past the end of the table are sent to column 1 by GetTokens.
        /// </summary>
        private static readonly byte[] ieqt = new byte[] {
		  0,  1,  1,  1,  1,  1,  1,  1,  1, 12,  3,  1,  1, 12,  1,  1,  
		  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  1,  
		 12,  7,  6,  2,  1,  7,  9,  7,  7,  7,  7,  7,  7,  7,  7,  7,  
		  5,  5,  5,  5,  5,  5,  5,  5,  5,  5,  7,  7, 11,  8, 11,  7,  
		  7,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  
		  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  7,  1,  7,  1,  4,  
		  1,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  
		  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  4,  7, 10,  7,  1,  1
	}; // 128 is individual equivalent classes

        /// <summary>
        /// Flat transition table: row is the current state, column is the class from ieqt. A
        /// flagged entry means the pending token is complete before the current character is
        /// consumed, and that character then starts the next token.
        /// </summary>
        private static readonly byte[] stt = new byte[] {														
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID, 3, 13, 4, 5, 7, 10, 9, 12, 11, 8, 13,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID, 131, 141, 132, 133, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 133, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, 3, 3, 2, 3, 3, 3, 3, 3, 3, 3, 3, 3,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 4, 4, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 5, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 133, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, 7, 7, 7, 7, 7, 6, 7, 7, 7, 7, 7, 7,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 133, 135, 138, 10, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 133, 135, 138, 8, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 141, 132, 133, 135, 138, 137, 140, 139, 136, 141,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, 1, 1, 1, 1, 1, 1, 1, 1, 1, 10, 1, 1,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, 1, 1, 1, 1, 1, 1, 1, 1, 10, 1, 1, 1,
		  STATE_INITIAL | TRANSITION_TOKEN_COMPLETE_FLAG, STATE_INVALID | TRANSITION_TOKEN_COMPLETE_FLAG, 131, 13, 132, 133, 135, 138, 137, 140, 139, 136, 13
	}; // 128 is completed state

        /// <summary>
        /// The file name defaults to an empty string, which only flows into Span.FileName.
        /// </summary>
        public DynLexer(string source) : this(string.Empty, new StringReader(source)) { }

        public DynLexer(TextReader reader) : this(string.Empty, reader) { }

        public DynLexer(string fileName, string source) : this(fileName, new StringReader(source)) { }

        /// <summary>
        /// All other constructors chain here; string sources are wrapped in a StringReader.
        /// </summary>
        public DynLexer(string fileName, TextReader reader)
        {
            Guard.EnsureNotNull("fileName", fileName);
            Guard.EnsureNotNull("reader", reader);

            _source = new SourceReaderHelper(fileName, reader);
        }

        public string FileName { get { return _source.FileName; } }

        /// <summary>
        /// An iterator, so nothing is read until the first MoveNext. Each pass of the loop either
        /// emits the pending token or not, then appends the current character and advances, so
        /// every input character ends up in exactly one token.
        /// </summary>
        private IEnumerator<SyntaxToken> GetTokens()
        {
            // Loads the first character into Current; without this the first lookup would see the
            // initial '\0' and end the stream at once.
            if (_source.BeforeContent)
            {
                _source.TryNext();
            }

            // Empty input: the first TryNext finds nothing, pushes the cursor past max, and the
            // lexer yields only EndOfStreamKind. A second enumeration after exhaustion also lands
            // here.
            if (_source.AfterContent)
            {
                yield return new SyntaxToken(SyntaxKind.EndOfStreamKind, _source.CreateSpan());
                yield break;
            }

            // Start location of the token in progress; refreshed each time a token is emitted.
            Span span = _source.CreateSpan();
            short state = STATE_INITIAL;
            // Text of the token in progress; it never includes the character that triggers
            // completion.
            StringBuilder value = new StringBuilder();

            while (true)
            {
                char current = _source.Current;
                // Any code beyond the table is treated as column 1.
                int transition = ieqt[current < 0 || current >= ieqt.Length ? 1 : current];
                // For example, in state 0 the looked-up entry is unflagged, so a token never
                // completes before it has at least one character.
                short next = stt[state * IEQ_COUNT + transition];
                if ((next & TRANSITION_TOKEN_COMPLETE_FLAG) == TRANSITION_TOKEN_COMPLETE_FLAG)
                {
                    // Location comes from where the token began and length from the gathered text,
                    // so "abc" starting at position 4 gives position 4, length 3.
                    var tokenSpan = new Span(span.FileName, span.Position, span.Line, span.Column, value.Length);
                    // The parser is chosen by the state reached after the last gathered character,
                    // not by the entry just looked up.
                    var terminal = state & ~TRANSITION_TOKEN_COMPLETE_FLAG;

                    switch (terminal)
                    {
                        // Reached when the end-of-stream column completes from state 0: the
                        // pending token has already been emitted on the previous pass, which also
                        // reset the state to 0.
                        case TRANSITION_EOS:
                            yield return new SyntaxToken(SyntaxKind.EndOfStreamKind, tokenSpan);
                            yield break;
                        case 2:
                            yield return ParseComments(tokenSpan, value);
                            break;
                        case 4:
                            yield return ParseIdentifiers(tokenSpan, value);
                            break;
                        case 5:
                            yield return ParseNumeric(tokenSpan, value);
                            break;
                        case 6:
                            yield return ParseStrings(tokenSpan, value);
                            break;
                        case 8:
                        case 9:
                        case 10:
                            yield return ParseSymbols(tokenSpan, value);
                            break;
                        case 13:
                            yield return ParseWhitespaces(tokenSpan, value);
                            break;
                        // These states yield InvalidKind carrying the raw text.
                        case TRANSITION_INVALID:
                        case 3:
                        case 7:
                        case 11:
                        case 12:
                            yield return ParseInvalid(tokenSpan, value);
                            break;
                        // Any state without a case here throws, so a state added to stt needs a
                        // matching case.
                        default:
                            throw new NotImplementedException("Ooops");
                    }

                    // The current character has already been read, so the new span from CreateSpan
                    // points at it as the first character of the next token.
                    value.Length = 0;
                    span = _source.CreateSpan();
                }

                // The end-of-stream '\0' is never added to token text.
                if (current != TRANSITION_EOS)
                {
                    value.Append(current);
                }

                // Strips the flag to get the plain state number for the next lookup.
                state = (short)(next & ~TRANSITION_TOKEN_COMPLETE_FLAG);
                // After the input ends TryNext keeps reporting '\0', which drives the loop into
                // the end-of-stream case above.
                _source.TryNext();
            }
        }

        private static SyntaxToken ParseInvalid(Span span, StringBuilder value)
        {
            return new SyntaxToken(SyntaxKind.InvalidKind, span, value.ToString());
        }

        private static SyntaxToken ParseComments(Span span, StringBuilder value)
        {
            return new SyntaxToken(SyntaxKind.CommentKind, span, value.ToString());
        }

        /// <summary>
        /// Keywords are matched by exact, case-sensitive text; "If" stays an identifier. Keyword
        /// tokens carry no string value, as SyntaxToken requires for those kinds, while "implies"
        /// maps to an operator kind.
        /// </summary>
        private static SyntaxToken ParseIdentifiers(Span span, StringBuilder value)
        {
            var source = value.ToString();
            switch (source)
            {
                case "class":
                    return new SyntaxToken(SyntaxKind.ClassKeyword, span);
                case "do":
                    return new SyntaxToken(SyntaxKind.DoKeyword, span);
                case "done":
                    return new SyntaxToken(SyntaxKind.DoneKeyword, span);
                case "else":
                    return new SyntaxToken(SyntaxKind.ElseKeyword, span);
                case "end":
                    return new SyntaxToken(SyntaxKind.EndKeyword, span);
                case "if":
                    return new SyntaxToken(SyntaxKind.IfKeyword, span);
                case "in":
                    return new SyntaxToken(SyntaxKind.InKeyword, span);
                case "is_a":
                    return new SyntaxToken(SyntaxKind.IsAKeyword, span);
                case "method":
                    return new SyntaxToken(SyntaxKind.MethodKeyword, span);
                case "new":
                    return new SyntaxToken(SyntaxKind.NewKeyword, span);
                case "null":
                    return new SyntaxToken(SyntaxKind.NullKeyword, span);
                case "rename":
                    return new SyntaxToken(SyntaxKind.RenameKeyword, span);
                case "self":
                    return new SyntaxToken(SyntaxKind.SelfKeyword, span);
                case "then":
                    return new SyntaxToken(SyntaxKind.ThenKeyword, span);
                case "while":
                    return new SyntaxToken(SyntaxKind.WhileKeyword, span);
                case "false":
                    return new SyntaxToken(SyntaxKind.FalseKeyword, span);
                case "true":
                    return new SyntaxToken(SyntaxKind.TrueKeyword, span);
                case "requires":
                    return new SyntaxToken(SyntaxKind.RequiresKeyword, span);
                case "ensures":
                    return new SyntaxToken(SyntaxKind.EnsuresKeyword, span);
                case "exists":
                    return new SyntaxToken(SyntaxKind.ExistsKeyword, span);
                case "forall":
                    return new SyntaxToken(SyntaxKind.ForAllKeyword, span);
                case "invariant":
                    return new SyntaxToken(SyntaxKind.InvariantKeyword, span);
                case "assert":
                    return new SyntaxToken(SyntaxKind.AssertKeyword, span);
                case "implies":
                    return new SyntaxToken(SyntaxKind.ImpliesOperator, span);
                case "btw":
                    return new SyntaxToken(SyntaxKind.ByTheWayKeyword, span);
                default:
                    return new SyntaxToken(SyntaxKind.IdentifierKind, span, source);
            }
        }

        /// <summary>
        /// "42" yields NumericKind 42; text that does not fit an int, such as "99999999999", comes
        /// back as InvalidKind with the original text.
        /// </summary>
        private static SyntaxToken ParseNumeric(Span span, StringBuilder value)
        {
            var source = value.ToString();
            int number;

            if (int.TryParse(source, out number))
            {
                return new SyntaxToken(SyntaxKind.NumericKind, span, number);
            }

            return new SyntaxToken(SyntaxKind.InvalidKind, span, source);
        }

        /// <summary>
        /// The matched text is kept exactly as gathered; nothing here interprets its contents.
        /// </summary>
        private static SyntaxToken ParseStrings(Span span, StringBuilder value)
        {
            return new SyntaxToken(SyntaxKind.StringKind, span, value.ToString());
        }

        /// <summary>
        /// Maps the gathered symbol text by length: one character, a two-character operator, or
        /// "===". Any other text, including unknown combinations, becomes InvalidKind with the raw
        /// text.
        /// </summary>
        private static SyntaxToken ParseSymbols(Span span, StringBuilder value)
        {
            var length = value.Length;
            if (length == 1)
            {
                switch (value[0])
                {
                    case '+':
                        return new SyntaxToken(SyntaxKind.AdditionOperator, span);
                    case '-':
                        return new SyntaxToken(SyntaxKind.SubtractionOperator, span);
                    case '*':
                        return new SyntaxToken(SyntaxKind.MultiplicationOperator, span);
                    case '/':
                        return new SyntaxToken(SyntaxKind.DivisionOperator, span);
                    case '<':
                        return new SyntaxToken(SyntaxKind.LessThanOperator, span);
                    case '>':
                        return new SyntaxToken(SyntaxKind.GreaterThanOperator, span);
                    case '=':
                        return new SyntaxToken(SyntaxKind.AssignmentOperator, span);
                    case '?':
                        return new SyntaxToken(SyntaxKind.QuestionMarkSymbol, span);
                    case '(':
                        return new SyntaxToken(SyntaxKind.ParenthesisLeftSymbol, span);
                    case ')':
                        return new SyntaxToken(SyntaxKind.ParenthesisRightSymbol, span);
                    case '[':
                        return new SyntaxToken(SyntaxKind.SquareBracketLeftSymbol, span);
                    case ']':
                        return new SyntaxToken(SyntaxKind.SquareBracketRightSymbol, span);
                    case '{':
                        return new SyntaxToken(SyntaxKind.CurlyBracketLeftSymbol, span);
                    case '}':
                        return new SyntaxToken(SyntaxKind.CurlyBracketRightSymbol, span);
                    case '@':
                        return new SyntaxToken(SyntaxKind.AtSymbol, span);
                    case '.':
                        return new SyntaxToken(SyntaxKind.DotSymbol, span);
                    case ',':
                        return new SyntaxToken(SyntaxKind.CommaSymbol, span);
                    case ';':
                        return new SyntaxToken(SyntaxKind.SemicolonSymbol, span);
                    case '!':
                        return new SyntaxToken(SyntaxKind.ExclamationMarkSymbol, span);
                    case ':':
                        return new SyntaxToken(SyntaxKind.ColonSymbol, span);
                    case '%':
                        return new SyntaxToken(SyntaxKind.ModulosOperator, span);
                    case '\'':
                        return new SyntaxToken(SyntaxKind.ApostropheSymbol, span);
                }
            }
            else if (length == 2)
            {
                // Packs both characters into one int with the first in the high byte, so "<="
                // becomes ('<' << 8) | '=' = 0x3C3D and one switch can match the pair.
                switch ((value[0] << 8) | value[1])
                {
                    case ('&' << 8) | '&':
                        return new SyntaxToken(SyntaxKind.AndOperator, span);
                    case ('|' << 8) | '|':
                        return new SyntaxToken(SyntaxKind.OrOperator, span);
                    case ('<' << 8) | '=':
                        return new SyntaxToken(SyntaxKind.LessThanOrEqualOperator, span);
                    case ('>' << 8) | '=':
                        return new SyntaxToken(SyntaxKind.GreaterThanOrEqualOperator, span);
                    case ('=' << 8) | '=':
                        return new SyntaxToken(SyntaxKind.EqualityOperator, span);
                }
            }
            else if (length == 3 && value[0] == '=' && value[1] == '=' && value[2] == '=')
            {
                return new SyntaxToken(SyntaxKind.IdentityOperator, span);
            }

            return new SyntaxToken(SyntaxKind.InvalidKind, span, value.ToString());
        }

        private static SyntaxToken ParseWhitespaces(Span span, StringBuilder value)
        {
            return new SyntaxToken(SyntaxKind.WhitespaceKind, span, value.ToString());
        }

        /// <summary>
        /// Each call starts a new iterator, but all of them read from the same shared source.
        /// </summary>
        public IEnumerator<SyntaxToken> GetEnumerator()
        {
            return GetTokens();
        }

        /// <summary>
        /// The non-generic enumerator routes through the generic one so both behave the same.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<SyntaxToken>)this).GetEnumerator();
        }
    }
}
