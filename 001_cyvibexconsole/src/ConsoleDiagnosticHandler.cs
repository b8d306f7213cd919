using Dyn;
using Dyn.Diagnostics;
using Dyn.Lexer;
using System;
using System.IO;

namespace cyvibex.console
{
    /// <summary>
    /// Writes diagnostics to standard error as "file:line:column: Level: message", with the level
    /// colored by severity.
    /// </summary>
    public sealed class ConsoleDiagnosticHandler {
        /// <summary>
        /// The mapping is only checked for null and then not kept; a null mapping throws here.
        /// </summary>
        public ConsoleDiagnosticHandler(Func<string, string> fileContentMapping) {
            Guard.EnsureNotNull("fileResolver", fileContentMapping);
        }

        public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

        /// <summary>
        /// Prints one diagnostic, then passes the same event args on to any subscribers.
        /// </summary>
        public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args) {
            var info = args.Info;
            var location = info.Location;

            var defaultColor = Console.ForegroundColor;

            // Only the file name part of the path is printed, so two files with the same name in
            // different folders look the same.
            Console.Error.Write("{0}:{1}:{2}: ", SafeFileName(location.FileName), location.Line, location.Column);
            Console.ForegroundColor = ConsoleColorFromSeverity(info.Level, defaultColor);
            Console.Error.Write("{0}:", info.Level);
            // The color is reset before the message, so only the severity label is colored.
            Console.ForegroundColor = defaultColor;
            Console.Error.WriteLine(" {0}", info.Message);

            WriteRelevantCodeSegment(info.Location);

            if (DiagnosticInfo != null)
                DiagnosticInfo(this, args);
        }

        /// <summary>
        /// Gives an empty string for a null name, and the name unchanged if Path.GetFileName
        /// rejects it with an ArgumentException.
        /// </summary>
        public static string SafeFileName(string fileName) {
            if (fileName == null)
                return string.Empty;
            try {
                return Path.GetFileName(fileName);
            }
            catch (ArgumentException) {
                return fileName;
            }
        }

        /// <summary>
        /// Debug and any unlisted severity keep the caller's color.
        /// </summary>
        private static ConsoleColor ConsoleColorFromSeverity(DiagnosticSeverity level, ConsoleColor defaultColor) {
            switch (level) {
                case DiagnosticSeverity.Info:
                    return ConsoleColor.DarkCyan;
                case DiagnosticSeverity.Warning:
                    return ConsoleColor.Yellow;
                case DiagnosticSeverity.Error:
                    return ConsoleColor.Red;
                case DiagnosticSeverity.Debug:
                default:
                    return defaultColor;
            }
        }

        private void WriteRelevantCodeSegment(Span location) {
            
        }
    }
}
