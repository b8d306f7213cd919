/*
 * Checks how many sections LineDiff.Diff yields for small integer lists, from empty inputs through
 * single inserted, deleted or changed elements.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Dyn;
using Xunit;

namespace tests
{
  public static class LineDiffUnitTests
  {
    static void AssertDiffCount(
        int expected, IList<int> a, IList<int> b)
    {
      var count = LineDiff.Diff(a, b, EqualityComparer<int>.Default).Count();
      Assert.Equal(expected, count);
    }

    [Fact]
    public static void Test()
    {
      var empty = new int[0];
      var oneTwo = new [] { 1, 2 }.AsArray();
      var one = new [] { 1 }.AsArray();
      var twoThree = new [] { 2, 3 }.AsArray();

      // Two empty lists yield nothing; empty against one element yields only an Insert of 1.
      AssertDiffCount(0, empty, empty);
      AssertDiffCount(1, empty, one);
      AssertDiffCount(1, one, empty);

      AssertDiffCount(1, empty, oneTwo);
      AssertDiffCount(1, oneTwo, empty);

      // One against oneTwo yields a Copy of 1 and then an Insert of 1.
      AssertDiffCount(2, one, oneTwo);
      AssertDiffCount(2, oneTwo, one);

      AssertDiffCount(3, twoThree, oneTwo);
      AssertDiffCount(3, oneTwo, twoThree);


      // Identical lists are covered by the common prefix alone, giving a single Copy of 10.
      Assert.Single(LineDiff.Diff(
        new [] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }.AsArray(),
        new [] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }.AsArray(),
        EqualityComparer<int>.Default));

      // Dropping the 6 leaves Copy 5, Delete 1 and Copy 4.
      Assert.Equal(3, LineDiff.Diff(
        new [] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }.AsArray(),
        new [] { 1, 2, 3, 4, 5, 7, 8, 9, 0 }.AsArray(),
        EqualityComparer<int>.Default).Count());

      Assert.Equal(5, LineDiff.Diff(
        new [] { 1, 2, 3,    5, 6, 7, 8, 9, 0 }.AsArray(),
        new [] { 1, 2, 3, 4, 5, 6,    8, 9, 0 }.AsArray(),
        EqualityComparer<int>.Default).Count());

      Assert.Equal(3, LineDiff.Diff(
        new [] { 1, 2, 3, 4, 4, 4 }.AsArray(),
        new [] { 1, 2, 3, 0, 0, 0 }.AsArray(),
        EqualityComparer<int>.Default).Count());
    }
  }
}
