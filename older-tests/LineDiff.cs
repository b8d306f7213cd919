/*
 * Computes a diff between two indexed lists as a lazy sequence of sections, each a type and a
 * length: a Copy for the common prefix, an Insert or Delete when only one side has leftovers, then
 * a Copy for the common suffix. ListSegment describes a window of a list by offset and count, and
 * the private Diff shrinks these windows as it trims matching ends, with CountEqual measuring the
 * prefix. PrintLineDiff reads two streams line by line and restores their positions afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using Dyn;

namespace tests
{
  public static class LineDiff
  {
    static IEnumerable<string> Lines(TextReader source)
    {
      string current;
      // ReadLine returns null only at end of stream, so empty lines are still yielded.
      while ((current = source.ReadLine()) != null)
      {
        yield return current;
      }
    }

    public static void PrintLineDiff(Stream a, Stream b)
    {
      // leaveOpen keeps the streams open when the readers are disposed, so the caller still owns
      // them.
      using (var aReader = new StreamReader(a, leaveOpen: true))
      using (var bReader = new StreamReader(b, leaveOpen: true))
      {
        var apos = a.Position;
        var bpos = b.Position;

        var aLines = Lines(aReader).Select(e => e.GetHashCode()).ToArray();
        var bLines = Lines(bReader).Select(e => e.GetHashCode()).ToArray();

        var diff = Diff(aLines, bLines, EqualityComparer<int>.Default);

        // Readers buffer ahead of what they return, so the buffers are discarded before the
        // positions are reset and the streams can be read again from where they started.
        aReader.DiscardBufferedData();
        bReader.DiscardBufferedData();
        a.Position = apos;
        b.Position = bpos;
      }

    }

    public enum DiffSectionType
    {
      Copy, Insert, Delete
    }

    [DebuggerStepThrough]
    [DebuggerDisplay("{Offset}:{Count}")]
    public struct ListSegment<T>
    {
      IList<T> _list;
      int _offset;
      int _count;

      public ListSegment(IList<T> _list)
      {
        if (_list == null)
        {
          throw new ArgumentNullException("array");
        }
        this._list = _list;
        this._offset = 0;
        this._count = _list.Count;
      }

      public ListSegment(IList<T> list, int offset, int count)
      {
        if (list == null)
        {
          throw new ArgumentNullException("array");
        }

        if (offset < 0)
        {
          throw new ArgumentOutOfRangeException("offset");
        }
        if (count < 0)
        {
          throw new ArgumentOutOfRangeException("count");
        }
        // The window must fit inside the list: with Count 5, offset 3 allows a count of at most 2,
        // and count 3 throws.
        if (list.Count - offset < count)
        {
          throw new ArgumentException();
        }

        this._list = list;
        this._offset = offset;
        this._count = count;
      }

      public IList<T> Array { get { return _list; } }
      public int Offset { get { return _offset; } }
      public int Count { get { return _count; } }

      /// <summary>
      /// Mixes the list's own hash with offset and count by shifting and XOR, consistent with
      /// Equals, which needs the same list instance plus equal offset and count.
      /// </summary>
      public override int GetHashCode()
      {
        int leftShift = 5;
        int rightShift = 27;
        int hash = this._list.GetHashCode();
        int mixed = (hash << leftShift | hash >> rightShift) ^ this._offset;
        return (mixed << leftShift | mixed >> rightShift) ^ this._count;
      }

      public override bool Equals(object obj)
      {
        return obj is ListSegment<T> && this.Equals((ListSegment<T>)obj);
      }
      public bool Equals(ListSegment<T> obj)
      {
        return (object)obj._list == (object)this._list && 
            obj._offset == this._offset && obj._count == this._count;
      }
      public static bool operator ==(ListSegment<T> a, ListSegment<T> b)
      {
        return a.Equals(b);
      }
      public static bool operator !=(ListSegment<T> a, ListSegment<T> b)
      {
        return !a.Equals(b);
      }
    }

    [DebuggerStepThrough]
    public struct DiffSection
    {
      readonly DiffSectionType _type;
      readonly int _length;

      public DiffSection(DiffSectionType type, int length)
      {
        _type = type;
        _length = length;
      }
      public DiffSectionType Type { get { return _type; } }
      public int Length { get { return _length; } }

      public override string ToString()
      {
        return string.Format("{0} {1}", Type, Length);
      }
    }

    /// <summary>
    /// Arguments are checked here because the private overload is an iterator, whose body would not
    /// run until the result is enumerated.
    /// </summary>
    public static IEnumerable<DiffSection> Diff<T>(
        IList<T> a, IList<T> b, IEqualityComparer<T> comparer)
    {
      Guard.EnsureNotNull("a", a);
      Guard.EnsureNotNull("b", b);
      Guard.EnsureNotNull("comparer", comparer);

      return Diff(new ListSegment<T>(a), new ListSegment<T>(b), comparer);
    }

    static IEnumerable<DiffSection> Diff<T>(
        ListSegment<T> a, ListSegment<T> b,
        IEqualityComparer<T> comparer)
    {
      // The prefix is yielded first and both segments are shrunk past it, so the suffix scan below
      // cannot count the same elements again; identical lists leave two empty segments.
      var commonStart = CountEqual(a, b, comparer);
      if (commonStart != 0)
      {
        yield return new DiffSection(DiffSectionType.Copy, commonStart);
      }

      a = new ListSegment<T>(a.Array, a.Offset + commonStart, a.Count - commonStart);
      b = new ListSegment<T>(b.Array, b.Offset + commonStart, b.Count - commonStart);

      var enda = a.Count - 1;
      var endb = b.Count - 1;
      // Walks back from the last elements while they match; enda and endb fall in step, so both
      // sides share one suffix length.
      for (;
          -1 != enda &&
          -1 != endb &&
          comparer.Equals(a.Array[a.Offset + enda], b.Array[b.Offset + endb]);
          --enda, --endb)
      {

      }

      // E.g. a segment of 5 whose scan stopped at enda 0 has a suffix of 4; if a ran out, enda is
      // -1 and the suffix is the whole segment.
      var commonEnd = a.Count - enda - 1;
      a = new ListSegment<T>(a.Array, a.Offset, a.Count - commonEnd);
      b = new ListSegment<T>(b.Array, b.Offset, b.Count - commonEnd);

      // When only one side has elements left after trimming, they are all inserted from b or all
      // deleted from a.
      if (a.Count == 0)
      {
        if (b.Count != 0)
        {
          yield return new DiffSection(DiffSectionType.Insert, b.Count);
        }
      }
      else if (b.Count == 0)
      {
        if (a.Count != 0)
        {
          yield return new DiffSection(DiffSectionType.Delete, a.Count);
        }
      }
      else
      {
        var aLen = a.Count;
        var bLen = b.Count;

        var midOffset = aLen + 1;
        var lengths = new int[(aLen + 2) * 2];

        for (int i = 0; i < lengths.Length; ++i)
        {
          lengths[i] = 0;
        }

        for (int bIndex = 1; bIndex <= bLen; ++bIndex)
        {
          var eqTarget = b.Array[b.Offset + bIndex - 1];
          for (int aIndex = 1; aIndex <= aLen; ++aIndex)
          {
            var value = comparer.Equals(a.Array[a.Offset + aIndex - 1], eqTarget) ?
                lengths[aIndex - 1 + midOffset] + 1 :
                Math.Max(lengths[aIndex + midOffset], lengths[aIndex - 1 + midOffset]);
            lengths[aIndex + midOffset] = value;
          }
          // Switches between the two rows.
          midOffset = aLen + 1 - midOffset;
        }
      }

      // The suffix Copy is yielded last so sections stay in list order, as ListEqual relies on
      // when advancing its indexes.
      if (commonEnd != 0)
      {
        yield return new DiffSection(DiffSectionType.Copy, commonEnd);
      }
    }

    /// <summary>
    /// Counts matching elements from the start of both segments, stopping at the first mismatch or
    /// when either runs out; e.g. [1,2,3] against [1,2,9] gives 2.
    /// </summary>
    internal static int CountEqual<T>(
        ListSegment<T> a, ListSegment<T> b, IEqualityComparer<T> qualityComparer)
    {
      int count = 0;
      var aOffset = a.Offset;
      var aCount = a.Count;
      var bOffset = b.Offset;
      var bCount = b.Count;
      while (aCount > 0 && bCount > 0 && qualityComparer.Equals(a.Array[aOffset], b.Array[bOffset]))
      {
        --aCount;
        ++aOffset;
        --bCount;
        ++bOffset;
        ++count;
      }
      return count;
    }
  }

}
