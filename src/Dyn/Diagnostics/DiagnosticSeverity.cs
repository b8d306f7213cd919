/*
 * Ranks diagnostic messages by severity, from None through Information and Warning to Error.
 */
namespace Dyn.Diagnostics
{
    public enum DiagnosticSeverity
    {
        None,

        Information,

        Warning,

        Error
    }
}
