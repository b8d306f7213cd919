/*
 * Holds one immutable diagnostic made of a severity, a source span and a message. The constructor
 * checks that the message is non-null and the severity is a defined enum value.
 */
using System;
using System.Text;

using Dyn.Lexer;

namespace Dyn.Diagnostics
{
  public class DiagnosticInfo
  {
    readonly Span _span;
    readonly string _message;
    readonly DiagnosticSeverity _severity;
    
    public DiagnosticInfo(DiagnosticSeverity severity, Span span, string message)
    {
      Guard.EnsureNotNull("message", message);
      Guard.EnsureEnumDefined<DiagnosticSeverity>("severity", (int)severity);
      _span = span;
      _message = message;
      _severity = severity;
    }

    public Span Location { get { return _span; } }
    public string Message { get { return _message; } }
    public DiagnosticSeverity Level { get { return _severity; } }
    
    public override string ToString()
    {
      var builder = new StringBuilder();
      // Builds a tab-separated line such as "[Warn]\t<span>\t<message>". A severity outside these
      // four cases would add no prefix, but the constructor already rejects undefined values.
      switch (Level)
      {
        case DiagnosticSeverity.None: builder.Append("[None]\t"); break;
        case DiagnosticSeverity.Information: builder.Append("[Info]\t"); break;
        case DiagnosticSeverity.Warning: builder.Append("[Warn]\t"); break;
        case DiagnosticSeverity.Error: builder.Append("[Fail]\t"); break;
      }
      builder.Append(Location).Append('\t').Append(Message);
      return builder.ToString();
    }
  }
}
