using System;
using System.IO;

namespace Dyn.VerficationConditions
{
    /// <summary>
    /// Streams S-expression text straight to a TextWriter while tracking how many lists are open so
    /// that Close cannot go below zero.
    /// </summary>
    public sealed class SexpsWriter
    {
        public SexpsWriter(TextWriter writer)
        {
            this._writer = writer;
        }
        private readonly TextWriter _writer;
        private const string DEFAULT_INDENTATION = "  ";
        private const string indentation = "  ";

        private static TextWriter Indent(TextWriter builder, int depth)
        {
            for (int i = 0; i < depth; i++)
                builder.Write(indentation);
            return builder;
        }

        private int depth = 0;
        private bool tail = false;
        private int uniqueCounter = 0;
        /// <summary>
        /// Returns the current value and then increments it. Open and Symbol also increment it, so
        /// the values returned are unique but not consecutive.
        /// </summary>
        public int GetUniqueCounter()
        {
            return uniqueCounter++;
        }

        public SexpsWriter Open(string atom)
        {
            // Once anything has been written, every later item is preceded by a single space
            // separator.
            if (tail)
                _writer.Write(" ");

            // A null atom writes an empty list "()" that is already closed, so depth does not
            // change and no matching Close is expected.
            if (atom == null)
            {
                _writer.Write("()");
            }
            else
            {
                _writer.Write("(");
                _writer.Write(atom);
                depth++;
            }

            tail = true;
            uniqueCounter++;

            return this;
        }

        public SexpsWriter Symbol(string atom)
        {
            if (tail)
                _writer.Write(" ");

            _writer.Write(atom);
            uniqueCounter++;

            return this;
        }

        public SexpsWriter Close()
        {
            // Throws when there is no open list, which catches a Close that has no matching Open.
            if (depth <= 0)
                throw new InvalidOperationException();
            _writer.Write(")");
            depth--;
            return this;
        }
    }
}
