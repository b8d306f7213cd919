/*
 * Starts an external program with the given arguments, writes a string to its standard input, and
 * collects its standard output and error line by line. AssertCmd calls RunProcess and compares
 * both captured streams with the expected text after removing every carriage return, so Windows
 * and Unix line endings compare equal.
 */
using System.Diagnostics;
using System.Text;

using Xunit;

namespace tests
{
    internal static class ProcessHelper
    {
        public static void AssertCmd(string filePath, string cmdArgs, string standardInput, string expectedOutput, string expectedError)
        {
            string output, error;
            RunProcess(filePath, cmdArgs, standardInput, out output, out error);
            // For example, an expected "ok\r\n" and a captured "ok\n" both become "ok\n" and
            // match.
            Assert.Equal(expectedOutput.Replace("\r", string.Empty), output.Replace("\r", string.Empty));
            Assert.Equal(expectedError.Replace("\r", string.Empty), error.Replace("\r", string.Empty));
        }

        public static void RunProcess(string filePath, string cmdArgs, string standardInput, out string standardOutput, out string standardError)
        {
            standardOutput = string.Empty;
            standardError = string.Empty;

            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();
            using (var process = new Process())
            {
                process.StartInfo.FileName = filePath;
                process.StartInfo.Arguments = cmdArgs;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                // Stream redirection in .NET requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                // AppendLine always adds Environment.NewLine, so captured output ends with a
                // newline for every line received; the null Data sent at end of stream is skipped.
                process.OutputDataReceived += (sender, args) => { if (args.Data != null) outputBuilder.AppendLine(args.Data); };
                process.ErrorDataReceived += (sender, args) => { if (args.Data != null) errorBuilder.AppendLine(args.Data); };

                Assert.True(process.Start(), "Cannot start process");
                // Asynchronous reading can only begin after Start. It begins before any input is
                // written, so a child that fills its output pipe is drained and cannot stall the
                // write.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                process.StandardInput.Write(standardInput);
                process.StandardInput.Flush();
                // Disposing the input stream closes it, so a child that reads until end of input
                // can finish. Without this, WaitForExit would wait forever.
                process.StandardInput.Dispose();
                // The parameterless WaitForExit also waits until the redirected output reaches end
                // of stream, so both builders are complete when they are read below.
                process.WaitForExit();
            }

            standardOutput = outputBuilder.ToString();
            standardError = errorBuilder.ToString();
        }
    }
}
