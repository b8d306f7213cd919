using Dyn.Diagnostics;
using System;
using System.Collections.Generic;

namespace cyvibex.console
{
    /// <summary>
    /// Counts diagnostics by severity and passes all but Debug ones on to its subscribers.
    /// </summary>
    public sealed class DiagnosticSummary {
        readonly Dictionary<DiagnosticSeverity, int> _counter = new Dictionary<DiagnosticSeverity, int>();

        /// <summary>
        /// A severity that has never been seen reads as 0, not as a missing key.
        /// </summary>
        public int this[DiagnosticSeverity key] {
            get {
                int value;
                if (!_counter.TryGetValue(key, out value)) value = 0;
                return value;
            }
        }

        public event EventHandler<DiagnosticEventArgs> DiagnosticInfo;

        public void DiagnosticInfoListener(object sender, DiagnosticEventArgs args) {
            var level = args.Info.Level;
            // Debug diagnostics are counted too, even though they are not passed on below.
            _counter[level] = this[level] + 1;
            if (DiagnosticInfo != null && level != DiagnosticSeverity.Debug)
                DiagnosticInfo(sender, args);
        }
    }
}
