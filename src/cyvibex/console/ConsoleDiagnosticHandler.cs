/*
 * Prints each diagnostic to standard error as "file:line:column: Level: message", colouring only
 * the level word by severity, and then forwards the same event to its own subscribers. The
 * constructor only checks the file-content mapping for null and keeps no reference to it.
 */
using System;
using Dyn;
using Dyn.Diagnostics;
using Dyn.Lexer;

namespace cyvibex.console
{
  public sealed class ConsoleDiagnosticHandler
  {
    public ConsoleDiagnosticHandler(Func<string, string> fileContentMapping)
    {
      Guard.EnsureNotNull("fileResolver", fileContentMapping);
    }
    
    public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;
    
    public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args)
    {
      var diag = args.Info;
      var loc = diag.Location;
      var oldColor = Console.ForegroundColor;
      Console.Error.Write("{0}:{1}:{2}: ", SafeFileName(loc.FileName), loc.Line, loc.Column);
      Console.ForegroundColor = ConsoleColorFromSeverity(diag.Level, oldColor);
      Console.Error.Write("{0}:", diag.Level);
      // Restoring the saved colour here keeps the message and all later output in the caller's
      // colour.
      Console.ForegroundColor = oldColor;
      Console.Error.WriteLine(" {0}", diag.Message);
      WriteRelevantCodeSegment(diag.Location);
      var handler = DiagnosticInfo;
      if (handler != null)
        handler(this, args);
    }
    /// <summary>
    /// Shows only the last path segment, so "src/a.dyn" prints as "a.dyn". A null name gives an
    /// empty string, and a path the framework rejects is shown unchanged.
    /// </summary>
    public static string SafeFileName(string fileName)
    {
      if (fileName == null)
        return string.Empty;
      try
      {
        return System.IO.Path.GetFileName(fileName);
      } catch(ArgumentException)
      {
        //Invalid Path: use full path name
        return fileName;
      }
    }

    static ConsoleColor ConsoleColorFromSeverity(DiagnosticSeverity level, ConsoleColor defaultColor)
    {
      switch (level)
      {
      case DiagnosticSeverity.Information:
        return ConsoleColor.DarkCyan;
      case DiagnosticSeverity.Warning:
        return ConsoleColor.Yellow;
      case DiagnosticSeverity.Error:
        return ConsoleColor.Red;
      // None falls through to here and keeps the current colour.
      default:
        return defaultColor;
      }
    }
    
    void WriteRelevantCodeSegment(Span location)
    {
    }
  }
}
