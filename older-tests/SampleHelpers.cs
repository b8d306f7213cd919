namespace tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Xunit;

    /// <summary>
    /// Class that represent Dyn sample file.
    /// </summary>
    public sealed class Sample
    {
        private readonly string _path;

        private Sample(string path)
        {
            Assert.NotNull(path);
            _path = path;
        }

        /// <summary>
        /// Acquire <see cref="StreamReader"/> of this file.
        /// </summary>
        /// <returns>Returns opened stream reader.</returns>
        public StreamReader ToReader()
        {
            return File.OpenText(_path);
        }

        /// <summary>
        /// Enumerate files by prefix.
        /// </summary>
        /// <param name="prefix">Prefix to seach, must not be null.</param>
        /// <returns>Return <see cref="Sample"/> instances.</returns>
        public static IEnumerable<Sample> GetFiles(string prefix)
        {
            Assert.NotNull(prefix);
            // This diagnostic output goes to whatever Console.Out is current, and samples are
            // resolved relative to the working directory.
            Console.WriteLine("DEBUG: prefix={0}", prefix);
            Console.WriteLine("DEBUG: pwd={0}", Directory.GetCurrentDirectory());
            foreach (var file in Directory.GetFiles(".", prefix))
            {
                yield return new Sample(file);
            }
        }

        /// <summary>
        /// Display file path.
        /// </summary>
        /// <returns>Return file path.</returns>
        public override string ToString()
        {
            return _path;
        }
    }

    /// <summary>
    /// Helper class for XUnit.
    /// </summary>
    internal static class SampleHelpers
    {
        /// <summary>
        /// Return valid samples.
        /// </summary>
        /// <returns>Returns as <see cref="IEnumerable{T}"/>.</returns>
        public static IEnumerable<object[]> Valid()
        {
            return Sample.GetFiles("samples/valid/*.dyn").FiXunit();
        }

        /// <summary>
        /// Return example samples.
        /// </summary>
        /// <returns>Returns as <see cref="IEnumerable{T}"/>.</returns>
        public static IEnumerable<object[]> Examples()
        {
            return Sample.GetFiles("samples/examples/*.dyn").FiXunit();
        }

        /// <summary>
        /// Return all.
        /// </summary>
        /// <returns>Returns as <see cref="IEnumerable{T}"/>.</returns>
        public static IEnumerable<object[]> All()
        {
            return Directory.GetDirectories("samples").SelectMany(e => Sample.GetFiles(e + "/*.dyn")).FiXunit();
        }
    }
}
