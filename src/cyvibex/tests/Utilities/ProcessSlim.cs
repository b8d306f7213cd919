/*
 * Redirects the process-wide console input, output and error to in-memory text for the lifetime of
 * one redirector, and puts the earlier streams back when it is disposed.
 */
using System;
using System.IO;
using System.Text;

namespace cyvibex.tests.Utilities
{
    public static class ProcessSlim
    {
        public static string[] EMPTY_ARGS = new string[0];

        /// <summary>
        /// Safely re-directs streams of the current process. Note that the defined type is
        /// <c>sealed</c>, and the class itself is not <c>static</c>.
        /// </summary>
        public sealed class ConsoleStreamsRedirector : IDisposable
        {
            private readonly TextReader _oldIn;
            private readonly TextWriter _oldOut;
            private readonly TextWriter _oldErr;
            private bool disposed = false;

            public ConsoleStreamsRedirector(string @in, StringBuilder @out, StringBuilder error)
            {
                // The current streams are captured before anything is replaced, so Dispose
                // restores exactly what was in place when this redirector was created.
                _oldIn = Console.In;
                _oldOut = Console.Out;
                _oldErr = Console.Error;
                Console.SetIn(new StringReader(@in));
                // Text written to the console is appended to the caller's builders, so the caller
                // can read it during or after the redirection.
                Console.SetOut(new StringWriter(@out));
                Console.SetError(new StringWriter(error));
            }

            public void Dispose()
            {
                // A second Dispose throws instead of being ignored, so each redirector restores
                // the console once.
                if (disposed)
                {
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
