using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace tests
{
    internal static class SampleHelpers
    {
        /// <summary>
        /// A helper method which generates fixture data for valid samples.
        /// </summary>
        /// <returns>An enumerator of data fixtures for valid samples.</returns>
        public static IEnumerable<object[]> Valid()
        {
            // The pattern has a directory part, so the files are looked up relative to the current
            // directory.
            return Utils.FiXunit(Sample.GetFiles("samples/valid/*.dyn"));
        }

        /// <summary>
        /// A helper method which generates fixture data for examples.
        /// </summary>
        /// <returns>An enumerator of data fixtures for examples.</returns>
        public static IEnumerable<object[]> Examples()
        {
            return Utils.FiXunit(Sample.GetFiles("samples/examples/*.dyn"));
        }

        /// <summary>
        /// A helper method which generates fixture data for for all samples.
        /// </summary>
        /// <returns>An enumerator of data fixtures for all samples.</returns>
        public static IEnumerable<object[]> All()
        {
            // Every subfolder of samples is searched, valid and examples included.
            return Utils.FiXunit(Directory.GetDirectories("samples").SelectMany(d => Sample.GetFiles(d + "/*.dyn")));
        }
    }
}
