/*
 * Wraps one DiagnosticInfo for event handlers, rejecting a null value at construction so Info is
 * never null.
 */
using System;

namespace Dyn.Diagnostics
{
  public class DiagnosticEventArgs : EventArgs
  {
    readonly DiagnosticInfo _info;
    public DiagnosticEventArgs(DiagnosticInfo info)
    {
      Guard.EnsureNotNull("info", info);
      _info = info;
    }
    
    public DiagnosticInfo Info { get { return _info; } }
  }
}
