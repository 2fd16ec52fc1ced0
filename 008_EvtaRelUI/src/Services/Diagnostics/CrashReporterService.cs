/*
 * Turns exceptions and diagnostic notes into crash reports with short references, stores the
 * listed ones in the problem store, and sends each one to the API in the background. Report,
 * ReportDiagnostic and ReportUnlisted all go through File. File keeps a per-session map from type
 * and context to reference under _gate, so a repeat returns the first reference and only raises a
 * counter. The background send and AcknowledgeAsync then rewrite the matching stored record
 * through Update, which reads and writes the whole store under the same lock.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Lists each problem in the problem store and sends it to Raldalio as a crash report. A problem
/// seen again in this session under the same context is counted, not sent twice.
/// </summary>
public sealed class CrashReporter : ICrashReporter
{
    /// <summary>
    /// Lazy, so the client factory runs once, on first use in SendAsync or AcknowledgeAsync, and
    /// never in the constructor.
    /// </summary>
    private readonly Lazy<IRaldalioApiClient> _api;
    private readonly IProblemStore _problems;
    private readonly ILogger<CrashReporter>? _logger;
    /// <summary>
    /// Guards _seen, _suppressed and every read-then-write of the problem store, so concurrent
    /// sends in this instance cannot overwrite each other's record updates.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>The references made in this session, by what was seen.</summary>
    private readonly Dictionary<string, string> _seen = new(StringComparer.Ordinal);
    /// <summary>
    /// How many reports were dropped because their key had already been seen.
    /// </summary>
    private int _suppressed;

    public CrashReporter(IRaldalioApiClient api, IProblemStore problems, ILogger<CrashReporter>? logger = null)
        : this(() => api, problems, logger)
    {
    }

    /// <summary>The API is fetched on the first report sent, so the connection monitor, which the
    /// API's own handlers read, can hold a reporter without building the API first.</summary>
    public CrashReporter(Func<IRaldalioApiClient> api, IProblemStore problems, ILogger<CrashReporter>? logger = null)
    {
        _api = new Lazy<IRaldalioApiClient>(api);
        _problems = problems;
        _logger = logger;
    }

    public int SuppressedCount { get { lock (_gate) return _suppressed; } }

    public string Report(Exception exception, string context, ReportSeverity severity = ReportSeverity.Error, string? area = null)
        => File(exception.GetType().FullName ?? exception.GetType().Name, exception.Message, exception.StackTrace,
            context, null, severity, area, listed: true);

    public string ReportDiagnostic(string context, string info, ReportSeverity severity = ReportSeverity.Diagnostic, string? area = null)
        => File("Diagnostic", context, null, context, info, severity, area, listed: true);

    public bool ReportUnlisted(string context, string info, string area)
    {
        File("Diagnostic", context, null, context, info, ReportSeverity.Diagnostic, area, listed: false);
        return true;
    }

    public IReadOnlyList<ProblemRecord> RecentProblems(int withinDays = 7)
    {
        var since = DateTime.UtcNow.AddDays(-withinDays);
        // Example: withinDays 7 at noon UTC keeps records from noon seven days earlier onward,
        // newest first.
        return [.. _problems.Read().Where(p => p.WhenUtc >= since).OrderByDescending(p => p.WhenUtc)];
    }

    public bool GoesFromThisSession(string reference)
    {
        // Searches values, not keys, so a reference counts only if File created it in this
        // instance.
        lock (_gate) return _seen.ContainsValue(reference);
    }

    public ProblemRecord? CrashToNotifyAbout()
        => _problems.Read()
            .Where(p => p.Severity == nameof(ReportSeverity.Error) && !p.Acknowledged && GoesFromThisSession(p.Reference))
            .OrderByDescending(p => p.WhenUtc)
            .FirstOrDefault();

    public async Task<bool> AcknowledgeAsync(string reference, string whatTheyWereDoing)
    {
        Update(reference, p => p with { Acknowledged = true });
        // The acknowledgement is stored even when no note is given; false then means that no note
        // was sent.
        if (string.IsNullOrWhiteSpace(whatTheyWereDoing)) return false;
        try
        {
            return await _api.Value.AddCrashPersonNoteAsync(reference, whatTheyWereDoing.Trim());
        }
        catch (Exception exception)
        {
            _logger?.LogWarning("The note for problem {Reference} was not sent ({Exception})", reference, exception.GetType().Name);
            return false;
        }
    }

    private string File(string type, string message, string? stack, string context, string? info,
        ReportSeverity severity, string? area, bool listed)
    {
        // Example: an InvalidOperationException reported from "Save" gives
        // "System.InvalidOperationException|Save"; diagnostics all use "Diagnostic|" plus context,
        // so they are matched by context alone.
        var key = type + "|" + context;
        string reference;
        lock (_gate)
        {
            if (_seen.TryGetValue(key, out var known))
            {
                _suppressed++;
                return known;
            }
            // "P-" followed by the first eight hex digits of a new GUID, upper-cased.
            reference = "P-" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();
            _seen[key] = reference;
        }
        if (listed)
        {
            // The record is written before the send starts, so SendAsync's Update finds it;
            // unlisted reports have no record, so Update leaves the store unchanged for them.
            lock (_gate)
                _problems.Write([.. _problems.Read(), new ProblemRecord(reference, DateTime.UtcNow, context, false, severity.ToString(), area)]);
        }
        var request = new SubmitCrashReportRequest
        {
            ExceptionType = type,
            ExceptionMessage = message.Length > 2000 ? message[..2000] : message,
            StackTrace = stack,
            Context = context,
            Severity = severity.ToString(),
            AdditionalInfo = info,
            Reference = reference,
            Area = area,
        };
        // Not awaited: a report never holds up the work that failed.
        _ = SendAsync(request);
        return reference;
    }

    private async Task SendAsync(SubmitCrashReportRequest request)
    {
        try
        {
            await _api.Value.SubmitCrashReportAsync(request);
            Update(request.Reference!, p => p with { Reported = true, SendFailure = null });
        }
        catch (Exception exception)
        {
            // Only the failure kind is kept; Reported stays as it was, false for a new record.
            Update(request.Reference!, p => p with { SendFailure = ReportSendFailures.KindOf(exception).ToString() });
        }
    }

    private void Update(string reference, Func<ProblemRecord, ProblemRecord> change)
    {
        lock (_gate)
            _problems.Write([.. _problems.Read().Select(p => p.Reference == reference ? change(p) : p)]);
    }
}
