/*
 * Entry point that passes this assembly to TestRunner.Run.
 */
using System.Reflection;
using tests.Utilities;

namespace tests
{
  internal static class Program
  {
    public static void Main()
    {
      TestRunner.Run(typeof(Program).GetTypeInfo().Assembly);
    }
  }
}
