/*
 * Replaces the console's input, output and error with in-memory streams, so code that uses Console
 * reads from a given string and writes into caller-owned StringBuilders; disposing the redirector
 * restores the earlier streams.
 */
namespace cyvibex.tests.Utilities
{
    using System;
    using System.IO;
    using System.Text;

    public static class ProcessSlim
    {
        public static string[] EMPTY_ARGS = new string[] { };

        public sealed class ConsoleStreamsRedirector : IDisposable
        {
            private readonly TextReader _oldIn;
            private readonly TextWriter _oldOut;
            private readonly TextWriter _oldErr;
            private bool disposed = false;

            /// <summary>
            /// The current streams are saved before they are replaced so Dispose can put them back.
            /// </summary>
            public ConsoleStreamsRedirector(string @in, StringBuilder @out, StringBuilder error)
            {
                _oldIn = Console.In;
                _oldOut = Console.Out;
                _oldErr = Console.Error;

                Console.SetIn(new StringReader(@in));
                Console.SetOut(new StringWriter(@out));
                Console.SetError(new StringWriter(error));
            }

            public void Dispose()
            {
                if (disposed)
                {
                    // A second Dispose throws InvalidOperationException instead of restoring
                    // again.
                    throw new InvalidOperationException();
                }
                Console.SetIn(_oldIn);
                Console.SetOut(_oldOut);
                Console.SetError(_oldErr);
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
