using System;

namespace Dyn.Diagnostics
{
    /// <summary>
    /// Event data that carries one diagnostic; the constructor rejects a null diagnostic, so Info
    /// is never null.
    /// </summary>
    public class DiagnosticEventArgs : EventArgs
    {
        private readonly DiagnosticInfo _info;

        public DiagnosticEventArgs(DiagnosticInfo info)
        {
            Guard.EnsureNotNull("info", info);
            _info = info;
        }

        public DiagnosticInfo Info
        {
            get { return _info; }
        }
    }
}
