/*
 * Writes s-expressions to a text writer through chained calls. Open starts a list with a head
 * atom, Symbol appends an atom, and Close ends the innermost list. A space goes before every item
 * after the first one written. Depth is tracked so that Close rejects unbalanced use.
 */
namespace Dyn.VerficationConditions
{
  using System;
  using System.IO;

  public sealed class SexpsWriter
  {
    private readonly TextWriter _writer;
    private int depth;
    private bool tail;
    private const string DEFAULT_INDENTATION = "  ";

    public SexpsWriter(TextWriter writer)
    {
      _writer = writer;
    }

    private int uniqueCounter = 0;

    /// <summary>
    /// Returns the current value and then increments it. Open and Symbol advance the same counter,
    /// so returned values skip the numbers used by emitted items.
    /// </summary>
    public int GetUniqueCounter()
    {
      return uniqueCounter++;
    }

    private static TextWriter Indent(TextWriter builder, int depth)
    {
      for (var i = 0; i < depth; i++)
        builder.Write(DEFAULT_INDENTATION);

      return builder;
    }

    public SexpsWriter Open(string atom)
    {
      if (tail)
        _writer.Write(" ");

      // A null atom writes an empty list () and leaves depth unchanged, so it needs no matching
      // Close.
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
      tail = true;
      uniqueCounter++;
      return this;
    }

    public SexpsWriter Close()
    {
      if (depth <= 0)
        throw new InvalidOperationException();
      _writer.Write(")");
      depth--;
      return this;
    }
  }
}
