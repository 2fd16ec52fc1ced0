namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>How a crash report is filed.</summary>
public enum ReportSeverity
{
    Error,
    Diagnostic,
}
