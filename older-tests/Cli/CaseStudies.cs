using System.Collections.Generic;

using Xunit;

namespace tests.Cli {
	public static class CaseStudies {
	
		/// <summary>
		/// Each sample file becomes a separate xUnit theory case.
		/// </summary>
		static IEnumerable<object[]> Files()
		{
			return Utils.FiXunit<Sample>( Sample.GetFiles("samples/case-studies/*.dyn" ) );
		}
		
		[Theory]
		[MemberData("Files")]
		public static void CaseStudy(Sample file)
		{
			using (var reader = file.ToReader()) {
				// Null expectations make RunConsole only log the output, so these cases fail only on
				// exceptions or invalid arguments.
				DynConsoleIntegrationTests.RunConsole( 
					"--CONDITIONS\n--VERIFY\n--VERIFY\n--SUMMARY\n--AST",
					reader.ReadToEnd(),
					null,
					null
				);
			}
		}
	}
}
