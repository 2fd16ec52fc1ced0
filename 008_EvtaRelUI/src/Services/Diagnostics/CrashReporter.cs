namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// One reported problem as listed back to the person; Reference is the handle used by
/// GoesFromThisSession, AcknowledgeAsync and SendNowAsync.
/// </summary>
public sealed record ProblemRecord(
    string Reference,
    DateTime WhenUtc,
    string Where,
    bool Reported,
    string Severity = "Error",
    string? Area = null,
    bool Acknowledged = false,
    string? SendFailure = null);

public interface ICrashReporter
{
    string Report(Exception exception, string context, ReportSeverity severity = ReportSeverity.Error, string? area = null);

    string ReportDiagnostic(string context, string info, ReportSeverity severity = ReportSeverity.Diagnostic, string? area = null);

    bool ReportUnlisted(string context, string info, string area);

    IReadOnlyList<ProblemRecord> RecentProblems(int withinDays = 7);

    bool GoesFromThisSession(string reference);

    int SuppressedCount { get; }

    ProblemRecord? CrashToNotifyAbout();

    Task<bool> AcknowledgeAsync(string reference, string whatTheyWereDoing);

    /// <summary>
    /// Default body reports nothing sent, so implementers that cannot send on demand need not
    /// override it.
    /// </summary>
    public Task<SendNowOutcome> SendNowAsync(string? reference)
        => Task.FromResult(new SendNowOutcome(false, null));
}
