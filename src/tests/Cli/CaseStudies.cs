/*
 * Runs each .dyn file under samples/case-studies through the console with conditions, two verify
 * passes, summary and AST output. Because both expectations are null, a case fails only on invalid
 * arguments or a thrown exception.
 */
namespace tests.Cli
{
  using System.Collections.Generic;
  using Utilities;
  using Xunit;

  [Collection("z3")]
  public static class CaseStudies
  {
    public static IEnumerable<object[]> Files()
    {
      return Sample.GetFiles("samples/case-studies/*.dyn").FiXunit();
    }

    [Theory]
    [MemberData("Files")]
    public static void CaseStudy(Sample file)
    {
      string input;
      using (var reader = file.ToReader())
      {
        input = reader.ReadToEnd();
      }
      DynConsoleIntegrationTests.RunConsole("--CONDITIONS\n--VERIFY\n--VERIFY\n--SUMMARY\n--AST", input, null, null);
    }
  }
}
