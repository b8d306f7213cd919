using System;
using Dyn.Lexer;

namespace Dyn.Diagnostics
{
    public class DiagnosticInfo
    {
        private readonly Span _span;
        private readonly string _message;
        private readonly DiagnosticSeverity _severity;

        /// <summary>
        /// Message must not be null and severity must be a defined enum member; span is stored as
        /// given without checks.
        /// </summary>
        public DiagnosticInfo(DiagnosticSeverity severity, Span span, string message)
        {
            Guard.EnsureNotNull("message", message);
            // The guard reports the parameter under the name "level", matching the Level property
            // rather than the argument name.
            Guard.EnsureEnumDefined("level", severity);

            _span = span;
            _message = message;
            _severity = severity;
        }

        public Span Location
        {
            get { return _span; }
        }

        public string Message
        {
            get { return _message; }
        }

        public DiagnosticSeverity Level
        {
            get { return _severity; }
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            // A severity outside these four cases gets no tag, and the text then starts directly
            // with the location.
            switch (Level)
            {
                case DiagnosticSeverity.None:
                    builder.Append("[None]\t");
                    break;
                case DiagnosticSeverity.Information:
                    builder.Append("[Info]\t");
                    break;
                case DiagnosticSeverity.Warning:
                    builder.Append("[Warn]\t");
                    break;
                case DiagnosticSeverity.Error:
                    builder.Append("[Fail]\t");
                    break;
            }

            // Output is tag, location and message separated by tabs, such as "[Warn]\t" + location
            // + "\t" + message.
            builder.Append(Location).Append('\t').Append(Message);

            return builder.ToString();
        }
    }
}
