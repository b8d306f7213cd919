using System.Collections.Generic;
using System.IO;

using Xunit;

namespace tests
{
    public sealed class Sample
    {
        private readonly string _path;

        private Sample(string path)
        {
            Assert.NotNull(path);
            _path = path;
        }

        public StreamReader ToReader()
        {
            // Every call opens a new reader that the caller must dispose.
            return File.OpenText(_path);
        }

        public static IEnumerable<Sample> GetFiles(string prefix)
        {
            Assert.NotNull(prefix);

            // The prefix is a search pattern relative to the current directory, so results depend
            // on the working directory. Nothing is written to the console: a console test running
            // beside this lookup captures the console's output.
            var files = Directory.GetFiles(".", prefix);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                yield return new Sample(file);
            }
        }

        public override string ToString()
        {
            return _path;
        }
    }
}
