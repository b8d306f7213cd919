/*
 * Runs an external program with given arguments and text on its standard input, and collects its
 * standard output and error as strings. AssertCmd calls RunProcess and then compares both streams
 * with the expected text.
 */
namespace tests
{
    using System;
    using System.Diagnostics;
    using System.Text;

    using Xunit;

    /// <summary>
    /// Helpers to spawn a process.
    /// </summary>
    internal static class ProcessHelper
    {
        #region RunProcess

        public static void AssertCmd(string filePath, string cmdArgs, string standardInput, string expectedOutput, string expectedError)
        {
            string output;
            string error;

            RunProcess(filePath, cmdArgs, standardInput, out output, out error);

            // Carriage returns are removed from both sides, so expected text written with CRLF
            // line ends still matches output that uses LF alone, and the reverse.
            Assert.Equal(expectedOutput.Replace("\r", string.Empty), output.Replace("\r", string.Empty));
            Assert.Equal(expectedError.Replace("\r", string.Empty), error.Replace("\r", string.Empty));
        }

        public static void RunProcess(string filePath, string cmdArgs, string standardInput, out string standardOutput, out string standardError)
        {
            //
            // http://stackoverflow.com/questions/285760/how-to-spawn-a-process-and-capture-its-stdout-in-net
            //
            standardOutput = string.Empty;
            standardError = string.Empty;

            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();

            using (var process = new Process())
            {
                // Redirect the output stream of the child process.
                process.StartInfo.FileName = filePath;
                process.StartInfo.Arguments = cmdArgs;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                // Each line arrives without its line break, and AppendLine restores one; the final
                // event for a stream carries null Data, which still appends a line break.
                process.OutputDataReceived += (sender, args) => outputBuilder.AppendLine(args.Data);
                process.ErrorDataReceived += (sender, args) => errorBuilder.AppendLine(args.Data);
                Assert.True(process.Start(), "Cannot start process");
                // Asynchronous reads start before any input is written, so the child can't stall
                // on a full output pipe while this side is still writing.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.StandardInput.Write(standardInput);
                process.StandardInput.Flush();
                // Closing the input pipe gives the child end of input; without it a child that
                // reads until end would never exit, and WaitForExit would hang.
                process.StandardInput.Dispose();
                process.WaitForExit();
            }
            standardOutput = outputBuilder.ToString();
            standardError = errorBuilder.ToString();
        }
        #endregion
    }
}
