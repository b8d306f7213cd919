/*
 * Test assertions that fail with a readable listing of differences. SetEqual compares contents as
 * sets. ListEqual compares sequences in order and, on a mismatch, renders the LineDiff sections.
 * SyntaxEqual and TokensEqual route token lists through ListEqual, comparing tokens without their
 * spans and printing them as source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dyn;
using Dyn.Lexer;
using Xunit;

namespace tests
{
  public static class AssertExtensions
  {
    public static void SetEqual<T>(
        IEnumerable<T> expected, IEnumerable<T> actual, Func<T,string> formatter)
    {
      Guard.EnsureNotNull("expected", expected);
      Guard.EnsureNotNull("actual", actual);
      Guard.EnsureNotNull("formatter", formatter);

      // Building HashSets drops duplicates and order, so expected {1, 2, 2} and actual {2, 1}
      // pass; elements are matched with T's default equality.
      var expectedSet = new HashSet<T>(expected);
      var actualSet = new HashSet<T>(actual);

      var output = new StringBuilder();
      // Each direction is reported only when it has extras, so an element missing from one side
      // alone gives a one-section message.
      if (!expectedSet.SetEquals(actualSet))
      {
        if (!expectedSet.IsSubsetOf(actualSet))
        {
          output.Append("Elements in 'expected' but not in 'actual':\n\t");
          output.AppendLine(string.Join(", ", expectedSet.Except(actualSet).Select(formatter)));
        }

        if (!actualSet.IsSubsetOf(expectedSet))
        {
          output.Append("Elements in 'actual' but not in 'expected':\n\t");
          output.AppendLine(string.Join(", ", actualSet.Except(expectedSet).Select(formatter)));
        }

        Assert.True(false, output.ToString());
      }

      Assert.True(true);
    }

    public static void ListEqual<T>(
        IList<T> expected, IList<T> actual, IEqualityComparer<T> comparer, Func<T,string> formatter)
    {
      Guard.EnsureNotNull("expected", expected);
      Guard.EnsureNotNull("actual", actual);
      Guard.EnsureNotNull("formatter", formatter);

      // Sections arrive in list order: Copy advances both indexes, Delete only the expected index
      // and Insert only the actual index, so each printed element is read from the list it came
      // from.
      if (!expected.SequenceEqual(actual, comparer))
      {
        var output = new StringBuilder();
        var leftIndex = 0;
        var rightIndex = 0;
        foreach (var section in LineDiff.Diff(expected, actual, comparer))
        {
          switch (section.Type)
          {
            case LineDiff.DiffSectionType.Copy:
              // Each section becomes one line: a marker, then every element prefixed by a space,
              // e.g. "=  a b" for a two-element Copy.
              output.Append("= ");
              for (int i = 0; i != section.Length; ++i)
              {
                output.Append(' ').Append(formatter(expected[leftIndex]));
                leftIndex++;
                rightIndex++;
              }
              output.AppendLine();
              break;

            case LineDiff.DiffSectionType.Delete:
              output.Append("- ");
              for (int i = 0; i != section.Length; ++i)
              {
                output.Append(' ').Append(formatter(expected[leftIndex]));
                leftIndex++;
              }
              output.AppendLine();
              break;

            case LineDiff.DiffSectionType.Insert:
              output.Append("+ ");
              for (int i = 0; i != section.Length; ++i)
              {
                output.Append(' ').Append(formatter(actual[rightIndex]));
                rightIndex++;
              }
              output.AppendLine();
              break;
          }
        }
        Assert.True(false, output.ToString());
      }
    }

    public static void SyntaxEqual(string expected, string actual)
    {
      TokensEqual(Magic.Tokenize(expected), Magic.Tokenize(actual));
    }

    public static void TokensEqual(
      IEnumerable<SyntaxToken> expected, IEnumerable<SyntaxToken> actual)
    {
      // Both sides are turned into lists because ListEqual indexes into them while walking the
      // diff.
      ListEqual(
        expected.Simplify().ToList(), 
        actual.Simplify().ToList(), 
        SyntaxTokenComparer.Comparer,
        e => e.ToSource());
    }

    /// <summary>
    /// Tokens are equal when they match apart from their source span, so the same text at different
    /// positions compares equal; the private constructor leaves Comparer as the only instance.
    /// </summary>
    private sealed class SyntaxTokenComparer : IEqualityComparer<SyntaxToken>
    {
      private SyntaxTokenComparer()
      {
      }

      public bool Equals(SyntaxToken x, SyntaxToken y)
      {
        return x.EqualsIgnoreSpan(y);
      }

      public int GetHashCode(SyntaxToken obj)
      {
        return obj.GetHashCode();
      }

      public readonly static IEqualityComparer<SyntaxToken> Comparer = 
        new SyntaxTokenComparer();
    }

  }
}
