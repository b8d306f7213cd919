/*
 * Immutable token holding a kind, a span and at most one payload: an int for NumericKind, a string
 * for InvalidKind, WhitespaceKind, IdentifierKind, StringKind and CommentKind, and nothing for
 * every other kind. EnsureState enforces that pairing both in the constructors and in the Number
 * and String getters, so a mismatch throws instead of producing an ambiguous token. ToSource
 * rebuilds the source text from kind and payload, and ToString wraps it with the kind and span for
 * display. Equality and hashing compare string payloads without regard to case, and
 * EqualsIgnoreSpan does the same while skipping the location.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Dyn;

namespace Dyn.Lexer
{
    [DebuggerDisplay("{ToString()}")]
    public struct SyntaxToken : IEquatable<SyntaxToken>
    {
        /// <summary>
        /// Null for every kind without a string payload; Equals and ToString rely on that.
        /// </summary>
        private readonly string _stringValue;
        private readonly int _numericValue;
        private readonly SyntaxKind _kind;
        private readonly Span _span;

        /// <summary>
        /// Only NumericKind passes EnsureState with this constructor.
        /// </summary>
        public SyntaxToken(SyntaxKind kind, Span span, int value)
        {
            EnsureState(kind, true, false);

            _kind = kind;
            _span = span;
            _stringValue = null;
            _numericValue = value;
        }

        /// <summary>
        /// Only the five text-carrying kinds pass EnsureState here, and the value is checked with
        /// Guard.EnsureNotNull, so those tokens keep a non-null string.
        /// </summary>
        public SyntaxToken(SyntaxKind kind, Span span, string value)
        {
            Guard.EnsureNotNull("value", value);

            EnsureState(kind, false, true);

            _kind = kind;
            _span = span;
            _stringValue = value;
            _numericValue = 0;
        }

        /// <summary>
        /// Used for keywords, operators, symbols and EndOfStreamKind.
        /// </summary>
        public SyntaxToken(SyntaxKind kind, Span span)
        {
            EnsureState(kind, false, false);

            _kind = kind;
            _span = span;
            _stringValue = null;
            _numericValue = 0;
        }

        /// <summary>
        /// The flags say which payload the caller supplies or asks for; any pairing other than the
        /// one the kind allows throws InvalidOperationException.
        /// </summary>
        private static void EnsureState(SyntaxKind kind, bool numericValue, bool stringValue)
        {
            switch (kind)
            {
                case SyntaxKind.NumericKind:
                    if (!numericValue || stringValue)
                    {
                        throw new InvalidOperationException("Expected numeric value for numeric constructor.");
                    }

                    break;
                case SyntaxKind.InvalidKind:
                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.IdentifierKind:
                case SyntaxKind.StringKind:
                case SyntaxKind.CommentKind:
                    if (!stringValue || numericValue)
                    {
                        throw new InvalidOperationException("Expected string value for string constructor.");
                    }

                    break;
                // Any kind not listed above, including kinds added later, is treated as carrying
                // no payload.
                default:
                    if (numericValue || stringValue)
                    {
                        throw new InvalidOperationException("Expected no value for empty constructor.");
                    }

                    break;
            }
        }

        #region Properties

        public Span Span { get { return _span; } }

        public SyntaxKind Kind { get { return _kind; } }

        /// <summary>
        /// Asking a non-numeric token for its number throws instead of returning 0.
        /// </summary>
        public int Number { get { EnsureState(_kind, true, false); return _numericValue; } }

        /// <summary>
        /// Asking a token without a string payload for its string throws instead of returning null.
        /// </summary>
        public string String { get { EnsureState(_kind, false, true); return _stringValue; } }
        #endregion

        public override bool Equals(object obj)
        {
            return obj is SyntaxToken && Equals((SyntaxToken)obj);
        }

        /// <summary>
        /// FNV-style mixing (offset basis 2166136261, prime 16777619) over kind, span and payload,
        /// with unchecked so overflow wraps.
        /// </summary>
        public override int GetHashCode()
        {
            int result = unchecked((int)2166136261);
            result = unchecked(result * 16777619) ^ (int)_kind;
            result = unchecked(result * 16777619) ^ _span.GetHashCode();

            switch (_kind)
            {
                case SyntaxKind.NumericKind:
                    result = unchecked(result * 16777619) ^ _numericValue;
                    break;
                case SyntaxKind.InvalidKind:
                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.IdentifierKind:
                case SyntaxKind.StringKind:
                case SyntaxKind.CommentKind:
                    // Hashed case-insensitively so tokens that Equals treats as equal get equal
                    // hash codes.
                    result = unchecked(result * 16777619) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(_stringValue);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds source text. Numbers use the invariant culture, so a token lexed from "007"
        /// gives back "7" rather than the original text.
        /// </summary>
        public string ToSource()
        {
            switch (_kind)
            {
                case SyntaxKind.EndOfStreamKind:
                    return string.Empty;
                case SyntaxKind.InvalidKind:
                case SyntaxKind.WhitespaceKind:
                case SyntaxKind.IdentifierKind:
                case SyntaxKind.StringKind:
                case SyntaxKind.CommentKind:
                    return _stringValue;
                case SyntaxKind.NumericKind:
                    return _numericValue.ToString(CultureInfo.InvariantCulture);


                case SyntaxKind.AssignmentOperator:
                    return "=";
                case SyntaxKind.EqualityOperator:
                    return "==";
                case SyntaxKind.IdentityOperator:
                    return "===";
                case SyntaxKind.AdditionOperator:
                    return "+";
                case SyntaxKind.SubtractionOperator:
                    return "-";
                case SyntaxKind.MultiplicationOperator:
                    return "*";
                case SyntaxKind.DivisionOperator:
                    return "/";
                case SyntaxKind.LessThanOperator:
                    return "<";
                case SyntaxKind.GreaterThanOperator:
                    return ">";
                case SyntaxKind.LessThanOrEqualOperator:
                    return "<=";
                case SyntaxKind.GreaterThanOrEqualOperator:
                    return ">=";
                case SyntaxKind.AndOperator:
                    return "&&";
                case SyntaxKind.OrOperator:
                    return "||";
                case SyntaxKind.ImpliesOperator:
                    return "implies";
                case SyntaxKind.ParenthesisLeftSymbol:
                    return "(";
                case SyntaxKind.ParenthesisRightSymbol:
                    return ")";
                case SyntaxKind.SquareBracketLeftSymbol:
                    return "[";
                case SyntaxKind.SquareBracketRightSymbol:
                    return "]";
                case SyntaxKind.CurlyBracketLeftSymbol:
                    return "{";
                case SyntaxKind.CurlyBracketRightSymbol:
                    return "}";
                case SyntaxKind.AtSymbol:
                    return "@";
                case SyntaxKind.DotSymbol:
                    return ".";
                case SyntaxKind.CommaSymbol:
                    return ",";
                case SyntaxKind.SemicolonSymbol:
                    return ";";
                case SyntaxKind.QuestionMarkSymbol:
                    return "?";
                case SyntaxKind.ExclamationMarkSymbol:
                    return "!";
                case SyntaxKind.ColonSymbol:
                    return ":";
                case SyntaxKind.ApostropheSymbol:
                    return "'";
                case SyntaxKind.ModulosOperator:
                    return "%";

                case SyntaxKind.SelfKeyword:
                    return "self";
                case SyntaxKind.NewKeyword:
                    return "new";
                case SyntaxKind.IfKeyword:
                    return "if";
                case SyntaxKind.ThenKeyword:
                    return "then";
                case SyntaxKind.ElseKeyword:
                    return "else";
                case SyntaxKind.EndKeyword:
                    return "end";
                case SyntaxKind.WhileKeyword:
                    return "while";
                case SyntaxKind.DoKeyword:
                    return "do";
                case SyntaxKind.DoneKeyword:
                    return "done";
                case SyntaxKind.MethodKeyword:
                    return "method";
                case SyntaxKind.RenameKeyword:
                    return "rename";
                case SyntaxKind.NullKeyword:
                    return "null";
                case SyntaxKind.ClassKeyword:
                    return "class";

                case SyntaxKind.RequiresKeyword:
                    return "requires";
                case SyntaxKind.EnsuresKeyword:
                    return "ensures";
                case SyntaxKind.InvariantKeyword:
                    return "invariant";
                case SyntaxKind.AssertKeyword:
                    return "assert";
                case SyntaxKind.ForAllKeyword:
                    return "forall";
                case SyntaxKind.ExistsKeyword:
                    return "exists";
                case SyntaxKind.InKeyword:
                    return "in";
                case SyntaxKind.IsAKeyword:
                    return "is_a";
                case SyntaxKind.TrueKeyword:
                    return "true";
                case SyntaxKind.FalseKeyword:
                    return "false";

                case SyntaxKind.ByTheWayKeyword:
                    return "btw";
                // A kind with no case here throws, so a new SyntaxKind needs an entry.
                default:
                    throw Guard.EnumOutOfRangeException<SyntaxKind>("value", (int)_kind);
            }
        }

        /// <summary>
        /// Prefixes the kind only for tokens with a string payload, for example "IdentifierKind:
        /// foo (0:4+3)" versus "if (0:0+2)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            if (_stringValue != null)
            {
                result.Append(Kind).Append(": ");
            }

            result.Append(ToSource());

            result.Append(" (").Append(Span).Append(")");

            return result.ToString();
        }

        /// <summary>
        /// Kind and span must match; the number counts only for NumericKind, and the string only
        /// when this token has one, compared ordinally without case, so "Foo" equals "foo".
        /// </summary>
        public bool Equals(SyntaxToken other)
        {
            return _kind == other._kind &&
                this._span == other._span &&
                (_kind != SyntaxKind.NumericKind || this._numericValue == other._numericValue) &&
                (_stringValue == null || StringComparer.OrdinalIgnoreCase.Equals(_stringValue, other._stringValue));
        }

        /// <summary>
        /// Same test as Equals minus the span, for comparing tokens lexed at different locations.
        /// </summary>
        public bool EqualsIgnoreSpan(SyntaxToken other)
        {
            return _kind == other._kind &&
                (_kind != SyntaxKind.NumericKind || this._numericValue == other._numericValue) &&
                (_stringValue == null || StringComparer.OrdinalIgnoreCase.Equals(_stringValue, other._stringValue));
        }

        public static bool operator ==(SyntaxToken left, SyntaxToken right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SyntaxToken left, SyntaxToken right)
        {
            return !left.Equals(right);
        }
    }
}
