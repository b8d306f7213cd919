namespace tests
{
  using System.Reflection;
  using tests.Utilities;

  internal static class Program
  {
    /// <summary>
    /// Entry point for the `console-tests` project.
    /// Use this method to run one of the tests directly or change the type in order to executer another test suite.
    /// To run all the tests from command line run `xunit.console.clr4.x86.exe path-to-console-tests-dll`
    /// xunit.console.clr4.x86 is part of xunit.runners and can be found in %UserProfile%\.nuget\packages
    /// </summary>
    public static void Main()
    {
      // Runs every test found in this assembly through the shared runner, so adding a test class
      // needs no change here.
      TestRunner.Run(typeof(Program).GetTypeInfo().Assembly);
    }
  }
}
