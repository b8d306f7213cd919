/*
 * Immutable source location holding a file name, absolute character position, zero-based line and
 * column, and a length. Equality covers all five fields, comparing the file name ordinally, and
 * hashing uses the same fields. Union builds one span covering two others, taking its start
 * location from the earlier one.
 */
using System;
using System.Diagnostics;
using System.Text;
using Dyn;

namespace Dyn.Lexer
{
    [DebuggerDisplay("{ToString()}")]
    public struct Span : IEquatable<Span>
    {
        /// <summary>
        /// Zero location with an empty file name.
        /// </summary>
        public static readonly Span Empty = new Span(string.Empty, 0, 0, 0, 0);

        private readonly string _fileName;
        private readonly int _position;
        private readonly int _line;
        private readonly int _column;
        private readonly int length;

        /// <summary>
        /// Every numeric field is checked with Guard.EnsureNonnegative and the file name with
        /// Guard.EnsureNotNull.
        /// </summary>
        public Span(string fileName, int position, int line, int column, int length)
        {
            Guard.EnsureNotNull("fileName", fileName);
            Guard.EnsureNonnegative("position", position);
            Guard.EnsureNonnegative("line", line);
            Guard.EnsureNonnegative("column", column);
            Guard.EnsureNonnegative("length", length);

            _fileName = fileName;
            _position = position;
            _line = line;
            _column = column;
            this.length = length;
        }

        #region Properties

        /// <summary>
        /// A default(Span) skips the constructor and leaves _fileName null, so the property reports
        /// an empty string instead.
        /// </summary>
        public string FileName { get { return _fileName ?? string.Empty; } }

        public int Position { get { return _position; } }

        public int Line { get { return _line; } }

        public int Column { get { return _column; } }

        public int Length { get { return length; } }
        #endregion

        /// <summary>
        /// Formats as file:line:column+length, for example "a.dyn:2:5+3"; the file part is dropped
        /// when empty and the length part when zero.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            if (!string.IsNullOrEmpty(FileName))
            {
                result.Append(FileName).Append(':');
            }

            result.Append(Line).Append(':').Append(Column);
            if (Length > 0)
            {
                result.Append("+").Append(Length);
            }

            return result.ToString();
        }


        public bool Equals(Span other)
        {
            return StringComparer.Ordinal.Equals(FileName, other.FileName)
                && Position == other.Position
                && Line == other.Line
                && Column == other.Column
                && Length == other.Length;
        }

        public override bool Equals(object obj)
        {
            return obj is Span && Equals((Span)obj);
        }

        /// <summary>
        /// Combines the same fields Equals compares, so equal spans get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 1;
            result = (result * 37) ^ FileName.GetHashCode();
            result = (result * 37) ^ Position.GetHashCode();
            result = (result * 37) ^ Line.GetHashCode();
            result = (result * 37) ^ Column.GetHashCode();
            result = (result * 37) ^ Length.GetHashCode();
            return result;
        }

        public static bool operator ==(Span first, Span second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(Span first, Span second)
        {
            return !first.Equals(second);
        }

        /// <summary>
        /// Covers both spans. For position 4 length 3 and position 10 length 2 the result starts at
        /// 4 and ends at max(7, 12) = 12, so its length is 8. Line, column and file name come from
        /// the earlier span; on equal positions the second argument is used.
        /// </summary>
        public static Span Union(Span first, Span second)
        {
            Span firstSpan;
            if (first.Position < second.Position)
            {
                firstSpan = first;
            }
            else
            {
                firstSpan = second;
            }

            var end = Math.Max(first.Position + first.length, second.Position + second.length);
            return new Span(firstSpan.FileName, firstSpan.Position, firstSpan.Line, firstSpan.Column, end - firstSpan.Position);
        }
    }
}
