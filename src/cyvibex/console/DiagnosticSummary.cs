/*
 * Counts diagnostics per severity and passes every one except those of severity None on to its own
 * subscribers, keeping the original sender.
 */
using System;
using System.Collections.Generic;
using Dyn.Diagnostics;

namespace cyvibex.console
{
  public sealed class DiagnosticSummary
  {
    readonly Dictionary<DiagnosticSeverity, int> _counter = new Dictionary<DiagnosticSeverity, int>();
    public int this[DiagnosticSeverity key] 
    { 
      get
      {
        int result;
        //In any case, at least zero
        if(!_counter.TryGetValue(key, out result))
          result = 0;
        return result;
      }
    }
    
    public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;
    
    public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args)
    {
      DiagnosticSeverity level = args.Info.Level;
      // Reading through the indexer treats an unseen severity as zero, so the first Warning stores
      // 1.
      _counter[level] = this[level] + 1;
      var handler = DiagnosticInfo;
      if(handler != null && level != DiagnosticSeverity.None)
        handler(sender, args);
    }
  }
}
