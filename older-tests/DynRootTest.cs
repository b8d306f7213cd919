/*
 * Checks that Dyn.Utilities.Empty<T> can be obtained as an IList<T> for value and reference
 * element types without throwing.
 */
using System.Collections.Generic;
using Dyn;
using Xunit;

namespace tests
{
  public static class DynRootTest
  {
    [Fact]
    public static void Utilities()
    {
      TestEmptyList<int>();
      TestEmptyList<float>();
      TestEmptyList<string>();
      TestEmptyList<bool>();
    }

    static void TestEmptyList<T>()
    {
      IList<T> e = Dyn.Utilities.Empty<T>();
    }
  }
}
